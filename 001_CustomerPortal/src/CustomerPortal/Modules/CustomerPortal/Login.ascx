<%@ Control Language="C#" AutoEventWireup="true" Inherits="CustomerPortal.Modules.CustomerPortal.Login" %>
<div class="scp-login">
    <div id="divMessage" runat="server" class="error"></div>
    <p>User Name<br />
        <asp:TextBox ID="txtUserName" runat="server" />
        <asp:RequiredFieldValidator ID="req_txtUserName" runat="server" ControlToValidate="txtUserName" ErrorMessage="User name is required" Display="Dynamic" />
    </p>
    <p>Password<br />
        <asp:TextBox ID="txtPassword" runat="server" TextMode="Password" />
        <asp:RequiredFieldValidator ID="req_txtPassword" runat="server" ControlToValidate="txtPassword" ErrorMessage="Password is required" Display="Dynamic" />
    </p>
    <asp:Button ID="btnLogin" runat="server" Text="Sign In" OnClick="btnLogin_Click" />
</div>
