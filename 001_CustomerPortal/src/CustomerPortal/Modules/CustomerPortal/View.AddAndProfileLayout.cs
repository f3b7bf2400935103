/*
 * Builds the add form and the profile form of the portal module from layout JSON held in
 * loginData, placing the generated panels in the page's main or profile placeholder. Both loaders
 * first switch which page sections are visible. They then read the EditView layout, the
 * editable-fields list and the option list for one module code, rebuild lstEditableFields and
 * listOfOptions, and pass any lookup entity names to getAllDropDowns. Only after that do they walk
 * the panels and rows, creating container divs and handing each row to a row builder, so the
 * shared lists are filled before any row is rendered. Menu entries for profile and dashboard are
 * toggled by userVisibility, and globalAccessibleModules is filled once from the login response
 * and then reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Common;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using CustomerPortal.Modules.CustomerPortal.Class;
using System.Net.Http;
using System.Data;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security.Membership;
using DotNetNuke.Web.Client;

namespace CustomerPortal.Modules.CustomerPortal
{
	/// -----------------------------------------------------------------------------
	/// <summary>
	/// The View class displays the content
	/// 
	/// Typically your view control would be used to display content or functionality in your module.
	/// 
	/// View may be the only control you have in your project depending on the complexity of your module
	/// 
	/// Because the control inherits from CustomerPortalModuleBase you have access to any custom properties
	/// defined there, as well as properties from DNN such as PortalId, ModuleId, TabId, UserId and many more.
	/// 
	/// </summary>
	/// -----------------------------------------------------------------------------
	public partial class View : CustomerPortalModuleBase, IActionable
	{
        #region add page

        /// <summary>
        /// Takes the detils of the widget which we want to load in the Add Page
        /// </summary>
        /// <param name="moduleName">String</param>
        /// <param name="isLoading">boolean</param>
        private void loadAddPage(string moduleName, bool isLoading)
        {
            // Any exception is handed to DNN's ProcessModuleLoadException, and the finally block
            // stops the loading indicator only when this call started it.
            try
            {
                // Passing false shows the profile menu entries and hides the dashboard entries in
                // both menu lists.
                userVisibility(false);
                
                // startLoading is paired with the stopLoading in the finally block, so both run
                // only when isLoading is true.
                if (isLoading)
                {
                    startLoading();                    
                }

                // The stored note value in session is cleared on every load of the add page.
                Session["NoteAdd"] = null;

                // The add/edit section is shown and the other six sections are hidden, so only the
                // form is visible.
                showAddEditContent();
                hideListViewContent();
                hideDetailViewContent();
                hideCalendarContent();
                hideArticleContent();
                hideDashboardContent();
                hideProfileContent();

                // The contact module skips breadcrumb, heading and list/delete link setup and only
                // hides the list-link container; the profile page also renders the contact layout.
                if (moduleName != "contact")
                {
                    string moduleDisplayName = string.Empty;
                    string moduleCodeName = string.Empty;
                    // ResponseData is read as a list of dictionaries, each mapping a section name
                    // to a list of PostData. Only the entry whose trimmed key is "Accessible
                    // modules" is used.
                    foreach (Dictionary<string, List<PostData>> module in JsonConvert.DeserializeObject<List<Dictionary<string, List<PostData>>>>(loginData.ResponseData))
                    {
                        // FirstOrDefault yields null when a dictionary has no "Accessible modules"
                        // key.
                        List<PostData> accessibleModules = module.Where(t => t.Key.Trim().Equals("Accessible modules")).Select(t => t.Value).FirstOrDefault();

                        TextBox1.Text = "";
                        // TextBox1 is cleared on every pass but refilled only while
                        // globalAccessibleModules is still empty. The keys are appended with no
                        // separator, so "case" then "contact" gives "casecontact".
                        if (globalAccessibleModules.Count() == 0)
                        {
                            foreach (PostData accessibleModule in accessibleModules)
                            {
                                globalAccessibleModules.Add(accessibleModule.Key);

                                TextBox1.Text += accessibleModule.Key;
                            }                           
                        }

                        // The entry whose Key equals moduleName supplies the display name, used
                        // for the breadcrumb, and the Value, used for the heading. Each pass
                        // overwrites both, so with several dictionaries the last one's result is
                        // kept, even when it is null.
                        moduleDisplayName = accessibleModules.Where(t => t.Key.Equals(moduleName)).Select(t => t.DisplayName).FirstOrDefault();
                        moduleCodeName = accessibleModules.Where(t => t.Key.Equals(moduleName)).Select(t => t.Value).FirstOrDefault();
                    }
                    // The breadcrumb bar and the submodule crumb are made visible for the add
                    // view.
                    divBreadCrumb.Style.Add("display", "block");
                    bdcr_submodule.Style.Add("display", "inline-block");

                    // Falls back to the raw module code when no display name was found. For
                    // example, moduleName "case" with no matching entry shows "case".
                    bdcr_module_link.Text = (moduleDisplayName!=null)?moduleDisplayName:moduleName;
                    // The module code travels with the breadcrumb link as its command argument on
                    // postback.
                    bdcr_module_link.CommandArgument = moduleName;
                    // The module crumb's class is cleared so it is not styled as the last crumb;
                    // the profile page sets "last-breadcrumb" instead.
                    bdcr_module.Attributes.Add("class", "");

                    bdcr_submodule.InnerHtml = "Add";

                    h3_Add.InnerHtml = (moduleCodeName!=null)?moduleCodeName:moduleName;
                    // CSS classes are built from the module code. For example, "case" gives "fa
                    // case side-icon-wrapper scp-case-font scp-default-font".
                    h3_Add.Attributes["Class"] = "fa " + moduleName + " side-icon-wrapper scp-" + moduleName + "-font scp-default-font";

                    // The list and delete links get module-specific classes so they take the
                    // module's colour scheme.
                    link_AddEdit_List.Attributes["Class"] = "scp-" + moduleName + " scp-dtl-viewbtn scp-default-background";
                    link_AddEdit_Delete.Attributes["Class"] = "deletebtn scp-" + moduleName + " scp-dtl-deletebtn scp-default-background";

                    div_AddEdit_ListLink.Style.Add("display", "inline-block");                    

                    // A missing ViewState entry counts as not an edit call.
                    if (ViewState["isEditCall"] != null && Convert.ToBoolean(ViewState["isEditCall"]))
                    {

                        // The list link is shown in both branches. The delete link appears only
                        // for an edit call on a module listed in deleteRightsModules.
                        link_AddEdit_List.Style.Add("display", "inline-block");
                        
                        // The null and count checks guard Contains against a missing rights list.
                        if (deleteRightsModules != null && deleteRightsModules.Count > 0 && deleteRightsModules.Contains(moduleName))
                        {
                            link_AddEdit_Delete.Style.Add("display", "inline-block");
                        }
                        else
                        {
                            link_AddEdit_Delete.Style.Add("display", "none");
                        }

                    }
                    else
                    {
                        link_AddEdit_List.Style.Add("display", "inline-block");
                        link_AddEdit_Delete.Style.Add("display", "none");
                    }

                    // The title uses the accessible-module Value, not the display name used in the
                    // breadcrumb.
                    this.Page.Title = "Add " + moduleCodeName;
                }
                else
                {
                    div_AddEdit_ListLink.Style.Add("display", "none");
                }
                // The form title class is set for every module, contact included, because it sits
                // outside the contact check.
                divAddEditFormSubDiv.Attributes["Class"] = "scp-form-title scp-" + moduleName + "-font scp-default-font";
                // Root container for all panels, placed under "mainPlaceHolder". Later calls pass
                // this id as the parent of the panel divs.
                createDiv("div_AllPanel_" + moduleName, "panel Details scp-dtl-panel", "mainPlaceHolder");

                // The first layout record with DisplayType "EditView" and this ModuleCode is used;
                // the result is null when none matches.
                string layoutJson = loginData.ListOfLayoutData.Where(t => t.DisplayType == "EditView" && t.ModuleCode == moduleName).Select(t => t.Layout).FirstOrDefault();

                string editableFieldsJson = loginData.ListOfLayoutData.Where(t => t.DisplayType == "EditView" && t.ModuleCode == moduleName).Select(t => t.AllowModifyFields).FirstOrDefault();
                // A null or empty value becomes "[]", so deserialization gives an empty list
                // rather than null.
                editableFieldsJson = (editableFieldsJson == null || editableFieldsJson == "")?"[]":editableFieldsJson;
                lstEditableFields = JsonConvert.DeserializeObject<List<Dictionary<string, bool>>>(editableFieldsJson);

                // Without a layout nothing further is rendered, and the submit and cancel button
                // classes are left unchanged.
                if (layoutJson != null && layoutJson != string.Empty)
                {
                    PanelWrapper layoutData = JsonConvert.DeserializeObject<PanelWrapper>(layoutJson);

                    //gets options from layout->optionsList
                    string optionsJson = loginData.ListOfLayoutData.Where(t => t.DisplayType == "EditView" && t.ModuleCode == moduleName).Select(t => t.OptionsList).FirstOrDefault();
                    // Expected shape: a list of objects, each mapping a field name to an object
                    // whose values are single-pair {text: number} objects. A null value becomes
                    // "[]". For example, [{"status":{"0":{"Open":1},"1":{"Closed":2}}}] yields
                    // fieldName "status" with Open→1 and Closed→2.
                    List<Dictionary<string, Dictionary<string, Dictionary<string, int>>>> Options = JsonConvert.DeserializeObject<List<Dictionary<string, Dictionary<string, Dictionary<string, int>>>>>(optionsJson ?? "[]");

                    // listOfOptions is rebuilt from scratch on each load, so options from a
                    // previously loaded module do not carry over.
                    listOfOptions = new List<DropOptions>();
                    foreach (Dictionary<string, Dictionary<string, Dictionary<string, int>>> field in Options)//foreach option fields
                    {
                        foreach(Dictionary<string, Dictionary<string, int>> option in field.Values)//foreach dropdown name
                        { 
                            DropOptions drop = new DropOptions();
                            // The field name is recovered as the key whose value is this same
                            // dictionary instance.
                            drop.fieldName = field.Where(t => t.Value == option).Select(t => t.Key).FirstOrDefault();
                            drop.fieldOptions = new Dictionary<string, int>();//get field options
                            
                            // Only the first pair of each inner object is taken. A repeated option
                            // name within one field makes Add throw, and the catch passes that to
                            // ProcessModuleLoadException.
                            foreach(Dictionary<string, int> text in option.Values)//foreach option Name Value
                            {
                                // to key of first value
                                string optionName = text.Select(t => t.Key).FirstOrDefault();
                                int optionValue = text.Select(t => t.Value).FirstOrDefault();
                                drop.fieldOptions.Add(optionName, optionValue);
                            }
                            listOfOptions.Add(drop);
                        }                                                

                        
                    }
                    #region entity mapping to controls withing panel->rows

                    // Collects entity names from fields of type Owner, PartyList, Customer or
                    // Lookup across all panels; duplicates are kept.
                    List<string> entitiesList = new List<string>();

                    //get all the different entity types(those which need dropdowns)
                    foreach (KeyValuePair<string, PanelList> panels in layoutData.panels)
                    {
                        foreach (List<PanelField> panelField in panels.Value.rows)
                        {
                            //Type definition for Owner type
                            List<string> temp_lookup_entity = panelField.Where(t => t.type != null && (t.type.Equals("Owner") || t.type.Equals("PartyList") || t.type.Equals("Customer") || t.type.Equals("Lookup"))).Select(t => t.lookup_entity).ToList();

                            // ToList never returns null, so in effect this only skips rows that
                            // have no lookup fields.
                            if (temp_lookup_entity != null && temp_lookup_entity.Count > 0)
                            {
                                entitiesList.AddRange(temp_lookup_entity);
                            }

                        }
                    }
                    //fetching data for dropdowns
                    if (entitiesList.Count > 0)
                    {
                        // One call covers every lookup entity. It runs only when at least one
                        // exists, and always before any form row is created.
                        getAllDropDowns(entitiesList, moduleName);
                    }

                    // The first panel is written straight into the root container under a title
                    // div. Each later panel gets its own wrapper div with a nested title div.
                    bool isInnerHtmlOfPanelSet = true;
                    // i counts rows across all panels, so break ids stay distinct. A first panel
                    // with 3 rows uses break_0 to break_2, and the next panel starts at break_3.
                    int i = 0;

                    //Updating divs with name-value and other widgets
                    foreach (KeyValuePair<string, PanelList> panels in layoutData.panels)
                    {
                        if (isInnerHtmlOfPanelSet)
                        {
                            createDiv("div_Details_" + panels.Key, "scp-col-12 panel-title", "div_AllPanel_" + moduleName);
                            // The first panel's title span has a fixed id; later panels append the
                            // panel key to it.
                            createSpan("span_DetailPanelName", "panel_name", panels.Value.lable_value, "div_Details_" + panels.Key);
                        }
                        else
                        {
                            createDiv("div_Panel_" + panels.Key, "panel New Panel 1 scp-dtl-panel", "div_AllPanel_" + moduleName);
                            createDiv("div_PanelDetails_" + panels.Key, "scp-col-12 panel-title", "div_Panel_" + panels.Key);
                            createSpan("span_PanelName_" + panels.Key, "panel_name", panels.Value.lable_value, "div_PanelDetails_" + panels.Key);
                        }

                        foreach (List<PanelField> panelField in panels.Value.rows)
                        {
                            if (isInnerHtmlOfPanelSet)
                            {
                                // Each row goes to createFormDesign, followed by a clearfix div
                                // under the same parent.
                                createFormDesign(panelField, "div_AllPanel_" + moduleName);
                                createDiv("break_" + i, "clearfix", "div_AllPanel_" + moduleName);
                                
                            }
                            else
                            {
                                createFormDesign(panelField, "div_Panel_" + panels.Key);
                                createDiv("break_" + i, "clearfix", "div_Panel_" + panels.Key);
                            }
                            i++;
                        }
                        // Set after the first panel, so only that panel takes the root-container
                        // branch.
                        isInnerHtmlOfPanelSet = false;
                    }
                    #endregion
                    // The submit button carries the module's class, matching the colours of the
                    // heading and links.
                    btnSubmit.CssClass = "hover active scp-button action-form-btn scp-" + moduleName + " scp-default-bg-btn";
                    btnCancel.CssClass = "hover active scp-button action-form-btn scp-cancel-btn";
                }
            }
            catch(Exception ex)
            {
                Exceptions.ProcessModuleLoadException(this, ex);
            }
            finally
            {
                if (isLoading)
                {
                    stopLoading();
                }
            }

        }
        #endregion

        #region Profile Page
        /// <summary>
        /// True shows the dashboard entries and hides the profile entries in both the sa and fw
        /// menu lists; false does the reverse.
        /// </summary>
        private void userVisibility(bool isDashboardVisible)
        {
            if (isDashboardVisible)
            {
                li_sa_profile.Style.Add("display", "none");
                li_sa_dashboard.Style.Add("display", "block");
                li_fw_profile.Style.Add("display", "none");
                li_fw_dashboard.Style.Add("display", "block");
            }
            else
            {
                li_sa_profile.Style.Add("display", "block");
                li_sa_dashboard.Style.Add("display", "none");
                li_fw_profile.Style.Add("display", "block");
                li_fw_dashboard.Style.Add("display", "none");
            }
        }

        /// <summary>
        /// Takes the detils of the widget which we want to load in the Profile Page
        /// </summary>
        /// <param name="modulecode">String</param>
        private void loadProfileLayout(string modulecode)
        {
            // Unlike loadAddPage, there is no loading indicator and no finally block; exceptions
            // go to ProcessModuleLoadException.
            try
            {
                #region setup
                Page.Title = "Profile";
                // The profile success message is hidden on each load.
                sucmsg_pro.Style.Add("display", "none");
                Session["modulename"] = modulecode;
                
                // The repeater is filled only in standalone mode.
                if (isStandAlone)
                {
                    fillUpRepeater();
                }

                hideListViewContent();
                hideAddEditContent();
                hideDetailViewContent();
                hideCalendarContent();
                hideArticleContent();
                hideDashboardContent();
                showProfileContent();
                // Passing true hides the profile menu entry while the profile is shown and offers
                // the dashboard instead.
                userVisibility(true);
                // The profile is always rendered from the contact layout, and the session value is
                // set to "contact" whatever code was passed in.
                string moduleName = "contact";

                Session["modulename"] = moduleName;

                // Root panel container, placed under "profilePlaceHolder" instead of the add
                // page's "mainPlaceHolder".
                createDiv("div_AllPanel_" + moduleName, "panel Details scp-dtl-panel", "profilePlaceHolder");

                string layoutJson = loginData.ListOfLayoutData.Where(t => t.DisplayType == "EditView" && t.ModuleCode == moduleName).Select(t => t.Layout).FirstOrDefault();
#endregion
                // The breadcrumb shows a single "My Profile" crumb marked as last, with the
                // submodule crumb hidden and emptied.
                divBreadCrumb.Style.Add("display", "block");
                bdcr_submodule.Style.Add("display", "none");
                bdcr_module.Attributes.Add("class", "last-breadcrumb");
                bdcr_module_link.Text = "My Profile";
                bdcr_submodule.InnerHtml = "";
                bdcr_module.Attributes.Add("class", "last-breadcrumb");

                // Unlike the add page, emptiness is checked once before the loop, so TextBox1 is
                // touched only on the first fill.
                if (globalAccessibleModules.Count() == 0)
                {
                    foreach (Dictionary<string, List<PostData>> module in JsonConvert.DeserializeObject<List<Dictionary<string, List<PostData>>>>(loginData.ResponseData))
                    {
                        List<PostData> accessibleModules = module.Where(t => t.Key.Trim().Equals("Accessible modules")).Select(t => t.Value).FirstOrDefault();

                        TextBox1.Text = "";
                        foreach(PostData accessibleModule in accessibleModules)
                        {
                            globalAccessibleModules.Add(accessibleModule.Key);

                            TextBox1.Text += accessibleModule.Key;
                        }
                    }
                   
                }



                // Editable fields and options are parsed before the layout check, so both lists
                // are reset even when the contact layout is missing.
                string editableFieldsJson = loginData.ListOfLayoutData.Where(t => t.DisplayType == "EditView" && t.ModuleCode == moduleName).Select(t => t.AllowModifyFields).FirstOrDefault();
                editableFieldsJson = (editableFieldsJson == null || editableFieldsJson == "") ? "[]" : editableFieldsJson;
                lstEditableFields = JsonConvert.DeserializeObject<List<Dictionary<string, bool>>>(editableFieldsJson);
                
                //gets options from layout->optionsList
                string optionsJson = loginData.ListOfLayoutData.Where(t => t.DisplayType == "EditView" && t.ModuleCode == moduleName).Select(t => t.OptionsList).FirstOrDefault();
                // Same option shape and "[]" fallback as on the add page.
                List<Dictionary<string, Dictionary<string, Dictionary<string, int>>>> Options = JsonConvert.DeserializeObject<List<Dictionary<string, Dictionary<string, Dictionary<string, int>>>>>(optionsJson ?? "[]");

                listOfOptions = new List<DropOptions>();
                foreach (Dictionary<string, Dictionary<string, Dictionary<string, int>>> field in Options)//foreach option fields
                {
                    foreach (Dictionary<string, Dictionary<string, int>> option in field.Values)//foreach dropdown name
                    {
                        DropOptions drop = new DropOptions();
                        drop.fieldName = field.Where(t => t.Value == option).Select(t => t.Key).FirstOrDefault();
                        drop.fieldOptions = new Dictionary<string, int>();//get field options

                        foreach (Dictionary<string, int> text in option.Values)//foreach option Name Value
                        {
                            // to key of first value
                            string optionName = text.Select(t => t.Key).FirstOrDefault();
                            int optionValue = text.Select(t => t.Value).FirstOrDefault();
                            // A repeated option name within one field makes Add throw, and the
                            // catch handles it.
                            drop.fieldOptions.Add(optionName, optionValue);
                        }
                        listOfOptions.Add(drop);
                    }


                }
                // The same lookup collection and panel walk as the add page follow, but rows are
                // built by createProfileFormDesign.
                if (layoutJson != null && layoutJson != string.Empty)
                {
                    PanelWrapper layoutData = JsonConvert.DeserializeObject<PanelWrapper>(layoutJson);

                    List<string> entitiesList = new List<string>();
                    
                    foreach (KeyValuePair<string, PanelList> panels in layoutData.panels)
                    {
                        foreach (List<PanelField> panelField in panels.Value.rows)
                        {
                            //Type definition for Owner type
                            List<string> temp_lookup_entity = panelField.Where(t => t.type != null && ( t.type.Equals("Owner") || t.type.Equals("PartyList") || t.type.Equals("Customer") || t.type.Equals("Lookup"))).Select(t => t.lookup_entity).ToList();
                            
                            if (temp_lookup_entity != null && temp_lookup_entity.Count > 0)
                            {
                                entitiesList.AddRange(temp_lookup_entity);
                            }
                        }
                    }

                    if (entitiesList.Count > 0)
                    {
                        // Dropdown data is fetched once for all lookup entities, before any
                        // profile row is created.
                        getAllDropDowns(entitiesList, moduleName);
                    }

                    bool isInnerHtmlOfPanelSet = true;
                    // Row counter shared across panels so break ids stay distinct.
                    int i = 0;

                    foreach (KeyValuePair<string, PanelList> panels in layoutData.panels)
                    {
                        if (isInnerHtmlOfPanelSet)
                        {
                            createDiv("div_Details_" + panels.Key, "scp-col-12 panel-title", "div_AllPanel_" + moduleName);
                            createSpan("span_DetailPanelName", "panel_name", panels.Value.lable_value, "div_Details_" + panels.Key);
                        }
                        else
                        {
                            createDiv("div_Panel_" + panels.Key, "panel New Panel 1 scp-dtl-panel", "div_AllPanel_" + moduleName);
                            createDiv("div_PanelDetails_" + panels.Key, "scp-col-12 panel-title", "div_Panel_" + panels.Key);
                            createSpan("span_PanelName_" + panels.Key, "panel_name", panels.Value.lable_value, "div_PanelDetails_" + panels.Key);
                        }

                        foreach (List<PanelField> panelField in panels.Value.rows)
                        {
                            if (isInnerHtmlOfPanelSet)
                            {
                                // The first panel's rows go directly into the root container;
                                // later panels use their own wrapper div.
                                createProfileFormDesign(panelField, "div_AllPanel_" + moduleName);
                                createDiv("break_" + i, "clearfix", "div_AllPanel_" + moduleName);

                            }
                            else
                            {
                                createProfileFormDesign(panelField, "div_Panel_" + panels.Key);
                                createDiv("break_" + i, "clearfix", "div_Panel_" + panels.Key);
                            }
                            i++;
                        }
                        // Cleared after the first panel so later panels get wrapper divs.
                        isInnerHtmlOfPanelSet = false;
                    }
                    // Profile buttons take the contact module class, since moduleName is fixed to
                    // "contact".
                    btnSubmitProfile.CssClass = "hover active scp-button action-form-btn scp-" + moduleName + " scp-default-bg-btn";
                    btnCancelProfile.CssClass = "hover active scp-button action-form-btn scp-cancel-btn";
                }

            }
            catch (Exception ex)
            {
                Exceptions.ProcessModuleLoadException(this, ex);
            }
        }
        #endregion

        #region old code

        /// <summary>
        /// The handler body is empty, so a click on it changes nothing.
        /// </summary>
        private void txtButton_Click(object sender, EventArgs e)
        {
        }
        #endregion
    }
}
