<%@ Control Language="C#" AutoEventWireup="true" Inherits="CustomerPortal.Modules.CustomerPortal.View" %>
<style id="htmlCss" runat="server" type="text/css"></style>
<style type="text/css">
    .scp-hidden, .scp-hideli { display: none; }
    .scp-active-menu { font-weight: bold; }
    .crm_standalone .scp-sidemenu { float: left; width: 200px; }
    .scp-standalone-content { margin-left: 220px; }
    .scp-header-menu > li, .scp-user-menu > li { display: inline-block; vertical-align: top; margin-right: 1em; }
    .scp-bdcr-sub:before { content: " / "; }
    .scp-asc-sort:after { content: " \25B2"; }
    .scp-desc-sort:after { content: " \25BC"; }
    .error { color: #c00; }
    .success { color: #080; }
</style>
<div id="div_CRMAuthenticationFailed" runat="server" class="scp-hidden">
    CRM authentication failed.
    <asp:Button ID="btnLogin" runat="server" Text="Sign in again" OnClick="btnLogin_Click" CausesValidation="false" />
</div>
<div id="fullwidth_wrapper" runat="server">
    <%-- full-width template: header menu and user menu --%>
    <div id="div_entry_header" runat="server" class="scp-entry-header">
        <ul class="scp-header-menu">
            <asp:Repeater ID="rptHeaderDashboard" runat="server" OnItemDataBound="rptDashboard_ItemDataBound">
                <HeaderTemplate><li><a id="a_header_dashboard" runat="server" OnServerClick="a_dashboard_ServerClick">Dashboard</a></li></HeaderTemplate>
                <ItemTemplate>
                    <li><a href="#" class="scp-menu-title"><%# Eval("DisplayName") %></a>
                        <ul style='<%# Eval("Entityname") %>'>
                            <asp:Repeater ID="rptHeaderSubPage" runat="server">
                                <ItemTemplate>
                                    <li class='<%# Eval("AddClass") %>'><a id="linkOption" runat="server" CustomData='<%# "add_" + Eval("Key") %>' class='<%# (bool)Eval("isAddActive") ? "scp-active-menu" : "" %>' OnServerClick="linkOption_ServerClick"><%# Eval("Add") %></a></li>
                                    <li class='<%# Eval("ViewClass") %>'><a id="linkOptionView" runat="server" CustomData='<%# "view_" + Eval("Key") %>' class='<%# (bool)Eval("isViewActive") ? "scp-active-menu" : "" %>' OnServerClick="linkOption_ServerClick"><%# Eval("View") %></a></li>
                                </ItemTemplate>
                            </asp:Repeater>
                        </ul>
                    </li>
                </ItemTemplate>
                <FooterTemplate><li id="Calendar_id_footer" runat="server"><a id="a_header_calendar" runat="server" OnServerClick="a_calendar_ServerClick">Calendar</a></li></FooterTemplate>
            </asp:Repeater>
        </ul>
        <ul class="scp-user-menu">
            <li><asp:Image ID="portalUserAvatarStandAlone" runat="server" Width="32" Height="32" AlternateText="" />
                <a id="linkFullUser" runat="server" OnServerClick="linkProfile_ServerClick"></a></li>
            <li id="li_fw_profile" runat="server"><a id="linkProfileFw" runat="server" OnServerClick="linkProfile_ServerClick">My Profile</a></li>
            <li id="li_fw_dashboard" runat="server" class="scp-hidden"><asp:LinkButton ID="DashboardlinkOptionFw" runat="server" Text="Dashboard" OnClick="DashboardlinkOption_Click" CausesValidation="false" /></li>
            <li><asp:LinkButton ID="LogoutlinkOptionFw" runat="server" Text="Logout" OnClick="LogoutlinkOption_Click" CausesValidation="false" /></li>
        </ul>
    </div>
    <%-- stand-alone template: user menu and side menu --%>
    <div id="div_fullwidth_title" runat="server">
        <ul class="scp-user-menu">
            <li><asp:Image ID="portalUserAvatar" runat="server" Width="32" Height="32" AlternateText="" />
                <a id="linkStandAloneUser" runat="server" OnServerClick="linkStandAloneUser_ServerClick"></a></li>
            <li id="li_sa_profile" runat="server"><a id="linkProfile" runat="server" OnServerClick="linkProfile_ServerClick">My Profile</a></li>
            <li id="li_sa_dashboard" runat="server" class="scp-hidden"><asp:LinkButton ID="DashboardlinkOption" runat="server" Text="Dashboard" OnClick="DashboardlinkOption_Click" CausesValidation="false" /></li>
            <li><asp:LinkButton ID="LogoutlinkOption" runat="server" Text="Logout" OnClick="LogoutlinkOption_Click" CausesValidation="false" /></li>
        </ul>
    </div>
    <ul id="ul_standalone_sidemenu" runat="server" class="scp-sidemenu">
        <li><a id="a_dashboard" runat="server" class="scp-menu-link" OnServerClick="a_dashboard_ServerClick">Dashboard</a></li>
        <asp:Repeater ID="rptDashboard" runat="server" OnItemDataBound="rptDashboard_ItemDataBound">
            <ItemTemplate>
                <li><a href="#" class="scp-menu-title"><%# Eval("DisplayName") %></a>
                    <ul style='<%# Eval("Entityname") %>'>
                        <asp:Repeater ID="rptSubPage" runat="server">
                            <ItemTemplate>
                                <li class='<%# Eval("AddClass") %>'><a id="linkOption" runat="server" CustomData='<%# "add_" + Eval("Key") %>' class='<%# (bool)Eval("isAddActive") ? "scp-active-menu" : "" %>' OnServerClick="linkOption_ServerClick"><%# Eval("Add") %></a></li>
                                <li class='<%# Eval("ViewClass") %>'><a id="linkOptionView" runat="server" CustomData='<%# "view_" + Eval("Key") %>' class='<%# (bool)Eval("isViewActive") ? "scp-active-menu" : "" %>' OnServerClick="linkOption_ServerClick"><%# Eval("View") %></a></li>
                            </ItemTemplate>
                        </asp:Repeater>
                    </ul>
                </li>
            </ItemTemplate>
        </asp:Repeater>
        <li id="Calendar_id" runat="server"><a id="a_calendar" runat="server" class="scp-menu-link" OnServerClick="a_calendar_ServerClick">Calendar</a></li>
    </ul>
    <div id="responsedata" runat="server">
        <div id="divBreadCrumb" runat="server" class="scp-hidden">
            <asp:LinkButton ID="bdcr_home_link" runat="server" Text="Home" OnClick="bdcr_home_link_Click" CausesValidation="false" /> /
            <span id="bdcr_module" runat="server"><asp:LinkButton ID="bdcr_module_link" runat="server" OnClick="bdcr_module_link_Click" CausesValidation="false" /></span>
            <span id="bdcr_submodule" runat="server" class="scp-bdcr-sub"></span>
        </div>

        <%-- dashboard --%>
        <div id="divDashboard" runat="server" class="scp-hidden">
            <div class="scp-top-modules"><asp:PlaceHolder ID="dbTopModulesPlaceholder" runat="server" /></div>
            <div class="scp-recent-activities"><asp:PlaceHolder ID="dbRecentActivityPlaceholder" runat="server" /></div>
        </div>

        <%-- list of a module's records --%>
        <div id="div_ListView_Wrapper" runat="server" class="scp-hidden">
            <h3 id="h3_listViewTitle" runat="server"></h3>
            <div id="divListViewTitle" runat="server"></div>
            <a id="linkListViewAddButton" runat="server" OnServerClick="linkListViewAddButton_ServerClick"><span id="span_listView_addButton" runat="server"></span></a>
            <span id="id_span_view_message" runat="server" class="scp-hidden"></span>
            <div class="scp-search">
                <asp:TextBox ID="txtSearchName" runat="server" />
                <asp:LinkButton ID="linkSearchList" runat="server" Text="Search" OnClick="linkSearchList_Click" CausesValidation="false" />
                <a id="linkClearSearch" runat="server" OnServerClick="linkClearSearch_ServerClick">Clear</a>
            </div>
            <div id="divListView" runat="server" class="scp-hidden">
                <asp:Repeater ID="rptMainTable" runat="server" OnItemDataBound="rptMainTable_ItemDataBound">
                    <HeaderTemplate>
                        <table class="scp-table">
                            <thead><tr>
                                <asp:Repeater ID="rptHeader" runat="server">
                                    <ItemTemplate>
                                        <th class='<%# Eval("GridHeaderClass") %>'><a id="Sort" runat="server" CustomData='<%# Eval("GridSortCustomData") %>' class='<%# Eval("GridHeaderSortClass") %>' Visible='<%# Eval("GridSortCustomData") != null %>' OnServerClick="Sort_ServerClick"><%# Eval("GridHeaderTitle") %></a><%# Eval("GridSortCustomData") == null ? Eval("GridHeaderTitle") : "" %></th>
                                    </ItemTemplate>
                                </asp:Repeater>
                            </tr></thead>
                            <tbody>
                    </HeaderTemplate>
                    <ItemTemplate>
                        <tr>
                            <asp:Repeater ID="rptListData" runat="server">
                                <ItemTemplate><td><%# Server.HtmlEncode(Convert.ToString(Eval("FieldValue"))) %></td></ItemTemplate>
                            </asp:Repeater>
                            <td>
                                <span style='<%# Eval("ViewRecordStyle") %>'><a id="RecordlinkOptionView" runat="server" CustomData='<%# Eval("ViewCustomData") %>' OnServerClick="RecordlinkOption_Click"><i class='<%# Eval("ViewRecordLinkClass") %>'></i> View</a></span>
                                <span style='<%# Eval("EditRecordStyle") %>'><a id="RecordlinkOptionEdit" runat="server" CustomData='<%# Eval("EditCustomData") %>' OnServerClick="RecordlinkOption_Click"><i class='<%# Eval("EditRecordLinkClass") %>'></i> Edit</a></span>
                                <span style='<%# Eval("DeleteRecordStyle") %>'><a id="RecordlinkOptionDelete" runat="server" CustomData='<%# Eval("DeleteCustomData") %>' onclick="confirmDelete()" OnServerClick="RecordlinkOption_Click"><i class='<%# Eval("DeleteRecordLinkClass") %>'></i> Delete</a></span>
                            </td>
                        </tr>
                    </ItemTemplate>
                    <FooterTemplate></tbody></table></FooterTemplate>
                </asp:Repeater>
                <asp:Repeater ID="rptPager" runat="server">
                    <HeaderTemplate><asp:Button ID="btnSelectLeftPage" runat="server" Text="Previous" OnClick="btnSelectLeftPage_Click" CausesValidation="false" /></HeaderTemplate>
                    <ItemTemplate><asp:Button ID="btnPageClick" runat="server" Text='<%# Eval("Text") %>' CommandArgument='<%# Eval("Value") %>' Enabled='<%# Eval("Enabled") %>' OnClick="btnPageClick_Click" CausesValidation="false" /></ItemTemplate>
                    <FooterTemplate><asp:Button ID="btnSelectRightPage" runat="server" Text="Next" OnClick="btnSelectRightPage_Click" CausesValidation="false" /></FooterTemplate>
                </asp:Repeater>
            </div>
            <div id="id_NoListRecordFound" runat="server" class="scp-hidden">No Record(s) Found.</div>
        </div>

        <%-- add and edit form --%>
        <div id="divAddEditForm" runat="server" class="scp-hidden">
            <div id="divAddEditFormSubDiv" runat="server">
                <h3 id="h3_Add" runat="server"></h3>
                <div id="div_AddEdit_ListLink" runat="server">
                    <a id="link_AddEdit_List" runat="server" OnServerClick="listlink_Click">List</a>
                    <a id="link_AddEdit_Delete" runat="server" class="scp-hidden" onclick="confirmDelete()" OnServerClick="linkDelete_Record_View_ServerClick">Delete</a>
                </div>
            </div>
            <span id="id_span_addedit_message" runat="server" class="scp-hidden"></span>
            <asp:PlaceHolder ID="mainPlaceHolder" runat="server" />
            <asp:Button ID="btnSubmit" runat="server" Text="Save" OnClick="btnSubmit_Click" ValidationGroup="vg_save" />
            <asp:Button ID="btnCancel" runat="server" Text="Cancel" OnClick="btnCancel_Click" CausesValidation="false" />
        </div>

        <%-- a record's detail, with the case's notes --%>
        <div id="record_View_Title" runat="server" class="scp-hidden">
            <h3 id="header_Record_View" runat="server"></h3>
            <a id="link_record_View_List" runat="server" OnServerClick="listlink_Click">List</a>
            <a id="linkEdit_Record_View" runat="server" OnServerClick="linkEdit_Record_View_ServerClick">Edit</a>
            <a id="linkDelete_Record_View" runat="server" onclick="confirmDelete()" OnServerClick="linkDelete_Record_View_ServerClick">Delete</a>
            <asp:PlaceHolder ID="detailPlaceHolder" runat="server" />
        </div>
        <div id="div_Note_Wrapper" runat="server" class="scp-hidden">
            <h4>Notes</h4>
            <asp:Repeater ID="rptNoteList" runat="server">
                <HeaderTemplate><ul class="scp-notes"></HeaderTemplate>
                <ItemTemplate>
                    <li class='<%# Eval("NoteLiClass") %>'>
                        <strong><%# Server.HtmlEncode(Convert.ToString(Eval("NoteName"))) %></strong>
                        <div class='<%# Eval("NoteDescriptionClass") %>'><%# Server.HtmlEncode(Convert.ToString(Eval("NoteDescription"))) %></div>
                        <details class='<%# Eval("NoteDescriptionLongClass") %>' style='<%# Eval("NoteViewMoreVisible") %>'><summary>View more</summary><%# Server.HtmlEncode(Convert.ToString(Eval("NoteDescriptionLong"))) %></details>
                        <span style='<%# Eval("NoteDownloadStyle") %>'><a id="annotationDownloadCall" runat="server" CustomData='<%# Eval("NoteAnnotationID") %>' OnServerClick="annotationDownloadCall_ServerClick">Download</a></span>
                    </li>
                </ItemTemplate>
                <FooterTemplate></ul></FooterTemplate>
            </asp:Repeater>
            <span id="span_addNote_message" runat="server" class="scp-hidden"></span>
            <div id="divCaseAddNote" runat="server" class="scp-hidden">
                <asp:PlaceHolder ID="noteAddPlaceholder" runat="server" />
                <asp:Button ID="btnSubmitNote" runat="server" Text="Add Note" OnClick="btnSubmitNote_Click" ValidationGroup="vg_save" />
                <asp:Button ID="btnCancelNote" runat="server" Text="Cancel" OnClick="btnCancelNote_Click" CausesValidation="false" />
            </div>
        </div>

        <%-- the contact's profile --%>
        <div id="divProfiler" runat="server" class="scp-hidden">
            <span id="sucmsg_pro" runat="server" class="scp-hidden"></span>
            <asp:PlaceHolder ID="profilePlaceHolder" runat="server" />
            <asp:Button ID="btnSubmitProfile" runat="server" Text="Save" OnClick="btnSubmitProfile_Click" ValidationGroup="vg_save" />
            <asp:Button ID="btnCancelProfile" runat="server" Text="Cancel" OnClick="btnCancelProfile_Click" CausesValidation="false" />
        </div>

        <%-- calendar (getCalendarData in Assets/JS/app.js renders label_json) --%>
        <div id="div_Calendar_Wrapper" runat="server" class="scp-hidden">
            <div class="scp-calendar-legend">
                <span id="span_phoneCall_color" runat="server">&nbsp;&nbsp;&nbsp;&nbsp;</span> Phone Call
                <span id="span_meeting_color" runat="server">&nbsp;&nbsp;&nbsp;&nbsp;</span> Appointment
            </div>
            <div id="label_json" runat="server" style="display:none"></div>
            <asp:HiddenField ID="assignedIDHiddenInput" runat="server" />
            <asp:HiddenField ID="hiddenPermission" runat="server" />
            <asp:HiddenField ID="select_date_module" runat="server" />
            <asp:HiddenField ID="hiddenDropDownModules" runat="server" />
            <asp:Button ID="btnLink" runat="server" Text="Open" OnClick="btnLink_Click" CausesValidation="false" style="display:none" />
            <div class="scp-add-event" style="display:none">
                Add on <span class="scp-add-event-date"></span>:
                <asp:DropDownList ID="ddlModules" runat="server" />
                <asp:Button ID="addNewEvent" runat="server" Text="Add Event" OnClick="addNewEvent_Click" CausesValidation="false" />
            </div>
            <div class="scp-calendar"></div>
        </div>

        <%-- knowledge-base articles --%>
        <div id="div_Article_Wrapper" runat="server" class="scp-hidden">
            <div class="scp-search">
                <asp:DropDownList ID="ddl_Article_Category" runat="server">
                    <asp:ListItem Text="All Categories" Value="" />
                </asp:DropDownList>
                <asp:TextBox ID="txtSearchArticle" runat="server" />
                <asp:Button ID="search_article" runat="server" Text="Search" OnClick="search_article_Click" CausesValidation="false" />
                <a id="clear_article" runat="server" OnServerClick="clear_article_ServerClick">Clear</a>
            </div>
            <div id="id_no_data_article" runat="server" class="scp-hidden"></div>
            <asp:Repeater ID="rptAccordian" runat="server">
                <ItemTemplate>
                    <details class="scp-article">
                        <summary><%# Server.HtmlEncode(Convert.ToString(Eval("ArticleTitle"))) %></summary>
                        <div><%# Eval("ArticleCategory") %> <%# Eval("ArticleCreatedDate") %></div>
                        <div><%# Eval("ArticleContent") %></div>
                    </details>
                </ItemTemplate>
            </asp:Repeater>
            <asp:Repeater ID="rptArticlePager" runat="server">
                <HeaderTemplate><asp:Button ID="btnSelectLeftArticlePage" runat="server" Text="Previous" OnClick="btnSelectLeftArticlePage_Click" CausesValidation="false" /></HeaderTemplate>
                <ItemTemplate><asp:LinkButton ID="lnkArticlePageChange" runat="server" Text='<%# Eval("Text") %>' CommandArgument='<%# Eval("Value") %>' Enabled='<%# Eval("Enabled") %>' OnClick="lnkArticlePageChange_Click" CausesValidation="false" /></ItemTemplate>
                <FooterTemplate><asp:Button ID="btnSelectRightArticlePage" runat="server" Text="Next" OnClick="btnSelectRightArticlePage_Click" CausesValidation="false" /></FooterTemplate>
            </asp:Repeater>
        </div>

        <div id="testError" runat="server" style="display:none"></div>
        <asp:TextBox ID="TextBox1" runat="server" style="display:none" />
        <asp:TextBox ID="txtPostBackValue" runat="server" CssClass="scp-postback-value" style="display:none" />
        <input type="hidden" id="confirm_value" name="confirm_value" value="" />
    </div>
</div>
