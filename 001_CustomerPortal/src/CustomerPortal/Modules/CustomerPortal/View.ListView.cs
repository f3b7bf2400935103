/*
 * List-view logic for the module's View control, which pages, searches and displays CRM records
 * and opens add and profile screens. PopulatePager packs page number, search term, sort field and
 * sort direction into a "##"-separated CommandArgument on each pager button, and Page_Changed
 * unpacks it to reload that page through getListofRecords. rptMainTable_ItemDataBound fills each
 * header and row from the shared listHeadersWithClass and listDicAllRecords. Most handlers read
 * the current module from Session["modulename"]. checkpermission posts the module code,
 * credentials and a record id as JSON to a "checkpermission" service and reloads the list when
 * access is refused.
 */
using CustomerPortal.Modules.CustomerPortal.Class;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Security;
using DotNetNuke.Security.Membership;
using DotNetNuke.Security.Roles;
using DotNetNuke.Security.Roles.Internal;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Web.Script.Serialization;

namespace CustomerPortal.Modules.CustomerPortal
{
    public partial class View : CustomerPortalModuleBase, IActionable
    {
        private void PopulatePager(int recordCount, int currentPage, string searchKeyWord, string sortFieldName, string sortType)
        {
            try
            {
                int recordsPerPage = Convert.ToInt32(objAdmin.RecordsPerPage);
                // A zero RecordsPerPage setting falls back to 5 records per page.
                recordsPerPage = (recordsPerPage == 0 ? 5 : recordsPerPage);
                // Any null argument ends the method before binding, so the pager keeps whatever it
                // last showed.
                if (searchKeyWord == null || sortFieldName == null || sortType == null)
                    return;
                // Only an empty sort field is left to replace here, since null was already
                // returned on; "_" keeps a placeholder in that segment of the packed argument.
                sortFieldName = (sortFieldName == null || sortFieldName == string.Empty ? "_" : sortFieldName);
                double pageCount = (double)((decimal)recordCount / Convert.ToDecimal(recordsPerPage));
                // Partial pages round up: 12 records at 5 per page gives 2.4, so 3 pages.
                int totalPageCount = (int)Math.Ceiling(pageCount);
                List<ListItem> pages = new List<ListItem>();
                // With one page or none the list stays empty and the repeater renders no page
                // links.
                if (totalPageCount > 1)
                {
                    for (int i = 1; i <= totalPageCount; i++)
                    {
                        // The third ListItem argument is Enabled, so the current page's link is
                        // disabled; page 2 of a "abc" search sorted by createdon desc carries
                        // "2##abc##createdon##desc".
                        pages.Add(new ListItem(i.ToString(), string.Format("{0}##{1}##{2}##{3}", i.ToString(), searchKeyWord, sortFieldName, sortType), (i == currentPage ? false : true)));
                    }
                }
                rptPager.DataSource = pages;
                rptPager.DataBind();
                // The arrow buttons are looked up only after DataBind, inside the freshly bound
                // repeater.
                Button btnLeftPagerNavigationSelect = (Button)FindControlInRepeater.FindControl(rptPager, "btnSelectLeftPage");
                if (totalPageCount > 1 && currentPage != 1)
                {
                    btnLeftPagerNavigationSelect.Enabled = true;
                    btnLeftPagerNavigationSelect.Style["display"] = "inline-block";
                    // The argument carries the current page number, not the previous one.
                    btnLeftPagerNavigationSelect.CommandArgument = string.Format("{0}##{1}##{2}##{3}", currentPage, searchKeyWord, sortFieldName, sortType);
                }
                else
                {
                    btnLeftPagerNavigationSelect.Enabled = false;
                    btnLeftPagerNavigationSelect.Style["display"] = "none";
                }

                Button btnRightPagerNavigationSelect = (Button)FindControlInRepeater.FindControl(rptPager, "btnSelectRightPage");
                // The right arrow is hidden on the last page and when there is only one page.
                if (totalPageCount > 1 && currentPage != totalPageCount)
                {
                    btnRightPagerNavigationSelect.Enabled = true;
                    btnRightPagerNavigationSelect.Style["display"] = "inline-block";
                    btnRightPagerNavigationSelect.CommandArgument = string.Format("{0}##{1}##{2}##{3}", currentPage, searchKeyWord, sortFieldName, sortType);
                }
                else
                {
                    btnRightPagerNavigationSelect.Enabled = false;
                    btnRightPagerNavigationSelect.Style["display"] = "none";
                }
            }
            catch (Exception ex)
            {
                // Failures are reported through the platform's module-load exception handling
                // instead of propagating.
                Exceptions.ProcessModuleLoadException(this, ex);
            }

        }

        protected void Page_Changed(Object sender, EventArgs e)
        {
            string arg = (sender as LinkButton).CommandArgument;
            // "##" becomes "^" so a single-character Split can cut the four fields; the decoding
            // assumes no field itself contains "^" or "##".
            arg = arg.Replace("##", "^");
            int pageIndex = Convert.ToInt32(arg.Split('^')[0]);
            // The "_" placeholder is turned back into an empty search term.
            string searchKeyWord = (arg.Split('^')[1] == "_" ? "" : arg.Split('^')[1]);
            string sortFieldName = arg.Split('^')[2];
            string sortType = arg.Split('^')[3];
            getListofRecords(Convert.ToString(Session["modulename"]), searchKeyWord, sortFieldName, sortType, pageIndex, true);
        }

