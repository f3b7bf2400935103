/*
 * Handles the profile form and the navigation postbacks of the portal View control. The dashboard,
 * cancel and home handlers reset the postback marker, hide every content panel, put "dashboard" in
 * the session key "modulename", rebuild the menu repeater in standalone mode and reload the
 * dashboard; the module link and calendar handlers set the session module and load that module's
 * list or the calendar instead. Saving the profile walks the contact EditView layout held in
 * loginData, reads each field's rendered control by a type prefix plus the field name, encrypts a
 * new password with EncryptString and posts everything to the "savedata" service call.
 * globalAccessibleModules decides which lookup targets survive that save.
 */
namespace CustomerPortal.Modules.CustomerPortal
{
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
    using Newtonsoft.Json;
    using System.Web.Script.Serialization;
    using System.Security.Cryptography;
    using System.IO;
    using System.Text;
    using CP_Admin = global::CustomerPortal.Modules.CustomerPortal.Class.CP_Admin;
    using CRMCredential = global::CustomerPortalAdmin.Modules.CustomerPortalAdmin.Class.CRMCredential;
    using FieldDataTypes = global::CustomerPortal.Modules.CustomerPortal.Class.FieldDataTypes;
    using LayoutData = global::CustomerPortal.Modules.CustomerPortal.Class.LayoutData;
    using PanelField = global::CustomerPortalAdmin.Modules.CustomerPortalAdmin.Class.PanelField;
    using PanelList = global::CustomerPortal.Modules.CustomerPortal.Class.PanelList;
    using PanelWrapper = global::CustomerPortal.Modules.CustomerPortal.Class.PanelWrapper;
    using PostData = global::CustomerPortal.Modules.CustomerPortal.Class.PostData;
    using RequestData = global::CustomerPortal.Modules.CustomerPortal.Class.RequestData;

    /// ----------------------------------------------------------------------------
    /// <summary>
    /// The View class displays the content
    /// </summary>
    /// ----------------------------------------------------------------------------
    public partial class View : CustomerPortalModuleBase , IActionable
    {
        /// <summary>
        /// Holds module names that are compared with trimmed, lower-cased lookup entity names
        /// during the profile save; a lookup field none of whose entities appears here is left out
        /// of the post.
        /// </summary>
        List<string> globalAccessibleModules = new List<string>();

        /// <summary>
        /// Reads loginData.ResponseData as a list of dictionaries whose values are PostData lists,
        /// takes each dictionary's "Accessible modules" list and returns the Value of the entry
        /// whose Key equals the trimmed session "modulename". For example, with an entry Key
        /// "incident", Value "Cases" and modulename "incident", it returns "Cases".
        /// </summary>
        private string getModuleDisplayName()
        {
            string displayName = string.Empty;
            try
            {
                // A null or empty ResponseData, or JSON of a different shape, ends up in the
                // catch, so the method returns an empty string.
                List<Dictionary<string, List<PostData>>> displays = JsonConvert.DeserializeObject<List<Dictionary<string, List<PostData>>>>(this.loginData.ResponseData);

                // Each pass overwrites displayName, so when several dictionaries are present the
                // last one decides, even if it finds no match and yields null.
                foreach (Dictionary<string, List<PostData>> display in displays)
                {
                    // The "Accessible modules" key is trimmed before comparing but the PostData
                    // Key is not, while the session value is trimmed; a dictionary without that
                    // key gives a null list, and the Where on it throws into the catch.
                    displayName = display.Where(t => t.Key.Trim().Equals("Accessible modules")).Select(t => t.Value).FirstOrDefault().Where(t => t.Key.Equals(Convert.ToString(Session["modulename"]).Trim())).Select(t => t.Value).FirstOrDefault();
                }

                return displayName;
            }
            catch (Exception ex)
            {
                // Returns whatever the loop had set before the failure, or an empty string if
                // nothing was set yet.
                return displayName;
            }
        }

