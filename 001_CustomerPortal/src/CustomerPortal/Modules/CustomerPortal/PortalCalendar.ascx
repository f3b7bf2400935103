<%@ Control Language="C#" AutoEventWireup="true" Inherits="CustomerPortal.Modules.CustomerPortal.PortalCalendar" %>
<%-- getCalendarData in Assets/JS/app.js renders label_json; a click on an event posts its url back through btnLink --%>
<div class="scp-portal-calendar">
    <div id="label_json" runat="server" style="display:none"></div>
    <asp:HiddenField ID="assignedIDHiddenInput" runat="server" />
    <asp:Button ID="btnLink" runat="server" Text="Open" OnClick="btnLink_Click" style="display:none" />
</div>
