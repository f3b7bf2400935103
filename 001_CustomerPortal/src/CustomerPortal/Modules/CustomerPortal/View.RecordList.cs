/*
 * Builds the customer portal's record list and handles its navigation links: the list, per-row
 * Edit/View/Delete, dashboard and logout. To load records, each loader builds a RequestData from
 * the admin's CRM credentials, the session's contact and role, and the module's ListView layout.
 * It serializes that request and sends it through getServiceData("savedata", …), then passes the
 * reply to SetDictionaryData. getListofRecords then builds header and action rows from
 * listHeadersWithClass and listDicAllRecords, so SetDictionaryData is called before those rows are
 * built. The row actions encode "module###Action###recordId" strings that RecordlinkOption_Click
 * later splits. The methods share state through Session ("modulename", "ContactId", "RoleCode")
 * and ViewState ("editRecordID", "isEditCall", "Layout", "SecurityError", "NewRecordAdded").
 */
#region Using Statements
using CustomerPortal.Modules.CustomerPortal.Class;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

using DotNetNuke;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI.WebControls.WebParts;
#endregion
namespace CustomerPortal.Modules.CustomerPortal
{
    /// <summary>
    /// This Class is Used to for the start point for the customer Portal
    /// 
    /// </summary>
    public partial class View : CustomerPortalModuleBase, IActionable
    {
        #region "Records Methods"
        /// <summary>
        /// This method is Used to for Get All Records 
        /// 
        /// moduleCode: module code that gives the request data 
        /// </summary>
        protected void getAllRecords(string moduleCode)
        {

            // Credentials come from the admin settings in objAdmin plus the logged-in contact; a
            // missing Session["ContactId"] becomes an empty string, because
            // Convert.ToString(object) returns "" for null.
            CRMCredential crmLogin = new CRMCredential();
            crmLogin.Username = objAdmin.UserName;
            crmLogin.Password = objAdmin.Password;
            crmLogin.Uri = objAdmin.URL;
            crmLogin.Contactid = Convert.ToString(Session["ContactId"]);

            // Takes the first ListView layout for this module; if none exists, tblFields is null
            // and is passed on as the field list unchanged.
            string tblFields = loginData.ListOfLayoutData.Where(t => t.DisplayType == "ListView" && t.ModuleCode == moduleCode).Select(t => t.Fields).FirstOrDefault();

            // Convert.ToInt32 turns a null RecordsPerPage into 0; this loader always requests page
            // 1.
            int pagesize = Convert.ToInt32(objAdmin.RecordsPerPage);
            Paging pg = new Paging() { Pagesize = pagesize, Pagenumber = 1 };

            RequestData dataReq = new RequestData();
            dataReq.RoleCode = Convert.ToString(Session["RoleCode"]);
            dataReq.ModuleCode = moduleCode;
            dataReq.DataRequest = "data";
            dataReq.DisplayType = "list";

            dataReq.Paging_limit = pg;
            // Newest records come first, with an empty search key; the search field is the
            // module's PrimaryName from the same ListView layout.
            dataReq.order_type = new sorting() { Orderby = "Desc", Orderfield = "createdon" };
            dataReq.search = new searching() { search_key = "", search_field = loginData.ListOfLayoutData.Where(t => t.DisplayType == "ListView" && t.ModuleCode == moduleCode).Select(t => t.PrimaryName).FirstOrDefault() };

            dataReq.Credential = crmLogin;

            dataReq.Fields = tblFields;


            JavaScriptSerializer js = new JavaScriptSerializer();
            string sRequest = js.Serialize(dataReq);

            // The service reply is handed straight to SetDictionaryData together with the field
            // list that was requested.
            SetDictionaryData(tblFields, getServiceData("savedata", sRequest), true);
        }

        #endregion


