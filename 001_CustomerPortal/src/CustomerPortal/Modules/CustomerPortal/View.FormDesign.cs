/*
 * Builds the portal view's dynamic WebForms markup at run time and routes clicks on the dashboard
 * links it creates. Form rendering walks a list of panel fields, drops lookup targets the user
 * cannot access, and gives each remaining field a column div, a form-group div, a label and an
 * input control chosen by its type. A separate method fetches lookup options from the service into
 * the shared dropDownData list. Every element helper places its control by a string target: one of
 * the named placeholders, or the ID of a div already added under one of them. Parents must
 * therefore be created before their children.
 */
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using CustomerPortal.Modules.CustomerPortal.Class;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using System.Net.Http;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using System.Web.UI.HtmlControls;
using DotNetNuke.Security.Roles;

namespace CustomerPortal.Modules.CustomerPortal
{
    public partial class View :CustomerPortalModuleBase, IActionable
    {
        /// <summary>
        /// Gathers the accessible entity names from all comma lists into one list without repeats,
        /// then asks the service for their list-lookup data. dropDownData is reset first, so it
        /// stays an empty list when nothing is accessible, no user name is set, or the service
        /// returns nothing.
        /// </summary>
        void getAllDropDowns(List<string> tempEntityList,string moduleName)
        {
            dropDownData = new List<PostData>();
            String strEntityString = string.Empty;
            foreach (string tempData in tempEntityList)
            {
                string[] tempPickList = tempData.Split(',');
                foreach (string tempSingleData in tempPickList)
                {
                    // The access check lower-cases and trims the name, but the name is stored as
                    // written. So "Account" passes the check and is kept with its capital letter.
                    if (globalAccessibleModules.Contains(tempSingleData.ToLower().Trim()))
                    {
                        // Padding both sides with commas matches whole names only. With
                        // ",account,contact" the test string is ",account,contact,", which
                        // contains ",contact," but not ",count,". The match is case-sensitive.
                        if (!(strEntityString + ",").Contains("," + tempSingleData + ","))
                        {
                            strEntityString = strEntityString + "," + tempSingleData;
                        }
                    }
                }
            }
            if (strEntityString != string.Empty)
            {
                // Each name was added with a leading comma, so only the first character has to go,
                // as in ",account,contact" becoming "account,contact".
                strEntityString = strEntityString.Remove(0, 1);
                string crmUserName = objAdmin.UserName;
                // The request is sent only when an admin user name is set; otherwise dropDownData
                // stays empty.
                if (crmUserName != null && crmUserName != "")
                {
                    CRMCredential tempCred = new CRMCredential();
                    tempCred.Username = objAdmin.UserName;
                    tempCred.Password = objAdmin.Password;
                    tempCred.Uri = objAdmin.URL;
                    // Session values that are missing become empty strings through
                    // Convert.ToString, so the request still goes out.
                    tempCred.Contactid = Convert.ToString(Session["ContactId"]);
                    RequestData TempRequest = new RequestData();
                    TempRequest.RoleCode = Convert.ToString(this.Session["RoleCode"]);
                    TempRequest.ModuleCode = moduleName;
                    TempRequest.DataRequest = "data";
                    TempRequest.DisplayType = "list-lookup";
                    TempRequest.Credential = tempCred;
                    TempRequest.Fields = strEntityString;
                    var ser = new JavaScriptSerializer();
                    var serializedPost = ser.Serialize(TempRequest);
                    // The serialized request is sent as JSON text. An empty reply is treated as
                    // "no data".
                    string serviceResult = getServiceData("savedata", serializedPost);
                    if (serviceResult != string.Empty)
                    {
                        RequestData TempResponse = JsonConvert.DeserializeObject<RequestData>(serviceResult);
                        // ResponseData is itself a JSON string and is parsed a second time into
                        // the option list.
                        if (TempResponse.ResponseData != null)
                        {
                            dropDownData = JsonConvert.DeserializeObject<List<PostData>>(TempResponse.ResponseData);
                        }
                    }
                }
            }
        }
        
