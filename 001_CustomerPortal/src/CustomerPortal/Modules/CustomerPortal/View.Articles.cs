/*
 * Shows the knowledge-base article view of the portal module. It calls the CRM service through
 * getServiceData twice: once to fill the category dropdown, and once to fetch one page of
 * articles. The articles are bound to an accordion repeater, and a numbered pager is built under
 * them. Pager controls carry a "page##search" argument, which the click handlers split before
 * calling getArticleData again; "_" stands for an empty search. State shared across calls is
 * loginData (navigation and layout), objAdmin (credentials and page size), Session values and the
 * category dropdown, whose selection filters the results. The file also reads the CP_Role and
 * CP_Admin tables and handles list search and new calendar events.
 */
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.Expressions;
using System.Web.UI.HtmlControls;
using CustomerPortal.Modules.CustomerPortal.Class;
using System.Web.Script.Serialization;
using System.Web.Security.AntiXss;
using Newtonsoft.Json;
using System.Resources;

namespace CustomerPortal.Modules.CustomerPortal
{
    public partial class View : global::CustomerPortal.Modules.CustomerPortal.CustomerPortalModuleBase, IActionable
    {
        /// <summary>
        /// Loads and renders one page of articles for a keyword and the selected category. It then
        /// rebuilds the pager for that result. Any exception inside is passed to the module's
        /// exception handler, so callers never see it.
        /// </summary>
        public void getArticleData(string searchKeyWord, int pageNumber)
        {
            try
            {
                Page.Title = "Article";
                // Switches the page to the article view by hiding every other section and showing
                // only the article section. The breadcrumb is reduced to a single "Articles"
                // entry.
                userVisibility(false);
                divBreadCrumb.Style.Add("display", "block");
                bdcr_submodule.Style.Add("display", "none");
                bdcr_module.Attributes.Add("class", "last-breadcrumb");
                bdcr_module_link.Text = "Articles";
                hideListViewContent();
                hideAddEditContent();
                hideDetailViewContent();
                hideCalendarContent();
                hideDashboardContent();
                showArticleContent();
                JavaScriptSerializer jsSerializer = new JavaScriptSerializer();
                List<KBArticle> listOfArticle = new List<KBArticle>();
                // loginData.ResponseData is read as a list of dictionaries, each mapping a label
                // to a list of PostData entries.
                List<Dictionary<string, List<PostData>>> objNavigationMenuData = JsonConvert.DeserializeObject<List<Dictionary<string, List<PostData>>>>(loginData.ResponseData);
                List<PostData> listOfNavigation = new List<PostData>();
                // The loop overwrites listOfNavigation on every pass, so only the last
                // dictionary's "Accessible modules" list is kept. If that dictionary lacks the
                // key, the result is null.
                foreach (var dictionary in objNavigationMenuData)
                {
                    listOfNavigation = dictionary.Where(t => t.Key.Trim().Equals("Accessible modules")).Select(t => t.Value).FirstOrDefault();
                }
                // Both service requests below share these credentials, built from the admin
                // settings and the session's ContactId. A missing ContactId becomes an empty
                // string through Convert.ToString.
                CRMCredential credentials = new CRMCredential { Username = objAdmin.UserName, Password = objAdmin.Password, Uri = objAdmin.URL, Contactid = Convert.ToString(Session["ContactId"]) };
                // The category lookup is fetched only while the dropdown holds at most one item,
                // so it is loaded once and then persists across postbacks. Index 0 is treated
                // below as "no category filter".
                if (ddl_Article_Category.Items.Count <= 1)
                {
                    RequestData reqdata = new RequestData();
                    reqdata.RoleCode = "default";
                    reqdata.ModuleCode = "kbarticle";
                    reqdata.DataRequest = "data";
                    reqdata.DisplayType = "list-lookup";
                    reqdata.Credential = credentials;
                    reqdata.Fields = "subject";
                    List<PostData> listOfSubject = new List<PostData>();
                    string jsonApi = jsSerializer.Serialize(reqdata);
                    string jsonResponse = getServiceData("savedata", jsonApi);
                    // An empty response leaves listOfSubject empty, and the dropdown is simply not
                    // filled.
                    if (jsonResponse != string.Empty)
                    {
                        listOfSubject = JsonConvert.DeserializeObject<List<PostData>>(JsonConvert.DeserializeObject<RequestData>(jsonResponse).ResponseData);
                    }
                    if (listOfSubject != null && listOfSubject.Count > 0)
                    {
                        // The entry whose key, before its first comma, is "subject" holds the
                        // lookup rows as a JSON string. "No data found" is treated the same as no
                        // data.
                        string responseFields = listOfSubject.Where(t => t.Key.Split(',')[0].Equals("subject")).Select(t => t.Value).FirstOrDefault();
                        if (responseFields != null && responseFields != string.Empty && !responseFields.Equals("No data found"))
                        {
                            List<LookUpWrapper> lookUpValues = JsonConvert.DeserializeObject<List<LookUpWrapper>>(responseFields);
                            string key = "";
                            string val = "";
                            // The attributes are consumed in pairs: the first becomes the option
                            // value and the second the option text. For example, attributes [id7,
                            // "Billing"] add an option with Text "Billing" and Value id7. The
                            // counter is not reset between records, so pairing follows the flat
                            // sequence of attributes across all records.
                            int attributeIndex = 0;
                            foreach (var data in lookUpValues)
                            {
                                foreach (Attributes attr in data.Attributes)
                                {
                                    if (attributeIndex == 0)
                                    {
                                        key = attr.Value;
                                        attributeIndex = attributeIndex + 1;
                                    }
                                    else if (attributeIndex == 1)
                                    {
                                        val = attr.Value;
                                        attributeIndex = attributeIndex + 1;
                                    }
                                    if (attributeIndex == 2)
                                    {
                                        ListItem item = new ListItem();
                                        item.Text = val;
                                        item.Value = key;
                                        // The OptionGroup attribute holds the record's logical
                                        // name in title case, for example "subject" becomes
                                        // "Subject".
                                        item.Attributes.Add("OptionGroup", CultureInfo.CurrentCulture.TextInfo.ToTitleCase(data.LogicalName));
                                        ddl_Article_Category.Items.Add(item);
                                        attributeIndex = 0;
                                    }
                                }
                            }
                        }
                    }
                }
                // The module code for the list request comes from the navigation entry keyed
                // "kbarticle". If there is no such entry, reading devData.Key throws, and the
                // catch at the end handles it.
                PostData devData = listOfNavigation.Where(t => t.Key.Equals("kbarticle")).FirstOrDefault();
                // The ListView layout for kbarticle supplies both the fields to request and,
                // below, the field the keyword is searched in.
                string lstfields = loginData.ListOfLayoutData.Where(t => t.DisplayType == "ListView" && t.ModuleCode == "kbarticle").Select(t => t.Fields).FirstOrDefault();
                int totalRecords = 0;
                string pagesize = objAdmin.RecordsPerPage;
                // An empty or zero RecordsPerPage falls back to 5 per page. A non-numeric value
                // throws in Convert.ToInt32 and ends up in the catch.
                int pgSize = (pagesize == null || pagesize == string.Empty) ? 0 : Convert.ToInt32(pagesize);
                pgSize = pgSize == 0 ? 5 : pgSize;
                Paging pagClass = new Paging { Pagesize = pgSize, Pagenumber = pageNumber };
                RequestData reqdatas = new RequestData();
                reqdatas.RoleCode = Convert.ToString(Session["RoleCode"]);
                reqdatas.ModuleCode = devData.Key;
                reqdatas.DataRequest = "data";
                reqdatas.DisplayType = "list";
                reqdatas.Paging_limit = pagClass;
                // Articles are requested newest first by creation date.
                reqdatas.order_type = new sorting { Orderby = "DESC", Orderfield = "createdon" };
                reqdatas.search = new searching { search_key = searchKeyWord, search_field = loginData.ListOfLayoutData.Where(t => t.DisplayType == "ListView" && t.ModuleCode == "kbarticle").Select(t => t.PrimaryName).FirstOrDefault() };
                // With the first dropdown item selected, no category filter is sent; otherwise the
                // selected subject id filters on subjectid.
                reqdatas.othersearch = new othersearching { othersearch_key = ddl_Article_Category.SelectedIndex == 0 ? "" : ddl_Article_Category.SelectedValue, othersearch_field = "subjectid" };
                reqdatas.Credential = credentials;
                reqdatas.Fields = lstfields;
                string strJSON = jsSerializer.Serialize(reqdatas);
                string respJSON = getServiceData("savedata", strJSON);
                if (respJSON != string.Empty)
                {
                    // An empty keyword is replaced by "_" so that every pager argument
                    // "page##keyword" keeps a second segment. The page handlers turn "_" back into
                    // an empty search.
                    searchKeyWord = (searchKeyWord == null || searchKeyWord == string.Empty) ? "_" : searchKeyWord;
                    // This runs before listDicAllRecords is read by the records loop below.
                    SetDictionaryData(lstfields, respJSON, true);
                    RequestData reqData = JsonConvert.DeserializeObject<RequestData>(respJSON);
                    // A missing or empty TotalRecord leaves the count at 0, which shows "No
                    // Record(s) Found." and produces no pager pages.
                    if (reqData.TotalRecord != null && reqData.TotalRecord != string.Empty)
                    {
                        totalRecords = Convert.ToInt32(reqData.TotalRecord);
                    }
                    if (totalRecords == 0)
                    {
                        id_no_data_article.Style.Add("display", "block");
                        id_no_data_article.InnerHtml = "No Record(s) Found.";
                    }
                    else
                    {
                        id_no_data_article.Style.Add("display", "none");
                        id_no_data_article.InnerHtml = string.Empty;
                    }
                    if (listDicAllRecords != null || listDicAllRecords.Count >= 0)
                    {
                        foreach (var record in listDicAllRecords)
                        {
                            KBArticle article = new KBArticle();
                            string title = (string)record.Where(t => t.Key.Equals("title")).Select(t => t.Value).FirstOrDefault();
                            // Records without a title are skipped entirely.
                            if (title != null && title != string.Empty)
                            {
                                article.ArticleTitle = title;
                                string date = (string)record.Where(t => t.Key.Equals("createdon")).Select(t => t.Value).FirstOrDefault();
                                // A missing createdon falls back to the current time. The display
                                // format joins the date and time formats with a space, for example
                                // "dd/MM/yyyy" and "HH:mm" give "dd/MM/yyyy HH:mm".
                                DateTime tDate = (date == null || date == "") ? DateTime.Now : Convert.ToDateTime(date);
          
                                date = tDate.ToString(string.Format("{0} {1}", loginData.DateFormat, loginData.TimeFormat));
                                article.ArticleCreatedDate = date;
                                string content = (string)record.Where(t => t.Key.Equals("content")).Select(t => t.Value).FirstOrDefault();
                                content = content == null ? "" : content;
                                // Removes the exact tag <base target="_blank"> from the article
                                // HTML before it is rendered in the page.
                                content = content.Replace("<base target=\"_blank\">", "");
                                article.ArticleContent = content;
                                string cat = (string)record.Where(t => t.Key.Equals("subjectid")).Select(t => t.Value).FirstOrDefault();
                                cat = cat == null ? "" : cat;
                                string ddlVal = "";
                                // The record's subjectid value is compared with the option texts,
                                // not the option values. A match yields "Billing -", and no match
                                // yields "Uncategorized - ".
                                foreach (ListItem li in ddl_Article_Category.Items)
                                {
                                    if (li.Text == cat)
                                    {
                                        ddlVal = li.Text;
                                        break;
                                    }
                                }
                                ddlVal = ddlVal == string.Empty ? "Uncategorized - " : string.Format("{0} -", ddlVal);
                                article.ArticleCategory = ddlVal;
                                listOfArticle.Add(article);
                            }
                        }
                        rptAccordian.DataSource = listOfArticle;
                        rptAccordian.DataBind();
                    }
                }
                else
                {
                    // An empty service response is shown as a CRM authentication failure: the
                    // whole wrapper is hidden and the method returns before the pager is rebuilt.
                    div_CRMAuthenticationFailed.Style.Add("display", "block");
                    fullwidth_wrapper.Style.Add("display", "none");
                    return;
                }
                PopulateArticlePager(totalRecords, pageNumber, searchKeyWord);
            }
            catch (Exception ex)
            {
                Exceptions.ProcessModuleLoadException(this, ex);
            }
        }
        protected void search_article_ServerClick(object sender, EventArgs e)
        {
            // A new search always starts at page 1 with the typed keyword and the current
            // category.
            getArticleData(txtSearchArticle.Text, 1);
        }
        protected void clear_article_ServerClick(object sender, EventArgs e)
        {
            // Resets both filters so that the reload at page 1 shows every article.
            txtSearchArticle.Text = "";
            ddl_Article_Category.SelectedIndex = 0;
            getArticleData("", 1);
        }
        /// <summary>
        /// Builds the numbered page list and the previous and next buttons. Each control carries a
        /// "page##keyword" argument for the click handlers.
        /// </summary>
        private void PopulateArticlePager(int recordCount, int currentPage, string searchKeyWord)
        {
            // Repeats the default page size rule from getArticleData, so the page count matches
            // the size actually requested.
            int pgsize = string.IsNullOrEmpty(objAdmin.RecordsPerPage) ? 0 : Convert.ToInt32(objAdmin.RecordsPerPage);
            pgsize = pgsize == 0 ? 5 : pgsize;
            // The page count is rounded up: for example, 12 records at 5 per page give 3 pages.
            int pageCount = (int)Math.Ceiling((double)((decimal)recordCount / Convert.ToDecimal(pgsize)));
            List<ListItem> pages = new List<ListItem>();
            // With one page or none, the repeater is bound to an empty list, so no numbers are
            // shown.
            if (pageCount > 1)
            {
                for (int i = 1; i <= pageCount; i++)
                {
                    // The third ListItem argument is Enabled, so the current page's item is
                    // disabled and every other page is enabled.
                    pages.Add(new ListItem(i.ToString(), string.Format("{0}##{1}", i.ToString(), searchKeyWord), (i != currentPage)));
                }
            }
            rptArticlePager.DataSource = pages;
            rptArticlePager.DataBind();
            // The previous and next buttons are located inside the pager repeater after it is
            // bound, so they are looked up again on every call.
            System.Web.UI.WebControls.Button lbtnSelectLeftPage = (System.Web.UI.WebControls.Button)global::CustomerPortal.Modules.CustomerPortal.Class.FindControlInRepeater.FindControl(rptArticlePager, "btnSelectLeftArticlePage");
            if (pageCount > 1 && currentPage != 1)
            {
                lbtnSelectLeftPage.Enabled = true;
                lbtnSelectLeftPage.Style["display"] = "block";
                // The argument holds the current page, not the target page; the left handler
                // subtracts 1. For example, on page 2 the argument is "2##_" and a click loads
                // page 1.
                lbtnSelectLeftPage.CommandArgument = string.Format("{0}##{1}", currentPage, searchKeyWord);
            }
            else
            {
                lbtnSelectLeftPage.Enabled = false;
                lbtnSelectLeftPage.Style["display"] = "none";
            }
            System.Web.UI.WebControls.Button lbtnSelectRightPage = (System.Web.UI.WebControls.Button)global::CustomerPortal.Modules.CustomerPortal.Class.FindControlInRepeater.FindControl(rptArticlePager, "btnSelectRightArticlePage");
            // Next is shown only when there are several pages and the current one is not the last.
            // On page 3 of 3 it is hidden.
            if (pageCount > 1 && currentPage != pageCount)
            {
                lbtnSelectRightPage.Enabled = true;
                lbtnSelectRightPage.Style["display"] = "block";
                // The handler adds 1 to this current page number, so "2##term" loads page 3 with
                // keyword "term".
                lbtnSelectRightPage.CommandArgument = string.Format("{0}##{1}", currentPage, searchKeyWord);
            }
            else
            {
                lbtnSelectRightPage.Enabled = false;
                lbtnSelectRightPage.Style["display"] = "none";
            }
        }
        protected void btnSelectRightArticlePage_Click(object sender, EventArgs e)
        {
            string commandArgs = ((Button)sender).CommandArgument;
            // Replaces "##" with "^" so that a single-character Split separates the page number
            // from the keyword. Index 0 is the page and index 1 is the keyword, where "_" means
            // empty.
            commandArgs = commandArgs.Replace("##", "^");
            int pageNumber = Convert.ToInt32(commandArgs.Split('^')[0]);
            string search = (commandArgs.Split('^')[1] == "_") ? "" : commandArgs.Split('^')[1];
            getArticleData(search, pageNumber + 1);
        }
        protected void btnSelectLeftArticlePage_Click(object sender, EventArgs e)
        {
            string commandArgs = ((Button)sender).CommandArgument;
            commandArgs = commandArgs.Replace("##", "^");
            int pageNumber = Convert.ToInt32(commandArgs.Split('^')[0]);
            string search = (commandArgs.Split('^')[1] == "_") ? "" : commandArgs.Split('^')[1];
            getArticleData(search, pageNumber - 1);
        }
        /// <summary>
        /// Expects a CommandArgument in the same "page##keyword" form as the pager item values, and
        /// loads that page directly.
        /// </summary>
        protected void lnkArticlePageChange_Click(object sender, EventArgs e)
        {
            string commandArgs = ((LinkButton)sender).CommandArgument;
            commandArgs = commandArgs.Replace("##", "^");
            int pageNumber = Convert.ToInt32(commandArgs.Split('^')[0]);
            string search = (commandArgs.Split('^')[1] == "_") ? "" : commandArgs.Split('^')[1];
            getArticleData(search, pageNumber);
        }
        /// <summary>
        /// Reads every CP_Role row from the site database, mapping DBNull to 0 or an empty string.
        /// If an exception occurs, the rows read so far are returned, possibly none, and the
        /// connection is closed on both paths.
        /// </summary>
        private List<CP_Role> getRolesList()
        {
            SqlConnection cnHDCustomer = new SqlConnection(DotNetNuke.Common.Utilities.Config.GetConnectionString());
            List<CP_Role> lstRole = new List<CP_Role>();
            try
            {
                cnHDCustomer.Open();
                string query = "Select * from CP_Role";
                SqlCommand cmd = new SqlCommand(query, cnHDCustomer);
                using (SqlDataReader oReader = cmd.ExecuteReader())
                {
                    while (oReader.Read())
                    {
                        CP_Role objRole = new CP_Role();
                        objRole.CP_RoleID = oReader["CP_RoleID"] is DBNull ? 0 : Convert.ToInt32(oReader["CP_RoleID"]);
                        objRole.RoleCode = oReader["RoleCode"] is DBNull ? "" : Convert.ToString(oReader["RoleCode"]);
                        objRole.LoginJSON = oReader["LoginJSON"] is DBNull ? "" : Convert.ToString(oReader["LoginJSON"]);
                        lstRole.Add(objRole);
                    }
                }
                cnHDCustomer.Close();
                return lstRole;
            }
            catch (Exception ex)
            {
                cnHDCustomer.Close();
                return lstRole;
            }
        }
        /// <summary>
        /// Reads every CP_Admin row, including the CRM connection settings, page size, logo and
        /// avatar bytes, colours and feature flags. DBNull becomes "", null bytes or false. If an
        /// exception occurs, it returns the rows read so far.
        /// </summary>
        internal List<CP_Admin> getAdminData()
        {
            SqlConnection cnHDCustomer = new SqlConnection(DotNetNuke.Common.Utilities.Config.GetConnectionString());
            List<CP_Admin> lstAdmin = new List<CP_Admin>();
            try
            {
                cnHDCustomer.Open();
                string query = "Select * from CP_Admin";
                SqlCommand cmd = new SqlCommand(query, cnHDCustomer);
                using (SqlDataReader oReader = cmd.ExecuteReader())
                {
                    while (oReader.Read())
                    {
                        CP_Admin obj = new CP_Admin();
                        obj.CP_AdminID = oReader["CP_AdminID"] is DBNull ? 0 : Convert.ToInt32(oReader["CP_AdminID"]);
                        obj.PortalName = oReader["PortalName"] is DBNull ? "" : Convert.ToString(oReader["PortalName"]);
                        obj.URL = oReader["URL"] is DBNull ? "" : Convert.ToString(oReader["URL"]);
                        obj.UserName = oReader["UserName"] is DBNull ? "" : Convert.ToString(oReader["UserName"]);
                        obj.Password = oReader["Password"] is DBNull ? "" : Convert.ToString(oReader["Password"]);
                        obj.ServiceURL = oReader["ServiceURL"] is DBNull ? "" : Convert.ToString(oReader["ServiceURL"]);
                        obj.RecordsPerPage = oReader["RecordsPerPage"] is DBNull ? "" : Convert.ToString(oReader["RecordsPerPage"]);
                        obj.PortalLogo = oReader["PortalLogo"] is DBNull ? "" : Convert.ToString(oReader["PortalLogo"]);
                        // A binary column cannot go through Convert.ToString, so the logo is kept
                        // as a byte array, or null when the column is empty.
                        if (oReader["PortalLogoData"] is DBNull)
                        {
                            obj.PortalLogoData = null;
                        }
                        else
                        {
                            obj.PortalLogoData = (byte[])oReader["PortalLogoData"];
                        }
                        obj.PortalUserAvatar = oReader["PortalUserAvatar"] is DBNull ? "" : Convert.ToString(oReader["PortalUserAvatar"]);
                        if (oReader["PortalUserAvatarData"] is DBNull)
                        {
                            obj.PortalUserAvatarData = null;
                        }
                        else
                        {
                            obj.PortalUserAvatarData = (byte[])oReader["PortalUserAvatarData"];
                        }
                        obj.RecentActivities = oReader["RecentActivities"] is DBNull ? "" : Convert.ToString(oReader["RecentActivities"]);
                        obj.TopModules = oReader["TopModules"] is DBNull ? "" : Convert.ToString(oReader["TopModules"]);
                        obj.AppointmentColor = oReader["AppointmentColor"] is DBNull ? "" : Convert.ToString(oReader["AppointmentColor"]);
                        obj.PhoneCallColor = oReader["PhoneCallColor"] is DBNull ? "" : Convert.ToString(oReader["PhoneCallColor"]);
                        obj.TaskColor = oReader["TaskColor"] is DBNull ? "" : Convert.ToString(oReader["TaskColor"]);
                        obj.IsThemeColorEnable = oReader["IsThemeColorEnable"] is DBNull ? false : Convert.ToBoolean(oReader["IsThemeColorEnable"]);
                        obj.IsCalendarEnable = oReader["IsCalendarEnable"] is DBNull ? false : Convert.ToBoolean(oReader["IsCalendarEnable"]);
                        obj.ThemeColor = oReader["ThemeColor"] is DBNull ? "" : Convert.ToString(oReader["ThemeColor"]);
                        obj.PortalTemplate = oReader["PortalTemplate"] is DBNull ? "" : Convert.ToString(oReader["PortalTemplate"]);
                        obj.IsSuccess = oReader["IsSuccess"] is DBNull ? false : Convert.ToBoolean(oReader["IsSuccess"]);
                        lstAdmin.Add(obj);
                    }
                }
                cnHDCustomer.Close();
                return lstAdmin;
            }
            catch (Exception ex)
            {
                cnHDCustomer.Close();
                return lstAdmin;
            }
        }
        protected void linkSearchList_Click(object sender, EventArgs e)
        {
            startLoading();
            // A list search runs only when the main repeater has rows, or when ViewState marks a
            // search as already running. The second case lets a search that returned nothing be
            // refined.
            if (rptMainTable.Items.Count > 0 || (this.ViewState["isSearchRunning"] != null && Convert.ToBoolean(this.ViewState["isSearchRunning"])))
            {
                string searchKey = txtSearchName.Text.Trim();
                string name = Convert.ToString(Session["modulename"]);
                // The module to search comes from Session["modulename"]. Without it the click does
                // nothing beyond the startLoading call above.
                if (name != null && name != string.Empty)
                {
                    // In standalone mode the sub-module flag is cleared and the repeater is
                    // refilled before the records are fetched.
                    if (isStandAlone)
                    {
                        Session["isAddSubModule"] = false;
                        fillUpRepeater();
                    }
                    // The search always reloads page 1, sorted by createdon in descending order.
                    getListofRecords(name, searchKey, "createdon", "desc", 1, true);
                }
            }
        }
        protected void search_article_Click(object sender, EventArgs e)
        {
            // Does the same as search_article_ServerClick: a keyword search from page 1.
            getArticleData(txtSearchArticle.Text, 1);
        }
        protected void addNewEvent_Click(object sender, EventArgs e)
        {
            // Nothing happens until a date has been chosen in the calendar.
            if (select_date_module.Value != "")
            {
                // The ViewState flag and date record that the next add/edit form was opened from
                // the calendar, along with the date it was opened for.
                this.ViewState["CalendarCreateCall"] = true;
                this.ViewState["CalendarCreateDate"] = select_date_module.Value;
                string moduleVal = "";
                // A value in the hidden module field takes precedence over the dropdown selection.
                if (hiddenDropDownModules.Value == null || hiddenDropDownModules.Value == "")
                {
                    moduleVal = ddlModules.SelectedValue;
                }
                else
                {
                    moduleVal = hiddenDropDownModules.Value;
                }
                // The chosen module is stored in Session before addEditRecord runs, so later
                // postbacks still know which module the form belongs to.
                Session["modulename"] = moduleVal;
                addEditRecord(moduleVal);
            }
        }
    }
}
