<%@ Control Language="C#" AutoEventWireup="true" Inherits="CustomerPortalAdmin.Modules.CustomerPortalAdmin.View" %>
<div class="scp-admin">
    <div id="div_Setting_Message" runat="server" style="display:none">
        <strong id="id_Strong_Error_Message" runat="server"></strong>
        <a id="a_PossibleReasons" runat="server" href="#" class="scp-reasons-link" style="display:none">Possible reasons</a>
    </div>
    <div id="TB_window" runat="server" class="scp-reasons" style="display:none">
        The CRM URL, user name or password is wrong, or the service URI does not answer.
    </div>
    <asp:HiddenField ID="hiddenLogoName" runat="server" />
    <table class="scp-settings">
        <tr>
            <td>Portal Name</td>
            <td><asp:TextBox ID="txtPortalName" runat="server" MaxLength="50" />
                <asp:RegularExpressionValidator ID="RegularExpressionValidator4" runat="server" ControlToValidate="txtPortalName" ValidationExpression="^[^<>]*$" ErrorMessage="Invalid portal name" Display="Dynamic" />
            </td>
        </tr>
        <tr>
            <td>CRM URL</td>
            <td><asp:TextBox ID="txtURL" runat="server" />
                <asp:RequiredFieldValidator ID="req_txtURL" runat="server" ControlToValidate="txtURL" ErrorMessage="CRM URL is required" Display="Dynamic" />
                <asp:RegularExpressionValidator ID="RegularExpressionValidator5" runat="server" ControlToValidate="txtURL" ValidationExpression="^https?://.+$" ErrorMessage="Invalid URL" Display="Dynamic" />
            </td>
        </tr>
        <tr>
            <td>CRM User Name</td>
            <td><asp:TextBox ID="txtUserName" runat="server" />
                <asp:RequiredFieldValidator ID="req_txtUserName" runat="server" ControlToValidate="txtUserName" ErrorMessage="User name is required" Display="Dynamic" />
            </td>
        </tr>
        <tr>
            <td>CRM Password</td>
            <td><asp:TextBox ID="txtPassword" runat="server" TextMode="Password" />
                <asp:RequiredFieldValidator ID="req_txtPassword" runat="server" ControlToValidate="txtPassword" ErrorMessage="Password is required" Display="Dynamic" />
            </td>
        </tr>
        <tr>
            <td>Service URI</td>
            <td><asp:TextBox ID="txtServerURL" runat="server" />
                <asp:RequiredFieldValidator ID="req_txtServerURI" runat="server" ControlToValidate="txtServerURL" ErrorMessage="Service URI is required" Display="Dynamic" />
            </td>
        </tr>
    </table>
    <table id="table_otherDetails" runat="server" class="scp-settings" style="display:none">
        <tr>
            <td>Records Per Page</td>
            <td><asp:TextBox ID="txtRecordPerPage" runat="server" MaxLength="3" />
                <asp:RegularExpressionValidator ID="RegularExpressionValidator3" runat="server" ControlToValidate="txtRecordPerPage" ValidationExpression="^[0-9]+$" ErrorMessage="Numbers only" Display="Dynamic" />
            </td>
        </tr>
        <tr>
            <td>Portal Logo</td>
            <td><asp:Image ID="portalImage" runat="server" Height="40" />
                <asp:CheckBox ID="chkLogo" runat="server" Text="Remove logo" />
                <asp:FileUpload ID="FileUpload1" runat="server" />
                <asp:RegularExpressionValidator ID="RegularExpressionValidator1" runat="server" ControlToValidate="FileUpload1" ValidationExpression="^.*\.(png|jpg|jpeg|gif|PNG|JPG|JPEG|GIF)$" ErrorMessage="Images only" Display="Dynamic" />
            </td>
        </tr>
        <tr>
            <td>User Avatar</td>
            <td><asp:Image ID="portalUserAvatar" runat="server" Height="40" />
                <asp:CheckBox ID="chkUserLogo" runat="server" Text="Remove avatar" />
                <asp:FileUpload ID="FileUpload2" runat="server" />
                <asp:RegularExpressionValidator ID="RegularExpressionValidator2" runat="server" ControlToValidate="FileUpload2" ValidationExpression="^.*\.(png|jpg|jpeg|gif|PNG|JPG|JPEG|GIF)$" ErrorMessage="Images only" Display="Dynamic" />
            </td>
        </tr>
        <tr>
            <td>Top Modules</td>
            <td><asp:ListBox ID="lstTopModules" runat="server" SelectionMode="Multiple" Rows="6" />
                <p id="pModuleDescription" runat="server">Modules shown with their counts on the dashboard.</p>
            </td>
        </tr>
        <tr>
            <td>Recent Activities</td>
            <td><asp:ListBox ID="lstRecentActivities" runat="server" SelectionMode="Multiple" Rows="6" /></td>
        </tr>
        <tr>
            <td>Appointment Color</td>
            <td><asp:TextBox ID="txtAppointmentCallColor" runat="server" CssClass="scp-color" Text="#660000" /></td>
        </tr>
        <tr>
            <td>Phone Call Color</td>
            <td><asp:TextBox ID="txtPhoneCallColor" runat="server" CssClass="scp-color" Text="#006600" /></td>
        </tr>
        <tr>
            <td>Calendar</td>
            <td><asp:CheckBox ID="ChkCalendar" runat="server" Text="Enable calendar" /></td>
        </tr>
        <tr>
            <td>Theme Color</td>
            <td><asp:CheckBox ID="ChkThemeColor" runat="server" Text="Enable theme color" CssClass="scp-theme-check" />
                <div id="divThemeColorWrapper" runat="server" class="scp-theme-wrapper"><asp:TextBox ID="txtThemeColor" runat="server" CssClass="scp-color" /></div>
            </td>
        </tr>
        <tr>
            <td>Portal Template</td>
            <td><asp:DropDownList ID="ddlPortalTemplate" runat="server">
                    <asp:ListItem Value="StandAlone" Text="Stand alone (side menu)" />
                    <asp:ListItem Value="FullWidth" Text="Full width (header menu)" />
                </asp:DropDownList>
            </td>
        </tr>
    </table>
    <asp:Button ID="btnSave" runat="server" Text="Save" OnClick="btnSave_Click" />
</div>