        /// <summary>
        /// Reloads the current module's list from scratch: no search, sorted by createdon
        /// descending, page 1, with the loading indicator shown.
        /// </summary>
        protected void listlink_Click(object sender, EventArgs e)
        {
            try
            {


                // Every click handler in this file resets this hidden value to "0" before doing
                // its own work.
                txtPostBackValue.Text = "0";

                // Drops the edit-mode markers that the Edit branch of RecordlinkOption_Click sets,
                // so the list is not rendered as the add/edit layout.
                this.ViewState["isEditCall"] = null;
                this.ViewState["Layout"] = null;
                if (isStandAlone)
                {
                    Session["isAddSubModule"] = false;
                    fillUpRepeater();
                }

                // Removes any dynamically added form controls before the list panels are rebuilt.
                mainPlaceHolder.Controls.Clear();
                getListofRecords(Convert.ToString(Session["modulename"]), "", "createdon", "desc", 1, true);



            }
            catch (Exception ex)
            {
                Exceptions.ProcessModuleLoadException(this, ex);
            }
        }


        /// <summary>
        /// Reads the anchor's CustomData, built in getListofRecords, e.g. "contacts###Edit###123".
        /// Replacing "###" with "^" and splitting gives ["contacts","Edit","123"]: index 0 is the
        /// module and index 2 the record id. A sender that is not an HtmlAnchor, or a missing
        /// attribute, throws here and lands in the catch block.
        /// </summary>
        protected void RecordlinkOption_Click(object sender, EventArgs e)
        {
            try
            {

                txtPostBackValue.Text = "0";

                string strValue = (sender as HtmlAnchor).Attributes["CustomData"];
                string moduleCode = string.Empty;

                // The branches are tested in the order Edit, View, Delete, and the first substring
                // match wins; a value matching none of them does nothing.
                if (strValue.Contains("Edit###"))
                {
                    strValue = strValue.Replace("###", "^");
                    string[] moduleDetails = strValue.Split('^');
                    moduleCode = moduleDetails[0];
                    string recordId = moduleDetails[2];


                    // The placeholder, the session module and the record id are all updated before
                    // the permission checks, so a refused request still leaves them changed.
                    mainPlaceHolder.Controls.Clear();
                    Session["modulename"] = moduleCode;
                    this.ViewState["editRecordID"] = moduleDetails[2];

                    // checkpermission returning false ends the handler silently, with no message
                    // shown.
                    if (!checkpermission())
                        return;

                    // Editing also requires the module to appear in editRightsModules; a null list
                    // is treated as no edit rights.
                    if (editRightsModules == null || !editRightsModules.Contains(moduleCode))
                        return;

                    // These markers identify the page as an edit form; listlink_Click clears them
                    // again.
                    this.ViewState["Layout"] = "AddEditLayout";
                    this.ViewState["isEditCall"] = true;

                    if (isStandAlone)
                    {
                        fillUpRepeater();
                    }
                    // The add form's controls are created by loadAddPage first, and getRecord
                    // below then loads the record into them; the loading indicator wraps both
                    // steps.
                    startLoading();
                    loadAddPage(moduleCode, false);

                    string modulePluralName = string.Empty;

                    // ResponseData is a JSON list of dictionaries. From each one, the "Accessible
                    // modules" entry's item keyed by the module code supplies the display name,
                    // and a later dictionary overwrites an earlier result.
                    foreach (Dictionary<string, List<PostData>> item in JsonConvert.DeserializeObject<List<Dictionary<string, List<PostData>>>>(loginData.ResponseData))
                    {

                        List<PostData> accessibleModules = item.Where(t => t.Key.Trim().Equals("Accessible modules")).Select(t => t.Value).FirstOrDefault();

                        modulePluralName = accessibleModules.Where(t => t.Key.Equals(moduleCode)).Select(t => t.DisplayName).FirstOrDefault();




                    }


                    divBreadCrumb.Style.Add("display", "block");
                    bdcr_submodule.Style.Add("display", "inline-block");
                    // Falls back to the raw module code when no display name was found.
                    bdcr_module_link.Text = modulePluralName == null ? moduleCode : modulePluralName;
                    bdcr_module_link.CommandArgument = moduleCode;
                    bdcr_submodule.InnerHtml = "Edit";
                    bdcr_module.Attributes.Add("class", "");
                    getRecord(moduleCode, false);

                    stopLoading();


                }
                else if (strValue.Contains("View###"))
                {

                    strValue = strValue.Replace("###", "^");
                    string[] moduleDetails = strValue.Split('^');
                    moduleCode = moduleDetails[0];
                    string recordId = moduleDetails[2];

                    this.ViewState["editRecordID"] = moduleDetails[2];
                    Session["modulename"] = moduleCode;

                    if (!checkpermission())
                        return;


                    showDetailofRecord(moduleCode);

                }

                else if (strValue.Contains("Delete###"))
                {
                    strValue = strValue.Replace("###", "^");
                    string[] moduleDetails = strValue.Split('^');
                    moduleCode = moduleDetails[0];
                    string recordId = moduleDetails[2];

                    this.ViewState["editRecordID"] = moduleDetails[2];
                    Session["modulename"] = moduleCode;

                    if (!checkpermission())
                        return;

                    // Deletion requires the module to appear in deleteRightsModules; a null list
                    // blocks it.
                    if (deleteRightsModules == null || !deleteRightsModules.Contains(moduleCode))
                        return;

                    deleteRecord(moduleCode, recordId);
                }
            }
            catch (Exception ex)
            {
                Exceptions.ProcessModuleLoadException(this, ex);
            }
        }