        #region Private functions
        /// <summary>
        /// Renders one row of panel fields into parentDivName. Fields that are null, have no type,
        /// are of type customer, or are lookup-style with no accessible target are skipped, and no
        /// wrappers are created for them. Note that field.lookup_entity is changed in place, so the
        /// caller's field list is altered.
        /// </summary>
        void createFormDesign(List<PanelField> row, string parentDivName)
        {

            foreach (PanelField field in row)
            {
                string divParentName ="";
                if (field != null && field.type != null)
                {
                    String lookup_entity = "";
                    // The type is compared case-insensitively here, so "Customer" and "customer"
                    // are both skipped before anything is rendered.
                    if(field.type.ToLower() != "customer")
                    {
                        if (field.type.ToLower() == "owner" || field.type.ToLower() == "partylist" || field.type.ToLower() == "customer" || field.type.ToLower() == "lookup")
                        {
                            if (field.lookup_entity != null && field.lookup_entity != "")
                            {
                                // Names are trimmed for the access check but kept untrimmed in the
                                // new list. With "account, contact" and only contact accessible,
                                // lookup_entity becomes " contact", keeping its leading space.
                                String[] allEntities = field.lookup_entity.Split(',');
                                int hasAccessEntityCount = 0;
                                foreach (String singleEntity in allEntities)
                                {
                                    if (globalAccessibleModules.Contains(singleEntity.Trim().ToLower()))
                                    {
                                        hasAccessEntityCount++;
                                        if (lookup_entity == "")
                                        {
                                            lookup_entity = singleEntity;
                                        }
                                        else
                                        {
                                            lookup_entity = lookup_entity + "," + singleEntity;
                                        }
                                    }
                                }
                                // If no listed target is accessible, or the list is empty, the
                                // field is skipped entirely.
                                if (hasAccessEntityCount > 0)
                                {
                                    field.lookup_entity = lookup_entity;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                continue;
                            }
                        }
                        // The wrapper IDs hold the field name: "div_field_parent_wrapper_" plus
                        // name for the column, and "div_field_wrapper" plus name (no underscore)
                        // for the form group. Later calls find the parent by exactly these
                        // strings.
                        createDiv("div_field_parent_wrapper_" + field.name, "scp-col-6", parentDivName);

                        // In the contact module, the username, password and email fields are
                        // forced to required whatever the metadata says. This also changes the
                        // field object itself.
                        if (System.Convert.ToString(Session["modulename"]) == "contact")
                        {
                            if (field.name.Equals("new_username") || field.name.Equals("new_password") || field.name.Equals("emailaddress1"))
                            {
                                field.required = true;
                            }
                        }

                        // Required fields only get the extra "required" CSS class on their form
                        // group; no validation is added here.
                        if (field.required)
                        {
                            createDiv("div_field_wrapper" + field.name, "scp-form-group required", "div_field_parent_wrapper_" + field.name);
                        }
                        else
                        {
                            createDiv("div_field_wrapper" + field.name, "scp-form-group", "div_field_parent_wrapper_" + field.name);
                        }
                        createHTMLLabel("label_field_" + field.name, "", field.label_value, "div_field_wrapper" + field.name);
              
                        divParentName = "div_field_wrapper" + field.name;
                        // Enum.Parse is case-sensitive and throws ArgumentException when
                        // field.type does not name a FieldDataTypes member, even though the checks
                        // above lower-cased the type.
                        switch ((FieldDataTypes)Enum.Parse(typeof(FieldDataTypes), field.type))
                        {
                            case FieldDataTypes.String:
                                // Every text-like type uses the same text control; only the
                                // ValidationType passed differs.
                                createTextControl(field, divParentName, ValidationType.valString);
                                break;
                            case FieldDataTypes.BigInt:
                                createTextControl(field, divParentName, ValidationType.valBigInt);
                                break;
                            case FieldDataTypes.DateTime:
                                createTextControl(field, divParentName, ValidationType.valDateTime);
                                break;
                            case FieldDataTypes.Decimal:
                                createTextControl(field, divParentName, ValidationType.valDecimal);
                                break;
                            case FieldDataTypes.Double:
                                createTextControl(field, divParentName, ValidationType.valDouble);
                                break;
                            case FieldDataTypes.Integer:
                                createTextControl(field, divParentName, ValidationType.valInteger);
                                break;
                            case FieldDataTypes.Memo:
                                createTextControl(field, divParentName, ValidationType.valMemo);
                                break;
                            case FieldDataTypes.Money:
                                createTextControl(field, divParentName, ValidationType.valMoney);
                                break;
                            case FieldDataTypes.Customer:
                                createDropDownControl(field, divParentName, field.label_value,false);
                                break;
                            case FieldDataTypes.Lookup:
                                createDropDownControl(field, divParentName, field.label_value, false);
                                break;
                            case FieldDataTypes.Owner:
                                createDropDownControl(field, divParentName, field.label_value, false);
                                break;
                            case FieldDataTypes.PartyList:
                                createDropDownControl(field, divParentName, field.label_value, false);
                                break;
                            case FieldDataTypes.Picklist:
                                // Picklist is the only drop-down type that passes true as the last
                                // argument. Customer, Lookup, Owner and PartyList all pass false.
                                createDropDownControl(field, divParentName, field.label_value,true);
                                break;
                            case FieldDataTypes.Boolean:
                                // Checkboxes always start with the item value "0".
                                string strData = "0";
                                createCheckBox(field, divParentName, strData);
                                break;
                            default: break;
                        }
                    }
                }
            }
        }
        #endregion;
        /// <summary>
        /// Works like createFormDesign but uses the profile variants of the text, drop-down and
        /// checkbox builders. Here only username and email, not password, are forced to required
        /// for contacts. Skipped fields and the in-place changes to lookup_entity and required
        /// follow the same rules.
        /// </summary>
        void createProfileFormDesign(List<PanelField> row, string parentDivName)
        {

            foreach (PanelField field in row)
            {
                string divParentName = "";
                if (field != null && field.type != null)
                {
                    if (field.type.ToLower() != "customer")
                    {
                        String lookup_entity = "";
                        if (field.type.ToLower() == "owner" || field.type.ToLower() == "partylist" || field.type.ToLower() == "customer" || field.type.ToLower() == "lookup")
                        {
                            if (field.lookup_entity != null && field.lookup_entity != "")
                            {
                                string[] allEntities = field.lookup_entity.Split(',');
                                int hasAccessEntityCount = 0;
                                foreach (string singleEntity in allEntities)
                                {
                                    if (globalAccessibleModules.Contains(singleEntity.Trim().ToLower()))
                                    {
                                        hasAccessEntityCount++;
                                        if (lookup_entity == "")
                                        {
                                            lookup_entity = singleEntity;
                                        }
                                        else
                                        {
                                            lookup_entity = lookup_entity + "," + singleEntity;
                                        }
                                    }
                                }
                                if (hasAccessEntityCount > 0)
                                {
                                    field.lookup_entity = lookup_entity;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                continue;
                            }
                        }
                        // Uses the same wrapper ID pattern as the main form, so the two forms'
                        // wrappers for one field name share IDs. Each one is only found within the
                        // placeholder it was added to.
                        createDiv("div_field_parent_wrapper_" + field.name, "scp-col-6", parentDivName);

                        if (System.Convert.ToString(Session["modulename"]) == "contact")
                        {
                            if (field.name.Equals("new_username") || field.name.Equals("emailaddress1"))
                            {
                                field.required = true;
                            }
                        }

                        if (field.required)
                        {
                                    createDiv("div_field_wrapper" + field.name, "scp-form-group required", "div_field_parent_wrapper_" + field.name);
                        }
                        else
                        {
                            createDiv("div_field_wrapper" + field.name, "scp-form-group", "div_field_parent_wrapper_" + field.name);
                        }
                        createHTMLLabel("label_field_" + field.name, "", field.label_value, "div_field_wrapper" + field.name);
                        
                        divParentName = "div_field_wrapper" + field.name;
                        // As in the main form, an unknown or differently cased type string makes
                        // Enum.Parse throw.
                        switch ((FieldDataTypes)Enum.Parse(typeof(FieldDataTypes), field.type))
                        {
                            case FieldDataTypes.String:
                                createProfileTextControl(field, divParentName, ValidationType.valString);
                                break;
                            case FieldDataTypes.BigInt:
                                createProfileTextControl(field, divParentName, ValidationType.valBigInt);
                                break;
                            case FieldDataTypes.DateTime:
                                createProfileTextControl(field, divParentName, ValidationType.valDateTime);
                                break;
                            case FieldDataTypes.Decimal:
                                createProfileTextControl(field, divParentName, ValidationType.valDecimal);
                                break;
                            case FieldDataTypes.Double:
                                createProfileTextControl(field, divParentName, ValidationType.valDouble);
                                break;
                            case FieldDataTypes.Integer:
                                createProfileTextControl(field, divParentName, ValidationType.valInteger);
                                break;
                            case FieldDataTypes.Memo:
                                createProfileTextControl(field, divParentName, ValidationType.valMemo);
                                break;
                            case FieldDataTypes.Money:
                                createProfileTextControl(field, divParentName, ValidationType.valMoney);
                                break;
                            case FieldDataTypes.Customer:
                                createProfileDropDownControl(field, divParentName, field.label_value, false);
                                break;
                            case FieldDataTypes.Lookup:
                                createProfileDropDownControl(field, divParentName, field.label_value, false);
                                break;
                            case FieldDataTypes.Owner:
                                createProfileDropDownControl(field, divParentName, field.label_value, false);
                                break;
                            case FieldDataTypes.PartyList:
                                createProfileDropDownControl(field, divParentName, field.label_value, false);
                                break;
                            case FieldDataTypes.Picklist:
                                createProfileDropDownControl(field, divParentName, field.label_value, true);
                                break;
                            case FieldDataTypes.Boolean:
                                string strData = "0";
                                createProfileCheckBox(field, divParentName, strData);
                                break;
                            default: break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Creates a postback link whose client script records a value before posting, and whose
        /// server Click goes to LinkControl_Click. It is added either to one of four named
        /// placeholders, or, when controlToAdd is a div ID, to that div inside the placeholder
        /// named by Placeholder.
        /// </summary>
        void createLinkButtonDashboard(string name, string classname, string textData, string controlToAdd, string Placeholder)
        {
            LinkButton dynamicLink = new LinkButton();
            dynamicLink.ID = name;
            dynamicLink.CssClass = classname;
            // The visible text is HTML-encoded, but CommandArgument below holds the raw textData.
            dynamicLink.Text = HttpUtility.HtmlEncode(textData);
          
            // User-menu links map to a fixed "userinfo" value only for MyProfile, ManagePage and
            // Logout. Any other "link_User_" name gets no client script.
            if (name.StartsWith("link_User_"))
            {
                String strValue = name.Replace("link_User_", "");
                if (strValue == "MyProfile")
                {
                    dynamicLink.OnClientClick = "setValueBeforePostback('userinfo','MyProfile')";
                }
                else if(strValue == "ManagePage")
                {
                    dynamicLink.OnClientClick = "setValueBeforePostback('userinfo','ManagePage')";
                }
                else if (strValue == "Logout")
                {
                    dynamicLink.OnClientClick = "setValueBeforePostback('userinfo','Logout')";
                }
              
            }
            else
            {
                String strValue = string.Empty;
                // Replace removes every occurrence of the prefix. "link_ViewAll_account" gives
                // 'account', and "link_account" also gives 'account'.
                if (name.StartsWith("link_ViewAll_"))
                {
                    strValue = name.Replace("link_ViewAll_", "");
                }
                else
                {
                    strValue = name.Replace("link_", "");
                }
                if (strValue != string.Empty) {
                    dynamicLink.OnClientClick = "setValueBeforePostback('view','" + strValue + "')";
                }
            }
            // The handler is attached whenever the link is built. ASP.NET raises Click for a
            // dynamic control only if it is recreated with the same ID on the postback.
            dynamicLink.Click += new EventHandler(LinkControl_Click);
            // LinkControl_Click reads only the part before the first '^'. The name must therefore
            // contain no '^', which is why names encode it as "###".
            dynamicLink.CommandArgument = string.Format("{0}^{1}", name, textData);
            if (controlToAdd.Equals("mainPlaceHolder"))
            {
                mainPlaceHolder.Controls.Add(dynamicLink);
            }
            else if (controlToAdd.Equals("dbTopModulesPlaceholder"))
            {
                dbTopModulesPlaceholder.Controls.Add(dynamicLink);
            }
            else if (controlToAdd.Equals("dbRecentActivityPlaceholder"))
            {
                dbRecentActivityPlaceholder.Controls.Add(dynamicLink);
            }
            else if (controlToAdd.Equals("profilePlaceHolder"))
            {
                profilePlaceHolder.Controls.Add(dynamicLink);
            }
            else if (Placeholder == "dbTopModulesPlaceholder") {
                ((HtmlGenericControl)dbTopModulesPlaceholder.FindControl(controlToAdd)).Controls.Add(dynamicLink);
            } else if (Placeholder == "dbRecentActivityPlaceholder") {
                ((HtmlGenericControl)dbRecentActivityPlaceholder.FindControl(controlToAdd)).Controls.Add(dynamicLink);
            }
        }
        /// <summary>
        /// Decodes the clicked link's name and either lists a module's records or opens one recent
        /// record. For example, "dbTopModule###ViewAll###account" becomes
        /// "dbTopModule^ViewAll^account" and lists the account module.
        /// </summary>
        void LinkControl_Click(object sender, EventArgs e)
        {
            // Resets the postback marker on every link click, before any branch runs.
            txtPostBackValue.Text = "0";
            String commandData = (sender as LinkButton).CommandArgument.Split('^')[0];
            String moduleName = "";
            commandData = commandData.Replace("###", "^");
            // These checks use Contains, which is case-sensitive. "recentViewAllLink^" does not
            // contain "recentlink^", so recent view-all links reach the third branch and not the
            // second.
            if (commandData.Contains("dbTopModule^ViewAll^"))
            {
                
                txtSearchName.Text = string.Empty;
                
                moduleName = commandData.Replace("dbTopModule^ViewAll^", "");
                // Clearing these ViewState keys leaves any edit mode or saved layout, so the list
                // view renders fresh.
                ViewState["isEditCall"] = null;
                ViewState["Layout"] = null;
                Session["modulename"] = moduleName;

                if (isStandAlone)
                {
                    Session["isAddSubModule"] = false;
                    // In stand-alone mode the sub-module flag is cleared before fillUpRepeater
                    // runs.
                    fillUpRepeater();
                }
                mainPlaceHolder.Controls.Clear();
                // Opens page 1 of the module's records, newest first by createdon, with an empty
                // search term, after the old controls are removed.
                getListofRecords(moduleName,"", "createdon","desc",1, true);
            }
            else if (commandData.Contains("recentlink^"))
            {
                String[] recentData = commandData.Split('^');
                // Needs exactly "recentlink", the module and the record ID.
                // "recentlink###account###<id>" splits into three parts; any other count does
                // nothing.
                if (recentData.Length == 3)
                {
                    moduleName = recentData[1];
                    Session["modulename"] = moduleName;
                    string UID = recentData[2];

                    if (isStandAlone)
                    {
                        Session["isAddSubModule"] = false;
                        fillUpRepeater();
                    }
                    // The record ID is stored before checkpermission runs. When the check returns
                    // false, Session["modulename"] is already changed but no detail is shown.
                    ViewState["editRecordID"]=UID;
                    if (checkpermission() == false)
                    {
                        return;
                    }
                    showDetailofRecord(moduleName);
                }
            }
            else if (commandData.Contains("recentViewAllLink^"))
            {

                // Same steps as the top-module view-all branch, with the module taken from the
                // text after "recentViewAllLink^".
                txtSearchName.Text = string.Empty;
                moduleName = commandData.Replace("recentViewAllLink^", "");
                ViewState["isEditCall"] = null;
                ViewState["Layout"] = null;
                Session["modulename"] = moduleName;

                if (isStandAlone)
                {
                    Session["isAddSubModule"] = false;
                    fillUpRepeater();
                }
                mainPlaceHolder.Controls.Clear();
                getListofRecords(moduleName, "", "createdon", "desc", 1, true);
            }
        }

        /// <summary>
        /// heading is the tag name, such as "h3". The text is HTML-encoded into InnerHtml, so
        /// markup in it is shown literally rather than rendered.
        /// </summary>
        void createHeading(string name, string classname, string textData, string controlToAdd, string heading)
        {
            HtmlGenericControl dynamicHeading = new HtmlGenericControl(heading);
            dynamicHeading.ID = name;
            dynamicHeading.Attributes.Add("class", classname);
            dynamicHeading.InnerHtml = HttpUtility.HtmlEncode(textData);
            addHTMLChildToControl(dynamicHeading, controlToAdd);

        }
        /// <summary>
        /// Builds an &lt;i&gt; element, often used for icon classes, with encoded text. It is
        /// placed by the same routing as the other helpers.
        /// </summary>
        void createHTMLItalic(string name, string classname, string textData, string controlToAdd)
        {
            HtmlGenericControl dynamicItalic = new HtmlGenericControl("i");
            dynamicItalic.ID = name;
            dynamicItalic.Attributes.Add("class", classname);
            dynamicItalic.InnerHtml = HttpUtility.HtmlEncode(textData);
            addHTMLChildToControl(dynamicItalic, controlToAdd);

        }
        /// <summary>
        /// The label text, usually field.label_value, is encoded, so field labels cannot inject
        /// markup.
        /// </summary>
        void createHTMLLabel(string name, string classname, string textData, string controlToAdd)
        {
            HtmlGenericControl dynamicLabel = new HtmlGenericControl("label");
            dynamicLabel.ID = name;
            dynamicLabel.Attributes.Add("class", classname);
            dynamicLabel.InnerHtml = HttpUtility.HtmlEncode(textData);
            addHTMLChildToControl(dynamicLabel, controlToAdd);

        }
        /// <summary>
        /// Same pattern as the other helpers, with a span tag.
        /// </summary>
        void createSpan(string name,string classname,string textData,string controlToAdd)
        {
            HtmlGenericControl dynamicSpan = new HtmlGenericControl("span");
            dynamicSpan.ID = name;
            dynamicSpan.Attributes.Add("class", classname);
            dynamicSpan.InnerHtml = HttpUtility.HtmlEncode(textData);
            addHTMLChildToControl(dynamicSpan, controlToAdd);

        }

        /// <summary>
        /// Returns the new div even when addHTMLChildToControl did not add it because the ID was
        /// already present. Callers should not assume the returned instance is on the page.
        /// </summary>
        HtmlGenericControl createDiv(string divName, string divClass,string controlToAdd)
        {
            HtmlGenericControl newDiv = new HtmlGenericControl("div");
            newDiv.ID = divName;
            newDiv.Attributes.Add("class", divClass);
            addHTMLChildToControl(newDiv, controlToAdd);
            return newDiv;
        }
        /// <summary>
        /// Adds the child to a named placeholder, or else to the first div with ID controlToAdd
        /// found in main, detail, dashboard top modules, recent activity, then profile. Nothing is
        /// added when a control with the same ID is already there, or when no parent div is found;
        /// in both cases nothing is thrown.
        /// </summary>
        void addHTMLChildToControl(HtmlGenericControl childControl,string controlToAdd)
        {
            
            if (controlToAdd.Equals("mainPlaceHolder"))
            {
                // FindControl searches the placeholder's naming container. Rebuilding the same
                // element on a later pass is therefore a no-op rather than a duplicate-ID error.
                if (((HtmlGenericControl)mainPlaceHolder.FindControl(childControl.ID)) == null)
                {
                    mainPlaceHolder.Controls.Add(childControl);
                }
            }
            else if (controlToAdd.Equals("detailPlaceHolder")) {
                if (((HtmlGenericControl)detailPlaceHolder.FindControl(childControl.ID)) == null)
                {
                    detailPlaceHolder.Controls.Add(childControl);
                }
            }
            else if (controlToAdd.Equals("noteAddPlaceholder"))
            {
                if (((HtmlGenericControl)noteAddPlaceholder.FindControl(childControl.ID)) == null)
                {
                    noteAddPlaceholder.Controls.Add(childControl);
                }
            }
            else if (controlToAdd.Equals("dbTopModulesPlaceholder"))
            {
                if (((HtmlGenericControl)dbTopModulesPlaceholder.FindControl(childControl.ID)) == null)
                {
                    dbTopModulesPlaceholder.Controls.Add(childControl);
                }
            }
            else if (controlToAdd.Equals("dbRecentActivityPlaceholder"))
            {
                if (((HtmlGenericControl)dbRecentActivityPlaceholder.FindControl(childControl.ID)) == null)
                {
                    dbRecentActivityPlaceholder.Controls.Add(childControl);
                }
            }
            else if (controlToAdd.Equals("profilePlaceHolder"))
            {
                if (((HtmlGenericControl)profilePlaceHolder.FindControl(childControl.ID)) == null)
                {
                    profilePlaceHolder.Controls.Add(childControl);
                }
            }
            else
            {

                // The duplicate check in this branch looks only in noteAddPlaceholder, whichever
                // placeholder the parent div is found in below.
                if (((HtmlGenericControl)noteAddPlaceholder.FindControl(childControl.ID)) == null)
                {
                    // The search order decides the parent when the same div ID exists in more than
                    // one placeholder: mainPlaceHolder wins over all the others.
                    HtmlGenericControl parentDiv = (HtmlGenericControl)mainPlaceHolder.FindControl(controlToAdd);
                    if (parentDiv != null)
                    {

                        parentDiv.Controls.Add(childControl);

                    }
                    else
                    {
                        HtmlGenericControl detailParentDiv = (HtmlGenericControl)detailPlaceHolder.FindControl(controlToAdd);
                        if (detailParentDiv != null)
                        {

                            detailParentDiv.Controls.Add(childControl);

                        }
                        else
                        {
                            HtmlGenericControl dbTopModulesParentDiv = (HtmlGenericControl)dbTopModulesPlaceholder.FindControl(controlToAdd);
                            if (dbTopModulesParentDiv != null)
                            {

                                dbTopModulesParentDiv.Controls.Add(childControl);

                            }
                            else
                            {
                                HtmlGenericControl dbRecentActivityParentDiv = (HtmlGenericControl)dbRecentActivityPlaceholder.FindControl(controlToAdd);
                                if (dbRecentActivityParentDiv != null)
                                {

                                    dbRecentActivityParentDiv.Controls.Add(childControl);

                                }
                                else
                                {
                                    HtmlGenericControl profileParentDiv = (HtmlGenericControl)profilePlaceHolder.FindControl(controlToAdd);
                                    if (profileParentDiv != null)
                                    {

                                        profileParentDiv.Controls.Add(childControl);

                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Appends a line break to a div that must already be in mainPlaceHolder, or Controls.Add
        /// is called on null.
        /// </summary>
        void addBR(string divName)
        {
            HtmlGenericControl lineBreak = new HtmlGenericControl("br");
            HtmlGenericControl existingDiv = (HtmlGenericControl)mainPlaceHolder.FindControl(divName);
            existingDiv.Controls.Add(lineBreak);
        }
        /// <summary>
        /// Adds a one-item checkbox list with an empty label, whose item value is defaultOptions
        /// ("0" from the form builder). The target div is looked up only in mainPlaceHolder.
        /// </summary>
        void createCheckBox(PanelField field, string divName,string defaultOptions)
        {
            try
            {
                CheckBoxList dynamicCheckbox = new CheckBoxList();
                dynamicCheckbox.ID = "check_" + field.name;
                dynamicCheckbox.AutoPostBack = false;
                // Returns without adding anything if a control with the checkbox's ID is already
                // present.
                if (((HtmlGenericControl)mainPlaceHolder.FindControl(dynamicCheckbox.ID)) != null)
                {
                    return;
                }
                ListItem newListItem = new ListItem();
                newListItem.Text = "";
                newListItem.Value = defaultOptions;
                dynamicCheckbox.Items.Add(newListItem);
                HtmlGenericControl existingDiv = (HtmlGenericControl)mainPlaceHolder.FindControl(divName);
                // A missing target div makes this throw, and the empty catch then ends the method.
                // No checkbox appears and no error is reported.
                existingDiv.Controls.Add(dynamicCheckbox);
            }
            catch (Exception)
            {

            }
        }
    }
}
