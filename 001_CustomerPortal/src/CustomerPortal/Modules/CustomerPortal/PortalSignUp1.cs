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
        protected void getRecord(string moduleCode, bool isViewCall)
        {
            try
            {
                dicAllFields = new Dictionary<string, object>();
                var credential = new CRMCredential();
                credential.Username = objAdmin.UserName; 
                credential.Password = objAdmin.Password;
                credential.Uri      = objAdmin.URL;
                credential.Contactid = Convert.ToString(Session["ContactId"]);

                var lstPostData = new List<PostData>();
                lstPostData.Add(new PostData { Key = "id", Value = credential.Contactid });

                var obj = new RequestData();
                obj.ModuleCode = moduleCode;
                obj.DataRequest = "data";
                obj.DisplayType = "detail";
                obj.PostData = lstPostData;
                obj.Credential = credential;

                string editViewFields = string.Empty;
                editViewFields = loginData.ListOfLayoutData.Where(t => t.DisplayType == "EditView" && t.ModuleCode == moduleCode).Select(t => t.Fields).FirstOrDefault();
                obj.Fields        = editViewFields;
                var arrlstLabels  = editViewFields.Split(';')[0].Split(',');
                var arrlstColumns = editViewFields.Split(';')[1].Split(',');

                var id = new Dictionary<string, dynamic>();
                for (int i = 0; i < arrlstLabels.Length; i++)
                {
                    if (!id.Keys.Contains(arrlstLabels[i]))
                    {
                        id.Add(arrlstLabels[i], arrlstColumns[i]);
                    }
                }

                var json = new JavaScriptSerializer();
                var data = json.Serialize(obj);
                string strRecordDetails = getServiceData("savedata", data);

                if (strRecordDetails != string.Empty)
                {
                    var guest                 = JsonConvert.DeserializeObject<RequestData>(strRecordDetails);
                    var arlstListOfEditFields = JsonConvert.DeserializeObject<List<EditValueFields>>(guest.ResponseData);
                    var lstFormattedFields    = arlstListOfEditFields.Select(t => t.FormattedValues).FirstOrDefault();
                    var strValueType          = string.Empty;
                    foreach (var item in arlstListOfEditFields.Select(t => t.Attributes).FirstOrDefault())
                    {
                        strValueType = id.Where(t => t.Key.Equals(item.Key)).Select(t => t.Value).FirstOrDefault();
                        if (strValueType != null && strValueType != string.Empty)
                        {
                            FieldDataTypesLower fldTypes = (FieldDataTypesLower)Enum.Parse(typeof(FieldDataTypesLower), (strValueType.ToUpper()));
                            switch (fldTypes)
                            {
                                case FieldDataTypesLower.BIGINT:
                                case FieldDataTypesLower.DECIMAL:
                                case FieldDataTypesLower.DOUBLE:
                                case FieldDataTypesLower.INTEGER:
                                case FieldDataTypesLower.MEMO:
                                case FieldDataTypesLower.STRING:
                                    id[item.Key] = Convert.ToString(item.Value);
                                    if (id[item.Key] == null || Convert.ToString(id[item.Key]) == string.Empty)
                                    {
                                        continue;
                                    }
                                    ((TextBox)mainPlaceHolder.FindControl("txt_" + item.Key)).Text = (id[item.Key] == null ? "" : id[item.Key]);
                                    break;
                                case FieldDataTypesLower.BOOLEAN:
                                    id[item.Key] = item.Value;
                                    CheckBoxList chk = (CheckBoxList)mainPlaceHolder.FindControl("check_" + item.Key);
                                    if (id[item.Key] == null || Convert.ToString(id[item.Key]) == string.Empty)
                                    {
                                        continue;
                                    }
                                    if (item.Value != null && Convert.ToBoolean(item.Value) == true)
                                    {
                                        foreach (var ListItem in chk.Items)
                                        {
                                            ((ListItem)ListItem).Selected = true;
                                        }
                                    }
                                    break;
                                case FieldDataTypesLower.DATETIME:
                                    id[item.Key] = lstFormattedFields.Where(t => t.Key.Equals(item.Key)).Select(t => t.Value).FirstOrDefault();
                                    if (id[item.Key] == null || Convert.ToString(id[item.Key]) == string.Empty)
                                    {
                                        continue;
                                    }
                                    try
                                    {
                                        var txtDate1_11 = (TextBox)mainPlaceHolder.FindControl("txtDate_" + item.Key);
                                        DateTime dt1 = Convert.ToDateTime(id[item.Key]);
                                        txtDate1_11.Text = dt1.ToString("MM/dd/yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
                                    }
                                    catch (Exception ex) { }
                                    break;
                                case FieldDataTypesLower.OWNER:
                                case FieldDataTypesLower.LOOKUP:
                                case FieldDataTypesLower.CUSTOMER:
                                    var objLookUp = JsonConvert.DeserializeObject<LookUpWrapper>(Convert.ToString(item.Value));
                                    id[item.Key] = Convert.ToString(objLookUp.Id);
                                    if (id[item.Key] == null || Convert.ToString(id[item.Key]) == string.Empty)
                                    {
                                        continue;
                                    }
                                    var ddl1_11 = (DropDownList)mainPlaceHolder.FindControl("ddl_" + item.Key);

                                    if (ddl1_11 == null)
                                        continue;

                                    foreach (ListItem LookUpItem in ddl1_11.Items)
                                    {
                                        if (LookUpItem.Value.Contains(id[item.Key] + "##"))
                                        {
                                            LookUpItem.Selected = true;
                                            break;
                                        }
                                    }
                                    break;
                                case FieldDataTypesLower.MONEY:
                                    var strCurrency  = guest.Currency;
                                    var lstPriceList = JsonConvert.DeserializeObject<List<LookUpWrapper>>(strCurrency);
                                    var strSymbol    = string.Empty;
                                    if (lstPriceList != null)
                                    {
                                        strSymbol   = lstPriceList[0].Attributes.Where(t => t.Key.Equals("currencysymbol")).Select(t => t.Value).FirstOrDefault(); // "currencysymbol"
                                        if (strSymbol != null)
                                        {
                                            var nullval = lstFormattedFields.Where(t => t.Key.Equals(item.Key)).Select(t => t.Value).FirstOrDefault();
                                            id[item.Key] = nullval.Replace(strSymbol, "");
                                        }
                                        else
                                        {
                                            id[item.Key] = item.Value;
                                        }
                                    }
                                    else
                                    {
                                        id[item.Key] = item.Value;
                                    }
                                    var txtMoney1_11 = (TextBox)mainPlaceHolder.FindControl("txt_" + item.Key);
                                    txtMoney1_11.Text = (id[item.Key] == null ? "" : id[item.Key]);
                                    break;
                                case FieldDataTypesLower.PARTYLIST:
                                    id[item.Key] = guest.PartyListData.Where(t => t.FieldKey.Equals(item.Key.Trim())).Select(t => t.PartyId).FirstOrDefault();
                                    if (id[item.Key] == null || Convert.ToString(id[item.Key]) == string.Empty)
                                    {
                                        continue;
                                    }
                                    var ddlPartyList_11 = (DropDownList)mainPlaceHolder.FindControl("ddl_" + item.Key);

                                    if (ddlPartyList_11 == null)
                                        continue;

                                    foreach (ListItem LookUpItem in ddlPartyList_11.Items)
                                    {
                                        if (LookUpItem.Value.Contains(id[item.Key] + "##"))
                                        {
                                            LookUpItem.Selected = true;
                                            break;
                                        }
                                    }
                                    break;
                                case FieldDataTypesLower.PICKLIST:
                                    var objPickList = JsonConvert.DeserializeObject<PartyListValue>(Convert.ToString(item.Value));
                                    id[item.Key]  = Convert.ToString(objPickList.Value);
                                    if (id[item.Key] == null || Convert.ToString(id[item.Key]) == string.Empty)
                                    {
                                        continue;
                                    }
                                    var ddlPickList = (DropDownList)mainPlaceHolder.FindControl("ddl_" + item.Key);

                                    if (ddlPickList == null)
                                    {
                                        continue;
                                    }
                                    ddlPickList.SelectedIndex = ddlPickList.Items.IndexOf(ddlPickList.Items.FindByValue(id[item.Key]));

                                    break;

                                default:
                                    break;
                            }
                        }
                        if (id.Keys.Contains(item.Key) == false)
                        {
                            id.Add(item.Key, item.Value);
                        }
                    }

                    string strFields = ""; 
                    foreach (KeyValuePair<string, object> lst in id)
                    {
                        if (lst.Value != null)
                        {
                            List<string> comma_dictionary = new List<string>()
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

                            if (comma_dictionary.Contains(Convert.ToString(lst.Value).ToUpper()))
                            {
                                dicAllFields.Add(lst.Key, null);
                                strFields += lst.Key + "- null";
                            }
                            else
                            {
                                dicAllFields.Add(lst.Key, lst.Value);
                                strFields = strFields + lst.Key + "- " + Convert.ToString(lst.Value);
                            }
                        }
                        else
                        {
                            strFields += lst.Key + "- null";
                            dicAllFields.Add(lst.Key, lst.Value);
                        }
                    }
                }
                else
                {
                    div_CRMAuthenticationFailed.Style.Add("display", "block");
                    fullwidth_wrapper.Style.Add("display", "none");
                    return;
                }
            }
            catch (Exception ex)
            {
                Exceptions.ProcessModuleLoadException(this, ex);
            }
        }
    }
}