        /// <summary>
        /// Logs the portal user out by clearing the four session keys in one chained assignment and
        /// redirecting to the "portal_login" control.
        /// </summary>
        protected void LogoutlinkOption_Click(object sender, EventArgs e)
        {
            try
            {
                txtPostBackValue.Text = "0";
                Session["ModuleAccessRights"] = Session["RoleCode"] = Session["isLoggedIn"] = Session["ContactId"] = null;
                stopLoading();
                string link = EditUrl("", "", "portal_login");
                // Passing true ends the response; in classic ASP.NET that raises a
                // ThreadAbortException, which the catch block rethrows unchanged.
                Response.Redirect(link, true);
            }
            catch (Exception ex)
            {
                throw;
            }
        }




        /// <summary>
        /// Switches to the dashboard: it hides every other panel, records "dashboard" as the
        /// current module and loads the dashboard data; the finally block always stops the loading
        /// indicator.
        /// </summary>
        protected void DashboardlinkOption_Click(object sender, EventArgs e)
        {
            try
            {



                txtPostBackValue.Text = "0";
                hideListViewContent();
                hideAddEditContent();
                hideDetailViewContent();
                hideCalendarContent();
                hideArticleContent();
                hideProfileContent();
                Session["modulename"] = "dashboard";
                if (isStandAlone)
                {
                    fillUpRepeater();
                }
                showDashboardContent();
                loadDashboard();
            }
            catch (Exception ex)
            {
                Exceptions.ProcessModuleLoadException(this, ex);
            }
            finally
            {
                stopLoading();
            }
        }