        /// <summary>
        /// Builds one stylesheet with two rule groups: the first sets the text colour of the font
        /// classes, the second sets background and a one-pixel border of the background and button
        /// classes, both to themeColor. The colour is inserted as given, so any CSS colour value
        /// works; "#1a73e8" yields "color: #1a73e8;" and "background: #1a73e8;border: 1px solid
        /// #1a73e8;".
        /// </summary>
        private void overrideThemeColorCSS(string themeColor)
        {
            string cssStyling =  ".scp-default-font h3,.scp-default-font,.scp-default-font a,.scp-account-font a,.scp-account-font, .scp-incident-font,.scp-incident-font a,.crm_fullwidth a.kb-attachment.scp-account-font i,.crm_standalone a.kb-attachment.scp-accounta-font i,.crm_fullwidth a.kb-attachment.scp-incident-font i,.crm_standalone a.kb-attachment.scp-incident-font i,.crm_fullwidth .container .scp-page-list-view .scp-table-responsive table td a.scp-account-font,.crm_standalone .container .scp-page-list-view .scp-table-responsive table td a.scp-account-font,.crm_fullwidth .entry-content a.scp-account-font,.crm_standalone .entry-content a.scp-account-font,.crm_fullwidth .container .scp-page-list-view .scp-table-responsive table td a.scp-incident-font,.crm_standalone .container .scp-page-list-view .scp-table-responsive table td a.scp-incident-font,.crm_fullwidth .entry-content a.scp-incident-font,.crm_standalone .entry-content a.scp-incident-font,.crm_standalone .scp-login-form.scp-form .scp-send.last span.right a,.crm_fullwidth .scp-login-form.scp-form .scp-send.last span.right a,.scp-Calls-font h3,.scp-Calls-font a,.scp-Calls-font,.crm_fullwidth a.kb-attachment.scp-Calls-font i,.crm_standalone a.kb-attachment.scp-Calls-font i,.crm_fullwidth .container .scp-page-list-view .scp-table-responsive table td a.scp-Calls-font,.crm_standalone .container .scp-page-list-view .scp-table-responsive table td a.scp-Calls-font,.crm_fullwidth .entry-content a.scp-Calls-font,.crm_standalone .entry-content a.scp-Calls-font,.scp-phonecall-font h3,.scp-phonecall-font a,.scp-phonecall-font,.crm_fullwidth a.kb-attachment.scp-phonecall-font i,.crm_standalone a.kb-attachment.scp-phonecall-font i,.crm_fullwidth .container .scp-page-list-view .scp-table-responsive table td a.scp-phonecall-font,.crm_standalone .container .scp-page-list-view .scp-table-responsive table td a.scp-phonecall-font,.crm_fullwidth .entry-content a.scp-phonecall-font,.crm_standalone .entry-content a.scp-phonecall-font,.scp-incident-font h3,.scp-incident-font a,.scp-incident-font,.crm_fullwidth a.kb-attachment.scp-incident-font i,.crm_standalone a.kb-attachment.scp-incident-font i,.crm_fullwidth .container .scp-page-list-view .scp-table-responsive table td a.scp-incident-font,.crm_standalone .container .scp-page-list-view .scp-table-responsive table td a.scp-incident-font.crm_fullwidth .entry-content a.scp-incident-font,.crm_standalone .entry-content a.scp-incident-font,.scp-Documents-font h3,.scp-Documents-font a,.scp-Documents-font,.crm_fullwidth a.kb-attachment.scp-Documents-font i,.crm_standalone a.kb-attachment.scp-Documents-font i,.crm_fullwidth .container .scp-page-list-view .scp-table-responsive table td a.scp-Documents-font,.crm_standalone .container .scp-page-list-view .scp-table-responsive table td a.scp-Documents-font,.crm_fullwidth .entry-content a.scp-Documents-font,.crm_standalone .entry-content a.scp-Documents-font,.scp-contract-font a,.scp-contract-font,.crm_fullwidth a.kb-attachment.scp-contract-font i,.crm_standalone a.kb-attachment.scp-contract-font i,.crm_fullwidth .container .scp-page-list-view .scp-table-responsive table td a.scp-contract-font,.crm_standalone .container .scp-page-list-view .scp-table-responsive table td a.scp-contract-font,.crm_fullwidth .entry-content a.scp-contract-font,.crm_standalone .entry-content a.scp-contract-font,.scp-lead-font h3,.scp-lead-font a,.scp-lead-font,.crm_fullwidth a.kb-attachment.scp-lead-font i,.crm_standalone a.kb-attachment.scp-lead-font i,.crm_fullwidth .container .scp-page-list-view .scp-table-responsive table td a.scp-lead-font,.crm_standalone .container .scp-page-list-view .scp-table-responsive table td a.scp-lead-font,.crm_fullwidth .entry-content a.scp-lead-font,.crm_standalone .entry-content a.scp-lead-font,.scp-appointment-font a,.scp-appointment-font h3,.scp-appointment-font,.crm_fullwidth a.kb-attachment.scp-appointment-font i,.crm_standalone a.kb-attachment.scp-appointment-font i,.crm_fullwidth .container .scp-page-list-view .scp-table-responsive table td a.scp-appointment-font,.crm_standalone .container .scp-page-list-view .scp-table-responsive table td a.scp-appointment-font,.crm_fullwidth .entry-content a.scp-appointment-font,.crm_standalone .entry-content a.scp-appointment-font,.scp-opportunity-font a,.scp-opportunity-font h3,.scp-opportunity-font,.crm_fullwidth a.kb-attachment.scp-opportunity-font i,.crm_standalone a.kb-attachment.scp-opportunity-font i,.crm_fullwidth .container .scp-page-list-view .scp-table-responsive table td a.scp-opportunity-font,.crm_standalone .container .scp-page-list-view .scp-table-responsive table td a.scp-opportunity-font,.crm_standalone .entry-content a.scp-opportunity-font,.scp-annotation-font h3,.scp-annotation-font a,.scp-annotation-font,.crm_fullwidth a.kb-attachment.scp-annotation-font i,.crm_standalone a.kb-attachment.scp-annotation-font i,.crm_fullwidth .container .scp-page-list-view .scp-table-responsive table td a.scp-annotation-font,.crm_standalone .container .scp-page-list-view .scp-table-responsive table td a.scp-annotation-font,.crm_fullwidth .entry-content a.scp-annotation-font,.crm_standalone .entry-content a.scp-annotation-font,.scp-task-font h3,.scp-task-font a,.scp-task-font, .crm_fullwidth a.kb-attachment.scp-task-font i,.crm_standalone a.kb-attachment.scp-task-font i,.crm_fullwidth .container .scp-page-list-view .scp-table-responsive table td a.scp-task-font,.crm_standalone .container .scp-page-list-view .scp-table-responsive table td a.scp-task-font,.crm_fullwidth .entry-content a.scp-task-font,.crm_standalone .entry-content a.scp-task-font,.scp-Calendar-font h3,.scp-Calendar-font a,.scp-Calendar-font,.crm_fullwidth a.kb-attachment.scp-Calendar-font i,.crm_standalone a.kb-attachment.scp-Calendar-font i,.crm_fullwidth .container .scp-page-list-view .scp-table-responsive table td a.scp-Calendar-font,.crm_standalone .container .scp-page-list-view .scp-table-responsive table td a.scp-Calendar-font,.crm_fullwidth .entry-content a.scp-Calendar-font,.crm_standalone .entry-content a.scp-Calendar-font{    color: " + themeColor + ";}.crm_standalone .scp-login-form.scp-form .scp-send.last span>input,.crm_fullwidth .scp-login-form.scp-form .scp-send.last span>input,.scp-default-bg,.module-box,.scp-default-background,.activity-tab-heading,.scp-Accounts,.scp-account,.scp-default-bg-btn,input[type='submit'].scp-default-bg-btn,input[type='submit'].scp-Accounts,input[type='submit'].scp-account,input[type='submit'].scp-default-bg-btn,input[type='submit'].scp-incident,.crm_fullwidth .side-icon-wrapper.scp-lead,.scp-lead,input[type='submit'].scp-lead,.crm_fullwidth  .side-icon-wrapper.scp-incident,.scp-incident,input[type='submit'].scp-incident-update,.crm_fullwidth .side-icon-wrapper.scp-opportunity,.scp-opportunity,input[type='submit'].scp-opportunity,.side-icon-wrapper.scp-Documents,.scp-Documents,.scp-contract,input[type='submit'].scp-Documents,input[type='submit'].scp-contract,.side-icon-wrapper.scp-Calls,.scp-Calls,.scp-phonecall,input[type='submit'].scp-Calls,input[type='submit'].scp-phonecall,.side-icon-wrapper.scp-appointment,.scp-appointment,input[type='submit'].scp-appointment,.side-icon-wrapper.scp-task,.scp-task,input[type='submit'].scp-task,.side-icon-wrapper.scp-annotation,.scp-annotation,input[type='submit'].scp-annotation,.side-icon-wrapper.scp-Calendar,.scp-Calendar,.side-icon-wrapper.scp-kbarticle, .scp-kbarticle,input[type='submit'].scp-Calendar{    background: " + themeColor + ";border: 1px solid " + themeColor + ";}";

            // Assigning InnerHtml replaces the earlier content of the htmlCss element, so only the
            // colour from the latest call stays in the page.
            htmlCss.InnerHtml = cssStyling ;
        }

