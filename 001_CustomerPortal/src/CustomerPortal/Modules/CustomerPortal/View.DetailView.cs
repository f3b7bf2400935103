/*
 * Builds the read-only detail page for one record of the module named by moduleCode. It hides
 * every other section, then reads the module's detail layout and its dropdown options from
 * loginData. From that layout it creates a label and an empty value span for each field in nested
 * panels under detailPlaceHolder, and then calls getRecord. If the layout is marked master-detail,
 * it also posts a second request for the related line items and builds a table with totals. For
 * incident records with annotation access, it loads the notes into rptNoteList. Session ContactId
 * and RoleCode, ViewState editRecordID and the objAdmin credentials feed every service request.
 */
using CustomerPortal.Modules.CustomerPortal.Class;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Membership;
using DotNetNuke.Services.Mail;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using DotNetNuke.Security.Permissions;
using System.Data.SqlClient;
using DotNetNuke.Entities.Modules.Actions; 
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;
using System.Net.Mail;


namespace CustomerPortal.Modules.CustomerPortal
{
    public partial class View : CustomerPortalModuleBase, DotNetNuke.Entities.Modules.IActionable
    {
        #region Detail View
        /// <summary>
        /// Errors thrown outside the inner rendering try are not rethrown; their message goes into
        /// testError. stopLoading runs from the finally block on every path, including the early
        /// return after an empty service response.
        /// </summary>
        private void showDetailofRecord(String moduleCode)
        {
            try
            {
                Page.Title = "Detail Record";
                // Hides the user section and every other page section so that only the detail
                // content shows; this runs before any data is read, so a later failure still
                // leaves the page in detail mode.
                userVisibility(false);
                startLoading();
                // Hides any add-note message left over from an earlier postback each time a record
                // is opened.
                span_addNote_message.Style.Add("display", "none");
                showDetailViewContent();
                hideAddEditContent();
                hideListViewContent();
                hideCalendarContent();
                hideArticleContent();
                hideDashboardContent();
                hideProfileContent();
                // Stays false unless the accessible-modules data lists an annotation entry; later
                // it decides, together with moduleCode, whether the notes section is built.
                Boolean hasAnnotation = false;

                // Takes the first DetailView layout for this module. When none exists or it is
                // empty, the whole block below is skipped, and that includes the notes section.
                var panelLayout = (from t in loginData.ListOfLayoutData
                                   where t.DisplayType == "DetailView" && t.ModuleCode == moduleCode
                                   select t.Layout).FirstOrDefault();

                // ResponseData is parsed as a list of dictionaries, each mapping a section name to
                // a list of PostData key/value entries.
                var dataValue = JsonConvert.DeserializeObject<List<Dictionary<string, List<PostData>>>>(loginData.ResponseData);

                string submoduleName = string.Empty;
                string moduleLabel = string.Empty;

                // Each dictionary overwrites moduleLabel, hasAnnotation and submoduleName, so the
                // values from the last dictionary in the list are the ones used. Every dictionary
                // needs an "Accessible modules" entry, because a null listVal makes the queries
                // below throw into the outer catch.
                foreach (var dict in dataValue)
                {
                    var listVal = (from t in dict
                                   where t.Key.Trim().Equals("Accessible modules")
                                   select t.Value).FirstOrDefault();
                    // The entry whose Key equals moduleCode supplies both the header label (its
                    // Value) and the breadcrumb text (its DisplayName).
                    moduleLabel = (from t in listVal
                                     where t.Key.Equals(moduleCode)
                                     select t.Value).FirstOrDefault();
                    // Matches the key after trimming and lower-casing, so " Annotation" also
                    // counts.
                    hasAnnotation = (from t in listVal
                                     where t.Key.Trim().ToLower().Equals("annotation")
                                     select t).Any();
                    submoduleName = (from t in listVal
                                     where t.Key.Equals(moduleCode)
                                     select t.DisplayName).FirstOrDefault();

                }

                divBreadCrumb.Style.Add("display", "block");
                bdcr_submodule.Style.Add("display", "inline-block");
                // Falls back to the raw module code when the entry has no display name, or when no
                // entry matches.
                bdcr_module_link.Text = submoduleName == null ? moduleCode : submoduleName;
                bdcr_module_link.CommandArgument = moduleCode;
                bdcr_submodule.InnerHtml = "View";
                bdcr_module.Attributes.Add("class", "");
                // A null or empty layout string skips both the detail rendering and the notes
                // section; only the breadcrumb set above remains.
                if (panelLayout != null && panelLayout != string.Empty)
                {
                    try
                    {
                        header_Record_View.InnerHtml = moduleLabel;
                        // CSS classes are built from the module code; for example, "incident"
                        // yields "fa incident side-icon-wrapper scp-incident-font
                        // scp-default-font".
                        header_Record_View.Attributes["Class"] = "fa " + moduleCode + " side-icon-wrapper scp-" + moduleCode + "-font scp-default-font";
                        link_record_View_List.Attributes["Class"] = "scp-" + moduleCode + " scp-dtl-viewbtn scp-default-background";
                        linkEdit_Record_View.Attributes["Class"] = "scp-" + moduleCode + " scp-dtl-editbtn scp-default-background";
                        linkDelete_Record_View.Attributes["Class"] = "deletebtn scp-" + moduleCode + " scp-dtl-deletebtn scp-default-background";
                        record_View_Title.Attributes["Class"] = "scp-form-title  scp-" + moduleCode + "-font  scp-default-font";
                        // Edit is shown only when moduleCode is in createRightsModules; a null or
                        // empty list hides the button.
                        if (createRightsModules != null && createRightsModules.Count > 0 && createRightsModules.Contains(moduleCode))
                        {
                            linkEdit_Record_View.Style.Add("display", "inline-block");

                        }
                        else
                        {
                            linkEdit_Record_View.Style.Add("display", "none");
                        }

                        // Delete follows the same rule against deleteRightsModules.
                        if (deleteRightsModules != null && deleteRightsModules.Count > 0 && deleteRightsModules.Contains(moduleCode))
                        {
                            linkDelete_Record_View.Style.Add("display", "inline-block");

                        }
                        else
                        {
                            linkDelete_Record_View.Style.Add("display", "none");
                        }

                        // OptionsList is read from the same DetailView layout entry as
                        // panelLayout.
                        var optionsList = (from t in loginData.ListOfLayoutData
                                           where t.DisplayType == "DetailView" && t.ModuleCode == moduleCode
                                           select t.OptionsList).FirstOrDefault();
                        // Expected shape: a list of objects that map a field name to an object
                        // whose values each map one option name to an int.
                        var rtnList = JsonConvert.DeserializeObject<List<Dictionary<string, Dictionary<string, Dictionary<string, int>>>>>(optionsList);

                        // listOfOptions is a field and is rebuilt on every call. For example,
                        // [{"status":{"a":{"Active":1},"b":{"Closed":2}}}] yields one DropOptions
                        // with fieldName "status" and the options Active→1 and Closed→2.
                        listOfOptions = new List<DropOptions>();
                        foreach (var entry in rtnList)
                        {
                            foreach (var obj in entry.Values)
                            {
                                DropOptions dopObj = new DropOptions();
                                // Uses the first key of the entry as the field name for every
                                // value in that entry, so an entry with several keys repeats the
                                // first name.
                                dopObj.fieldName = (from t in entry
                                                    select t.Key).FirstOrDefault();
                                dopObj.fieldOptions = new Dictionary<string, int>();

                                foreach (var item in obj.Values)
                                {
                                    // Only the first name/value pair of each inner object is kept.
                                    var optionName = (from t in item
                                                      select t.Key).FirstOrDefault();
                                    var optionValue = (from t in item
                                                       select t.Value).FirstOrDefault();
                                    // A repeated option name within one field makes Dictionary.Add
                                    // throw, which ends the rendering at the catch that follows
                                    // the master-detail block.
                                    dopObj.fieldOptions.Add(optionName, optionValue);
                                }
                                listOfOptions.Add(dopObj);
                            }
                        }
                        // panels is keyed by panel name. Each PanelList has a heading
                        // (lable_value) and rows, where each row is a list of field cells.
                        var panelWrapper = JsonConvert.DeserializeObject<PanelWrapper>(panelLayout);
                        // The wrapper goes into detailPlaceHolder. Each later createDiv and
                        // createSpan call passes the id of an element created earlier as its last
                        // argument, so the order of these calls matters.
                        this.createDiv("div_Details_Wrapper", "scp-form scp-form-2-col", "detailPlaceHolder");
                        foreach (KeyValuePair<string, PanelList> panels in panelWrapper.panels)
                        {
                            // Panel ids come from the panel key, for example
                            // "div_Detail_Panel_general", and later fields and titles are attached
                            // by that id.
                            this.createDiv("div_Detail_Panel_" + panels.Key, "panel " + panels.Key + " scp-dtl-panel", "div_Details_Wrapper");
                            this.createDiv("div_Detail_ColTitle_" + panels.Key, "scp-col-12 panel-title", "div_Detail_Panel_" + panels.Key);
                            this.createSpan("span_Detail_ColTitle_" + panels.Key, "panel_name", panels.Value.lable_value, "div_Detail_ColTitle_" + panels.Key);
                            foreach (var panelRows in panels.Value.rows)
                            {
                                foreach (var panelrow in panelRows)
                                {
                                    // A failure on one field is swallowed so the remaining fields
                                    // and panels still render.
                                    try
                                    {
                                        // Null cells and cells without a type are treated as
                                        // layout gaps and get no div.
                                        if (panelrow == null || panelrow.type == null)
                                            continue;

                                        // Element ids come only from the field name, so each
                                        // field's label and span ids are "label_Detail_Col_" or
                                        // "span_Detail_Col_" plus that name.
                                        this.createDiv("div_Detail_Col_" + panelrow.name, "scp-col-6  panel-left-label", "div_Detail_Panel_" + panels.Key);
                                        // A null label is rendered as is; any other label gets a
                                        // trailing colon, for example "Subject:".
                                        if (panelrow.label_value == null)
                                        {
                                            this.createHTMLLabel("label_Detail_Col_" + panelrow.name, "", panelrow.label_value, "div_Detail_Col_" + panelrow.name);
                                        }
                                        else
                                        {
                                            this.createHTMLLabel("label_Detail_Col_" + panelrow.name, "", panelrow.label_value + ":", "div_Detail_Col_" + panelrow.name);
                                        }
                                        ((System.Web.UI.HtmlControls.HtmlGenericControl)(this.detailPlaceHolder.FindControl("label_Detail_Col_" + panelrow.name))).Attributes.Add("style", "font-weight:bold");
                                        // The value span is created empty; this method never sets
                                        // its text.
                                        this.createSpan("span_Detail_Col_" + panelrow.name, "data-view", "", "div_Detail_Col_" + panelrow.name);
                                    }
                                    catch (Exception ex)
                                    {
                                    }
                                }

                            }
                        }

                        // Runs only after every panel, label and span has been added.
                        getRecord(moduleCode, true);

                        //detail view master-detail section
                        if (loginData.ListOfLayoutData.Where(t => t.DisplayType == "DetailView" && t.ModuleCode == moduleCode && t.HaveMasterDetail).Any())
                        { 
                            // The line-items table is built up in memory and is attached to the
                            // page only after all its rows and totals exist.
                            Table tableRef = new Table();
                            tableRef.ID = "table_reference";
                            tableRef.CssClass = "display scp-table scp-table-striped scp-table-bordered scp-table-hover";
                            tableRef.CellSpacing = 0;
                            tableRef.Width = Unit.Percentage(100);

                            // RefLayout, ReferenceEntity and RefFields come from the first
                            // DetailView layout entry for this module that has HaveMasterDetail
                            // set.
                            var refPanel = JsonConvert.DeserializeObject<PanelWrapper>(loginData.ListOfLayoutData.Where(t => t.DisplayType == "DetailView" && t.ModuleCode == moduleCode && t.HaveMasterDetail).Select(t => t.RefLayout).FirstOrDefault());

                            // Declared outside the panel loop, so only the first column of the
                            // first reference panel's first row is replaced by the "Product"
                            // header.
                            int count = 1;
                            foreach (KeyValuePair<string, PanelList> panels in refPanel.panels)
                            {
                                string moduleName = loginData.ListOfLayoutData.Where(t => t.DisplayType == "DetailView" && t.ModuleCode == moduleCode && t.HaveMasterDetail).Select(t => t.ReferenceEntity).FirstOrDefault();
                                // The request is authenticated with the admin connection settings
                                // and the contact id of the signed-in session.
                                CRMCredential credential = new CRMCredential();
                                credential.Username = objAdmin.UserName;
                                credential.Password = objAdmin.Password;
                                credential.Uri = objAdmin.URL;
                                credential.Contactid = Convert.ToString(Session["ContactId"]);

                                List<PostData> postData = new List<PostData>();
                                // The parent record id is read from ViewState editRecordID. A
                                // missing value becomes an empty string through Convert.ToString.
                                postData.Add(new PostData
                                {
                                    Key = "id",
                                    Value = Convert.ToString(ViewState["editRecordID"])
                                });
                                RequestData requestData = new RequestData();
                                requestData.RoleCode = Convert.ToString(Session["RoleCode"]);
                                requestData.ModuleCode = moduleName;
                                // Asks for data in detail form for the reference entity, not for
                                // moduleCode itself.
                                requestData.DataRequest = "data";
                                requestData.DisplayType = "detail";
                                requestData.PostData = postData;
                                requestData.Credential = credential;
                                string fieldsList = loginData.ListOfLayoutData.Where(t => t.DisplayType == "DetailView" && t.ModuleCode == moduleCode && t.HaveMasterDetail).Select(t => t.RefFields).FirstOrDefault();
                                requestData.Fields = fieldsList;

                                // RefFields has the form "names;types", for example
                                // "productid,productdescription,quantity;lookup,string,decimal". A
                                // string without ';', or with fewer types than names, throws here
                                // or in the loop below.
                                string[] arrFieldName = fieldsList.Split(new char[] { ';' })[0].Split(new char[] { ',' });
                                string[] arrFieldDataType = fieldsList.Split(new char[] { ';' })[1].Split(new char[] { ',' });

                                Dictionary<String, object> dicFieldValues = new Dictionary<string, object>();
                                for (int j = 0; j < arrFieldName.Length; j++)
                                {
                                    dicFieldValues.Add(arrFieldName[j], arrFieldDataType[j]);
                                }


                                JavaScriptSerializer serializer = new JavaScriptSerializer();
                                String savedata = serializer.Serialize(requestData);
                                // The payload is posted to the "savedata" action. An empty reply
                                // goes to the else branch below, which shows the
                                // authentication-failure panel.
                                string response = getServiceData("savedata", savedata);

                                if (response != string.Empty)
                                {
                                    RequestData responseData = JsonConvert.DeserializeObject<RequestData>(response);
                                    // "No data found" ends the panel loop before the line-items
                                    // panel is created, so the table is never attached.
                                    if (responseData.CallDetail.message.Trim().Equals("No data found"))
                                    {
                                        break;
                                    }
                                    // The line-items panel and its table container sit in the same
                                    // wrapper as the detail panels, after them.
                                    this.createDiv("div_Detail_Panel_line_items", "panel line_items scp-dtl-panel", "div_Details_Wrapper");
                                    this.createDiv("div_Detail_ColTitle_line_items", "scp-col-12 panel-title", "div_Detail_Panel_line_items");
                                    this.createSpan("span_Detail_ColTitle_line_items", "panel_name", "Line Items", "div_Detail_ColTitle_line_items");
                                    this.createDiv("div_Detail_Panel_line_items_table", "tbl-responsive", "div_Detail_Panel_line_items");

                                    // One header row collects the headings of every layout row.
                                    TableHeaderRow trow = new TableHeaderRow();
                                    trow.CssClass = "row main-col";

                                    var panelRows = panels.Value.rows;

                                    TableHeaderCell headerCell;
           

                                    // Trace for rows [[product, description],[quantity, price]]:
                                    // the first cell becomes "Product" and the rest of that row is
                                    // skipped by the break. The second row then adds the quantity
                                    // and price labels, so the header reads Product | quantity |
                                    // price.
                                    foreach (var panelRow in panelRows)
                                    {
                                        foreach (var panelCol in panelRow)
                                        {
                                            if (count == 1)
                                            {
                                                headerCell = new TableHeaderCell();
                                                headerCell.Text = "Product";
                                                trow.Cells.Add(headerCell);
                                                count++;
                                                break;
                                            }

                                            headerCell = new TableHeaderCell();
                                            headerCell.Text = panelCol.label_value;
                                            trow.Cells.Add(headerCell);

                                        }
                                        count++;
                                        tableRef.Rows.Add(trow);
                                    }
                                    {
                                        // The currency symbol is taken from the first currency
                                        // record's "currencysymbol" attribute and is empty when
                                        // there are no records or that attribute is absent.
                                        List<LookUpWrapper> listOfData = JsonConvert.DeserializeObject<List<LookUpWrapper>>(responseData.Currency);

                                        string currencyCode = string.Empty;
                                        if (listOfData.Count > 0)
                                        {
                                            currencyCode = (from t in listOfData[0].Attributes
                                                            where t.Key.Equals("currencysymbol")
                                                            select t.Value).FirstOrDefault();

                                            currencyCode = currencyCode == null ? "" : currencyCode;
                                        }

                                        // The loop below reads listDicAllRecords, so this call
                                        // must run first on the same response and field list.
                                        SetDictionaryData(fieldsList, response, false);
                                        //bind
                                        TableRow tr;
                                        TableCell tc;
                                        double totalLineSubTotal = 0;
                                        {
                                            double totalLineDisc = 0;
                                            {
                                                double totalLineTax = 0;
                                                {
                                                    double totalLineGR = 0;

                                                    foreach (var temp in listDicAllRecords)
                                                    {
                                                        tr = new TableRow();
                                                        tc = new TableCell();
                                                        // The first cell shows the first listed field, or
                                                        // the second one when the first is empty; both
                                                        // values are HTML-encoded before display.
                                                        tc.Text = HttpUtility.HtmlEncode((from t in temp
                                                                   where t.Key.Equals(arrFieldName[0])
                                                                   select t.Value).FirstOrDefault());
                                                        if (tc.Text == null || tc.Text == string.Empty)
                                                        {
                                                            tc.Text = HttpUtility.HtmlEncode((from t in temp
                                                                       where t.Key.Equals(arrFieldName[1])
                                                                       select t.Value).FirstOrDefault());
                                                        }

                                                        tr.Cells.Add(tc);

                                                        // Columns start at index 2 because names 0 and 1
                                                        // both feed the first cell; a missing value shows as
                                                        // "-".
                                                        for (var i = 2; i < arrFieldName.Length; i++)
                                                        {
                                                            tc = new TableCell();
                                                            string cellText = (from t in temp
                                                                               where t.Key.Equals(arrFieldName[i])
                                                                               select t.Value).FirstOrDefault();
                                                            if (cellText == null)
                                                            {
                                                                cellText = "-";
                                                            }
                                                            tc.Text = HttpUtility.HtmlEncode(cellText);
                                                            tr.Cells.Add(tc);

                                                        }

                                                        tableRef.Rows.Add(tr);

                                                        // Totals always read extendedamount,
                                                        // manualdiscountamount and tax, whether or not those
                                                        // names are in the field list.
                                                        string lSubTotal = (from t in temp
                                                                         where t.Key.Equals("extendedamount")
                                                                         select t.Value).FirstOrDefault();

                                                        string lDiscount = (from t in temp
                                                                         where t.Key.Equals("manualdiscountamount")
                                                                         select t.Value).FirstOrDefault();

                                                        string lTax = (from t in temp
                                                                    where t.Key.Equals("tax")
                                                                    select t.Value).FirstOrDefault();

                                                        // Missing or empty amounts count as "0", so a line
                                                        // without a tax adds nothing to the tax total.
                                                        lSubTotal = lSubTotal == null || lSubTotal == "" ? "0" : lSubTotal;
                                                        lDiscount = lDiscount == null || lDiscount == "" ? "0" : lDiscount;
                                                        lTax = lTax == null || lTax == "" ? "0" : lTax;

                                                        if (!string.IsNullOrEmpty(currencyCode))
                                                        {
                                                            lSubTotal = lSubTotal.Replace(currencyCode, "");
                                                            lDiscount = lDiscount.Replace(currencyCode, "");
                                                            lTax = lTax.Replace(currencyCode, "");
                                                        }

                                                        totalLineSubTotal = totalLineSubTotal + Convert.ToDouble(lSubTotal);
                                                        totalLineTax = totalLineTax + Convert.ToDouble(lTax);
                                                        totalLineDisc = totalLineDisc + Convert.ToDouble(lDiscount);

                                                    }
                                                    // Trace: extended amounts summing to 100, discount
                                                    // 10 and tax 5 give a subtotal of 100 + 10 − 5 =
                                                    // 105, then a grand total of 105 − 10 + 5 = 100.
                                                    totalLineSubTotal = totalLineSubTotal + totalLineDisc - totalLineTax;
                                                    totalLineGR = totalLineSubTotal - totalLineDisc + totalLineTax;

                                                    tr = new TableRow();
                                                    tc = new TableCell();
                                                    tc.CssClass = "scp-price-right";
                                                    // Each summary row is one cell spanning a fixed
                                                    // seven columns, whatever the number of columns in
                                                    // the field list.
                                                    tc.ColumnSpan = 7;
                                                    // N2 formats with two decimals and the culture's
                                                    // group separator; for example, 1234.5 shows as
                                                    // 1,234.50 under en-US. The symbol is encoded, but
                                                    // the bold label markup is not.
                                                    tc.Text = string.Format("<b>Subtotal : </b>{0}{1:N2}", HttpUtility.HtmlEncode(currencyCode), totalLineSubTotal);
                                                    tr.Cells.Add(tc);
                                                    tableRef.Rows.Add(tr);

                                                    tr = new TableRow();
                                                    tc = new TableCell();
                                                    tc.CssClass = "scp-price-right";
                                                    tc.ColumnSpan = 7;
                                                    tc.Text = string.Format("<b>Discount : </b>{0}{1:N2}", HttpUtility.HtmlEncode(currencyCode), totalLineDisc);
                                                    tr.Cells.Add(tc);
                                                    tableRef.Rows.Add(tr);

                                                    tr = new TableRow();
                                                    tc = new TableCell();
                                                    tc.ColumnSpan = 7;
                                                    tc.CssClass = "scp-price-right";
                                                    tc.Text = string.Format("<b>Tax : </b>{0}{1:N2}", HttpUtility.HtmlEncode(currencyCode), totalLineTax);
                                                    tr.Cells.Add(tc);
                                                    tableRef.Rows.Add(tr);
                                                    tr = new TableRow();
                                                    tc = new TableCell();
                                                    tc.ColumnSpan = 7;
                                                    tc.CssClass = "scp-price-right";
                                                    tc.Text = string.Format("<b>Grand Total : </b>{0}{1:N2}", HttpUtility.HtmlEncode(currencyCode), totalLineGR);
                                                    tr.Cells.Add(tc);
                                                    tableRef.Rows.Add(tr);
                                                    ((System.Web.UI.HtmlControls.HtmlGenericControl)(this.detailPlaceHolder.FindControl("div_Detail_Panel_line_items_table"))).Controls.Add(tableRef);
                                                }
                                            }
                                        }
                                           
                                    }
                                }
                                else
                                {
                                    // An empty service reply shows the authentication-failure
                                    // panel and hides the main wrapper, then returns. The notes
                                    // section is skipped, and stopLoading still runs from finally.
                                    div_CRMAuthenticationFailed.Style.Add("display", "block");
                                    fullwidth_wrapper.Style.Add("display", "none");
                                    return;
                                }
                                


                            }
                        }
                    }

                    catch (Exception ex) { Exceptions.ProcessModuleLoadException(this, ex); }

                    // This runs after the rendering catch, so notes load even when the detail or
                    // line-items rendering failed. Both operands of & are bool, so both are
                    // evaluated.
                    if (moduleCode == "incident" & hasAnnotation)
                    {
                        div_Note_Wrapper.Style.Add("display", "block");

                        CRMCredential credential = new CRMCredential();
                        credential.Username = objAdmin.UserName;
                        credential.Password = objAdmin.Password;
                        credential.Uri = objAdmin.URL;
                        credential.Contactid = Convert.ToString(Session["ContactId"]);

                        List<PostData> postData = new List<PostData>();
                        postData.Add(new PostData
                        {
                            Key = "id",
                            Value = Convert.ToString(ViewState["editRecordID"])
                        });
                        // A fixed field list in the same "names;types" form that RefFields uses,
                        // asking for the note subject, text, file name, id and document body.
                        string fieldsList = "subject,notetext,filename,annotationid,documentbody;string,memo,string,string,string";
                        RequestData requestData = new RequestData();
                        requestData.RoleCode = Convert.ToString(Session["RoleCode"]);
                        requestData.ModuleCode = "annotation";
                        requestData.DataRequest = "data";
                        requestData.DisplayType = "detail";
                        requestData.Credential = credential;
                        requestData.Fields = fieldsList;
                        // The notes are looked up with the same ViewState record id as the line
                        // items.
                        requestData.PostData = postData;

                        JavaScriptSerializer serializer = new JavaScriptSerializer();
                        string savedata = serializer.Serialize(requestData);
                        string response = getServiceData("savedata", savedata);

                        List<TableNoteDetails> listData = new List<TableNoteDetails>();

                        if (response != string.Empty)
                        {
                            RequestData responseData = JsonConvert.DeserializeObject<RequestData>(response);
                            if (!responseData.CallDetail.message.Trim().Equals("No data found"))
                            {
                                var editValue = JsonConvert.DeserializeObject<List<EditValueFields>>(responseData.ResponseData);

                                // maxCount is the number of notes returned. It lets the loop
                                // recognise the last note, which is the only one given the "last"
                                // list class.
                                int maxCount = (editValue).Count;
                                int tempCount = 0;
                                int classcount = 0;

                                foreach (var v in editValue)
                                {
                                    string subject = (from t in v.Attributes
                                                   where t.Key.Equals("subject")
                                                   select Convert.ToString(t.Value)).FirstOrDefault();

                                    string notetext = (from t in v.Attributes
                                                    where t.Key.Equals("notetext")
                                                    select Convert.ToString(t.Value)).FirstOrDefault();

                                    string filename = (from t in v.Attributes
                                                    where t.Key.Equals("filename")
                                                    select Convert.ToString(t.Value)).FirstOrDefault();

                                    string id = (from t in v.Attributes
                                              where t.Key.Equals("annotationid")
                                              select Convert.ToString(t.Value)).FirstOrDefault();

                                    string documentbody = (from t in v.Attributes
                                                        where t.Key.Equals("documentbody")
                                                        select Convert.ToString(t.Value)).FirstOrDefault();


                                    // Missing attributes become empty strings, so the length check
                                    // and the download test below never see null.
                                    subject = subject == null ? "" : subject;
                                    notetext = notetext == null ? "" : notetext;
                                    filename = filename == null ? "" : filename;
                                    id = id == null ? "" : id;
                                    documentbody = documentbody == null ? "" : documentbody;

                                    tempCount++;
                                    classcount++;
                                    // The two branches differ only in NoteLiClass, which is "last"
                                    // for the final note and empty for the others.
                                    if (maxCount == tempCount)
                                    {

                                        TableNoteDetails ta = new TableNoteDetails();

                                        // Combines file name and id with "##"; for example,
                                        // "report.pdf" and "abc" give "report.pdf##abc", and a
                                        // note without a file gives "##abc".
                                        ta.NoteAnnotationID = string.Format("{0}##{1}", filename, id);
                                        ta.NoteLiClass = "last";
                                        ta.NoteName = subject;
                                        ta.NoteDescriptionLong = notetext;
                                        // classcount starts at 1 and rises with each note, so the
                                        // first note gets "description note1" and "noteviewmore1"
                                        // and each note has its own classes.
                                        ta.NoteDescriptionClass = "description note" + classcount;
                                        ta.NoteDescriptionLongClass = "description notelong" + classcount;
                                        ta.NoteViewMoreClass = "noteviewmore" + classcount;
                                        ta.NoteViewLessClass = "noteviewless" + classcount;
                                        // Text longer than 100 characters is cut to its first 100
                                        // plus "..." and shows the view-more link; the full text
                                        // stays in NoteDescriptionLong.
                                        if (notetext.Length > 100)
                                        {
                                            ta.NoteDescription = notetext.Substring(0, 100) + "...";
                                            ta.NoteViewMoreVisible = "display:inline-block;";
                                        }
                                        else
                                        {
                                            ta.NoteDescription = notetext;
                                            ta.NoteViewMoreVisible = "display:none;";
                                        }
                                        // The download link appears only when both a file name and
                                        // a document body are present.
                                        ta.NoteDownloadStyle = (filename == string.Empty) || (documentbody == string.Empty) ? "display:none;" : "display:block;";
                                        listData.Add(ta);
                                    }

                                    else
                                    {

                                        TableNoteDetails ta = new TableNoteDetails();


                                        ta.NoteAnnotationID = string.Format("{0}##{1}", filename, id); 
                                        ta.NoteLiClass = "";
                                        ta.NoteName = subject;
                                        ta.NoteDescriptionLong = notetext;
                                        ta.NoteDescriptionClass = "description note" + classcount;
                                        ta.NoteDescriptionLongClass = "description notelong" + classcount;
                                        ta.NoteViewMoreClass = "noteviewmore" + classcount;
                                        ta.NoteViewLessClass = "noteviewless" + classcount;
                                        if (notetext.Length > 100)
                                        {
                                            ta.NoteDescription = notetext.Substring(0, 100) + "...";
                                            ta.NoteViewMoreVisible = "display:inline-block;";
                                        }
                                        else
                                        {
                                            ta.NoteDescription = notetext;
                                            ta.NoteViewMoreVisible = "display:none;";
                                        }
                                        ta.NoteDownloadStyle = (filename == string.Empty) || (documentbody == string.Empty) ? "display:none;" : "display:block;";
                                        listData.Add(ta);

                                    }
                                }
                            }
                        }

                        // Binds even an empty list, so notes from an earlier record do not remain
                        // after the list is rebound.
                        rptNoteList.DataSource = listData;
                        rptNoteList.DataBind();


                        // The add-note form appears only with create rights on annotation. Session
                        // NoteAdd is set to true or cleared to match, and it persists across
                        // requests in the session.
                        if (createRightsModules != null && createRightsModules.Contains("annotation"))
                        {
                            divCaseAddNote.Style.Add("display", "block");
                            createNoteForm();
                            Session["NoteAdd"] = true;
                        }
                        else
                        {
                            divCaseAddNote.Style.Add("display", "none");
                            Session["NoteAdd"] = null;
                        }
                    }
                    else
                        div_Note_Wrapper.Style.Add("display", "none");


                }
            }
            catch (Exception ex)
            {
                // Shows the exception message followed by its inner exception in testError; with
                // no inner exception, nothing is appended.
                testError.InnerHtml = ex.Message + ex.InnerException;
            }
            finally
            {
                // Always paired with the startLoading call at the top, whether the method returns
                // early, completes or fails.
                stopLoading();
            }
        }
        

        #endregion
    }
}