        /// <summary>
        /// Renders one page of a module's list. It sets the titles and breadcrumb, shows add rights
        /// and a one-time message, asks the service for records, and builds the sortable headers
        /// and per-row action links before the pager. searchKeyWord, sortFieldName, sortType and
        /// pageNumber go into the request, and isLoading decides whether the loading indicator is
        /// started and stopped here.
        /// </summary>
        private void getListofRecords(string moduleCode, string searchKeyWord, string sortFieldName, string sortType, int pageNumber, bool isLoading)
        {
            try
            {

                this.Page.Title = "List";
                userVisibility(false);

                if (isLoading)
                {
                    startLoading();
                }

                Session["NoteAdd"] = null;

                // A non-blank search key marks a search as running; a null, empty or
                // whitespace-only key clears the flag.
                if (searchKeyWord != null && searchKeyWord.Trim().Length > 0)
                {
                    this.ViewState["isSearchRunning"] = true;
                }
                else
                {
                    this.ViewState["isSearchRunning"] = null;
                }


                // Only the list panel stays visible; every other content panel is hidden.
                showListViewContent();
                hideAddEditContent();
                hideDetailViewContent();
                hideCalendarContent();
                hideArticleContent();
                hideDashboardContent();
                hideProfileContent();

                bool isSubModule = onlyViewModule.Contains(moduleCode);



                string modulePluralName = string.Empty;
                string moduleSingularName = string.Empty;
                // Looks up both names for the module: DisplayName serves as the plural label and
                // Value as the singular one, used on the add button. With several dictionaries,
                // the last one's values are kept.
                foreach (Dictionary<string, List<PostData>> item in JsonConvert.DeserializeObject<List<Dictionary<string, List<PostData>>>>(loginData.ResponseData))
                {
                    List<PostData> accessibleModules = item.Where(t => t.Key.Trim().Equals("Accessible modules")).Select(t => t.Value).FirstOrDefault();
                    modulePluralName = accessibleModules.Where(t => t.Key.Equals(moduleCode)).Select(t => t.DisplayName).FirstOrDefault();
                    moduleSingularName = accessibleModules.Where(t => t.Key.Equals(moduleCode)).Select(t => t.Value).FirstOrDefault();


                }
                int recordCount = 0;

                // The icon classes are derived from the module code; for "contacts" this gives "fa
                // contacts side-icon-wrapper scp-contacts-font scp-default-font".
                h3_listViewTitle.Attributes["Class"] = "fa " + moduleCode + " side-icon-wrapper scp-" + moduleCode + "-font scp-default-font";
                divBreadCrumb.Style.Add("display", "block");
                bdcr_submodule.Style.Add("display", "inline-block");
                bdcr_module_link.Text = modulePluralName == null ? moduleCode : modulePluralName;
                bdcr_module_link.CommandArgument = moduleCode;
                bdcr_submodule.InnerHtml = "List";
                bdcr_module.Attributes.Add("class", "");
                h3_listViewTitle.InnerHtml = modulePluralName == null ? moduleCode : modulePluralName.ToUpper();

                divListViewTitle.InnerHtml = "View " + (modulePluralName == null ? moduleCode : modulePluralName);
                linkListViewAddButton.Attributes["Class"] = "scp-" + moduleCode + " scp-default-bg-btn";


                // The add button appears only when createRightsModules contains this module,
                // labelled e.g. "ADD CONTACT" from the singular name.
                if (createRightsModules != null && createRightsModules.Count > 0 && createRightsModules.Contains(moduleCode))
                {
                    linkListViewAddButton.Style.Add("display", "inline-block");
                    span_listView_addButton.InnerHtml = "ADD " + (moduleSingularName == null ? moduleCode : moduleSingularName.ToUpper());
                }
                else
                {
                    linkListViewAddButton.Style.Add("display", "none");
                }

                txtSearchName.Attributes["placeholder"] = "Search " + (modulePluralName == null ? moduleCode : modulePluralName);


                // A pending security error takes precedence over a "record added" notice;
                // whichever is shown is cleared, so it appears only once.
                if (this.ViewState["SecurityError"] != null && Convert.ToString(this.ViewState["SecurityError"]) != string.Empty)
                {
                    id_span_view_message.Attributes["Class"] = "error";
                    id_span_view_message.Style.Add("display", "inline-block");
                    id_span_view_message.InnerHtml = Convert.ToString(this.ViewState["SecurityError"]);
                    this.ViewState["SecurityError"] = null;
                }
                else if (this.ViewState["NewRecordAdded"] != null && Convert.ToString(this.ViewState["NewRecordAdded"]) != string.Empty)
                {
                    id_span_view_message.Attributes["Class"] = "success";
                    id_span_view_message.Style.Add("display", "inline-block");
                    id_span_view_message.InnerHtml = Convert.ToString(this.ViewState["NewRecordAdded"]);
                    this.ViewState["NewRecordAdded"] = null;
                }
                else
                {
                    id_span_view_message.Style.Add("display", "none");
                }


                string listFields = loginData.ListOfLayoutData.Where(t => t.DisplayType == "ListView" && t.ModuleCode == moduleCode).Select(t => t.Fields).FirstOrDefault();

                //---------------- Code for getting list of table column --------
                List<string> tblFieldsList = new List<string>();
                // Only the part of Fields before the first ';' lists the columns, separated by
                // commas, trimmed and de-duplicated; "name, email,name;x" gives ["name","email"].
                if ((listFields != null) && (listFields != string.Empty))
                {

                    foreach (string fieldName in listFields.Split(';')[0].Split(','))
                    {
                        if (!tblFieldsList.Contains(fieldName.Trim()))
                            tblFieldsList.Add(fieldName.Trim());
                    }

                }

                // The ListView layout JSON supplies label/label_value pairs used below as column
                // titles.
                List<PanelField> allFields = JsonConvert.DeserializeObject<List<PanelField>>(loginData.ListOfLayoutData.Where(t => t.DisplayType == "ListView" && t.ModuleCode == moduleCode).Select(t => t.Layout).FirstOrDefault());

                CRMCredential crmLogin = new CRMCredential();
                crmLogin.Username = objAdmin.UserName;
                crmLogin.Password = objAdmin.Password;
                crmLogin.Uri = objAdmin.URL;
                crmLogin.Contactid = Convert.ToString(Session["ContactId"]);

                string recPerPageValue = objAdmin.RecordsPerPage;

                // A null or empty RecordsPerPage becomes a page size of 0 instead of failing in
                // Convert.ToInt32.
                int perPageRecord = ((recPerPageValue == null) || (recPerPageValue == string.Empty)) ? 0 : Convert.ToInt32(recPerPageValue);

                Paging pg = new Paging() { Pagesize = perPageRecord, Pagenumber = pageNumber };


                RequestData dataReq = new RequestData();
                dataReq.RoleCode = Convert.ToString(Session["RoleCode"]);
                dataReq.ModuleCode = moduleCode;
                dataReq.DataRequest = "data";
                dataReq.DisplayType = "list";

                dataReq.Paging_limit = pg;
                dataReq.order_type = new sorting() { Orderby = sortType, Orderfield = sortFieldName };
                dataReq.search = new searching() { search_key = searchKeyWord, search_field = loginData.ListOfLayoutData.Where(t => t.DisplayType == "ListView" && t.ModuleCode == moduleCode).Select(t => t.PrimaryName).FirstOrDefault() };

                dataReq.Credential = crmLogin;
                dataReq.Fields = listFields;

                JavaScriptSerializer js = new JavaScriptSerializer();
                string data = js.Serialize(dataReq);

                string jsonOut = getServiceData("savedata", data);

                // An empty reply shows the CRM authentication-failed panel, hides the main wrapper
                // and returns; the finally block still stops the loading indicator.
                if (jsonOut != string.Empty)
                {
                    SetDictionaryData(listFields, jsonOut, true);

                    // The same reply is parsed again as RequestData, only to read TotalRecord; a
                    // missing value leaves recordCount at 0.
                    RequestData request = JsonConvert.DeserializeObject<RequestData>(jsonOut);

                    if ((request.TotalRecord != null) && (request.TotalRecord != string.Empty))
                    {
                        recordCount = Convert.ToInt32(request.TotalRecord);
                    }

                    listHeadersWithClass = new List<TableHeaderDetails>();

                    // From here on, an empty search key becomes "_", both in each header's sort
                    // data "key##field##direction" and in the pager call below.
                    searchKeyWord = (searchKeyWord == null || searchKeyWord == string.Empty) ? "_" : searchKeyWord;

                    foreach (string field in tblFieldsList)
                    {
                        string labelvalue = allFields.Where(t => t.label.Equals(field)).Select(t => t.label_value).FirstOrDefault();
                        labelvalue = labelvalue == null ? field : labelvalue;


                        // Only the column currently sorted on shows its direction, and its link
                        // carries the opposite one. For createdon sorted "desc" it gets
                        // scp-desc-sort and "_##createdon##asc"; "asc" or "both" shows
                        // scp-asc-sort and links to desc.
                        if (field.Equals(sortFieldName))
                        {
                            if (sortType.ToLower().Equals("asc") || sortType.ToLower().Equals("both"))
                            {
                                listHeadersWithClass.Add(new TableHeaderDetails()
                                {
                                    GridHeaderClass = "",
                                    GridHeaderSortClass = "scp-asc-sort",
                                    GridHeaderName = field,
                                    GridHeaderTitle = labelvalue,
                                    GridSortCustomData = string.Format("{0}##{1}##desc", searchKeyWord, field)
                                });
                            }
                            else
                            {
                                listHeadersWithClass.Add(new TableHeaderDetails()
                                {
                                    GridHeaderClass = "",
                                    GridHeaderSortClass = "scp-desc-sort",
                                    GridHeaderName = field,
                                    GridHeaderTitle = labelvalue,
                                    GridSortCustomData = string.Format("{0}##{1}##asc", searchKeyWord, field)
                                });
                            }
                        }
                        else
                        {
                            // Columns other than the sorted one get the neutral "both" class and
                            // direction.
                            listHeadersWithClass.Add(new TableHeaderDetails()
                            {
                                GridHeaderClass = "",
                                GridHeaderSortClass = "scp-both-sort",
                                GridHeaderName = field,
                                GridHeaderTitle = labelvalue,
                                GridSortCustomData = string.Format("{0}##{1}##both", searchKeyWord, field)
                            });
                        }
                    }

                    // A non-sortable Action column is always appended after the data columns.
                    listHeadersWithClass.Add(new TableHeaderDetails()
                        {
                            GridHeaderClass = "action-th",
                            GridHeaderSortClass = "",
                            GridHeaderName = "Action",
                            GridHeaderTitle = "Action"
                        });

                    List<TableActionDetails> listOfTableActionDetails = new List<TableActionDetails>();
                    // Each record's "recordID" value is embedded in the Edit/View/Delete strings
                    // that RecordlinkOption_Click parses. Edit visibility here follows
                    // createRightsModules, while Delete visibility follows deleteRightsModules.
                    foreach (Dictionary<string, object> dicRecord in listDicAllRecords)
                    {

                        TableActionDetails actionDetails = new TableActionDetails();
                        actionDetails.RecordID = Convert.ToString(dicRecord.Where(t => t.Key.Equals("recordID")).Select(t => t.Value).FirstOrDefault());

                        actionDetails.EditCustomData = moduleCode + "###Edit###" + actionDetails.RecordID;
                        if (createRightsModules != null && createRightsModules.Count > 0 && createRightsModules.Contains(moduleCode))
                        {
                            actionDetails.EditRecordStyle = "";
                        }
                        else
                        {
                            actionDetails.EditRecordStyle = "display:none;";
                        }

                        actionDetails.ViewCustomData = moduleCode + "###View###" + actionDetails.RecordID;
                        actionDetails.DeleteCustomData = moduleCode + "###Delete###" + actionDetails.RecordID;
                        if (deleteRightsModules != null && deleteRightsModules.Count > 0 && deleteRightsModules.Contains(moduleCode))
                        {
                            actionDetails.DeleteRecordStyle = "";
                        }
                        else
                        {
                            actionDetails.DeleteRecordStyle = "display:none;";
                        }
                        actionDetails.EditRecordLinkClass = "fa fa-pencil";
                        actionDetails.ViewRecordLinkClass = "fa fa-eye";
                        actionDetails.DeleteRecordLinkClass = "fa fa-trash-o";

                        listOfTableActionDetails.Add(actionDetails);
                    }



                    // The repeater is bound to the per-row action data; the header list is kept in
                    // the listHeadersWithClass field.
                    rptMainTable.DataSource = listOfTableActionDetails;
                    rptMainTable.DataBind();
                }
                else
                {
                    div_CRMAuthenticationFailed.Style.Add("display", "block");
                    fullwidth_wrapper.Style.Add("display", "none");
                    return;
                }

                // A zero total, including a reply with no TotalRecord, hides the table and shows
                // the "no records" panel.
                if (recordCount == 0)
                {
                    divListView.Style.Add("display", "none");
                    id_NoListRecordFound.Style.Add("display", "block");
                }
                else
                {
                    divListView.Style.Add("display", "block");
                    id_NoListRecordFound.Style.Add("display", "none");
                }

                // The pager receives the normalised search key together with the current sort, so
                // its links keep both.
                PopulatePager(recordCount, pageNumber, searchKeyWord, sortFieldName, sortType);
            }
            catch (Exception ex)
            {
                Exceptions.ProcessModuleLoadException(this, ex);
            }
            finally
            {
                // The loading indicator is stopped only when this call started it, including after
                // an exception.
                if (isLoading)
                {
                    stopLoading();
                }
            }
        }
    }
}
