/*
 * Saves or discards the portal's add/edit form for the current module, and detects browser
 * refreshes so that a resubmitted post is not saved twice. SaveViewState and LoadViewState pass a
 * flag through both the view state and Session["ISREFRESH"], and btnSubmit_Click reads the
 * resulting isRefresh before doing anything else. On a real submit it reads the module's EditView
 * layout from loginData and walks every panel, row and field. For each field it finds the control
 * in mainPlaceHolder by a type prefix plus the field name and builds a PostData item. These go in
 * a RequestData to the service method "savedata" as an "update" or an "add", and the answer
 * decides whether the record list, the calendar or an error message is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Script.Serialization;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Services.Exceptions;
using System.Net.Http.Formatting;
using System.Net.Http;
using System.Data;
using CustomerPortal.Modules.CustomerPortal.Class;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Globalization;
using System.Web.UI.HtmlControls;
using System.Net.Http.Headers;

namespace CustomerPortal.Modules.CustomerPortal
{
    public partial class View : CustomerPortalModuleBase, DotNetNuke.Entities.Modules.IActionable
    {
        /// <summary>
        /// The view state that comes back with a post holds the negation of refreshState as saved
        /// at the last render, while Session["ISREFRESH"] holds refreshState itself as of the
        /// latest save. Example: the first render saves session false and view state true. A
        /// postback loads true against session false, so isRefresh is false, and its save sets
        /// session true and view state false. Sending that first post again loads true against
        /// session true, so isRefresh is true.
        /// </summary>
        protected override void LoadViewState(object savedState)
        {
            // savedState must be the array built by SaveViewState, with the base state at index 0
            // and the flag at index 1; any other shape makes the cast or bool.Parse throw.
            object[] myState = (object[])savedState;
            base.LoadViewState(myState[0]);
            refreshState = bool.Parse(myState[1].ToString());
            // On the first postback of a session the key is unset, so isRefresh keeps the value it
            // already had.
            if (Session["ISREFRESH"] != null && Convert.ToString(Session["ISREFRESH"]) != "")
            {
                // A direct unboxing cast, which works because SaveViewState only ever stores a
                // bool under this key.
                isRefresh = (refreshState == ((bool)Session["ISREFRESH"]));
            }

        }

        /// <summary>
        /// The session gets the value that the next LoadViewState compares against, and the page
        /// gets its negation. This must run on every render, or the comparison in LoadViewState
        /// falls out of step.
        /// </summary>
        protected override object SaveViewState()
        {
            //--- variable which determines whether page is posted back or refreshed---//  
            Session["ISREFRESH"] = refreshState;
            object[] allStates = new object[3];
            allStates[0] = base.SaveViewState();
            allStates[1] = !refreshState;
            return allStates;
        }


        /// <summary>
        /// Sends the add/edit form to CRM through the service, unless LoadViewState marked this
        /// post as a repeated one.
        /// </summary>
        protected void btnSubmit_Click(object sender, EventArgs e)
        {

            // A repeated post is not saved again. The cached layout is dropped and page 1 of the
            // module's list is requested (ordered by createdon, descending), as after a successful
            // save.
            if (isRefresh)
            {
                this.ViewState["Layout"] = null;
                // In stand-alone mode the sub-module flag is reset and the repeater is refilled
                // before the list reloads, as in every other branch that leaves the form.
                if (isStandAlone)
                {
                    Session["isAddSubModule"] = false;
                    fillUpRepeater();
                }
                getListofRecords(Convert.ToString(Session["modulename"]), "", "createdon", "desc", 1, false);
                return;
            }
            else
            {
                // Hides any message left over from an earlier failed save before this attempt.
                id_span_addedit_message.Style.Add("display", "none");

                bool isUpdateCall = false;
                string currentModuleName = string.Empty;
                string displayName = string.Empty;
                string updateRecordID = string.Empty;


                // isEditCall is set in view state when the form was opened for an existing record,
                // and editRecordID then holds that record's id.
                if (ViewState["isEditCall"] != null && Convert.ToBoolean(ViewState["isEditCall"]))
                {
                    isUpdateCall = true;
                    updateRecordID = Convert.ToString(ViewState["editRecordID"]);
                }
                else
                {
                    isUpdateCall = false;
                }

                currentModuleName = Convert.ToString(Session["modulename"]);
                displayName = getModuleDisplayName();

                // Paired with stopLoading after the catch, which swallows exceptions, so
                // stopLoading runs whether the save succeeds, fails or throws.
                startLoading();

                string valuesForLog = "";
                try
                {
                    //---- Get layout for current module to-----//
                    string postLayout = loginData.ListOfLayoutData.Where(t => t.DisplayType == "EditView" && t.ModuleCode == currentModuleName).Select(t => t.Layout).FirstOrDefault();

                    // Only the module's EditView layout decides which fields are posted; without
                    // one, nothing is sent and the click just ends with stopLoading.
                    if (postLayout != null && postLayout != string.Empty)
                    {
                        //---- Deserialize layout in to panel object cooresponding to Current Layout (if we have multiple page layout else it will be single instead of loop)

                        PanelWrapper jsonObj = JsonConvert.DeserializeObject<PanelWrapper>(postLayout);


                        //---- we are post end to CRM with all data accumulated in list, which will be used to create/update record with data
                        List<PostData> list_PostData = new List<PostData>();

                        //---- we have to check in following step if it is the update call or simple create call to create/update
                        PostData updateCall;
                        // The first PostData item tells the service what to do: "updateId" with
                        // the record id for an edit, or, for a create, a "customerid" lookup to
                        // the signed-in contact taken from Session["ContactId"].
                        if (isUpdateCall)
                        {
                            updateCall = new PostData();
                            updateCall.Key = "updateId";
                            updateCall.Value = updateRecordID;
                            list_PostData.Add(updateCall);
                        }
                        else
                        {
                            updateCall = new PostData();
                            updateCall.Key = "customerid";
                            updateCall.Value = Convert.ToString(Session["ContactId"]);
                            updateCall.Datatype = "lookup";
                            updateCall.Entityname = "contact";

                            list_PostData.Add(updateCall);
                        }

                        // Fields are visited panel by panel and row by row, so after the leading
                        // item the PostData follows layout order.
                        foreach (KeyValuePair<string, PanelList> entry in jsonObj.panels)
                        {
                            //---- Get rows corresponding to current panel in iteration

                            foreach (List<PanelField> rows in entry.Value.rows)
                            {

                                //---- Get fields corresponding to current panel in iteration
                                foreach (PanelField fields in rows)
                                {
                                    // Null fields and fields without a type are skipped and never
                                    // posted.
                                    if (fields != null && fields.type != null)
                                    {
                                        // Customer-type fields are never posted.
                                        if (fields.type.ToLower() == "customer")
                                        {
                                            //------ we don't want to post account here as it can't be changed ----///
                                            continue;
                                        }
                                        //---- we have to skip lookup field which has entity which has no pricilages-----///
                                        string filteredLookupEntities = "";
                                        // A lookup-like field is posted only if at least one of
                                        // its comma-separated target entities is in
                                        // globalAccessibleModules, compared trimmed and
                                        // lower-cased. Example: "account,contact" with only
                                        // "contact" accessible is narrowed to "contact". If
                                        // neither entity is accessible, or lookup_entity is empty,
                                        // the field is left out of the post.
                                        if (fields.type.ToLower() == "owner" || fields.type.ToLower() == "partylist" || fields.type.ToLower() == "customer" || fields.type.ToLower() == "lookup")
                                        {
                                            if (fields.lookup_entity != null && fields.lookup_entity != "")
                                            {
                                                string[] lookupEntities = fields.lookup_entity.Split(',');
                                                int count = 0;
                                                foreach (string entity in lookupEntities)
                                                {
                                                    if (globalAccessibleModules.Contains(entity.Trim().ToLower()))
                                                    {
                                                        count++;
                                                        if (filteredLookupEntities == "")
                                                        {
                                                            filteredLookupEntities = entity;
                                                        }
                                                        else
                                                        {
                                                            filteredLookupEntities = filteredLookupEntities + "," + entity;
                                                        }
                                                    }
                                                }
                                                if (count == 0)
                                                {
                                                    continue;
                                                }
                                                else
                                                {
                                                    // The narrowed list overwrites lookup_entity on the
                                                    // freshly deserialized layout object only; the
                                                    // layout string in loginData is not changed.
                                                    fields.lookup_entity = filteredLookupEntities;
                                                }
                                            }
                                            else
                                            {
                                                continue;
                                            }
                                        }


                                        // Key is the CRM field name, Datatype is the layout type
                                        // exactly as written, and DisplayName is the field's
                                        // label.
                                        PostData customData = new PostData();
                                        customData.Key = fields.name;
                                        customData.Datatype = fields.type;
                                        customData.DisplayName = fields.label_value;


                                        // Enum.Parse is case-sensitive and throws for a type name
                                        // not in FieldDataTypes; the outer catch then handles it
                                        // and nothing is saved. Enum members that no case below
                                        // handles get no Value from this method.
                                        FieldDataTypes enumDataType = (FieldDataTypes)Enum.Parse(typeof(FieldDataTypes), fields.type);
                                        switch (enumDataType)
                                        {
                                            case FieldDataTypes.DateTime:
                                                // Date fields are text boxes with id "txtDate_" plus
                                                // the field name. A missing control throws on .Text,
                                                // and the catch below handles that.
                                                TextBox txtDate = (TextBox)mainPlaceHolder.FindControl("txtDate_" + fields.name);
                                                if (txtDate.Text != string.Empty)
                                                {
                                                    // A space marks a value with a time part, which is
                                                    // sent as DateFormat + " " + TimeFormat; otherwise
                                                    // only DateFormat is used. Convert.ToDateTime reads
                                                    // the text in the server's current culture, and text
                                                    // it cannot parse throws into the catch.
                                                    if (txtDate.Text.Trim().Contains(" "))
                                                    {
                                                        DateTime dttime = Convert.ToDateTime(txtDate.Text);
                                                        valuesForLog = valuesForLog + "#" + dttime.ToString(loginData.DateFormat + " " + loginData.TimeFormat, CultureInfo.InvariantCulture);
                                                        customData.Value = dttime.ToString(loginData.DateFormat + " " + loginData.TimeFormat, CultureInfo.InvariantCulture);
                                                        customData.Entityname = "";
                                                    }
                                                    else
                                                    {
                                                        DateTime dttime = Convert.ToDateTime(txtDate.Text);
                                                        valuesForLog = valuesForLog + "#" + dttime.ToString(loginData.DateFormat, CultureInfo.InvariantCulture);
                                                        customData.Value = dttime.ToString(loginData.DateFormat, CultureInfo.InvariantCulture);
                                                        customData.Entityname = "";
                                                    }
                                                }
                                                else
                                                {
                                                    // An empty date is posted as an empty string rather
                                                    // than left out.
                                                    valuesForLog = valuesForLog + "#" + txtDate.Text;
                                                    customData.Value = "";
                                                    customData.Entityname = "";
                                                }
                                                break;
                                            case FieldDataTypes.BigInt:
                                            case FieldDataTypes.Decimal:
                                            case FieldDataTypes.Double:
                                            case FieldDataTypes.Integer:
                                            case FieldDataTypes.Memo:
                                            case FieldDataTypes.Money:
                                            case FieldDataTypes.String:
                                                // Numeric, money, memo and string types all come
                                                // from a "txt_" text box and are posted exactly as
                                                // typed, with no conversion or check here.
                                                TextBox txtbox = (TextBox)mainPlaceHolder.FindControl("txt_" + fields.name);
                                                valuesForLog = valuesForLog + "#" + txtbox.Text;
                                                customData.Value = txtbox.Text;
                                                customData.Entityname = "";

                                                break;
                                            case FieldDataTypes.Customer:
                                            case FieldDataTypes.Lookup:
                                            case FieldDataTypes.Owner:
                                            case FieldDataTypes.PartyList:
                                                // Lookup dropdowns may be missing from the form. A
                                                // missing control or the "-1" placeholder posts an
                                                // empty value and an empty entity.
                                                DropDownList ddlList = (DropDownList)mainPlaceHolder.FindControl("ddl_" + fields.name);
                                                if (ddlList != null)
                                                {
                                                    if (ddlList.SelectedValue != "-1")
                                                    {
                                                        // Item values have the form "id##entityname". "##"
                                                        // becomes "^" so that a one-character split can
                                                        // separate them. Example: "X##contact" gives Value
                                                        // "X" and Entityname "contact". A value without "##"
                                                        // makes index 1 throw, and the catch ends the save.
                                                        string tempddlDatavalue = ddlList.SelectedValue.Replace("##", "^");
                                                        string entityname = tempddlDatavalue.Split('^')[1];
                                                        tempddlDatavalue = tempddlDatavalue.Split('^')[0];
                                                        valuesForLog = valuesForLog + "#" + tempddlDatavalue;
                                                        customData.Value = tempddlDatavalue;
                                                        customData.Entityname = entityname;
                                                    }
                                                    else
                                                    {
                                                        customData.Value = "";
                                                        customData.Entityname = "";
                                                    }
                                                }
                                                else
                                                {
                                                    customData.Value = "";
                                                    customData.Entityname = "";
                                                }
                                                break;
                                            case FieldDataTypes.Picklist:
                                                DropDownList ddlPickList = (DropDownList)mainPlaceHolder.FindControl("ddl_" + fields.name);
                                                if (ddlPickList != null)
                                                {
                                                    if (ddlPickList.SelectedValue != "-1")
                                                    {
                                                        // Picklist items use the same "value##..." form, but
                                                        // only the part before "##" is posted, and
                                                        // Entityname is always empty.
                                                        string tempddlDatavalue = ddlPickList.SelectedValue.Replace("##", "^");
                                                        tempddlDatavalue = tempddlDatavalue.Split('^')[0];
                                                        valuesForLog = valuesForLog + "#" + tempddlDatavalue;
                                                        customData.Value = tempddlDatavalue;
                                                    }
                                                    else
                                                    {
                                                        customData.Value = "";
                                                    }
                                                }
                                                else
                                                {
                                                    customData.Value = "";
                                                }
                                                customData.Entityname = "";
                                                break;
                                            case FieldDataTypes.Boolean:
                                                // A Boolean is "true" if any item of its "check_"
                                                // CheckBoxList is ticked. The control must exist, or
                                                // the loop throws. Entityname is not set for this
                                                // type.
                                                CheckBoxList chkList = (CheckBoxList)mainPlaceHolder.FindControl("check_" + fields.name);
                                                bool selected = false;
                                                foreach (ListItem item in chkList.Items)
                                                {
                                                    if (item.Selected)
                                                    {
                                                        selected = true;
                                                    }
                                                }
                                                valuesForLog = string.Format("{0} # {1}", valuesForLog, selected ? "Yes" : "No");
                                                customData.Value = selected ? "true" : "false";
                                                break;
                                        }

                                        // Every field that reaches the switch is posted, including
                                        // those left empty, so on update an empty box is sent as
                                        // an empty value.
                                        list_PostData.Add(customData);
                                    }
                                }
                            }
                        }


                        //---- If this is update call we have to perform update action first----///
                        if (isUpdateCall)
                        {
                            // The connector credential comes from the admin settings in objAdmin,
                            // with the acting contact's id taken from the session.
                            CRMCredential loginCredential = new CRMCredential();
                            loginCredential.Username = objAdmin.UserName;
                            loginCredential.Password = objAdmin.Password;
                            loginCredential.Uri = objAdmin.URL;
                            loginCredential.Contactid = Convert.ToString(Session["ContactId"]);

                            RequestData requestData = new RequestData();
                            requestData.RoleCode = Convert.ToString(Session["RoleCode"]);
                            requestData.ModuleDisplayName = displayName;
                            requestData.ModuleCode = currentModuleName;
                            requestData.DataRequest = "data";
                            requestData.DisplayType = "update";
                            requestData.Credential = loginCredential;
                            requestData.PostData = list_PostData;

                            JavaScriptSerializer js = new JavaScriptSerializer();
                            string detailRequest = js.Serialize(requestData);

                            // The request is serialized with JavaScriptSerializer and the answer
                            // is parsed with Json.NET. An empty answer string is handled below as
                            // failed CRM authentication.
                            string responseData = getServiceData("savedata", detailRequest);

                            if (responseData != string.Empty)
                            {
                                RequestData response_data = JsonConvert.DeserializeObject<RequestData>(responseData);

                                // On success the edit state is cleared, so the next form opens as
                                // a create, and the service's message is kept in NewRecordAdded
                                // before the list reloads.
                                if (response_data.issuccess)
                                {
                                    //--- If we get success from CRM server we just simple need to show all list of record of this module
                                    this.ViewState["Layout"] = null;
                                    this.ViewState["isEditCall"] = null;
                                    this.ViewState["editRecordID"] = null;
                                    this.ViewState["NewRecordAdded"] = response_data.CallDetail.message;
                                    mainPlaceHolder.Controls.Clear();
                                    if (isStandAlone)
                                    {
                                        Session["isAddSubModule"] = false;
                                        fillUpRepeater();
                                    }
                                    //---- Simple get List of records so we can get updated list of current module
                                    getListofRecords(currentModuleName, "", "createdon", "desc", 1, false);
                                }
                                else
                                {
                                    // The service message is shown beside the form, whose entered
                                    // values stay in place.
                                    id_span_addedit_message.Attributes["Class"] = "error";
                                    id_span_addedit_message.Style.Add("display", "inline-block");
                                    id_span_addedit_message.InnerHtml = response_data.CallDetail.message;
                                    // Only a message containing "permission" (in any case) also
                                    // stores SecurityError and reloads the list; other failures
                                    // leave the form on screen.
                                    if (response_data.CallDetail.message != null && response_data.CallDetail.message.ToLower().Contains("permission"))
                                    {
                                        this.ViewState["SecurityError"] = response_data.CallDetail.message;
                                        getListofRecords(currentModuleName, "", "createdon", "desc", 1, false);
                                    }

                                }
                            }
                            else
                            {
                                // An empty service answer hides the whole module area and shows
                                // the authentication-failed panel instead.
                                div_CRMAuthenticationFailed.Style.Add("display", "block");
                                fullwidth_wrapper.Style.Add("display", "none");

                            }
                        }
                        else
                        {
                            CRMCredential loginCredential = new CRMCredential();
                            loginCredential.Username = objAdmin.UserName;
                            loginCredential.Password = objAdmin.Password;
                            loginCredential.Uri = objAdmin.URL;
                            loginCredential.Contactid = Convert.ToString(Session["ContactId"]);

                            RequestData requestData = new RequestData();
                            requestData.RoleCode = Convert.ToString(Session["RoleCode"]);
                            requestData.ModuleDisplayName = displayName;
                            requestData.ModuleCode = currentModuleName;
                            requestData.DataRequest = "data";
                            // This request matches the update branch except for DisplayType "add"
                            // and the leading "customerid" item.
                            requestData.DisplayType = "add";
                            requestData.Credential = loginCredential;
                            requestData.PostData = list_PostData;

                            JavaScriptSerializer js = new JavaScriptSerializer();
                            string detailRequest = js.Serialize(requestData);

                            string responseData = getServiceData("savedata", detailRequest);

                            if (responseData != string.Empty)
                            {
                                RequestData response_data = JsonConvert.DeserializeObject<RequestData>(responseData);

                                if (response_data.issuccess)
                                {
                                    //---- If we get success from CRM Server we will just bind value with -----//
                                    this.ViewState["Layout"] = null;
                                    mainPlaceHolder.Controls.Clear();
                                    // A create started from the calendar returns to the calendar.
                                    // modulename switches to "calendar", the flag is cleared, and
                                    // the calendar data is loaded on the server and again by a
                                    // startup script that calls the client function
                                    // getCalendarData().
                                    if (this.ViewState["CalendarCreateCall"] != null && Convert.ToBoolean(this.ViewState["CalendarCreateCall"]))
                                    {
                                        /// we need to show calendar data ///
                                        Session["modulename"] = "calendar";
                                        this.ViewState["CalendarCreateCall"] = null;
                                        if (isStandAlone)
                                        {
                                            Session["isAddSubModule"] = false;
                                            fillUpRepeater();
                                        }
                                        getCalendarData();
                                        ScriptManager.RegisterStartupScript(this.Page, typeof(System.Web.UI.Page), "somekey", "getCalendarData()", true);
                                    }
                                    else
                                    {
                                        if (isStandAlone)
                                        {
                                            Session["isAddSubModule"] = false;
                                            fillUpRepeater();
                                        }
                                        // Only this non-calendar branch keeps the service message
                                        // in NewRecordAdded.
                                        this.ViewState["NewRecordAdded"] = response_data.CallDetail.message;
                                        getListofRecords(currentModuleName, "", "createdon", "desc", 1, false);
                                    }
                                }
                                else
                                {
                                    id_span_addedit_message.Attributes["Class"] = "error";
                                    id_span_addedit_message.Style.Add("display", "inline-block");
                                    id_span_addedit_message.InnerHtml = response_data.CallDetail.message;
                                    if (response_data.CallDetail.message != null && response_data.CallDetail.message.ToLower().Contains("permission"))
                                    {
                                        this.ViewState["SecurityError"] = response_data.CallDetail.message;
                                        getListofRecords(currentModuleName, "", "createdon", "desc", 1, false);
                                    }
                                }
                            }
                            else
                            {
                                div_CRMAuthenticationFailed.Style.Add("display", "block");
                                fullwidth_wrapper.Style.Add("display", "none");

                            }
                        }


                    }
                }
                catch (Exception ex)
                {
                    // Any exception thrown while building or sending the request, such as from a
                    // missing control or an unparsable value, goes to DotNetNuke's
                    // Exceptions.ProcessModuleLoadException instead of escaping the handler.
                    Exceptions.ProcessModuleLoadException(this, ex);
                }
                stopLoading();
            }

        }

        /// <summary>
        /// Leaves the form without posting anything. txtPostBackValue is reset to "0", then the
        /// view returns to the calendar if the form was opened from it, and otherwise to page 1 of
        /// the module's list.
        /// </summary>
        protected void btnCancel_Click(object sender, EventArgs e)
        {
            txtPostBackValue.Text = "0";
            if (this.ViewState["CalendarCreateCall"] != null && Convert.ToBoolean(this.ViewState["CalendarCreateCall"]))
            {
                /// we need to show calendar data ///
                Session["modulename"] = "calendar";
                this.ViewState["CalendarCreateCall"] = null;
                if (isStandAlone)
                {
                    Session["isAddSubModule"] = false;
                    fillUpRepeater();
                }
                getCalendarData();
                ScriptManager.RegisterStartupScript(this.Page, typeof(System.Web.UI.Page), "somekey", "getCalendarData()", true);
            }
            else
            {
                if (isStandAlone)
                {
                    Session["isAddSubModule"] = false;
                    fillUpRepeater();
                }
                // Unlike every save path, cancel passes true as the last argument of
                // getListofRecords.
                getListofRecords(Convert.ToString(Session["modulename"]), "", "createdon", "desc", 1, true);
            }

        }
    }
}
