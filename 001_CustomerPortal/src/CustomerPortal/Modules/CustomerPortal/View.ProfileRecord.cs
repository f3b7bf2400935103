/*
 * Loads one record through the remote service, either the signed-in contact or the record being
 * edited, and shows its values in the page's detail or edit controls. getProfileRecord builds a
 * request from objAdmin credentials and session data, takes the module's field list from the
 * matching layout in loginData, posts it through getServiceData and reads the first record of the
 * reply. Each returned attribute whose layout type is known is converted by type and written
 * either into a span under detailPlaceHolder for a view call or into an input under
 * profilePlaceHolder for an edit call. checkIfEditable decides whether an edit input stays
 * enabled. The results end up in the shared dicAllFields dictionary, which each call resets.
 */
#region USING DIRECTIVES

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Web.Client.ClientResourceManagement;
using System.Net.Http;
using CustomerPortal.Modules.CustomerPortal.Class;
using Newtonsoft.Json;
using DotNetNuke.Services.Exceptions;
using System.Web.Script.Serialization;
using System.Web.UI.HtmlControls;
using DotNetNuke.Services.Localization;
#endregion

namespace CustomerPortal.Modules.CustomerPortal
{
    public partial class View : CustomerPortalModuleBase, IActionable
    {
        //This function is used for get contact profile data
        protected void getProfileRecord(string moduleCode, bool isViewCall)
        {
            try
            {
                #region Get Profile Record
                // dicAllFields is reset first, so an early return or an exception leaves it empty
                // or only partly filled rather than holding the previous call's values.
                dicAllFields = new Dictionary<string, object>();
                CRMCredential objCred = new CRMCredential();
                objCred.Username = objAdmin.UserName;
                objCred.Password = objAdmin.Password;
                objCred.Uri = objAdmin.URL;
                // The contact id always comes from the session, whichever module is being read.
                objCred.Contactid = Convert.ToString(Session["ContactId"]);
                List<PostData> ListOfPostData = new List<PostData>();
                // For the contact module the record asked for is the signed-in user's own contact.
                // Any other module reads the record whose id was kept in ViewState as
                // editRecordID.
                if (moduleCode == "contact")
                {
                    ListOfPostData.Add
                        (new PostData
                        {
                            Key = "id",
                            Value = Convert.ToString(Session["ContactId"]),
                        });
                }
                else
                {
                    ListOfPostData.Add
                       (new PostData
                       {
                           Key = "id",
                           Value = Convert.ToString(ViewState["editRecordID"]),
                       });
                }
                // RoleCode and ModuleCode tell the service whose record and which entity to read.
                // DataRequest "data" with DisplayType "detail" asks for a single record's values.
                RequestData _requestData = new RequestData();
                _requestData.RoleCode = Convert.ToString(Session["RoleCode"]);
                _requestData.ModuleCode = moduleCode;
                _requestData.DataRequest = "data";
                _requestData.DisplayType = "detail";
                _requestData.PostData = ListOfPostData;
                _requestData.Credential = objCred;
                // The layout string is picked by module and view kind: "DetailView" when
                // isViewCall is true, "EditView" otherwise. Its form is a comma list of field
                // names, a semicolon, then a comma list of their types at the same positions.
                string fields = loginData.ListOfLayoutData.Where(t => t.DisplayType == (isViewCall == true ? "DetailView" : "EditView") && t.ModuleCode == moduleCode).
               Select(t => t.Fields).FirstOrDefault();
                _requestData.Fields = fields;
                // Example: "firstname,birthdate;string,datetime" gives names {firstname,
                // birthdate} and types {string, datetime}.
                string[] arryImplementedFields = fields.Split(';')[0].Split(',');
                string[] arryFieldTypes = fields.Split(';')[1].Split(',');

                // dictFields starts out mapping each field name to its type name. As attributes
                // are processed, each entry is overwritten with the field's real value, so an
                // entry still holding a type name at the end means that field was never filled.
                Dictionary<string, dynamic> dictFields = new Dictionary<string, dynamic>();
                for (int i = 0; i < arryImplementedFields.Length; i++)
                {
                    // A field name listed twice keeps the type from its first position.
                    if (!dictFields.Keys.Contains(arryImplementedFields[i]))
                        dictFields.Add(arryImplementedFields[i], arryFieldTypes[i]);

                }

                JavaScriptSerializer ser = new JavaScriptSerializer();
                string json = ser.Serialize(_requestData);
                // The serialized request goes to getServiceData, which returns the JSON reply. An
                // empty reply skips all processing and leaves dicAllFields empty.
                var jsonString = getServiceData("savedata", json);
                if (jsonString != string.Empty)
                {
                    RequestData response = Newtonsoft.Json.JsonConvert.DeserializeObject<RequestData>(jsonString);
                    // The service reports an empty result with this message, and the method then
                    // returns with dicAllFields still empty.
                    if (response.CallDetail.message.Trim().Equals("No data found"))
                    {
                        return;
                    }

                    // The reply's ResponseData holds a JSON list of records. Only the first
                    // record's formatted values and attributes are used below.
                    List<EditValueFields> lstEditFields = JsonConvert.DeserializeObject<List<EditValueFields>>(response.ResponseData);
                    List<Attributes> lstFormatedValues = lstEditFields.Select(t => t.FormattedValues).FirstOrDefault();
                    string value = string.Empty;
                    foreach (var item in lstEditFields.Select(t => t.Attributes).FirstOrDefault())
                    {
                        // Looks up the layout type for this attribute. An attribute not in the
                        // layout gets an empty value here and falls to the else branch below.
                        value = Convert.ToString(dictFields.Where(t => t.Key.Equals(item.Key)).Select(t => t.Value).FirstOrDefault());
                        if (value != null && value != string.Empty)
                        {
                            // The type name is upper-cased so that "datetime" parses as
                            // FieldDataTypesLower.DATETIME. A name that is not a member makes
                            // Enum.Parse throw, which ends the whole method in the outer catch.
                            var fieldDataType = (FieldDataTypesLower)Enum.Parse(typeof(FieldDataTypesLower), value.ToUpper());
                            switch (fieldDataType)
                            {
                                // Plain scalar types are shown as their string form. Blank values
                                // leave both the span and the input untouched.
                                case FieldDataTypesLower.BIGINT:
                                case FieldDataTypesLower.DECIMAL:
                                case FieldDataTypesLower.DOUBLE:
                                case FieldDataTypesLower.INTEGER:
                                case FieldDataTypesLower.MEMO:
                                case FieldDataTypesLower.STRING:
                                    dictFields[item.Key] = Convert.ToString(item.Value);
                                    if (dictFields[item.Key] != null && Convert.ToString(dictFields[item.Key]) != string.Empty)
                                    {
                                        if (isViewCall)
                                        {
                                            HtmlGenericControl spn_col = (HtmlGenericControl)detailPlaceHolder.FindControl("span_Detail_Col_" + item.Key);
                                            if (spn_col != null)
                                            {
                                                // Setting InnerHtml and then re-encoding it makes
                                                // the value display as literal text, so markup in
                                                // the data is not rendered.
                                                spn_col.InnerHtml = dictFields[item.Key] == null ? "" : dictFields[item.Key];
                                                spn_col.InnerHtml = HttpUtility.HtmlEncode(spn_col.InnerHtml);
                                            }
                                        }
                                        else
                                        {
                                            // The password field is never filled back into its
                                            // box. continue moves straight to the next attribute,
                                            // though dictFields already holds the value.
                                            if (item.Key == "new_password")
                                            {
                                                continue;
                                            }
                                            // Edit inputs are found by the "txt_" prefix plus the
                                            // field name.
                                            TextBox txt = (TextBox)profilePlaceHolder.FindControl("txt_" + item.Key);
                                            txt.Text = dictFields[item.Key] == null ? "" : dictFields[item.Key];
                                            txt.Enabled = false;
                                            // Username and email address stay disabled whatever
                                            // checkIfEditable says. Every other text field takes
                                            // its enabled state from checkIfEditable.
                                            if (item.Key == "new_username" || item.Key == "emailaddress1")
                                            {
                                                txt.Enabled = false;
                                            }
                                            else
                                                txt.Enabled = checkIfEditable(item.Key);
                                        }

                                    }

                                    break;
                                case FieldDataTypesLower.BOOLEAN:
                                    dictFields[item.Key] = item.Value;
                                    // The checkbox list is looked up before the value check, but
                                    // it is only used in the edit branch.
                                    CheckBoxList chk = (CheckBoxList)profilePlaceHolder.FindControl("check_" + item.Key);
                                    if (dictFields[item.Key] != null && Convert.ToString(dictFields[item.Key]) != string.Empty)
                                    {
                                        if (isViewCall)
                                        {
                                            HtmlGenericControl spn_col = (HtmlGenericControl)detailPlaceHolder.FindControl("span_Detail_Col_" + item.Key);
                                            if (spn_col != null)
                                            {
                                                // The view shows "Yes" for a true value and "No"
                                                // otherwise.
                                                spn_col.InnerHtml = item.Value != null && Convert.ToBoolean(item.Value) == true ? "Yes" : "No";
                                                spn_col.InnerHtml = HttpUtility.HtmlEncode(spn_col.InnerHtml);
                                            }
                                        }
                                        else
                                        {
                                            // A true value ticks every item in the list. A false
                                            // value leaves the items as they were and only updates
                                            // the enabled state.
                                            if (item.Value != null && Convert.ToBoolean(item.Value) == true)
                                            {
                                                foreach (ListItem val in chk.Items)
                                                {
                                                    val.Selected = true;
                                                }
                                            }
                                            chk.Enabled = checkIfEditable(item.Key);
                                        }
                                    }
                                    break;
                                case FieldDataTypesLower.DATETIME:
                                    // Dates use the service's formatted string, not the raw
                                    // attribute value.
                                    dictFields[item.Key] = lstFormatedValues.Where(t => t.Key.Equals(item.Key)).Select(t => t.Value).FirstOrDefault();
                                    if (dictFields[item.Key] != null && Convert.ToString(dictFields[item.Key]) != string.Empty)
                                    {
                                        if (isViewCall)
                                        {
                                            HtmlGenericControl spn_col = (HtmlGenericControl)detailPlaceHolder.FindControl("span_Detail_Col_" + item.Key);
                                            if (spn_col != null)
                                            {
                                                spn_col.InnerHtml = dictFields[item.Key] == null ? "" : dictFields[item.Key];
                                                spn_col.InnerHtml = HttpUtility.HtmlEncode(spn_col.InnerHtml);
                                            }
                                        }
                                        else
                                        {
                                            // The formatted string is parsed with the current
                                            // culture and rewritten as two-digit month/day,
                                            // four-digit year and 24-hour time, so "2:30 PM"
                                            // becomes "14:30". Any failure in finding the box or
                                            // converting the value is swallowed and the date box
                                            // is left as rendered.
                                            try
                                            {
                                                TextBox txtDate = (TextBox)profilePlaceHolder.FindControl("txtDate_" + item.Key);
                                                DateTime date = Convert.ToDateTime(dictFields[item.Key]);
                                                txtDate.Text = date.ToString("MM/dd/yyyy HH:mm", CultureInfo.InvariantCulture);
                                                txtDate.Enabled = checkIfEditable(item.Key);
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                    }
                                    break;
                                case FieldDataTypesLower.CUSTOMER:
                                case FieldDataTypesLower.LOOKUP:
                                case FieldDataTypesLower.OWNER:
                                    // Customer, lookup and owner values arrive as a JSON object.
                                    // The id is kept for saving, while the name is what the view
                                    // shows.
                                    LookUpWrapper obj = JsonConvert.DeserializeObject<LookUpWrapper>(Convert.ToString(item.Value));
                                    dictFields[item.Key] = Convert.ToString(obj.Id);
                                    if (dictFields[item.Key] != null && Convert.ToString(dictFields[item.Key]) != string.Empty)
                                    {
                                        if (isViewCall)
                                        {
                                            HtmlGenericControl spn_col = (HtmlGenericControl)detailPlaceHolder.FindControl("span_Detail_Col_" + item.Key);
                                            if (spn_col != null)
                                            {
                                                spn_col.InnerHtml = obj.Name;
                                                spn_col.InnerHtml = HttpUtility.HtmlEncode(spn_col.InnerHtml);
                                            }
                                        }
                                        else
                                        {
                                            DropDownList ddl = (DropDownList)profilePlaceHolder.FindControl("ddl_" + item.Key);
                                            if (ddl != null)
                                            {
                                                foreach (ListItem val in ddl.Items)
                                                {
                                                    // Drop-down item values hold an id followed by "##".
                                                    // For id 42, the first item whose value contains
                                                    // "42##" is selected and the loop stops.
                                                    if (Convert.ToString(val.Value).Contains(Convert.ToString(dictFields[item.Key] + "##")))
                                                    {
                                                        val.Selected = true;
                                                        break;
                                                    }
                                                }
                                                ddl.Enabled = checkIfEditable(item.Key);
                                            }
                                        }
                                    }

                                    break;
                                case FieldDataTypesLower.MONEY:
                                    // response.Currency holds a JSON list of currency records. The
                                    // symbol is taken from the first record's "currencysymbol"
                                    // attribute.
                                    string symbol = response.Currency;

                                    List<LookUpWrapper> objcurrency = JsonConvert.DeserializeObject<List<LookUpWrapper>>(symbol);
                                    if (objcurrency != null && objcurrency.Count > 0)
                                    {
                                        symbol = objcurrency[0].Attributes.Where(t => t.Key.Equals("currencysymbol")).Select(t => t.Value).FirstOrDefault();
                                        if (symbol != null)
                                        {
                                            // When a symbol is found, the stored value is the
                                            // formatted amount with the symbol removed, so
                                            // "$1,250.00" with symbol "$" becomes "1,250.00".
                                            // Otherwise the raw attribute value is kept.
                                            string formattedValue = lstFormatedValues.Where(t => t.Key.Equals(item.Key)).Select(t => t.Value).FirstOrDefault();
                                            dictFields[item.Key] = Convert.ToString(formattedValue?.Replace(symbol, ""));
                                        }
                                        else
                                        {
                                            dictFields[item.Key] = item.Value;
                                        }
                                    }

                                    else
                                    {
                                        dictFields[item.Key] = item.Value;
                                    }

                                    // Unlike the other types, money fills its span or input even
                                    // when the value is blank. The view shows the full formatted
                                    // amount, symbol included, while the edit box gets the
                                    // stripped value.
                                    if (isViewCall)
                                    {
                                        HtmlGenericControl spn_col = (HtmlGenericControl)detailPlaceHolder.FindControl("span_Detail_Col_" + item.Key);
                                        if (spn_col != null)
                                        {
                                            spn_col.InnerHtml = lstFormatedValues.Where(t => t.Key.Equals(item.Key)).Select(t => t.Value).FirstOrDefault();
                                            spn_col.InnerHtml = HttpUtility.HtmlEncode(spn_col.InnerHtml);
                                        }
                                    }
                                    else
                                    {
                                        TextBox txt = (TextBox)profilePlaceHolder.FindControl("txt_" + item.Key);
                                        txt.Text = dictFields[item.Key] == null ? "" : dictFields[item.Key];
                                        txt.Enabled = checkIfEditable(item.Key);
                                    }
                                    break;
                                case FieldDataTypesLower.PARTYLIST:
                                    // Party list values come from response.PartyListData rather
                                    // than from the attribute, matched on the trimmed field key.
                                    // The stored value is the party id, and the view shows the
                                    // party name.
                                    dictFields[item.Key] = response.PartyListData.Where(t => t.FieldKey.Equals(item.Key.Trim())).Select(t => t.PartyId).FirstOrDefault();
                                    if (dictFields[item.Key] != null && Convert.ToString(dictFields[item.Key]) != string.Empty)
                                    {
                                        if (isViewCall)
                                        {
                                            HtmlGenericControl spn_col = (HtmlGenericControl)detailPlaceHolder.FindControl("span_Detail_Col_" + item.Key);
                                            if (spn_col != null)
                                            {
                                                spn_col.InnerHtml = response.PartyListData.Where(t => t.FieldKey.Equals(item.Key)).Select(t => t.PartyName).FirstOrDefault();
                                                spn_col.InnerHtml = HttpUtility.HtmlEncode(spn_col.InnerHtml);
                                            }
                                        }
                                        else
                                        {
                                            DropDownList ddl = (DropDownList)profilePlaceHolder.FindControl("ddl_" + item.Key);
                                            if (ddl != null)
                                            {
                                                foreach (ListItem val in ddl.Items)
                                                {
                                                    // Uses the same "id##" containment match as the
                                                    // lookup case, here with the party id.
                                                    if (Convert.ToString(val.Value).Contains(Convert.ToString(dictFields[item.Key] + "##")))
                                                    {
                                                        val.Selected = true;
                                                        break;
                                                    }
                                                }
                                                ddl.Enabled = checkIfEditable(item.Key);
                                            }
                                        }
                                    }
                                    break;
                                case FieldDataTypesLower.PICKLIST:

                                    // The picklist attribute is a JSON object whose Value is the
                                    // option's stored value, for example a numeric code.
                                    PartyListValue picklistValue = JsonConvert.DeserializeObject<PartyListValue>(Convert.ToString(item.Value));
                                    dictFields[item.Key] = Convert.ToString(picklistValue.Value);
                                    if (dictFields[item.Key] != null && Convert.ToString(dictFields[item.Key]) != string.Empty)
                                    {
                                        if (isViewCall)
                                        {
                                            // For the view, the option lists gathered for this
                                            // field in listOfOptions are searched for the entry
                                            // whose Value equals the stored code, and its Key, the
                                            // label, is shown. The break stops at the first match
                                            // within a list.
                                            foreach (var list in listOfOptions.Where(t => t.fieldName.Equals(item.Key)).Select(t => t.fieldOptions).ToList())
                                            {
                                                foreach (var val in list)
                                                {
                                                    if (val.Value.ToString().Equals(Convert.ToString(dictFields[item.Key])))
                                                    {
                                                        HtmlGenericControl spn_col = (HtmlGenericControl)detailPlaceHolder.FindControl("span_Detail_Col_" + item.Key);
                                                        if (spn_col != null)
                                                        {
                                                            spn_col.InnerHtml = val.Key;
                                                            spn_col.InnerHtml = HttpUtility.HtmlEncode(spn_col.InnerHtml);
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        else
                                        {
                                            DropDownList ddl = (DropDownList)profilePlaceHolder.FindControl("ddl_" + item.Key);
                                            if (ddl != null)
                                            {
                                                // When no item has the stored value, FindByValue
                                                // returns null, IndexOf gives -1 and the selection
                                                // is cleared.
                                                ddl.SelectedIndex = ddl.Items.IndexOf(ddl.Items.FindByValue(Convert.ToString(dictFields[item.Key])));
                                                ddl.Enabled = checkIfEditable(item.Key);
                                            }
                                        }
                                    }

                                    break;
                                case FieldDataTypesLower.STATE:
                                case FieldDataTypesLower.STATUS:

                                    // State and status always use the formatted label. They only
                                    // fill a span for a view call, so an edit call just records
                                    // the value in dictFields.
                                    dictFields[item.Key] = lstEditFields.Select(t => t.FormattedValues).FirstOrDefault().Where(t => t.Key.Equals(item.Key)).Select(t => t.Value).FirstOrDefault();
                                    if (dictFields[item.Key] != null && Convert.ToString(dictFields[item.Key]) != string.Empty)
                                    {
                                        if (isViewCall)
                                        {
                                            HtmlGenericControl spn_col = (HtmlGenericControl)detailPlaceHolder.FindControl("span_Detail_Col_" + item.Key);
                                            if (spn_col != null)
                                            {
                                                spn_col.InnerHtml = dictFields[item.Key] == null ? "" : dictFields[item.Key];
                                                spn_col.InnerHtml = HttpUtility.HtmlEncode(spn_col.InnerHtml);
                                            }
                                        }
                                    }
                                    break;
                            }

                        }
                        else
                        {
                            // Attributes the layout does not list are still kept with their raw
                            // value, so dicAllFields can hold more keys than the layout names.
                            if (!dictFields.Keys.Contains(item.Key))
                                dictFields.Add(item.Key, item.Value);
                        }


                    }

                    // Copies dictFields into dicAllFields. Entries that still hold a type name
                    // were never filled from the reply and are stored as null, so dicAllFields
                    // tells filled and unfilled fields apart.
                    foreach (var fieldEntry in dictFields)
                    {
                        if (fieldEntry.Value != null)
                        {

                            List<string> dataTypeNames = new List<string> { "BIGINT", "BOOLEAN", "CALENDARRULES", "CUSTOMER", "DATETIME", "DECIMAL", "DOUBLE", "ENTITYNAME",
          "INTEGER","LOOKUP","MANAGEDPROPERTY","MEMO","MONEY","OWNER","PARTYLIST","PICKLIST","STATE","STATUS","STRING"};
                            // The comparison upper-cases the value, so a layout type such as
                            // "string" matches "STRING".
                            if (dataTypeNames.Contains(Convert.ToString(fieldEntry.Value).ToUpper()))
                            {
                                dicAllFields.Add(fieldEntry.Key, null);
                            }

                            else
                            {
                                dicAllFields.Add(fieldEntry.Key, fieldEntry.Value);
                            }

                        }
                        else
                        {
                            dicAllFields.Add(fieldEntry.Key, fieldEntry.Value);
                        }

                    }
                }


                #endregion
            }
            catch (Exception ex)
            {
                // Any exception, including a bad layout type or a control that is missing or of
                // another kind, is passed to the DotNetNuke module-load handler. dicAllFields then
                // holds only the entries copied before the failure.
                Exceptions.ProcessModuleLoadException(this, ex);
            }
        }
    }
}