        protected void rptMainTable_ItemDataBound(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.Header)
            {
                //Headers loop
                Repeater rptHeader = e.Item.FindControl("rptHeader") as Repeater;
                // Each header item binds its inner repeater to the shared header list.
                rptHeader.DataSource = listHeadersWithClass;
                rptHeader.DataBind();
            }
            if (e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                List<TableDataDetails> dataFromQuery = new List<TableDataDetails>();

                Dictionary<string, object> rowDataList = new Dictionary<string, object>();
                // The row's record is the first dictionary holding any value equal to the
                // RecordID; if none matches, the empty dictionary stays and every cell shows "-".
                foreach (Dictionary<string, object> itemRecord in listDicAllRecords)
                {
                    if (itemRecord.Values.Contains((e.Item.DataItem as TableActionDetails).RecordID))
                    {
                        rowDataList = itemRecord;
                        break;
                    }
                }

                foreach (var item in listHeadersWithClass)
                {
                    // Action columns produce no data cell, so cells line up with the non-action
                    // headers only.
                    if (!(item.GridHeaderClass.Equals("action-th")))
                    {
                        // The value is matched by a key equal to the header name; a missing key or
                        // a null value both become "-".
                        object data = rowDataList.Where(t => t.Key.Equals(item.GridHeaderName)).Select(t => t.Value).FirstOrDefault();
                        data = (data == null ? "-" : data);
                        dataFromQuery.Add(new TableDataDetails
                        {
                            FieldValue = Convert.ToString(data)
                        });
                    }
                }

                Repeater rptIndividualRow = e.Item.FindControl("rptListData") as Repeater;
                rptIndividualRow.DataSource = dataFromQuery;
                rptIndividualRow.DataBind();
            }
        }

        protected void linkClearSearch_ServerClick(object sender, EventArgs e)
        {
            // Clearing the flag and the text box, then reloading page 1 by createdon descending,
            // restores the unfiltered list.
            ViewState["isSearchRunning"] = null;
            txtSearchName.Text = string.Empty;
            string moduleName = Convert.ToString(Session["modulename"]);
            if (moduleName != null && moduleName != string.Empty)
            {
                getListofRecords(moduleName, "", "createdon", "desc", 1, true);
            }
        }

        protected void linkSearchList_ServerClick(object sender, EventArgs e)
        {
            string searchKeyWord = string.Empty;
            // A search runs only when rows are shown or a search is already active, so a search
            // that returned nothing can still be refined.
            if (rptMainTable.Items.Count > 0 || ViewState["isSearchRunning"] != null)
            {
                searchKeyWord = txtSearchName.Text.Trim();
                string moduleName = Convert.ToString(Session["modulename"]);

                if (moduleName != null && moduleName != string.Empty)
                {
                    // In stand-alone mode the sub-module flag is set to false and the repeater
                    // refilled before the list loads.
                    if (isStandAlone)
                    {
                        Session["isAddSubModule"] = false;
                        fillUpRepeater();
                    }
                    getListofRecords(moduleName, searchKeyWord, "createdon", "desc", 1, true);
                }
            }

        }



        protected void linkListViewAddButton_ServerClick(object sender, EventArgs e)
        {
            addEditRecord(Convert.ToString(Session["modulename"]));
        }

        protected void addEditRecord(string moduleName)
        {
            // The layout is switched and the placeholder emptied before loadAddPage adds the form
            // controls, so no old list controls remain.
            txtPostBackValue.Text = "0";
            ViewState["isEditCall"] = null;
            ViewState["Layout"] = "AddEditLayout";
            mainPlaceHolder.Controls.Clear();
            if (isStandAlone)
            {
                Session["isAddSubModule"] = true;
                fillUpRepeater();
            }
            loadAddPage(moduleName, true);
            // The title is "Edit Record" for adds as well.
            this.Page.Title = "Edit Record";
        }



        protected void linkStandAloneUser_ServerClick(object sender, EventArgs e)
        {
            txtPostBackValue.Text = "0";
            // The profile screen is always the "contact" module's layout and record.
            loadProfileLayout("contact");
            getProfileRecord("contact", false);
        }



        bool checkpermission()
        {
            string modulename = Convert.ToString(Session["modulename"]);

            CRMCredential crmCredential = new CRMCredential();
            crmCredential.Username = objAdmin.UserName;
            crmCredential.Password = objAdmin.Password;
            crmCredential.Uri = objAdmin.URL;
            crmCredential.Contactid = Convert.ToString(Session["ContactId"]);

            List<PostData> postdata = new List<PostData>();
            // For contacts the record checked is the signed-in contact from the session; other
            // modules check the record id stored in ViewState["editRecordID"].
            if (modulename == "contact")
            {
                postdata.Add(new PostData() { Key = "id", Value = Convert.ToString(Session["ContactId"]) });
            }
            else
            {
                postdata.Add(new PostData() { Key = "id", Value = Convert.ToString(ViewState["editRecordID"]) });
            }

            RequestData request = new RequestData();
            request.ModuleCode = modulename;
            request.PostData = postdata;
            request.Credential = crmCredential;

            JavaScriptSerializer serializer = new JavaScriptSerializer();
            string requestJson = serializer.Serialize(request);
            string responseString = getServiceData("checkpermission", requestJson);
            // An empty service response counts as permitted.
            if (responseString != string.Empty)
            {
                RequestData responseData = JsonConvert.DeserializeObject<RequestData>(responseString);
                // Access is refused only when issuccess is false and the message contains
                // "permission" in any case; other failures still return true.
                if (responseData != null && (responseData.issuccess == false) && (responseData.CallDetail.message.ToLower().Contains("permission")))
                {
                    ViewState["SecurityError"] = responseData.CallDetail.message;
                    // The message is kept in ViewState and the list reloaded at page 1,
                    // unsearched, by createdon descending, with the final flag false.
                    getListofRecords(modulename, "", "createdon", "desc", 1, false);
                    return false;
                }
            }
            return true;
        }
    }
}
