/*
 * Builds the portal's dashboard page from the login response and the admin settings. It hides the
 * other content panels and records "dashboard" in session. It then picks the modules shown as top
 * tiles and as recent-activity lists, and asks the "savedata" service for the five newest records
 * of each. The results are gathered into one list of RecentActivityData, which two loops read to
 * emit tiles and activity lists through the create* helpers, nesting elements by parent id. The
 * session values ContactId and RoleCode are read for every service request. ModuleActions gives
 * the module its single edit menu entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using CustomerPortal.Modules.CustomerPortal.Class;
using System.Web.UI.HtmlControls;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Text;
using System.Web.UI.WebControls;


namespace CustomerPortal.Modules.CustomerPortal
{
    public partial class View : CustomerPortalModuleBase, IActionable
    {
        public void loadDashboard()
        {

            // The other panels are hidden before the dashboard panel is shown, so only the
            // dashboard content stays visible; userVisibility is called with false here.
            Page.Title = "Dashboard";
            userVisibility(false);
            divBreadCrumb.Style.Add("display", "none");

            hideListViewContent();
            hideAddEditContent();
            hideDetailViewContent();
            hideCalendarContent();
            hideArticleContent();

            // Stores the current view name in session so that other code reading
            // Session["modulename"] knows the dashboard is active.
            Session["modulename"] = "dashboard";
            showDashboardContent();
            a_dashboard.Attributes.Add("class", "scp-active-menu");

            // The login response is JSON: a list of dictionaries, each mapping a section name to a
            // list of PostData entries.
            List<Dictionary<string, List<PostData>>> objPostData = JsonConvert.DeserializeObject<List<Dictionary<string, List<PostData>>>>(loginData.ResponseData);
            List<PostData> moduleCodeList = new List<PostData>();
            foreach (var dictionaryObj in objPostData)
            {
                // Each dictionary replaces moduleCodeList, so the last dictionary in the response
                // decides which entries are used; the list is then ordered by Value. It is used
                // only to look up display names by module code.
                moduleCodeList = dictionaryObj.Where(t => t.Key.Trim().Equals("Accessible modules")).Select(t => t.Value).FirstOrDefault();
                moduleCodeList = moduleCodeList.OrderBy(p => p.Value).ToList();
            }

            // Both admin settings are comma-separated module codes. Split always returns at least
            // one element, so an empty setting gives a single empty string.
            string[] topModuleCodes =
                objAdmin.TopModules.Split(',');
            string[] recentActivityCodes =
                objAdmin.RecentActivities.Split(',');

            List<string> lstTopModules = new List<string>();
            List<string> lstRecentActivity = new List<string>();
            List<RecentActivityData> lstModuleData = new List<RecentActivityData>();

            // An empty first element means the TopModules setting is blank, and the else branch
            // picks the tiles instead. For example, "" splits to [""], which fails this test,
            // while "contact,case" adds both codes unchanged, without trimming.
            if (topModuleCodes.Length > 0 && topModuleCodes[0].Trim() != "")
            {
                for (int i = 0; i < topModuleCodes.Length; i++)
                {
                    lstTopModules.Add(topModuleCodes[i]);
                }
            }
            else
            {
                // The fallback takes ListView layouts in their listed order and keeps the first
                // four that have a primary name and an accessible display name, skipping
                // "annotation".
                foreach (var module in loginData.ListOfLayoutData.Where(t => t.DisplayType == "ListView").ToList())
                {
                    string moduleDisplayName = moduleCodeList.Where(t => t.Key.Equals(module.ModuleCode)).Select(t => t.DisplayName).FirstOrDefault();
                    if (module.PrimaryName != null && module.PrimaryName != "" && moduleDisplayName != null && moduleDisplayName != "" && module.ModuleCode != "annotation" && lstTopModules.Count < 4)
                    {
                        lstTopModules.Add(module.ModuleCode);
                    }
                }
            }

            // This test is always true because Split never returns an empty array, so a blank
            // setting adds one empty code.
            if (recentActivityCodes.Length > 0)
            {
                for (int i = 0; i < recentActivityCodes.Length; i++)
                {
                    lstRecentActivity.Add(recentActivityCodes[i]);
                }
            }

            // Only ListView modules with a primary name are fetched, and each is fetched once even
            // when it is both a top module and a recent-activity module. Both render loops later
            // look up their data in lstModuleData.
            foreach (var module in loginData.ListOfLayoutData.Where(t => t.DisplayType == "ListView").ToList())
            {
                string moduleDisplayName = moduleCodeList.Where(t => t.Key.Equals(module.ModuleCode)).Select(t => t.DisplayName).FirstOrDefault();
                if (module.PrimaryName != null && module.PrimaryName != "")
                {
                    if (lstTopModules.Contains(module.ModuleCode) || lstRecentActivity.Contains(module.ModuleCode))
                    {

                        RecentActivityData objRecentActivityData = new RecentActivityData
                        {
                            moduleCode = module.ModuleCode,
                            moduleDisplayName = moduleDisplayName,
                            idList = new List<string>(),
                            recordList = new List<string>(),
                            dateList = new List<string>()
                        };
                        // Credentials come from the admin settings, and the contact id from
                        // session, so results are limited to the signed-in contact on the service
                        // side.
                        CRMCredential objCrmCredential = new CRMCredential
                        {
                            Username = objAdmin.UserName,
                            Password = objAdmin.Password,
                            Uri = objAdmin.URL,
                            Contactid = Convert.ToString(Session["ContactId"])
                        };

                        // Page 1 of size 5, sorted by createdon descending, asks for the five most
                        // recently created records.
                        Paging paging = new Paging
                        {
                            Pagesize = 5,
                            Pagenumber = 1
                        };

                        sorting srt = new sorting
                        {
                            Orderby = "DESC",
                            Orderfield = "createdon"
                        };
                        // Fields holds the field names, then the types after the semicolon; for
                        // example, a PrimaryName of "title" gives
                        // "title,createdon;String,DateTime".
                        RequestData objListRequestData = new RequestData
                        {
                            RoleCode = Convert.ToString(Session["RoleCode"]),
                            ModuleCode = module.ModuleCode,
                            DataRequest = "data",
                            DisplayType = "list",
                            Fields = string.Format("{0},createdon;String,DateTime", module.PrimaryName),
                            Credential = objCrmCredential,
                            Paging_limit = paging,
                            order_type = srt
                        };
                        System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                        string resultRequest = serializer.Serialize(objListRequestData);
                        string saveResult = getServiceData("savedata", resultRequest);
                        // When the call returns an empty string, parsing is skipped. The module is
                        // still added with empty lists and a null totalRecord, so its tile falls
                        // back to a count of 0.
                        if (saveResult != string.Empty)
                        {
                            RequestData resultObj = JsonConvert.DeserializeObject<RequestData>(saveResult);
                            // A "No data found" message is accepted along with success, so the
                            // reported total is still stored for modules that have no records.
                            if (resultObj.issuccess || (resultObj.CallDetail.message != null && resultObj.CallDetail.message.Equals("No data found")))
                            {
                                objRecentActivityData.totalRecord = resultObj.TotalRecord;
                                if (resultObj.ResponseData != null && resultObj.ResponseData != "")
                                {
                                    List<LookUpWrapper> lstLookupWrappers =
                                        JsonConvert.DeserializeObject<List<LookUpWrapper>>(resultObj.ResponseData);
                                    foreach (var singleLookupwrapper in lstLookupWrappers)
                                    {
                                        string id = singleLookupwrapper.Id;
                                        // The first attribute is read as the primary name and the
                                        // first formatted value as the date. Each record appends
                                        // to all three lists, so idList, recordList and dateList
                                        // stay aligned by index.
                                        string primaryName = singleLookupwrapper.Attributes[0].Value;
                                        string activityDate = singleLookupwrapper.FormattedValues[0].Value;
                                        objRecentActivityData.idList.Add(id);
                                        objRecentActivityData.recordList.Add(primaryName);
                                        objRecentActivityData.dateList.Add(activityDate);
                                    }
                                }
                            }
                        }
                        lstModuleData.Add(objRecentActivityData);
                    }
                }
            }

            // Tiles follow the order of lstTopModules, not the layout order. The module match
            // ignores case and spaces, and the index i in every id keeps the element ids unique.
            for (int i = 0; i < lstTopModules.Count(); i++)
            {
                RecentActivityData objRecentActivityData = lstModuleData.Where(t => t.moduleCode.ToLower().Trim().Equals(lstTopModules[i].ToLower().Trim())).FirstOrDefault();
                try
                {
                    if (objRecentActivityData != null)
                    {
                        createDiv("divEachTopModuleWrapper" + i, "col-md-6 dashboard-block", "dbTopModulesPlaceholder");
                        createDiv("divDashboardState" + i, "dashboard-stat blue scp-" + lstTopModules[i] + " scp-default-background",
                              "divEachTopModuleWrapper" + i);

                        createDiv("divVisual" + i, "visual", "divDashboardState" + i);
                        createHTMLItalic("i_visual" + i, "fa " + lstTopModules[i] + " dashicon side-icon-wrapper", "", "divVisual" + i);

                        createDiv("divDetails" + i, "details", "divDashboardState" + i);

                        createDiv("divModuleNumber" + i, "number", "divDetails" + i);
                        // Shows the service's total when present; otherwise it shows how many
                        // records were fetched, which is at most five.
                        createSpan("span_rcdCount_" + lstTopModules[i], "",
                            (objRecentActivityData.totalRecord ?? Convert.ToString(objRecentActivityData.recordList.Count())), "divModuleNumber" + i);

                        createDiv("divModuleDesc" + i, "desc", "divDetails" + i);
                        createSpan("span_modulename_" + lstTopModules[i], "", objRecentActivityData.moduleDisplayName, "divModuleDesc" + i);

                        // The control id joins "dbTopModule", "ViewAll" and the module code with
                        // "###" separators.
                        createLinkButtonDashboard("dbTopModule" + "###" + "ViewAll" + "###" + lstTopModules[i], "more", "View More", "divDashboardState" + i, "dbTopModulesPlaceholder");
                    }
                }
                catch (Exception ex)
                {
                    Exceptions.ProcessModuleLoadException(this, ex);
                }
            }

            // The container is created once, before the loop, because every recent-activity block
            // is nested inside div_RecentActivity.
            createDiv("div_RecentActivity", "scp_recent_activities", "dbRecentActivityPlaceholder");
            for (int i = 0; i < lstRecentActivity.Count(); i++)
            {
                RecentActivityData objRecentActivityData = lstModuleData.Where(t => t.moduleCode.ToLower().Trim().Equals(lstRecentActivity[i].ToLower().Trim())).FirstOrDefault();
                try
                {
                    // Each pass overwrites TextBox1.Text, so after the loop it holds only the last
                    // module's code and record count, or the error text from the catch.
                    TextBox1.Text = "i = " + lstRecentActivity[i]  + " objRecentActivityData= " + (objRecentActivityData == null ? "null" : Convert.ToString(objRecentActivityData.recordList.Count())) + " ";
                }
                catch (Exception ex)
                {
                    TextBox1.Text = "Error " + lstRecentActivity[i] + ": " + ex.Message + ex.InnerException + ex.StackTrace;
                }
                // Modules with no fetched data or no display name are skipped, since the heading
                // and element ids are built from the lower-cased display name.
                if (objRecentActivityData != null && objRecentActivityData.moduleDisplayName != null)
                {
                    createDiv("divRecentActivityModuleWrapper" + i, "recent-activity", "div_RecentActivity");
                    createDiv("divActivityTab" + i, "activity-tab", "divRecentActivityModuleWrapper" + i);
                    createHeading("heading_Recent_" + objRecentActivityData.moduleDisplayName.ToLower(), "scp-" + objRecentActivityData.moduleCode.ToLower() + 
                        " " + objRecentActivityData.moduleCode.ToLower() + " side-icon-wrapper  activity-tab-heading",
                        "RECENT " + objRecentActivityData.moduleDisplayName.ToLower(), "divActivityTab" + i, "h5");

                      
                    // One row per fetched record: a div holding a span that receives the record
                    // link, followed by a date span.
                    for (int j = 0; j < objRecentActivityData.recordList.Count; j++)
                    {
                        createDiv("div" + objRecentActivityData.moduleDisplayName.ToLower() + "record" + j,
                            "scp-recent-data", "divActivityTab" + i);
                        createSpan("span_" + objRecentActivityData.moduleDisplayName.ToLower() + "link" + j, "desc", "",
                            "div" + objRecentActivityData.moduleDisplayName.ToLower() + "record" + j);

                        // A null name becomes an empty link text so that Length can be checked.
                        string recentLinkText = objRecentActivityData.recordList[j] != null
                            ? objRecentActivityData.recordList[j]
                            : "";
                        // Long names are cut to 100 characters plus "...", so a 150-character name
                        // is shown as 103 characters.
                        if (recentLinkText.Length > 100)
                        {
                            recentLinkText = recentLinkText.Substring(0, 100);
                            recentLinkText = recentLinkText + "...";
                        }
                        // The link id carries "recentlink", the configured module code and the
                        // record id, separated by "###".
                        createLinkButtonDashboard("recentlink" + "###" + lstRecentActivity[i] + "###" +
                                                  objRecentActivityData.idList[j],
                        "", recentLinkText, "span_" + objRecentActivityData.moduleDisplayName.ToLower() + "link" + j,
                        "dbTopModulesPlaceholder");

                        createSpan("span_" + objRecentActivityData.moduleDisplayName.ToLower() + "Date" + j, "scp-activity-date",
                            objRecentActivityData.dateList[j], "div" + objRecentActivityData.moduleDisplayName.ToLower() + "record" + j);
                    }

                    // "View All" appears only when at least one record was fetched. Otherwise a
                    // single "No Records" row is added, with its ids suffixed by the module index
                    // i instead of a record index.
                    if (objRecentActivityData.recordList.Count > 0)
                    {
                        createDiv("divRecentViewAll" + i, "scp-recent-data scp-view-notification scp-" + objRecentActivityData.moduleCode.ToLower() + "-font",
                            "divActivityTab" + i);
                        createLinkButtonDashboard("recentViewAllLink" + "###" + lstRecentActivity[i],
                            "", "View All " + objRecentActivityData.moduleDisplayName, "divRecentViewAll" + i,
                            "dbTopModulesPlaceholder");
                    }
                    else
                    {
                        createDiv("div" + objRecentActivityData.moduleDisplayName.ToLower() + "record" + i,
                            "scp-recent-data", "divActivityTab" + i);
                        createSpan("span_" + objRecentActivityData.moduleDisplayName.ToLower() + "link" + i,
                            "desc", "No Records", "div" + objRecentActivityData.moduleDisplayName.ToLower() + "record" + i);
                    }
                }
            }
        }

        /// <summary>
        /// Provides the module's action menu, with one "EditModule" entry that uses the localized
        /// text from LocalResourceFile, links to EditUrl() and requires Edit access.
        /// </summary>
        public ModuleActionCollection ModuleActions
        {
            get
            {
                var actions = new ModuleActionCollection();
                actions.Add(GetNextActionID(), Localization.GetString("EditModule", LocalResourceFile), "", "", "",
                    EditUrl(), false, SecurityAccessLevel.Edit, true, false);

                return actions;
            }
        }
    }
}
