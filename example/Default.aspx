<%@ Page Language="C#" %>
<%@ Import Namespace="System.IO" %>
<%@ Import Namespace="System.Xml" %>
<%@ Import Namespace="DotNetNuke.Entities.Modules" %>
<%@ Import Namespace="DotNetNuke.Entities.Modules.Actions" %>
<script runat="server">
    // Does DNN's part and no more: loads the control that the module's .dnn manifest names for the
    // request's control key (ctl) into the form, and shows its actions as a DNN container does.
    protected void Page_Init(object sender, EventArgs e)
    {
        string module = Request.QueryString["module"] ?? "CustomerPortal";
        string key = Request.QueryString["ctl"] ?? "";
        var manifest = new XmlDocument();
        manifest.Load(Server.MapPath("~/DesktopModules/" + module + "/" + module + ".dnn"));
        foreach (XmlNode moduleControl in manifest.SelectNodes("//moduleControl"))
        {
            if (moduleControl.SelectSingleNode("controlKey").InnerText != key)
                continue;
            string src = moduleControl.SelectSingleNode("controlSrc").InnerText;
            Control control = LoadControl("~/" + src);
            control.ID = Path.GetFileNameWithoutExtension(src);
            ModulePane.Controls.Add(control);
            var actionable = control as IActionable;
            if (actionable != null)
                foreach (ModuleAction action in actionable.ModuleActions)
                    ModuleActionMenu.Controls.Add(new HyperLink { Text = action.Title, NavigateUrl = action.Url });
            return;
        }
        throw new HttpException(404, "No control with key '" + key + "' in " + module + ".dnn");
    }
</script>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>Customer Portal</title>
    <script src="Scripts/jquery.min.js"></script>
</head>
<body>
    <form id="Form" runat="server" enctype="multipart/form-data">
        <asp:ScriptManager ID="ScriptManager" runat="server" />
        <div class="actionMenu"><asp:PlaceHolder ID="ModuleActionMenu" runat="server" /></div>
        <asp:PlaceHolder ID="ModulePane" runat="server" />
    </form>
</body>
</html>
