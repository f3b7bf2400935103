/*
 * Loads the current contact's saved CRM record into the sign-up form's controls and fills
 * dicAllFields with each field's value, or null where no value was loaded. getRecord sends one
 * request that carries the admin credentials, the session ContactId and the module's EditView
 * field layout. It then goes through the attributes of the first returned record. Each attribute
 * is converted according to its declared type and written into a TextBox, CheckBoxList or
 * DropDownList, which is found in mainPlaceHolder by a type-specific prefix. The controls,
 * objAdmin and loginData must already be set up before the call. An empty service reply switches
 * the page to the authentication-failed panel.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using CustomerPortal.Modules.CustomerPortal;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Services.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CustomerPortal.Modules.CustomerPortal.Class;

#endregion

namespace CustomerPortal.Modules.CustomerPortal
{
    public partial class PortalSignUp1 : View, IActionable
    {
        /// <summary>
        /// Reads the record for moduleCode through getServiceData and pre-fills the form with it,
        /// rebuilding dicAllFields from scratch.
        /// </summary>
        protected void getRecord(string moduleCode, bool isViewCall)
        {
            try
            {
                // The dictionary is recreated on each call because the Add calls further down
                // would throw on keys left over from an earlier call.
                dicAllFields = new Dictionary<string, object>();
                var credential = new CRMCredential();
                credential.Username = objAdmin.UserName; 
                credential.Password = objAdmin.Password;
                credential.Uri      = objAdmin.URL;
                // If the session has no ContactId, Convert.ToString(null) yields an empty string,
                // so the request is sent with an empty id.
                credential.Contactid = Convert.ToString(Session["ContactId"]);

                var lstPostData = new List<PostData>();
                lstPostData.Add(new PostData { Key = "id", Value = credential.Contactid });

                var obj = new RequestData();
                obj.ModuleCode = moduleCode;
                obj.DataRequest = "data";
                obj.DisplayType = "detail";
                obj.PostData = lstPostData;
                obj.Credential = credential;

                // The layout string holds comma-separated field names, a semicolon, then
                // comma-separated types in the same order, e.g.
                // "firstname,birthdate;string,datetime". If there is no EditView layout for the
                // module, the string is null, Split throws, and the catch below handles it.
                string editViewFields = loginData.ListOfLayoutData.Where(t => t.DisplayType == "EditView" && t.ModuleCode == moduleCode).Select(t => t.Fields).FirstOrDefault();
                obj.Fields        = editViewFields;
                var arrlstFieldNames  = editViewFields.Split(';')[0].Split(',');
                var arrlstFieldTypes = editViewFields.Split(';')[1].Split(',');

                // dicField first maps each field name to its type name, and the loop below
                // overwrites that with the loaded value. A repeated name keeps its first type.
                // Having fewer types than names throws IndexOutOfRangeException.
                var dicField = new Dictionary<string, dynamic>();
                for (int i = 0; i < arrlstFieldNames.Length; i++)
                {
                    if (!dicField.Keys.Contains(arrlstFieldNames[i]))
                    {
                        dicField.Add(arrlstFieldNames[i], arrlstFieldTypes[i]);
                    }
                }

                var json = new JavaScriptSerializer();
                var data = json.Serialize(obj);
                string strRecordDetails = getServiceData("savedata", data);

                // An empty reply is treated as a failed CRM login, not as an empty record.
                if (strRecordDetails != string.Empty)
                {
                    var requestDetail                 = JsonConvert.DeserializeObject<RequestData>(strRecordDetails);
                    var arlstListOfEditFields = JsonConvert.DeserializeObject<List<EditValueFields>>(requestDetail.ResponseData);
                    // Only the first record's FormattedValues and Attributes are read.
                    var lstFormattedFields    = arlstListOfEditFields.Select(t => t.FormattedValues).FirstOrDefault();
                    var strValueType          = string.Empty;
                    foreach (var item in arlstListOfEditFields.Select(t => t.Attributes).FirstOrDefault())
                    {
                        // This looks up the layout type for the attribute. Attributes that are not
                        // in the layout get null, skip the switch, and are added with their raw
                        // value further down.
                        strValueType = dicField.Where(t => t.Key.Equals(item.Key)).Select(t => t.Value).FirstOrDefault();
                        if (strValueType != null && strValueType != string.Empty)
                        {
                            // The type name is upper-cased and parsed into the enum. An
                            // unrecognised name throws ArgumentException, which ends the whole
                            // fill through the outer catch.
                            FieldDataTypesLower fldTypes = (FieldDataTypesLower)Enum.Parse(typeof(FieldDataTypesLower), (strValueType.ToUpper()));
                            switch (fldTypes)
                            {
                                case FieldDataTypesLower.BIGINT:
                                case FieldDataTypesLower.DECIMAL:
                                case FieldDataTypesLower.DOUBLE:
                                case FieldDataTypesLower.INTEGER:
                                case FieldDataTypesLower.MEMO:
                                case FieldDataTypesLower.STRING:
                                    // For numeric and text types the value is stored as a string.
                                    // An empty value uses continue, which moves on to the next
                                    // attribute and leaves the textbox unchanged.
                                    dicField[item.Key] = Convert.ToString(item.Value);
                                    if (dicField[item.Key] == null || Convert.ToString(dicField[item.Key]) == string.Empty)
                                    {
                                        continue;
                                    }
                                    ((TextBox)mainPlaceHolder.FindControl("txt_" + item.Key)).Text = (dicField[item.Key] == null ? "" : dicField[item.Key]);
                                    break;
                                case FieldDataTypesLower.BOOLEAN:
                                    dicField[item.Key] = item.Value;
                                    CheckBoxList chk = (CheckBoxList)mainPlaceHolder.FindControl("check_" + item.Key);
                                    if (dicField[item.Key] == null || Convert.ToString(dicField[item.Key]) == string.Empty)
                                    {
                                        continue;
                                    }
                                    // A true value selects every item in the checkbox list. False
                                    // leaves the items as they are.
                                    if (item.Value != null && Convert.ToBoolean(item.Value) == true)
                                    {
                                        foreach (ListItem listItem in chk.Items)
                                        {
                                            listItem.Selected = true;
                                        }
                                    }
                                    break;
                                case FieldDataTypesLower.DATETIME:
                                    // The date comes from the formatted values rather than the raw
                                    // attribute. Convert.ToDateTime parses it with the current
                                    // culture, and it is rewritten as invariant month/day/year
                                    // with 24-hour time.
                                    dicField[item.Key] = lstFormattedFields.Where(t => t.Key.Equals(item.Key)).Select(t => t.Value).FirstOrDefault();
                                    if (dicField[item.Key] == null || Convert.ToString(dicField[item.Key]) == string.Empty)
                                    {
                                        continue;
                                    }
                                    // A date that cannot be parsed or a missing "txtDate_" textbox
                                    // is ignored, so the field stays blank.
                                    try
                                    {
                                        var txtDate = (TextBox)mainPlaceHolder.FindControl("txtDate_" + item.Key);
                                        DateTime dt = Convert.ToDateTime(dicField[item.Key]);
                                        txtDate.Text = dt.ToString("MM/dd/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                                    }
                                    catch (Exception ex) { }
                                    break;
                                case FieldDataTypesLower.OWNER:
                                case FieldDataTypesLower.LOOKUP:
                                case FieldDataTypesLower.CUSTOMER:
                                    // Lookup, owner and customer values arrive as JSON for
                                    // LookUpWrapper, and only the Id is kept for matching.
                                    var objLookUp = JsonConvert.DeserializeObject<LookUpWrapper>(Convert.ToString(item.Value));
                                    dicField[item.Key] = Convert.ToString(objLookUp.Id);
                                    if (dicField[item.Key] == null || Convert.ToString(dicField[item.Key]) == string.Empty)
                                    {
                                        continue;
                                    }
                                    var ddlLookup = (DropDownList)mainPlaceHolder.FindControl("ddl_" + item.Key);

                                    if (ddlLookup == null)
                                        continue;

                                    foreach (ListItem LookUpItem in ddlLookup.Items)
                                    {
                                        // The dropdown item values start with the id followed by
                                        // "##", so a substring test on "id##" finds the item. The
                                        // first match is selected.
                                        if (LookUpItem.Value.Contains(dicField[item.Key] + "##"))
                                        {
                                            LookUpItem.Selected = true;
                                            break;
                                        }
                                    }
                                    break;
                                case FieldDataTypesLower.MONEY:
                                    // The currency symbol is the "currencysymbol" attribute of the
                                    // first currency record. It is removed from the formatted
                                    // amount, e.g. "$1,250.00" with symbol "$" becomes "1,250.00".
                                    // If there is no currency data or no symbol, the raw value is
                                    // used.
                                    var strCurrency  = requestDetail.Currency;
                                    var lstCurrency = JsonConvert.DeserializeObject<List<LookUpWrapper>>(strCurrency);
                                    var strSymbol    = string.Empty;
                                    if (lstCurrency != null)
                                    {
                                        strSymbol   = lstCurrency[0].Attributes.Where(t => t.Key.Equals("currencysymbol")).Select(t => t.Value).FirstOrDefault(); // "currencysymbol"
                                        if (strSymbol != null)
                                        {
                                            var formattedValue = lstFormattedFields.Where(t => t.Key.Equals(item.Key)).Select(t => t.Value).FirstOrDefault();
                                            dicField[item.Key] = formattedValue.Replace(strSymbol, "");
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
                                    var txtMoney = (TextBox)mainPlaceHolder.FindControl("txt_" + item.Key);
                                    txtMoney.Text = (dicField[item.Key] == null ? "" : dicField[item.Key]);
                                    break;
                                case FieldDataTypesLower.PARTYLIST:
                                    // For a party list, the PartyId whose FieldKey equals the
                                    // trimmed attribute key is used, and it is matched in the
                                    // dropdown the same way as a lookup.
                                    dicField[item.Key] = requestDetail.PartyListData.Where(t => t.FieldKey.Equals(item.Key.Trim())).Select(t => t.PartyId).FirstOrDefault();
                                    if (dicField[item.Key] == null || Convert.ToString(dicField[item.Key]) == string.Empty)
                                    {
                                        continue;
                                    }
                                    var ddlPartyList = (DropDownList)mainPlaceHolder.FindControl("ddl_" + item.Key);

                                    if (ddlPartyList == null)
                                        continue;

                                    foreach (ListItem LookUpItem in ddlPartyList.Items)
                                    {
                                        if (LookUpItem.Value.Contains(dicField[item.Key] + "##"))
                                        {
                                            LookUpItem.Selected = true;
                                            break;
                                        }
                                    }
                                    break;
                                case FieldDataTypesLower.PICKLIST:
                                    // Picklist values are JSON, and only their Value part is used
                                    // to choose the option.
                                    var objPickList = JsonConvert.DeserializeObject<PartyListValue>(Convert.ToString(item.Value));
                                    dicField[item.Key]  = Convert.ToString(objPickList.Value);
                                    if (dicField[item.Key] == null || Convert.ToString(dicField[item.Key]) == string.Empty)
                                    {
                                        continue;
                                    }
                                    var ddlPickList = (DropDownList)mainPlaceHolder.FindControl("ddl_" + item.Key);

                                    if (ddlPickList == null)
                                    {
                                        continue;
                                    }
                                    // FindByValue needs an exact match. When nothing matches,
                                    // IndexOf(null) returns -1, which clears the selection.
                                    ddlPickList.SelectedIndex = ddlPickList.Items.IndexOf(ddlPickList.Items.FindByValue(dicField[item.Key]));

                                    break;

                                default:
                                    break;
                            }
                        }
                        // Only attributes missing from the layout reach this Add. Layout fields
                        // already have a key from the first loop.
                        if (dicField.Keys.Contains(item.Key) == false)
                        {
                            dicField.Add(item.Key, item.Value);
                        }
                    }

                    string strFields = ""; 
                    foreach (KeyValuePair<string, object> field in dicField)
                    {
                        if (field.Value != null)
                        {
                            // A value that still equals a type name was never overwritten, because
                            // the service did not return that field. For example, a layout field
                            // "mobilephone" of type "string" that is missing from the reply still
                            // holds "string" and is stored as null.
                            List<string> dataTypeNames = new List<string>()
                     {
                       "BIGINT"
                      ,"BOOLEAN"
                      ,"CALENDARRULES"
                      ,"CUSTOMER"
                      ,"DATETIME"
                      ,"DECIMAL"
                      ,"DOUBLE"
                      ,"ENTITYNAME"
                      ,"INTEGER"
                      ,"LOOKUP"
                      ,"MANAGEDPROPERTY"
                      ,"MEMO"
                      ,"MONEY"
                      ,"OWNER"
                      ,"PARTYLIST"
                      ,"PICKLIST"
                      ,"STATE"
                      ,"STATUS"
                      ,"STRING"
                     };

                            // The check is case-insensitive against the upper-case list. A real
                            // text value that happens to equal a type name, such as "money", is
                            // also stored as null.
                            if (dataTypeNames.Contains(Convert.ToString(field.Value).ToUpper()))
                            {
                                dicAllFields.Add(field.Key, null);
                                strFields += field.Key + "- null";
                            }
                            else
                            {
                                // Loaded values are stored as converted above. An attribute that
                                // came back empty is stored as an empty string, not null, because
                                // the switch had already overwritten its type name.
                                dicAllFields.Add(field.Key, field.Value);
                                strFields = strFields + field.Key + "- " + Convert.ToString(field.Value);
                            }
                        }
                        else
                        {
                            strFields += field.Key + "- null";
                            // Attributes returned with a null value are kept as null.
                            dicAllFields.Add(field.Key, field.Value);
                        }
                    }
                }
                else
                {
                    // The failure panel is shown and the form wrapper hidden, and no fields are
                    // filled.
                    div_CRMAuthenticationFailed.Style.Add("display", "block");
                    fullwidth_wrapper.Style.Add("display", "none");
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any error in the fill is passed to DotNetNuke's module-load exception handling,
                // so controls already set keep the values written before the error.
                Exceptions.ProcessModuleLoadException(this, ex);
            }
        }
    }
}