        /// <summary>
        /// Resets txtPostBackValue to "0", hides the list, add/edit, detail, calendar, article and
        /// profile panels and then shows the dashboard. btnCancelProfile_Click,
        /// bdcr_home_link_ServerClick and bdcr_home_link_Click run the same steps, so a change here
        /// usually belongs in all four.
        /// </summary>
        protected void a_dashboard_ServerClick(object sender, EventArgs e)
        {
            txtPostBackValue.Text = "0";
            hideListViewContent();
            hideAddEditContent();
            hideDetailViewContent();
            hideCalendarContent();
            hideArticleContent();
            hideProfileContent();

            // Set before fillUpRepeater and loadDashboard run, so those calls find the dashboard
            // already chosen in session.
            Session["modulename"] = "dashboard";
            if (isStandAlone)
            {
                fillUpRepeater();
            }

            showDashboardContent();
            loadDashboard();
        }

        /// <summary>
        /// Collects the edited contact profile from the controls in profilePlaceHolder and saves it
        /// through the service. The first PostData is "updateId" carrying the session ContactId,
        /// and one entry follows for each kept layout field. The service's message is shown in
        /// sucmsg_pro with the class "success" or "error". Any exception, such as a missing control
        /// or an unknown field type, goes to DNN's module exception handling and nothing is posted.
        /// </summary>
        protected void btnSubmitProfile_Click(object sender, EventArgs e)
        {
            txtPostBackValue.Text = "0";
            string allValue = "";

            try
            {
                // Paired with stopLoading in the finally block, so the loading indicator is
                // stopped after a success and after a caught exception alike.
                startLoading();

                // Uses the first layout with DisplayType "EditView" and ModuleCode "contact"; with
                // none, or with an empty layout string, the handler posts nothing and shows no
                // message.
                var profileLayout = loginData.ListOfLayoutData.Where(t => t.DisplayType == "EditView" && t.ModuleCode == "contact").Select(t => t.Layout).FirstOrDefault();

                if (profileLayout != null && profileLayout != string.Empty)
                {
                    // The layout JSON holds named panels, each with rows of PanelField objects; a
                    // row is iterated as a collection of fields.
                    PanelWrapper data = JsonConvert.DeserializeObject<PanelWrapper>(profileLayout);

                    List<PostData> ListOfPostData = new List<PostData>();
                    PostData pdata = new PostData();

                    pdata.Key = "updateId";
                    // Convert.ToString turns a missing session ContactId into an empty string
                    // rather than null.
                    pdata.Value = Convert.ToString(Session["ContactId"]);

                    ListOfPostData.Add(pdata);

                    foreach (var panel in data.panels)
                    {
                        foreach (var row in panel.Value.rows)
                        {
                            foreach (PanelField field in row)
                            {
                                // Fields with no type, and fields typed "customer" in any letter
                                // case, are never posted from the profile.
                                if (field != null && field.type != null && field.type.ToLower() != "customer")
                                {
                                    string value = "";

                                    // For owner, party list and lookup fields, lookup_entity is a
                                    // comma-separated list of target entities, and only those that
                                    // are accessible are kept. For "account, contact" with only
                                    // "contact" accessible, the split gives "account" and "
                                    // contact", the second matches after Trim and ToLower, and
                                    // lookup_entity becomes " contact" with its original spacing.
                                    if (field.type.ToLower() == "owner" || field.type.ToLower() == "partylist" || field.type.ToLower() == "customer" || field.type.ToLower() == "lookup")
                                    {
                                        if (field.lookup_entity != null && field.lookup_entity != "")
                                        {
                                            string[] lstlookupentity = field.lookup_entity.Split(',');
                                            int accessibleEntityCount = 0;
                                            foreach (string lookupentity in lstlookupentity)
                                            {
                                                if (globalAccessibleModules.Contains(lookupentity.Trim().ToLower()))
                                                {
                                                    accessibleEntityCount = accessibleEntityCount + 1;
                                                    if (value == "")
                                                    {
                                                        value = lookupentity;
                                                    }
                                                    else
                                                    {
                                                        value = value + "," + lookupentity;
                                                    }
                                                }
                                            }
                                            // When no listed entity is accessible, continue skips
                                            // the field, so it gets no PostData.
                                            if (accessibleEntityCount == 0)
                                            {
                                                continue;
                                            }
                                            else
                                            {
                                                // Overwrites the property on the freshly
                                                // deserialized layout object; the stored layout
                                                // string is not changed.
                                                field.lookup_entity = value;
                                            }
                                        }
                                        else
                                        {
                                            // A lookup-style field without any lookup_entity is
                                            // also skipped.
                                            continue;
                                        }

                                    }

                                    // A blank new_password box leaves that field out of the post.
                                    // If the textbox is not found the field is kept and handled
                                    // like any other text field.
                                    if (field.name == "new_password")
                                    {
                                        TextBox txtpwd = (TextBox)profilePlaceHolder.FindControl("txt_" + field.name);

                                        if (txtpwd != null && txtpwd.Text.Trim().Length == 0)
                                        {
                                            continue;
                                        }
                                    }

                                    pdata = new PostData();

                                    pdata.Key = field.name;
                                    pdata.Datatype = field.type;
                                    pdata.DisplayName = field.label_value;

                                    // Enum.Parse is case-sensitive, so field.type must match a
                                    // FieldDataTypes member name exactly; any other spelling
                                    // throws ArgumentException into the outer catch. A type that
                                    // parses but matches no case below is posted with an unset
                                    // Value.
                                    FieldDataTypes fdata = (FieldDataTypes)Enum.Parse(typeof(FieldDataTypes), field.type);

                                    switch (fdata)
                                    {
                                        // Date fields come from a "txtDate_" textbox.
                                        // Convert.ToDateTime reads the text in the current
                                        // culture, and the result is written back in loginData's
                                        // formats using the invariant culture.
                                        case FieldDataTypes.DateTime:

                                            TextBox txtDate = (TextBox)profilePlaceHolder.FindControl("txtDate_" + field.name);
                                            if (txtDate.Text != String.Empty)
                                            {
                                                try
                                                {
                                                    // A space in the trimmed text is taken to mean a
                                                    // time part is present, so the value is formatted as
                                                    // DateFormat, a space, then TimeFormat; otherwise
                                                    // only DateFormat is used.
                                                    if (txtDate.Text.Trim().Contains(" "))
                                                    {
                                                        DateTime mydt = Convert.ToDateTime(txtDate.Text);
                                                        allValue = allValue + "#" + mydt.ToString(loginData.DateFormat + " " + loginData.TimeFormat, System.Globalization.CultureInfo.InvariantCulture);
                                                        pdata.Value = mydt.ToString(loginData.DateFormat + " " + loginData.TimeFormat, System.Globalization.CultureInfo.InvariantCulture);
                                                        pdata.Entityname = "";
                                                    }
                                                    else
                                                    {
                                                        DateTime mydt = Convert.ToDateTime(txtDate.Text);
                                                        allValue = allValue + "#" + mydt.ToString(loginData.DateFormat, System.Globalization.CultureInfo.InvariantCulture);
                                                        pdata.Value = mydt.ToString(loginData.DateFormat, System.Globalization.CultureInfo.InvariantCulture);
                                                        pdata.Entityname = "";
                                                    }
                                                    // Breaking out of the switch here skips the
                                                    // empty-text lines below, which therefore run only
                                                    // when the textbox is empty.
                                                    break;
                                                }
                                                catch (Exception e1)
                                                {
                                                    // Text that cannot be read as a date is posted as an
                                                    // empty value instead of failing the whole save.
                                                    pdata.Value = "";
                                                    pdata.Entityname = "";
                                                    break;
                                                }
                                            }
                                            // Reached only for an empty textbox; the field is
                                            // still posted, with an empty value.
                                            allValue = allValue + "#" + txtDate.Text;
                                            pdata.Value = "";
                                            pdata.Entityname = "";

                                            break;
                                        case FieldDataTypes.BigInt:
                                        case FieldDataTypes.Decimal:
                                        case FieldDataTypes.Double:
                                        case FieldDataTypes.Integer:
                                        case FieldDataTypes.Memo:
                                        case FieldDataTypes.Money:
                                        case FieldDataTypes.String:
                                            // Numeric, memo, money and string fields are all read
                                            // as raw text from a "txt_" textbox with no parsing
                                            // here. A textbox that is not found makes txt null,
                                            // and the resulting exception reaches the outer catch.
                                            TextBox txt = (TextBox)profilePlaceHolder.FindControl("txt_" + field.name);
                                            allValue = allValue + "#" + txt.Text;
                                            pdata.Value = txt.Text;
                                            pdata.Entityname = "";
                                            break;
                                        case FieldDataTypes.Customer:
                                        case FieldDataTypes.Lookup:
                                        case FieldDataTypes.Owner:
                                        case FieldDataTypes.PartyList:
                                            // A "ddl_" dropdown that is not found, or the "-1"
                                            // placeholder choice, posts an empty value and entity
                                            // name.
                                            DropDownList ddlAssociated = (DropDownList)profilePlaceHolder.FindControl("ddl_" + field.name);

                                            if (ddlAssociated != null)
                                            {
                                                if (ddlAssociated.SelectedValue != "-1")
                                                {
                                                    // Selected values have the form id##entity.
                                                    // "abc##account" becomes "abc^account", so Value is
                                                    // "abc" and Entityname is "account". A value without
                                                    // "##" has no index 1 and throws into the outer
                                                    // catch.
                                                    string values = ddlAssociated.SelectedValue.Replace("##", "^");
                                                    string entityName = values.Split('^')[1];
                                                    values = values.Split('^')[0];
                                                    allValue = allValue + "#" + values;
                                                    pdata.Value = values;
                                                    pdata.Entityname = entityName;
                                                }
                                                else
                                                {
                                                    pdata.Value = "";
                                                    pdata.Entityname = "";
                                                }
                                            }
                                            else
                                            {
                                                pdata.Value = "";
                                                pdata.Entityname = "";
                                            }
                                            break;
                                        case FieldDataTypes.Picklist:
                                            // Option sets use the same "-1" placeholder, but only
                                            // the part before "##" is posted, and Entityname is
                                            // always empty for them.
                                            DropDownList ddl = (DropDownList)profilePlaceHolder.FindControl("ddl_" + field.name);
                                            if (ddl != null)
                                            {
                                                if (ddl.SelectedValue != "-1")
                                                {
                                                    // For "100000001##Gold" the posted value is
                                                    // "100000001"; a value without "##" is posted whole.
                                                    string values = ddl.SelectedValue.Replace("##", "^");
                                                    values = values.Split('^')[0];
                                                    allValue = allValue + "#" + values;
                                                    pdata.Value = values;
                                                }
                                                else
                                                {
                                                    pdata.Value = "";
                                                }
                                            }
                                            else
                                            {
                                                pdata.Value = "";
                                            }
                                            pdata.Entityname = "";
                                            break;
                                        case FieldDataTypes.Boolean:
                                            // A boolean is true when any item of its "check_"
                                            // CheckBoxList is selected, and false when none is. It
                                            // is posted as the text "true" or "false".
                                            CheckBoxList chkBoolean = (CheckBoxList)profilePlaceHolder.FindControl("check_" + field.name);
                                            bool checkBoolean = false;
                                            foreach (var item in chkBoolean.Items)
                                            {
                                                if ((item as ListItem).Selected)
                                                {
                                                    checkBoolean = true;
                                                }
                                            }

                                            allValue = string.Format("{0} # {1}", allValue, (checkBoolean ? "Yes" : "No"));
                                            pdata.Value = (checkBoolean ? "true" : "false");

                                            break;
                                    }

                                    ListOfPostData.Add(pdata);
                                }
                            }
                        }
                    }

                    // The CRM credentials come from the admin settings in objAdmin, together with
                    // the contact id kept in session.
                    CRMCredential cdata = new CRMCredential();

                    cdata.Username = objAdmin.UserName;
                    cdata.Password = objAdmin.Password;
                    cdata.Uri = objAdmin.URL;
                    cdata.Contactid = Convert.ToString(Session["ContactId"]);

                    // Names the save operation: module "contact", a data request, with the
                    // "edit-profile" display type.
                    RequestData rdata = new RequestData();
                    rdata.ModuleCode = "contact";
                    rdata.DataRequest = "data";
                    rdata.DisplayType = "edit-profile";
                    rdata.Credential = cdata;

                    // Runs after the list is built, so a blank password has already been left out
                    // and only a real new value is encrypted. Only the first entry whose key
                    // contains "new_password" is replaced, with the Base64 text from
                    // EncryptString.
                    if (ListOfPostData.Where(t => t.Key.Contains("new_password")).Any())
                    {
                        ListOfPostData.Where(t => t.Key.Contains("new_password")).FirstOrDefault().Value = EncryptString(ListOfPostData.Where(t => t.Key.Contains("new_password")).FirstOrDefault().Value);
                    }

                    rdata.PostData = ListOfPostData;

                    // The outgoing request is serialized with JavaScriptSerializer, while the
                    // reply is parsed with Json.NET below.
                    JavaScriptSerializer js = new JavaScriptSerializer();
                    string jsonData = js.Serialize(rdata);

                    // An empty reply skips the message block, so the user sees no success or error
                    // text.
                    string responseData = getServiceData("savedata", jsonData);

                    if (responseData != string.Empty)
                    {
                        RequestData obj = JsonConvert.DeserializeObject<RequestData>(responseData);

                        // issuccess chooses the CSS class, and in both cases the service's
                        // CallDetail.message is shown as HTML in sucmsg_pro, made visible with
                        // display:block.
                        if (obj.issuccess)
                        {
                            sucmsg_pro.Style.Add("display", "block");
                            sucmsg_pro.Attributes["Class"] = "success";
                            sucmsg_pro.InnerHtml = obj.CallDetail.message;
                        }
                        else
                        {
                            sucmsg_pro.Attributes["Class"] = "error";
                            sucmsg_pro.Style.Add("display", "block");
                            sucmsg_pro.InnerHtml = obj.CallDetail.message;
                        }
                    }
                }

                stopLoading();
            }
            catch (Exception ex1)
            {
                // Hands the exception to DNN's module exception handling, so the page stays up
                // instead of failing the whole request.
                Exceptions.ProcessModuleLoadException(this, ex1);
            }
            finally
            {
                // Also runs after the call inside the try, so on a normal run stopLoading executes
                // twice.
                stopLoading();
            }
        }

