/*
 * Loads one CRM record from the web service and copies its field values into either the read-only
 * detail view or the edit form, then records a field-name-to-value map in dicAllFields. getRecord
 * builds a request from the admin credentials, the session's contact and role, and the layout
 * field list for the module, sends it through getServiceData, and walks the returned attributes by
 * their declared data type. Each value is written to a span in detailPlaceHolder when isViewCall
 * is true, otherwise to a textbox, checkbox list or dropdown in mainPlaceHolder. The controls are
 * looked up by ID prefix plus field key, so they must already exist in those placeholders before
 * this runs.
 */
#region Using Statements
using System;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using System.Net.Http;
using DotNetNuke.Entities.Users;
using DotNetNuke.Services.Log.EventLog;
using System.Web;
using System.Web.UI.WebControls;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Web.Script.Serialization;
using CustomerPortal.Modules.CustomerPortal.Class;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Linq;
using System.Globalization;
using Newtonsoft.Json;



#endregion

namespace CustomerPortal.Modules.CustomerPortal
{
    public partial class View : CustomerPortalModuleBase, IActionable
    {
     
        /// <summary>
        /// Fills the page's controls for one record of moduleCode and rebuilds dicAllFields, and
        /// isViewCall picks both the layout (DetailView or EditView) and the target controls (spans
        /// or inputs). Any exception anywhere, including a missing layout, an unknown type name or
        /// a missing control, goes to the catch at the end and stops processing the remaining
        /// fields.
        /// </summary>
        protected void getRecord(string moduleCode, bool isViewCall)
        {
            try
            {
                // dicAllFields is replaced at the start of every call, so after a call it holds
                // only this record's fields, or stays empty when the service returns nothing or
                // reports no data.
                dicAllFields = new Dictionary<string, object>();
                CRMCredential credential = new CRMCredential();
                credential.Username = objAdmin.UserName;
                credential.Password = objAdmin.Password;
                credential.Uri = objAdmin.URL;

                // The contact id goes into the credential for every module, while the record id
                // sent below differs by module.
                credential.Contactid = Convert.ToString(Session["ContactId"]);
                List<PostData> postData = new List<PostData>();

                // A contact is always loaded as the logged-in contact from the session; every
                // other module loads the record whose id was stored in ViewState under
                // editRecordID.
                if(moduleCode == "contact")
                {
                    postData.Add(new PostData { Key = "id", Value = Convert.ToString(Session["ContactId"]) });

                }
                else
                {
                   postData.Add(new PostData { Key = "id", Value = Convert.ToString(ViewState["editRecordID"]) });

                }

                RequestData requestData = new RequestData();

                requestData.RoleCode = Convert.ToString(Session["RoleCode"]);
                requestData.ModuleCode = moduleCode;
                requestData.DataRequest = "data";
                requestData.DisplayType = "detail";
                requestData.PostData = postData;
                requestData.Credential = credential;
                // The layout's Fields string also goes to the service, so the service and the loop
                // below work from the same field list.
                var fields = string.Empty;
                if(isViewCall)
                {
                    fields = loginData.ListOfLayoutData.Where(t => t.DisplayType == "DetailView" && t.ModuleCode == moduleCode).Select(t => t.Fields).FirstOrDefault();
                }
                else
                {
                    fields = loginData.ListOfLayoutData.Where(t => t.DisplayType == "EditView" && t.ModuleCode == moduleCode).Select(t => t.Fields).FirstOrDefault();
                }
               
                requestData.Fields = fields;


                // Fields is expected as names and types separated by a semicolon, each part
                // comma-separated. For example, "name,revenue;string,money" gives names [name,
                // revenue] and types [string, money]. With no matching layout, fields is null and
                // the Split throws into the catch below.
                var fieldNames = fields.Split(';')[0].Split(',');
                var fieldDataTypes = fields.Split(';')[1].Split(',');
                // dicField first maps each field name to its type name and later has those entries
                // overwritten with real values. A name that repeats keeps the type from its first
                // occurrence.
                Dictionary<string, dynamic> dicField = new Dictionary<string, dynamic>();
                // Types are matched to names by position, so the type list needs at least as many
                // entries as the name list or the indexer throws.
                for(int i=0; i<fieldNames.Length; i++)
                {
                    if(!dicField.Keys.Contains(fieldNames[i]))
                    {
                       dicField.Add(fieldNames[i], fieldDataTypes[i]);

                    }
                }




                JavaScriptSerializer js = new JavaScriptSerializer();
                string jsonRequest = js.Serialize(requestData);

                // An empty string from the service skips all processing, leaving the controls as
                // they were and dicAllFields empty.
                var strResult = getServiceData("savedata", jsonRequest);
                if (strResult != string.Empty)
                {
                    RequestData requestDetail = JsonConvert.DeserializeObject<RequestData>(strResult);
                    // The message is compared exactly after trimming, and on a match the method
                    // returns before any control or dicAllFields entry is touched.
                    if (requestDetail.CallDetail.message.Trim().Equals("No data found"))
                    {
                        return;
                    }

                    // ResponseData is itself a JSON string inside the outer response, so it is
                    // deserialized a second time into the list of records.
                    List<EditValueFields> lstData = JsonConvert.DeserializeObject<List<EditValueFields>>(requestDetail.ResponseData);

                    // Only the first returned record is used, both for its formatted values here
                    // and for its raw attributes in the loop below.
                    List<Attributes> lstFormattedValue = lstData.Select(t => t.FormattedValues).FirstOrDefault();

                    string type = string.Empty;
                    // Raw attribute values drive the loop, while some types (money, datetime,
                    // state, status) take their display text from the formatted values instead.
                    foreach (var item in lstData.Select(t => t.Attributes).FirstOrDefault())
                    {
                        // A null or empty type means the attribute is not in the layout; such
                        // attributes skip the switch and are added with their raw value further
                        // down.
                        type = dicField.Where(t => t.Key.Equals(item.Key)).Select(t => t.Value).FirstOrDefault();

                        if (type != null && type != string.Empty)
                        {
                            // The layout type is upper-cased before parsing, so "money" and
                            // "Money" both map to MONEY. A name that is not an enum member makes
                            // Enum.Parse throw into the outer catch. A member with no case below
                            // leaves the type name in dicField, which the final loop turns into
                            // null.
                            FieldDataTypesLower FieldDataType = (FieldDataTypesLower)Enum.Parse(typeof(FieldDataTypesLower), type.ToUpper());

                            switch (FieldDataType)
                            {

                                case FieldDataTypesLower.BIGINT:
                                case FieldDataTypesLower.DECIMAL:
                                case FieldDataTypesLower.DOUBLE:
                                case FieldDataTypesLower.INTEGER:
                                case FieldDataTypesLower.MEMO:
                                case FieldDataTypesLower.STRING:
                                    // Numeric and text types are kept as plain strings, so numbers
                                    // reach the textbox in whatever form Convert.ToString produces
                                    // for the raw value.
                                    dicField[item.Key] = Convert.ToString(item.Value);
                                    // Empty strings leave the span or textbox untouched, so the
                                    // control keeps whatever text it already had.
                                    if (dicField[item.Key] != null && Convert.ToString(dicField[item.Key]) != string.Empty)
                                    {
                                        if (isViewCall)
                                        {
                                            var span = (HtmlGenericControl)detailPlaceHolder.FindControl("span_Detail_Col_" + item.Key);
                                            if (span != null)
                                            {
                                                span.InnerHtml = dicField[item.Key] ?? "";
                                                // Encoding after assignment makes the value appear
                                                // as literal text, so markup in a CRM field is never
                                                // rendered as HTML.
                                                span.InnerHtml = Server.HtmlEncode(span.InnerHtml);
                                            }
                                        }
                                        else
                                        {
                                            var txtBox = (TextBox)mainPlaceHolder.FindControl("txt_" + item.Key);
                                            txtBox.Text = Convert.ToString(dicField[item.Key]) ?? "";

                                            // By operator grouping, new_username is locked only
                                            // for the contact module, but emailaddress1 is locked
                                            // in every module. All other fields defer to
                                            // checkIfEditable.
                                            if ((moduleCode == "contact" && (item.Key == "new_username")) || (item.Key == "emailaddress1"))
                                            {
                                                txtBox.Enabled = false;
                                            }
                                            else
                                            {
                                                txtBox.Enabled = checkIfEditable(item.Key);
                                            }
                                        }
                                    }


                                    break;
                                case FieldDataTypesLower.MONEY:
                                    string currency = requestDetail.Currency;
                                    // Currency arrives as a JSON list, and only the first entry's
                                    // currencysymbol attribute is used.
                                    List<LookUpWrapper> lstCurrency = JsonConvert.DeserializeObject<List<LookUpWrapper>>(currency);
                                    if (lstCurrency != null)
                                    {
                                        currency = lstCurrency[0].Attributes.Where(t => t.Key.Equals("currencysymbol")).Select(t => t.Value).FirstOrDefault();


                                        // With a symbol, the formatted value has it removed so the
                                        // textbox gets a bare amount. For example, "$1,250.00"
                                        // with symbol "$" becomes "1,250.00". Without a symbol or
                                        // currency list, the raw value is used instead.
                                        if (currency != null)
                                        {
                                            var data = lstFormattedValue.Where(t => t.Key.Equals(item.Key)).Select(t => t.Value).FirstOrDefault();
                                            dicField[item.Key] = data.Replace(currency, "");
                                        }
                                        else
                                        {
                                            dicField[item.Key] = item.Value;
                                        }
                                    }
                                    else
                                    {
                                        dicField[item.Key] = item.Value;
                                    }

                                    // The detail view shows the full formatted value including the
                                    // symbol, not the stripped value kept in dicField.
                                    if (isViewCall)
                                    {
                                        var span = (HtmlGenericControl)detailPlaceHolder.FindControl("span_Detail_Col_" + item.Key);
                                        if (span != null)
                                        {
                                            span.InnerHtml = lstFormattedValue.Where(t => t.Key.Equals(item.Key)).Select(t => t.Value).FirstOrDefault();
                                            span.InnerHtml = Server.HtmlEncode(span.InnerHtml);
                                        }


                                    }
                                    else
                                    {
                                        var txtBox = (TextBox)mainPlaceHolder.FindControl("txt_" + item.Key);
                                        txtBox.Text = Convert.ToString(dicField[item.Key]) ?? "";
                                        txtBox.Enabled = checkIfEditable(item.Key);
                                    }


                                    break;

                                case FieldDataTypesLower.BOOLEAN:
                                    dicField[item.Key] = item.Value;
                                    // The checkbox list is looked up before the mode check but is
                                    // only used in edit mode.
                                    var chkBoolean = (CheckBoxList)mainPlaceHolder.FindControl("check_" + item.Key);
                                    if (dicField[item.Key] != null && Convert.ToString(dicField[item.Key]) != string.Empty)
                                    {
                                        if (isViewCall)
                                        {
                                            var span = (HtmlGenericControl)detailPlaceHolder.FindControl("span_Detail_Col_" + item.Key);
                                            if (span != null)
                                            {
                                                // The detail span shows "Yes" only when the raw
                                                // value converts to true; any other non-empty value
                                                // shows "No".
                                                span.InnerHtml = (item.Value != null && Convert.ToBoolean(item.Value) == true) ? "Yes" : "No";
                                                span.InnerHtml = Server.HtmlEncode(span.InnerHtml);
                                            }
                                        }
                                        else
                                        {
                                            // A true value selects every item in the list, while a
                                            // false value leaves the current selection untouched.
                                            if (item.Value != null && Convert.ToBoolean(item.Value) == true)
                                            {
                                                foreach (ListItem liListItem in chkBoolean.Items)
                                                {

                                                    liListItem.Selected = true;
                                                }
                                            }
                                            chkBoolean.Enabled = checkIfEditable(item.Key);
                                        }

                                    }


                                    break;
                                case FieldDataTypesLower.DATETIME:
                                    // Dates are taken from the formatted values rather than the
                                    // raw attribute, so the text is what the service formatted for
                                    // display.
                                    dicField[item.Key] = lstFormattedValue.Where(t => t.Key.Equals(item.Key)).Select(t => t.Value).FirstOrDefault();

                                    if (dicField[item.Key] != null && Convert.ToString(dicField[item.Key]) != string.Empty)
                                    {
                                        if (isViewCall)
                                        {
                                                var span = (HtmlGenericControl)detailPlaceHolder.FindControl("span_Detail_Col_" + item.Key);
                                                if (span != null)
                                                {
                                                    span.InnerHtml = dicField[item.Key] ?? "";

                                                    span.InnerHtml = Server.HtmlEncode(span.InnerHtml);
                                                }

                                        }
                                        else
                                        {
                                            try
                                            {
                                                var txtBox = (TextBox)mainPlaceHolder.FindControl("txtDate_" + item.Key);
                                                // Convert.ToDateTime parses with the server's
                                                // current culture, and the text is then rewritten in
                                                // an invariant format: two-digit month, day,
                                                // four-digit year, and 24-hour hours and minutes.
                                                // Any failure here, in parsing or in finding the
                                                // control, is swallowed, and the date textbox keeps
                                                // its previous text and enabled state.
                                                DateTime dt = Convert.ToDateTime(dicField[item.Key]);
                                                txtBox.Text = dt.ToString("MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture);
                                                txtBox.Enabled = checkIfEditable(item.Key);
                                            }catch(Exception ex)
                                            {

                                            }
                                        }
                                    }
                                    

                                    break;

                                case FieldDataTypesLower.OWNER:
                                case FieldDataTypesLower.CUSTOMER:
                                case FieldDataTypesLower.LOOKUP:
                                    // Owner, customer and lookup values are JSON objects. Only the
                                    // Id is kept as the field value, and the Name is used for
                                    // display.
                                    LookUpWrapper resultJson = JsonConvert.DeserializeObject<LookUpWrapper>(Convert.ToString(item.Value));
                                    dicField[item.Key] = Convert.ToString(resultJson.Id);
                                    if (dicField[item.Key] != null && Convert.ToString(dicField[item.Key]) != string.Empty)
                                    {
                                        if (isViewCall)
                                        {
                                            var span = (HtmlGenericControl)detailPlaceHolder.FindControl("span_Detail_Col_" + item.Key);
                                            if (span != null)
                                            {
                                                span.InnerHtml = resultJson.Name;
                                                span.InnerHtml = Server.HtmlEncode(span.InnerHtml);
                                            }
                                        }
                                        else
                                        {
                                            var ddl = (DropDownList)mainPlaceHolder.FindControl("ddl_" + item.Key);
                                            if (ddl != null)
                                            {
                                                foreach (ListItem item2 in ddl.Items)
                                                { 
                                                    // Dropdown option values are expected to contain the
                                                    // record id followed by "##". The first option whose
                                                    // value contains that text anywhere is selected, and
                                                    // the search stops there.
                                                    if (item2.Value.Contains(dicField[item.Key] + "##"))
                                                    {
                                                            item2.Selected = true;
                                                            break;
                                                    }
                                                }
                                                ddl.Enabled = checkIfEditable(item.Key);
                                            }
                                        }
                                    }
                                    break;


                                case FieldDataTypesLower.PARTYLIST:
                                        // The party id is matched on the trimmed key here, but the
                                        // display name further down is matched on the untrimmed
                                        // key.
                                        dicField[item.Key] = requestDetail.PartyListData.Where(t => t.FieldKey.Equals(item.Key.Trim())).Select(t => t.PartyId).FirstOrDefault();
                                    if (dicField[item.Key] != null && Convert.ToString(dicField[item.Key]) != string.Empty)
                                    {
                                        if (isViewCall)
                                        {
                                            var span = (HtmlGenericControl)detailPlaceHolder.FindControl("span_Detail_Col_" + item.Key);
                                            if (span != null)
                                            {
                                                    span.InnerHtml = requestDetail.PartyListData.Where(t => t.FieldKey.Equals(item.Key)).Select(t => t.PartyName).FirstOrDefault();

                                                    span.InnerHtml = Server.HtmlEncode(span.InnerHtml);
                                                }
                                        }
                                        else
                                        {
                                            var ddl = (DropDownList)mainPlaceHolder.FindControl("ddl_" + item.Key);
                                            if (ddl != null)
                                            {
                                                foreach(ListItem item2 in ddl.Items)
                                            {
                                                if(item2.Value.Contains(dicField[item.Key] + "##"))
                                                {
                                                        item2.Selected = true;
                                                        break;
                                                        }
                                            }
                                                ddl.Enabled = checkIfEditable(item.Key);
                                            }
                                        }
                                    }
                                    break;
                                case FieldDataTypesLower.PICKLIST:

                                    // The picklist value arrives as a JSON object, and only its
                                    // Value member is kept, as a string.
                                    PartyListValue partyListValue = JsonConvert.DeserializeObject<PartyListValue>(Convert.ToString(item.Value));
                                    dicField[item.Key] = Convert.ToString(partyListValue.Value);
                                    if (dicField[item.Key] != null && Convert.ToString(dicField[item.Key]) != string.Empty)
                                    {
                                        if (isViewCall)
                                        {
                                            // listOfOptions maps each picklist field to
                                            // label/number pairs. The detail view searches for the
                                            // label whose number, as text, equals the stored
                                            // value. For example, {"Active": 1} with value "1"
                                            // shows "Active". The break only leaves the inner
                                            // loop, and only once a span was found.
                                            foreach (Dictionary<string, int> Keydata in listOfOptions.Where(t => t.fieldName.Equals(item.Key)).Select(t => t.fieldOptions).ToList())
                                            {
                                                foreach(KeyValuePair<string, int> item2 in Keydata)
                                                {
                                                    if(item2.Value.ToString().Equals(dicField[item.Key]))
                                                    {
                                                       var span = (HtmlGenericControl)detailPlaceHolder.FindControl("span_Detail_Col_" + item.Key);
                                                        if (span != null)
                                                        {
                                                            span.InnerHtml = item2.Key;
                                                            span.InnerHtml = Server.HtmlEncode(span.InnerHtml);
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            var ddl = (DropDownList)mainPlaceHolder.FindControl("ddl_" + item.Key);
                                            if (ddl != null)
                                            {
                                                // When no option has that value, FindByValue gives
                                                // null and IndexOf gives -1, which clears the
                                                // selection instead of leaving a stale one.
                                                ddl.SelectedIndex = ddl.Items.IndexOf(ddl.Items.FindByValue(dicField[item.Key]));
                                                ddl.Enabled = checkIfEditable(item.Key);
                                            }
                                        }
                                    }
                                    break;

                                case FieldDataTypesLower.STATE:
                                case FieldDataTypesLower.STATUS:
                                    // State and status are filled only in the detail view; in edit
                                    // mode they are stored in dicField but no control is set.
                                    dicField[item.Key] = lstFormattedValue.Where(t => t.Key.Equals(item.Key)).Select(t => t.Value).FirstOrDefault();
                                    if (dicField[item.Key] != null && Convert.ToString(dicField[item.Key]) != string.Empty && isViewCall)
                                    {
                                            var span = (HtmlGenericControl)detailPlaceHolder.FindControl("span_Detail_Col_" + item.Key);
                                            if (span != null)
                                            {
                                                span.InnerHtml = dicField[item.Key] ?? "";
                                                span.InnerHtml = Server.HtmlEncode(span.InnerHtml);
                                            }
                                }
                                    break;
                            }

                        }
                        // Attributes not in the layout are kept with their raw value, so
                        // dicAllFields can hold more keys than the layout lists.
                        if (!dicField.Keys.Contains(item.Key))
                        {
                            dicField.Add(item.Key, item.Value);

                        }
                    }
                    var blockData = string.Empty;

                    // Converts dicField into dicAllFields. Fields still holding their type name
                    // (listed in the layout but not returned, or of a type the switch leaves
                    // alone) become null, and every other entry keeps its value.
                    foreach (var item in dicField)
                    {
                        if(item.Value != null)
                        {
                         
                            // The comparison is case-insensitive against the upper-cased value. A
                            // real field value that happens to equal one of these words, such as a
                            // text field containing "string", is also stored as null.
                            var validList = new List<string> { "BIGINT", "BOOLEAN", "CALENDARRULES", "CUSTOMER", "DATETIME", "DECIMAL", "DOUBLE", "ENTITYNAME", "INTEGER", "LOOKUP", "MANAGEDPROPERTY", "MEMO", "MONEY", "OWNER", "PARTYLIST", "PICKLIST", "STATE", "STATUS", "STRING" };

                            if(validList.Contains(Convert.ToString(item.Value).ToUpper())){

                                dicAllFields.Add(item.Key, null);
                                blockData = blockData + item.Key + "- null";
                            }else
                            {
                                dicAllFields.Add(item.Key, item.Value);
                                blockData = blockData + item.Key + "- " + Convert.ToString(item.Value);
                            }
                        }
                        else
                        {
                            blockData = blockData + item.Key + "- null";
                            dicAllFields.Add(item.Key, item.Value);
                        }

                    }

                }
            }
            catch (Exception ex)
            {
                // Every failure is reported as a module load exception for this control, and
                // controls already filled before the failure keep their values.
                Exceptions.ProcessModuleLoadException(this, ex);
            }
        }
    }
}
