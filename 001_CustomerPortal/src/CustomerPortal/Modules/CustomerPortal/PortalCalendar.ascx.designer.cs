namespace CustomerPortal.Modules.CustomerPortal
{
    public partial class PortalCalendar
    {
        protected global::System.Web.UI.WebControls.HiddenField assignedIDHiddenInput;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl label_json;

        protected global::System.Web.UI.WebControls.Button btnLink;
    }
}