        /// <summary>
        /// Cancelling the profile discards the entered values and returns to the dashboard in the
        /// same way as a_dashboard_ServerClick.
        /// </summary>
        protected void btnCancelProfile_Click(object sender, EventArgs e)
        {
            txtPostBackValue.Text = "0";
            hideListViewContent();
            hideAddEditContent();
            hideDetailViewContent();
            hideCalendarContent();
            hideArticleContent();
            hideProfileContent();

            Session["modulename"] = "dashboard";
            if (isStandAlone)
            {
                fillUpRepeater();
            }

            showDashboardContent();
            loadDashboard();
        }

        /// <summary>
        /// Home link as an HTML server control; it does the same as the dashboard handler.
        /// </summary>
        protected void bdcr_home_link_ServerClick(object sender, EventArgs e)
        {
            txtPostBackValue.Text = "0";
            hideListViewContent();
            hideAddEditContent();
            hideDetailViewContent();
            hideCalendarContent();
            hideArticleContent();
            hideProfileContent();

            Session["modulename"] = "dashboard";
            if (isStandAlone)
            {
                fillUpRepeater();
            }

            showDashboardContent();
            loadDashboard();
        }

        /// <summary>
        /// Home link as a button control; it does the same as the dashboard handler.
        /// </summary>
        protected void bdcr_home_link_Click(object sender, EventArgs e)
        {
            txtPostBackValue.Text = "0";
            hideListViewContent();
            hideAddEditContent();
            hideDetailViewContent();
            hideCalendarContent();
            hideArticleContent();
            hideProfileContent();

            Session["modulename"] = "dashboard";
            if (isStandAlone)
            {
                fillUpRepeater();
            }

            showDashboardContent();
            loadDashboard();
        }

