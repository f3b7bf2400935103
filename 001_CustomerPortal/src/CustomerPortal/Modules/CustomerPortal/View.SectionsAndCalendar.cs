/*
 * Switches page sections on and off with inline display styles, and handles paging buttons, a file
 * download, the calendar feed and the opening of a calendar record. Paging handlers and
 * btnLink_Click decode "##"-joined strings by turning "##" into "^" and splitting on it. Each
 * handler then passes the parts on to getListofRecords or showDetailofRecord. Service calls are
 * built from objAdmin's credentials plus Session["ContactId"] and Session["RoleCode"], serialized
 * and sent through getServiceData. getCalendarData reads records from the shared listDicAllRecords
 * after SetDictionaryData runs, and writes the events it collects as JSON into label_json.
 */
#region Using Statements

using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using System;
using System.Web;
using System.Web.Services;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DotNetNuke;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;
using System.Web.Script.Serialization;
using System.Net.Http;
using System.Net.Http.Headers;
using CustomerPortal.Modules.CustomerPortal.Class;
using Newtonsoft.Json;
using System.Net.Mail;
using System.Linq.Expressions;
using System.Web.UI;
#endregion

namespace CustomerPortal.Modules.CustomerPortal
{
    public partial class View : CustomerPortalModuleBase, IActionable
    {
        private void showDashboardContent()
        {
            divDashboard.Style.Add("display", "block");
        }
        /// <summary>
        /// Besides hiding the section, it removes any controls added to profilePlaceHolder during
        /// this request, so none of them render while the profile is hidden.
        /// </summary>
        private void hideProfileContent()
        {
            divProfiler.Style.Add("display", "none");
            profilePlaceHolder.Controls.Clear();
        }
        private void showProfileContent()
        {
            divProfiler.Style.Add("display", "block");
        }
        private void showCalendarContent()
        {
            div_Calendar_Wrapper.Style.Add("display", "block");
        }
        private void hideCalendarContent()
        {
            div_Calendar_Wrapper.Style.Add("display", "none");
        }
        /// <summary>
        /// Each time the article section is shown, the no-data message is reset to hidden and
        /// empty, so a message from an earlier search does not carry over.
        /// </summary>
        private void showArticleContent()
        {
            id_no_data_article.Style.Add("display", "none");
            id_no_data_article.InnerHtml = string.Empty;
            div_Article_Wrapper.Style.Add("display", "block");
        }
        /// <summary>
        /// Resets the article search box and category choice to their first state, so the next time
        /// the section opens no filter is applied.
        /// </summary>
        private void hideArticleContent()
        {
            txtSearchArticle.Text = string.Empty;
            ddl_Article_Category.SelectedIndex = 0;
            div_Article_Wrapper.Style.Add("display", "none");
        }
        /// <summary>
        /// The view message is hidden and emptied both here and in hideListViewContent, so a
        /// message never survives a switch between sections.
        /// </summary>
        private void showListViewContent()
        {
            div_ListView_Wrapper.Style.Add("display", "block");
            id_span_view_message.Style.Add("display", "none");
            id_span_view_message.InnerHtml = "";
        }
        private void hideListViewContent()
        {
            txtSearchName.Text = string.Empty;
            div_ListView_Wrapper.Style.Add("display", "none");
            id_span_view_message.Style.Add("display", "none");
            id_span_view_message.InnerHtml = "";
        }
        private void showDetailViewContent()
        {
            record_View_Title.Style.Add("display", "block");
        }
        /// <summary>
        /// Hiding the detail view also hides the note section and clears both dynamic placeholders,
        /// so detail and note controls from one record do not appear with the next.
        /// </summary>
        private void hideDetailViewContent()
        {
            record_View_Title.Style.Add("display", "none");
            detailPlaceHolder.Controls.Clear();
            div_Note_Wrapper.Style.Add("display", "none");
            noteAddPlaceholder.Controls.Clear();
        }
        /// <summary>
        /// The command argument carries four parts joined by "##": page, keyword, sort field and a
        /// fourth value passed straight through. For example, "2##acme##name##v" requests page 2
        /// with keyword "acme", field "name" and "v". A keyword of "_" means no keyword, and an
        /// argument with fewer than four parts throws on indexing.
        /// </summary>
        protected void btnPage_Click(object sender, EventArgs e)
        {
            string commandArgument = (sender as Button).CommandArgument;
            commandArgument = commandArgument.Replace("##", "^");
            int ClickPageNumber = Convert.ToInt32(commandArgument.Split('^')[0]);
            string searchKeyWord = commandArgument.Split('^')[1] == "_" ? "" : commandArgument.Split('^')[1];
            string sortFieldName = commandArgument.Split('^')[2];

            // The module to list comes from Session["modulename"], not from the button, so it must
            // already be set by an earlier request.
            getListofRecords(Convert.ToString(Session["modulename"]), searchKeyWord, sortFieldName, commandArgument.Split('^')[3], ClickPageNumber, true);

        }
        /// <summary>
        /// Works like btnPage_Click, except that it first sets txtPostBackValue to "0" before
        /// reloading the list.
        /// </summary>
        protected void btnPageClick_Click(object sender, EventArgs e)
        {
            txtPostBackValue.Text = "0";
            string commandArgument = (sender as Button).CommandArgument;
            commandArgument = commandArgument.Replace("##", "^");
            int ClickPageNumber = Convert.ToInt32(commandArgument.Split('^')[0]);
            string searchKeyWord = commandArgument.Split('^')[1] == "_" ? "" : commandArgument.Split('^')[1];
            string sortFieldName = commandArgument.Split('^')[2];
            getListofRecords(Convert.ToString(Session["modulename"]), searchKeyWord, sortFieldName, commandArgument.Split('^')[3], ClickPageNumber, true);

        }
        /// <summary>
        /// Requests the page before the one in the argument, so "4##_##name##v" loads page 3. There
        /// is no lower bound here, so an argument of page 1 passes 0 on.
        /// </summary>
        protected void btnSelectLeftPage_Click(object sender, EventArgs e)
        {
            string commandArgument = (sender as Button).CommandArgument;
            commandArgument = commandArgument.Replace("##", "^");
            int ClickPageNumber = Convert.ToInt32(commandArgument.Split('^')[0]);
            string searchKeyWord = commandArgument.Split('^')[1] == "_" ? "" : commandArgument.Split('^')[1];
            string sortFieldName = commandArgument.Split('^')[2];
            getListofRecords(Convert.ToString(Session["modulename"]), searchKeyWord, sortFieldName, commandArgument.Split('^')[3], ClickPageNumber - 1, true);
        }
        /// <summary>
        /// Requests the page after the one in the argument, so "4##_##name##v" loads page 5, with
        /// no upper bound checked here.
        /// </summary>
        protected void btnSelectRightPage_Click(object sender, EventArgs e)
        {
            string commandArgument = (sender as Button).CommandArgument;
            commandArgument = commandArgument.Replace("##", "^");
            int ClickPageNumber = Convert.ToInt32(commandArgument.Split('^')[0]);
            string searchKeyWord = commandArgument.Split('^')[1] == "_" ? "" : commandArgument.Split('^')[1];
            string sortFieldName = commandArgument.Split('^')[2];
            getListofRecords(Convert.ToString(Session["modulename"]), searchKeyWord, sortFieldName, commandArgument.Split('^')[3], ClickPageNumber + 1, true);
        }
        protected void annotationDownloadCall_ServerClick1(object sender, EventArgs e)
        {
            try
            {
                testError.InnerHtml = testError.InnerHtml + "inside call";
                // The anchor's CustomData attribute holds "filename##annotationid". The file name
                // only labels the download, while the id selects the record.
                string commandArgument = (sender as HtmlAnchor).Attributes["CustomData"];
                commandArgument = commandArgument.Replace("##", "^");
                string filename = commandArgument.Split('^')[0];
                string annotationId = commandArgument.Split('^')[1];
                CRMCredential crmCred = new CRMCredential();
                crmCred.Username = objAdmin.UserName;
                crmCred.Password = objAdmin.Password;
                crmCred.Uri = objAdmin.URL;
                crmCred.Contactid = Convert.ToString(Session["ContactId"]);
                var postdata = new List<PostData>();
                postdata.Add(new PostData { Key = "annotationid", Value = annotationId });
                // The fields string pairs two comma lists split by ";": field names first, then
                // their types in the same order.
                string fields = "filename,documentbody;string,string";
                var objrequest = new RequestData()
                {
                    RoleCode = Convert.ToString(Session["RoleCode"]),
                    ModuleCode = "annotation",
                    DataRequest = "data",
                    DisplayType = "detail",
                    Credential = crmCred,
                    Fields = fields,
                    PostData = postdata
                };
                var serializer = new JavaScriptSerializer();
                var serializedResult = serializer.Serialize(objrequest);
    
                // An empty response skips the download, and the postback ends without output or
                // error.
                string Detaildata = getServiceData("savedata", serializedResult);

                if (Detaildata != String.Empty)
                {
                    // The reply is a RequestData whose ResponseData is itself a JSON string. That
                    // string is deserialized a second time into the record list.
                    RequestData detailrecord = JsonConvert.DeserializeObject<RequestData>(Detaildata);

                    var dataList = JsonConvert.DeserializeObject<List<LookUpWrapper>>(detailrecord.ResponseData);
                     if (detailrecord.issuccess)
                     {
                         // Only the first record's documentbody attribute is decoded from base64.
                         // If that attribute is missing, FirstOrDefault yields null, and the
                         // resulting exception is handled by the general catch below.
                         Byte[] bytes = Convert.FromBase64String(dataList[0].Attributes.Where(t => t.Key.Equals("documentbody")).Select(t => t.Value).FirstOrDefault());
                         // The response is cleared and marked uncacheable. Its content type is
                         // octet-stream with an attachment disposition, so the browser saves the
                         // bytes under the quoted file name instead of showing the page.
                         Response.Clear();
                         Response.Buffer = true;
                         Response.Charset = "";
                         Response.Cache.SetCacheability(HttpCacheability.NoCache);
                         Response.ContentType = "application/octet-stream";
                         Response.AppendHeader("Content-Disposition", "attachment; filename=\"" + filename + "\"");
                         Response.BinaryWrite(bytes);
                         Response.Flush();
                         // Response.End stops the request by raising ThreadAbortException.
                         Response.End();                  
                     }
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Exceptions.ProcessModuleLoadException(this, ex);
            }
        }
        /// <summary>
        /// Sets the page title and breadcrumb to Calendar and shows only the calendar section. It
        /// then fetches list data for each accessible activity module and builds calendar events
        /// from it.
        /// </summary>
        public void getCalendarData()
        {
            this.Page.Title = "Calendar";
            userVisibility(false);
            divBreadCrumb.Style.Add("display", "block");
            bdcr_submodule.Style.Add("display", "none");
            bdcr_module.Attributes.Add("class","last-breadcrumb");
            bdcr_module_link.Text = "Calendar";
            showCalendarContent();
            hideAddEditContent();
            hideDetailViewContent();
            hideListViewContent();
            hideArticleContent();
            hideDashboardContent();
            hideProfileContent();
            try
            {
               

                var serializer = new JavaScriptSerializer();

                List<Calendar_Class> events = new List<Calendar_Class>();

                // loginData.ResponseData is a JSON list of dictionaries. The loop keeps the
                // "Accessible modules" list from the last dictionary that has that key, and the ??
                // leaves an earlier match in place when a later dictionary lacks it. If no
                // dictionary has the key, the list stays empty and no events are produced.
                var loginResponse = JsonConvert.DeserializeObject<List<Dictionary<string, List<PostData>>>>(loginData.ResponseData);
                List<PostData> modules = new List<PostData>();
                foreach (Dictionary<string, List<PostData>> module in loginResponse)
                {
                    modules = module.Where(t => t.Key.Trim().Equals("Accessible modules")).Select(t => t.Value).FirstOrDefault() ?? modules;
                }
                List<string> allowedModules = new List<string> { "task", "phonecall", "appointment" };
                CRMCredential crmCred = new CRMCredential();
                crmCred.Username = objAdmin.UserName;
                crmCred.Password = objAdmin.Password;
                crmCred.Uri = objAdmin.URL;
                crmCred.Contactid = Convert.ToString(Session["ContactId"]);
                string appointmentColor = objAdmin.AppointmentColor;
                string taskColor = objAdmin.TaskColor;
                string phoneCallColor=objAdmin.PhoneCallColor;
                // A null color falls back to "#00AABB", but an empty string is kept as it is.
                appointmentColor = appointmentColor == null ? "#00AABB" : appointmentColor;
                taskColor = taskColor == null ? "#00AABB" : taskColor;
                phoneCallColor = phoneCallColor == null ? "#00AABB" : phoneCallColor;

                // Only the phone call and meeting legend swatches are styled here, while taskColor
                // is used only on the events themselves.
                span_phoneCall_color.Style.Add("background", phoneCallColor);
                span_meeting_color.Style.Add("background", appointmentColor);
                foreach (PostData module in modules)
                {

                    // Modules are requested in the order of the accessible list, and any key
                    // outside task, phonecall and appointment is skipped.
                    if (allowedModules.Contains(module.Key))
                    {

                        string fields = "activityid,subject,scheduledstart,scheduledend,actualdurationminutes;Integer,String,DateTime,DateTime,Integer";
                        var search = new Paging();
                        search.Pagesize = 10;
                        search.Pagenumber = 1;
                        var objrequest = new RequestData()
                        {
                            RoleCode = Convert.ToString(Session["RoleCode"]),
                            ModuleCode = module.Key,
                            DataRequest = "data",
                            DisplayType = "list",
                            order_type = new sorting() { Orderby = "DESC", Orderfield = "createdon" },
                            Credential = crmCred,
                            Fields = fields,
                        };
                        var serializedResult = serializer.Serialize(objrequest);

                        string responseValue = getServiceData("savedata", serializedResult);
                        
                        if (responseValue != String.Empty)
                        {
                            RequestData appRecords;
                            // This block runs again for every module that returns data. Because
                            // ddlModules is cleared first, each run rebuilds the same dropdown.
                            // hiddenPermission becomes "0" only when none of the three activity
                            // modules appears in createRightsModules.
                            if (createRightsModules != null)
                            {
                                if (!createRightsModules.Contains("appointment") && !createRightsModules.Contains("phonecall") && !createRightsModules.Contains("task"))
                                {
                                    hiddenPermission.Value = "0";
                                }
                                else
                                {
                                    hiddenPermission.Value = "1";
                                    //Dropdown
                                    ddlModules.Items.Clear();
                                    if (createRightsModules.Contains("appointment"))
                                    {
                                        ListItem listItem = new ListItem("Appointment", "appointment");

                                        ddlModules.Items.Add(listItem);


                                    }
                                    if (createRightsModules.Contains("phonecall"))
                                    {
                                        ListItem listItem = new ListItem("Phone Call", "phonecall");

                                        ddlModules.Items.Add(listItem);


                                    }
                                    if (createRightsModules.Contains("task"))
                                    {
                                        ListItem listItem = new ListItem("Task", "task");

                                        ddlModules.Items.Add(listItem);


                                    }



                                }
                            }

                            // The loop below reads records from the shared listDicAllRecords, not
                            // from appRecords, so this call must come before it for each module.
                            SetDictionaryData(fields, responseValue, true);
                            appRecords = JsonConvert.DeserializeObject<RequestData>(responseValue);
                            int totalCount = 0;
                            if (appRecords.TotalRecord != null && appRecords.TotalRecord != string.Empty)
                            {
                                totalCount = Convert.ToInt32(appRecords.TotalRecord);
                            }
                            if (listDicAllRecords != null && listDicAllRecords.Count >= 0)
                            {
                                foreach (Dictionary<string, object> record in listDicAllRecords)
                                {
                                    Calendar_Class calendarEvent = new Calendar_Class();
                                    // Each value is cast to string. A non-string value throws, and
                                    // the catch at the end then replaces the whole calendar with
                                    // an empty list.
                                    string strRecordId = (string)record.Where(t => t.Key.Equals("activityid")).Select(t => t.Value).FirstOrDefault();
                                    calendarEvent.id = strRecordId;
                                    string recordTitle = (string)record.Where(t => t.Key.Equals("subject")).Select(t => t.Value).FirstOrDefault();
                                    calendarEvent.title = recordTitle == null ? "" : recordTitle;
                                    string scheduledStart = (string)record.Where(t => t.Key.Equals("scheduledstart")).Select(t => t.Value).FirstOrDefault();
                                    // A record becomes an event only when it has both
                                    // scheduledstart and scheduledend. Records missing either are
                                    // dropped.
                                    if (scheduledStart != null)
                                    {
                                        // Convert.ToDateTime parses with the current culture,
                                        // while the output uses the invariant "yyyy-MM-dd
                                        // HH:mm:ss" pattern.
                                        DateTime startDate = Convert.ToDateTime(scheduledStart);
                                        calendarEvent.start = startDate.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                                       
                                        string scheduledEnd = (string)record.Where(t => t.Key.Equals("scheduledend")).Select(t => t.Value).FirstOrDefault();
                                        if (scheduledEnd != null)
                                        {
                                            DateTime endDate = Convert.ToDateTime(scheduledEnd);
                                            calendarEvent.end = endDate.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                                            calendarEvent.allDay = false;
                                            // The url holds "module##id", for example
                                            // "phonecall##" followed by the activity id. This is
                                            // the same two-part form that btnLink_Click splits
                                            // from assignedIDHiddenInput.
                                            calendarEvent.url = string.Format("{0}##{1}", module.Key, calendarEvent.id);
                                            if (module.Key.Equals("phonecall"))
                                            {
                                                calendarEvent.backgroundColor = phoneCallColor;
                                            }
                                            else if (module.Key.Equals("task"))
                                            {
                                                calendarEvent.backgroundColor = taskColor;
                                            }
                                            else if (module.Key.Equals("appointment"))
                                            {
                                                calendarEvent.backgroundColor = appointmentColor;
                                            }

                                            events.Add(calendarEvent);

                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // An empty response from any allowed module shows the
                            // authentication-failure panel and hides the main wrapper. The method
                            // then returns before label_json is written, so events already
                            // collected are discarded.
                            div_CRMAuthenticationFailed.Style.Add("display", "block");
                            fullwidth_wrapper.Style.Add("display", "none");
                            return;
                        }
                    }
                }
                // The events list is serialized to a JSON array and placed as the inner content of
                // label_json.
                label_json.InnerHtml = serializer.Serialize(events);
            }
            catch (Exception ex)
            {
                // On any failure label_json still receives an empty JSON array, so whatever reads
                // it finds valid JSON with no events.
                label_json.InnerHtml = "[]";
                Exceptions.ProcessModuleLoadException(this, ex);
            }

        }
  
        /// <summary>
        /// Opens the record chosen on the calendar. assignedIDHiddenInput holds "module##id", which
        /// is stored as Session["modulename"] and ViewState["editRecordID"] before fillUpRepeater
        /// runs. Those values are set before checkpermission, so they remain even when permission
        /// is refused and the detail view is not shown.
        /// </summary>
        protected void btnLink_Click(object sender, EventArgs e)
        {
            ViewState["isCalendarLoaded"] = null;
            string record = assignedIDHiddenInput.Value;
           record = record.Replace("##", "^");
           Session["modulename"] = record.Split('^')[0];
           ViewState["editRecordID"] = record.Split('^')[1];
           fillUpRepeater();
           if (!checkpermission())
           {
               return;
           }
           showDetailofRecord(record.Split('^')[0]);
        }
    }

}