        /// <summary>
        /// Opens a module's record list from a link whose CommandArgument holds the module name.
        /// Empty names and "calendar" in any case are ignored, so the calendar opens only through
        /// a_calendar_ServerClick. The sender must be a LinkButton, because any other sender makes
        /// the cast null and the property read throws.
        /// </summary>
        protected void bdcr_module_link_Click(object sender, EventArgs e)
        {
            var modulename = (sender as LinkButton).CommandArgument;
            if (modulename != null && modulename != "" && modulename.ToLower() != "calendar")
            {
                // Clears the search text and the cached edit flag and layout, so the new module
                // starts with no filter and no previous module's layout.
                txtSearchName.Text = string.Empty;
                ViewState["isEditCall"] = null;
                ViewState["Layout"] = null;
                Session["modulename"] = modulename;
                if (isStandAlone)
                {
                    // In standalone mode this also resets the sub-module add flag before the menu
                    // is rebuilt.
                    Session["isAddSubModule"] = false;

                    fillUpRepeater();
                }
                // Removes controls built for the previous view before the list for the new module
                // is rendered.
                mainPlaceHolder.Controls.Clear();

                // Requests page 1 with no search text, sorted by createdon descending.
                getListofRecords(modulename, "", "createdon", "desc", 1, true);
            }
        }

        /// <summary>
        /// Opens the calendar: it records it as the last page clicked, clears the search and cached
        /// layout, marks the calendar menu item active and loads the calendar data on the server.
        /// </summary>
        protected void a_calendar_ServerClick(object sender, EventArgs e)
        {
            txtPostBackValue.Text = "0";
            var modulename = "calendar";
            txtSearchName.Text = string.Empty;
            Session["LastPageClicked"] = modulename;
            ViewState["isEditCall"] = null;
            ViewState["Layout"] = null;
            Session["modulename"] = modulename;

            if (isStandAlone)
            {
                Session["isAddSubModule"] = false;

                fillUpRepeater();
            }
            // Setting "class" replaces any classes already on the a_calendar element with
            // "scp-active-menu".
            a_calendar.Attributes.Add("class", "scp-active-menu");
            mainPlaceHolder.Controls.Clear();

            getCalendarData();

            // Adds a startup script that calls the client-side getCalendarData() after the page
            // loads, so the browser renders the calendar too. Scripts registered twice under the
            // same key and type are added only once.
            ScriptManager.RegisterStartupScript(this.Page, typeof(Page), "somekey", "getCalendarData()", true);
        }

        /// <summary>
        /// Encrypts text with AES in CBC mode and returns it as Base64. The key is the SHA-256 hash
        /// of the ASCII bytes of the PortalEncryptionKey app setting, which gives 32 bytes and so
        /// AES-256. A missing setting makes key null, and GetBytes then throws
        /// ArgumentNullException.
        /// </summary>
        public string EncryptString(string plainText)
        {
            string key = System.Web.Configuration.WebConfigurationManager.AppSettings["PortalEncryptionKey"];
            byte[] EncryptKey;
            SHA256 sha256 = SHA256.Create();
            // ASCII turns each non-ASCII character of the setting into '?' before hashing, so the
            // receiving side must derive the key from the same setting in the same way.
            EncryptKey = sha256.ComputeHash(Encoding.ASCII.GetBytes(key));

            // A new byte array is all zero, so the IV is 16 zero bytes. Decryption needs the same
            // IV together with the hashed key.
            byte[] iv = new byte[16];
            byte[] encrypted;

            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Mode = System.Security.Cryptography.CipherMode.CBC;
                aesAlg.Key = EncryptKey;
                aesAlg.IV = iv;

                ICryptoTransform encryptor = aesAlg.CreateEncryptor();

                using (MemoryStream memoryStream = new MemoryStream())
                    try
                    {
                        {
                            using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                            {

                                // The plaintext is encoded as UTF-8, unlike the ASCII used for the
                                // key.
                                byte[] toEncrypt = Encoding.UTF8.GetBytes(plainText);
                                cryptoStream.Write(toEncrypt, 0, toEncrypt.Length);
                                // FlushFinalBlock writes the padded last block. ToArray is read
                                // after it, because reading earlier would miss that block. With
                                // the default PKCS7 padding, a 10-byte password becomes 16 bytes
                                // and a 16-byte one becomes 32.
                                cryptoStream.FlushFinalBlock();
                                encrypted = memoryStream.ToArray();
                            }
                        }
                    }
                    finally
                    {
                        if (memoryStream != null)
                            memoryStream.Dispose();
                    }
            }

            // Base64 lets the encrypted bytes travel as text in the JSON request: 16 bytes give 24
            // characters and 32 bytes give 44.
            return Convert.ToBase64String(encrypted, 0, encrypted.Length);
        }

    }
}
