/*
 * Builds the ASP.NET input controls of a module's dynamic forms from PanelField descriptions, and
 * handles the anchor clicks that switch between list, add and sort views. Each create method makes
 * one text box, file upload, drop-down list or check-box list. It names the control with a type
 * prefix plus the field name, adds it to a named div that must already sit under mainPlaceHolder,
 * noteAddPlaceholder or profilePlaceHolder, and attaches validators that point back to that ID.
 * Every validator joins the "vg_save" group. Drop-down items come either from JSON lookup results
 * in dropDownData or from picklist options in listOfOptions. The click handlers store the chosen
 * module name in Session["modulename"] and load an add form or a record list, and the sort handler
 * reads that session value back.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Xml.Serialization;
using DotNetNuke;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using CustomerPortal.Modules.CustomerPortal.Class;

using Newtonsoft.Json;
using System.Net.Http;
using System.Data.SqlClient;
using System.Drawing;
using System.Web.UI.WebControls.WebParts;
using System.Globalization;
using DotNetNuke.Entities.Users;
using System.Web.Security;
using DotNetNuke.Security.Membership;
using DotNetNuke.Entities.Tabs;
using System.Net.Http.Headers;
using DotNetNuke.Entities.Host;

#endregion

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
    /// 

    public partial class View : CustomerPortalModuleBase, IActionable
    {

        /// <summary>
        /// Creates the text control.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="divName">Name of the div.</param>
        void createTextControl(PanelField field, string divName, ValidationType valType)
        {
            // Builds one input for a form field inside the div named divName and wires validators
            // to it by ID. The field named "documentbody" becomes a file upload in
            // noteAddPlaceholder. Every other field becomes a text box in mainPlaceHolder whose ID
            // prefix is "txtDate_" for date-time fields and "txt_" otherwise. Each validator's
            // ControlToValidate repeats that same prefix, so the two must be changed together. Any
            // exception, such as a missing div, is passed to the module's load-exception handling.
            try
            {
                if (field.name == "documentbody")
                {
                    // The upload gets no validators and no duplicate-ID check. Its onchange
                    // attribute calls the client-side UploadFile function with the element itself.
                    FileUpload tb = new FileUpload();
                    tb.ID = "fileUpload_" + field.name;
                    tb.CssClass = "input-text scp-form-control avia-datepicker-div";
                    tb.Attributes["onchange"] = "UploadFile(this)";
                    ((HtmlGenericControl)noteAddPlaceholder.FindControl(divName)).Controls.Add(tb);
                }
                else
                {
                    TextBox tb = new TextBox();
                  
                    if (valType == ValidationType.valDateTime)
                    {
                        tb.ID = "txtDate_" + field.name; 
                    }
                    else
                    {
                        tb.ID = "txt_" + field.name; 
                    }

                    if ((HtmlGenericControl)mainPlaceHolder.FindControl(tb.ID) != null)
                        return;

                    // A date-time field named "scheduledstart" is prefilled only when ViewState
                    // holds CalendarCreateCall as true and a non-empty CalendarCreateDate. The
                    // stored string is copied as-is, so it must already be in the form the picker
                    // expects. Every other text box starts empty.
                    if (valType == ValidationType.valDateTime && field.name == "scheduledstart" &&
                        ViewState["CalendarCreateCall"] != null &&
                        Convert.ToBoolean(ViewState["CalendarCreateCall"]) &&
                        ViewState["CalendarCreateDate"] != null &&
                        Convert.ToString(ViewState["CalendarCreateDate"]) != string.Empty)
                    {
                        tb.Text = Convert.ToString(ViewState["CalendarCreateDate"]);
                    }
                    else
                    {
                        tb.Text = ""; 
                    }

                  

                    // Numeric, string, memo and money types share one style class. A field named
                    // exactly "filename" is also disabled and gets the extra cls-txtFilename
                    // class.
                    switch (valType)
                    {
                        case ValidationType.valString:
                        case ValidationType.valBigInt:
                        case ValidationType.valDecimal:
                        case ValidationType.valDouble:
                        case ValidationType.valInteger:
                        case ValidationType.valMemo:
                        case ValidationType.valMoney:
                            if (field.name.Equals("filename"))
                            {
                                tb.CssClass = "input-text scp-form-control avia-datepicker-div cls-txtFilename";
                                tb.Enabled = false;
                            }
                            else
                            {
                                tb.CssClass = "input-text scp-form-control avia-datepicker-div";
                            }
                            break;
                        // Date-time boxes get the "dttmpkr" class when datetimeformat is
                        // "dateandtime", and "dtpkr" for "date" or "dateonly", compared
                        // case-insensitively. A null or any other format leaves CssClass unset.
                        case ValidationType.valDateTime:
                            if (field.datetimeformat != null && field.datetimeformat.ToLower().Equals("dateandtime"))
                                tb.CssClass = "input-text scp-form-control dttmpkr avia-datepicker-div";
                            else if (field.datetimeformat != null)
                            {
                                if (field.datetimeformat.ToLower().Equals("date") ||
                                    field.datetimeformat.ToLower().Equals("dateonly"))
                                    tb.CssClass = "input-text scp-form-control dtpkr avia-datepicker-div";
                            }
                            break;
                    }

                    // With AutoPostBack off, editing the text does not post the page; the value is
                    // read on the next postback raised by another control.
                    tb.AutoPostBack = false;
                    // Memo fields become a two-row, thirty-column multi-line box.
                    if (valType == ValidationType.valMemo)
                    {
                        tb.TextMode = TextBoxMode.MultiLine;
                        tb.Columns = 30;
                        tb.Rows = 2;
                    }

                    // FindControl returns null when divName is not under mainPlaceHolder, and the
                    // Add call then throws into the catch block. The div must therefore be created
                    // before this method runs.
                    HtmlGenericControl div = (HtmlGenericControl)mainPlaceHolder.FindControl(divName);
                    div.Controls.Add(tb);


                    // The required validator rejects an empty or whitespace-only box. Only
                    // field.required decides whether it is added.
                    if (field.required)
                    {
                        RequiredFieldValidator ReqValidator = new RequiredFieldValidator();
                        ReqValidator.ForeColor = Color.Red;
                        ReqValidator.ID = "validation_req_" + field.name;
                        ReqValidator.Display = ValidatorDisplay.Dynamic;
                        if (valType == ValidationType.valDateTime)
                        {
                            ReqValidator.ControlToValidate = "txtDate_" + field.name; 
                        }
                        else
                        {
                            ReqValidator.ControlToValidate = "txt_" + field.name; 
                        }
                        ReqValidator.ErrorMessage = "This field is required. ";
                        ReqValidator.ValidationGroup = "vg_save";
                        div.Controls.Add(ReqValidator);
                    }

                    // One regular-expression validator is built for every field, but it is added
                    // to the div only for the types handled below. Money and date-time fields get
                    // none. Like other non-required validators, it does not fire on an empty box.
                    RegularExpressionValidator expression = new RegularExpressionValidator();
                    expression.ForeColor = Color.Red;
                    expression.ID = "validation_exp_" + field.name;
                    expression.CssClass = "text-word-wrap";
                    expression.Display = ValidatorDisplay.Dynamic;

                    if (valType == ValidationType.valDateTime)
                    {
                        expression.ControlToValidate = "txtDate_" + field.name; 
                    }
                    else
                    {
                        expression.ControlToValidate = "txt_" + field.name; 
                    }
                    expression.ValidationGroup = "vg_save";

                    switch (valType)
                    {
                        case ValidationType.valString:
                        case ValidationType.valMemo:
                            if (field.name.ToLower().Contains("email"))
                            {
                                expression.ErrorMessage = "Please enter valid email address. ";
                                expression.ValidationExpression = "\\w+([-+.']\\w+)*@\\w+([-.]\\w+)*\\.\\w+([-.]\\w+)*";
                                div.Controls.Add(expression);
                            }

                            break;
                        // Integers accept digits only, so "-5" and "1.0" fail here whatever the
                        // range check allows.
                        case ValidationType.valBigInt:
                        case ValidationType.valInteger:
                            expression.ErrorMessage = "Please enter valid value. ";
                            expression.ValidationExpression = "^[0-9]+$";
                            div.Controls.Add(expression);
                            break;
                        // Decimals need at least one leading digit and allow an optional
                        // fractional part: "0.5" and "12" pass, while ".5" and "-1" fail.
                        case ValidationType.valDecimal:
                            expression.ErrorMessage = "Please enter valid value. ";
                            expression.ValidationExpression = "^[0-9]\\d*(\\.\\d+)?$";
                            div.Controls.Add(expression);
                            break;
                        // Doubles follow the decimal rule but allow one leading minus sign, so
                        // "-3.25" passes.
                        case ValidationType.valDouble:
                            expression.ErrorMessage = "Please enter valid value. ";
                            expression.ValidationExpression = "^-?[0-9]\\d*(\\.\\d+)?$";
                            div.Controls.Add(expression);
                            break;
                    }

                    // A range validator is added only when minval is non-empty, and maxval is used
                    // as given. For minval "1" and maxval "10" the message reads "Please enter
                    // value between 1 to 10. ".
                    if (field.minval != null && field.minval != "")
                    {
                        RangeValidator rangeValidator = new RangeValidator();
                        rangeValidator.ID = "validation_range_" + field.name;
                        rangeValidator.ForeColor = Color.Red;
                        rangeValidator.Display = ValidatorDisplay.Dynamic;
                        if (valType == ValidationType.valDateTime)
                        {
                            rangeValidator.ControlToValidate = "txtDate_" + field.name; 
                        }
                        else
                        {
                            rangeValidator.ControlToValidate = "txt_" + field.name;
                        }
                        rangeValidator.ErrorMessage = "Please enter value between " + field.minval + " to " +
                                                      field.maxval + ". ";
                        rangeValidator.MaximumValue = field.maxval;
                        rangeValidator.MinimumValue = field.minval;
                        rangeValidator.ValidationGroup = "vg_save";
                        

                        // The comparison type follows the field type. String, memo and date-time
                        // fields keep the RangeValidator default String type, which compares
                        // values as text.
                        switch (valType)
                        {
                            case ValidationType.valBigInt:
                            case ValidationType.valInteger:
                                rangeValidator.Type = ValidationDataType.Integer;
                                break;
                            case ValidationType.valDecimal:
                            case ValidationType.valDouble:
                                rangeValidator.Type = ValidationDataType.Double;
                                break;
                            case ValidationType.valMoney:
                                rangeValidator.Type = ValidationDataType.Currency;
                                break;
                            default:
                                break;
                        }

                        div.Controls.Add(rangeValidator);
                    }
                }

                
            }
            catch (Exception ex)
            {
                Exceptions.ProcessModuleLoadException(this, ex);
            }
        }

        /// <summary>
        /// Looks up fieldName in lstEditableFields, a sequence of dictionaries, and returns the
        /// value of the first matching key. A field found in none of them, or any exception during
        /// the scan, counts as editable. For example, with dictionaries {"name": true} and
        /// {"email": false, "name": false}, "email" returns false and "name" returns true, because
        /// the first match wins.
        /// </summary>
        bool checkIfEditable(string fieldName)
        {
            try
            {
                bool isEditable = true;
                bool isFound = false;
                foreach (var dic in lstEditableFields)
                {
                    foreach (var keyvalue in dic)
                    {
                        if (keyvalue.Key.Equals(fieldName))
                        {
                            isEditable = keyvalue.Value;
                            isFound = true;
                            break;
                        }
                    }
                    // The flag also stops the outer loop, so later dictionaries cannot override
                    // the first match.
                    if (isFound)
                    {
                        break;
                    }
                }
                return isEditable;
            }
            catch (Exception ex)
            {
                return true;
            }


        }

        /// <summary>
        /// Creates the drop down control.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="divName">Name of the div.</param>
        /// <param name="strLabel">The string label.</param>
        void createDropDownControl(PanelField field, string divName, string strLabel, bool isPickList)
        {
            // Builds a drop-down list with ID "ddl_" plus the field name, in a div under
            // mainPlaceHolder. Lookup fields (isPickList false) get a "--Select label--" item with
            // value "-1", followed by records from dropDownData. Picklist fields get only the
            // options in listOfOptions. Exceptions go to the module's load-exception handling.
            try
            {
                DropDownList ddl = new DropDownList();

                ddl.ID = "ddl_" + field.name;
                ddl.AutoPostBack = false;
                ddl.CssClass = "input-text scp-form-control";
                if (!isPickList)
                    ddl.Items.Add(new ListItem("--Select " + strLabel + "--", "-1"));
                if ((HtmlGenericControl)mainPlaceHolder.FindControl(ddl.ID) != null)
                    return;

                

                HtmlGenericControl div = (HtmlGenericControl)mainPlaceHolder.FindControl(divName);


                if (!isPickList)
                {
                    // lookup_entity may list several entity names separated by commas. Each
                    // contributes its own records to the same list, in that order.
                    string[] entities = field.lookup_entity.Split(',');
                    for (int j = 0; j < entities.Length; j++)
                    {
                        string entity = entities[j];
                        if (dropDownData != null && dropDownData.Count > 0)
                        {
                            // Each dropDownData entry is keyed by a comma-separated string whose
                            // first part is an entity name. The first entry whose first part
                            // equals this entity supplies the JSON text. A missing entry, an empty
                            // string or the text "No data found" adds nothing.
                            string postData =
                                dropDownData.Where(t => (t.Key.Split(',')[0]).Equals(entity))
                                    .Select(t => t.Value)
                                    .FirstOrDefault();

                            if (postData != null && postData != string.Empty && !postData.Equals("No data found"))
                            {
                                List<LookUpWrapper> lst = JsonConvert.DeserializeObject<List<LookUpWrapper>>(postData);
                                string id = "";
                                string name = "";
                                // Attributes are read in pairs: the first value becomes the id and
                                // the second the display text, then the counter resets. For entity
                                // "account" with attributes "A1" then "North Office", the item
                                // shows "North Office" with value "A1##account" and an OptionGroup
                                // of the title-cased LogicalName, e.g. "Account". The counter
                                // carries over between records, so a record with an odd number of
                                // attributes shifts the pairing into the next one.
                                int counter = 0;
                                foreach (LookUpWrapper lookup in lst)
                                {
                                    foreach (Attributes attributes in lookup.Attributes)
                                    {
                                        if (counter == 0)
                                        {
                                            id = attributes.Value;
                                            counter++;
                                        }
                                        else if (counter == 1)
                                        {
                                            name = attributes.Value;
                                            counter++;
                                        }
                                        if (counter == 2)
                                        {
                                            ListItem item = new ListItem();
                                            item.Text = name;
                                            // The "##" separator lets one posted value hold both
                                            // the record id and its entity name.
                                            item.Value = id+"##"+entity;
                                            item.Attributes.Add("OptionGroup", CultureInfo.CurrentCulture.TextInfo.ToTitleCase(lookup.LogicalName));
                                            ddl.Items.Add(item);
                                            counter = 0;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // add default picklists
                    foreach (var dic in
                        listOfOptions.Where(t => t.fieldName.Equals(field.name)).Select(t => t.fieldOptions).ToList
                            ())
                    {
                        // Each matching options dictionary adds its keys as item text and its
                        // values as item values, in the dictionary's enumeration order. A field
                        // with no entry in listOfOptions yields an empty list.
                        foreach (var keyvalue in dic)
                        {
                            ListItem item = new ListItem();
                            item.Text = Convert.ToString(keyvalue.Key);
                            item.Value = Convert.ToString(keyvalue.Value);
                            ddl.Items.Add(item);
                        }
                    }
                }

                div.Controls.Add(ddl);

                // The required validator fails only while the selected value is "-1", i.e. the
                // placeholder item. Picklists have no such item, so for them this validator passes
                // unless an option's own value is "-1".
                if (field.required)
                {
                    RequiredFieldValidator ReqValidator = new RequiredFieldValidator();
                    ReqValidator.ForeColor = Color.Red;
                    ReqValidator.Display = ValidatorDisplay.Dynamic;
                    ReqValidator.ID = ("validation_req_" + field.name);
                    ReqValidator.ControlToValidate = "ddl_" + field.name;
                    ReqValidator.ErrorMessage = "This field is required.";
                    ReqValidator.InitialValue = "-1";
                    ReqValidator.ValidationGroup = "vg_save";
                    div.Controls.Add(ReqValidator);
                }
            }
            catch (Exception ex)
            {
                Exceptions.ProcessModuleLoadException(this, ex);
            }
        }

        /// <summary>
        /// Creates the Profile Text control.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="divName">Name of the div.</param>
        void createProfileTextControl(PanelField field, string divName, ValidationType valType)
        {
            // Profile counterpart of the text-box builder, with the same ID prefixes, styles and
            // validator wiring. The differences: the controls go under profilePlaceHolder, there
            // is no file-upload or prefill case, and exceptions go to the module's load-exception
            // handling.
            try
            {
                TextBox tb = new TextBox();

                if (valType == ValidationType.valDateTime)
                {
                    tb.ID = "txtDate_" + field.name;
                }
                else
                {
                    tb.ID = "txt_" + field.name;
                }

                // Any field whose name contains "password" in any case is rendered masked, with
                // autocomplete set to "new-password".
                if (field.name.ToLower().Contains("password"))
                {
                    tb.TextMode = TextBoxMode.Password;
                    tb.Attributes.Add("autocomplete", "new-password");
                }

                // The username and e-mail address fields are shown but disabled.
                if (field.name.Equals("new_username") || field.name.Equals("emailaddress1"))
                {
                    tb.Enabled = false;
                }

                // If a control with this ID already exists under profilePlaceHolder, the call ends
                // before anything is added, so a second call for the same field adds nothing.
                if (profilePlaceHolder.FindControl(tb.ID) != null)
                    return;

                tb.Text = "";

                switch (valType)
                {
                    case ValidationType.valString:
                    case ValidationType.valBigInt:
                    case ValidationType.valDecimal:
                    case ValidationType.valDouble:
                    case ValidationType.valInteger:
                    case ValidationType.valMemo:
                    case ValidationType.valMoney:
                        tb.CssClass = "input-text scp-form-control avia-datepicker-div";
                        break;
                    case ValidationType.valDateTime:
                        if (field.datetimeformat != null && field.datetimeformat.ToLower().Equals("dateandtime"))
                            tb.CssClass = "input-text scp-form-control dttmpkr avia-datepicker-div";
                        else if (field.datetimeformat != null)
                        {
                            if (field.datetimeformat.ToLower().Equals("date") ||
                                field.datetimeformat.ToLower().Equals("dateonly"))
                                tb.CssClass = "input-text scp-form-control dtpkr avia-datepicker-div";
                        }
                        break;
                }

                tb.AutoPostBack = false;
                if (valType == ValidationType.valMemo)
                {
                    tb.TextMode = TextBoxMode.MultiLine;
                    tb.Columns = 30;
                    tb.Rows = 2;
                }

                HtmlGenericControl div = (HtmlGenericControl)profilePlaceHolder.FindControl(divName);
                div.Controls.Add(tb);


                // "new_password" never gets a required validator, even when marked required, so it
                // may be left blank. Its pattern validator, like other non-required validators,
                // skips empty input.
                if (field.required && field.name != "new_password")
                {
                    RequiredFieldValidator ReqValidator = new RequiredFieldValidator();
                    ReqValidator.ForeColor = Color.Red;
                    ReqValidator.ID = "validation_req_" + field.name;
                    ReqValidator.Display = ValidatorDisplay.Dynamic;
                    if (valType == ValidationType.valDateTime)
                    {
                        ReqValidator.ControlToValidate = "txtDate_" + field.name;
                    }
                    else
                    {
                        ReqValidator.ControlToValidate = "txt_" + field.name;
                    }
                    ReqValidator.ErrorMessage = "This field is required. ";
                    ReqValidator.ValidationGroup = "vg_save";
                    div.Controls.Add(ReqValidator);
                }

                RegularExpressionValidator expression = new RegularExpressionValidator();
                expression.ForeColor = Color.Red;
                expression.ID = "validation_exp_" + field.name;
                expression.CssClass = "text-word-wrap";
                expression.Display = ValidatorDisplay.Dynamic;
                if (valType == ValidationType.valDateTime)
                {
                    expression.ControlToValidate = "txtDate_" + field.name;
                }
                else
                {
                    expression.ControlToValidate = "txt_" + field.name;
                }
                // This generic message is kept for e-mail and numeric checks and is replaced only
                // for phone and password fields.
                expression.ErrorMessage = "Please enter valid value. ";
                expression.ValidationGroup = "vg_save";

                switch (valType)
                {
                    case ValidationType.valString:
                    case ValidationType.valMemo:
                        // For string and memo fields, the pattern is chosen by name: e-mail when
                        // the name contains "email" in any case, phone when it contains "phone" or
                        // "fax" (case-sensitive), and the "new_password" rule. All three branches
                        // reuse this one validator object, so the last matching branch sets the
                        // final pattern and message.
                        if (field.name.ToLower().Contains("email"))
                        {
                            expression.ValidationExpression = "\\w+([-+.']\\w+)*@\\w+([-.]\\w+)*\\.\\w+([-.]\\w+)*";
                            div.Controls.Add(expression);
                        }
                        if (field.name.Contains("phone")||field.name.Contains("fax"))
                        {
                            // Phone and fax numbers may contain only digits, '-', '+' and
                            // parentheses. For example, "+1(555)123-4567" passes and "555 1234"
                            // fails on the space.
                            expression.ValidationExpression = "^[0-9-+()]+$";
                            expression.ErrorMessage = "Please enter a valid phone number.";
                            div.Controls.Add(expression);
                        }
                        if (field.name.Equals("new_password"))
                        {
                            // Each lookahead must hold for the whole value: at least six
                            // characters, a digit, a lowercase letter, an uppercase letter, and
                            // one of @ # $ % ^ & + =. "Abcde1@" passes, while "abcdef1@" fails for
                            // lack of an uppercase letter.
                            expression.ValidationExpression = @"^.*(?=.{6,})(?=.*\d)(?=.*[a-z])(?=.*[A-Z])(?=.*[@#$%^&+=]).*$";
                            expression.ErrorMessage = "Password must contain at least one uppercase, one lowercase, one numeric, one special character and 6 characters long.";
                            div.Controls.Add(expression);
                        }
                        break;
                    case ValidationType.valBigInt:
                    case ValidationType.valInteger:
                        expression.ValidationExpression = "^[0-9]+$";
                        div.Controls.Add(expression);
                        break;
                    case ValidationType.valDecimal:
                        expression.ValidationExpression = "^[0-9]\\d*(\\.\\d+)?$";
                        div.Controls.Add(expression);
                        break;
                    case ValidationType.valDouble:
                        expression.ValidationExpression = "^-?[0-9]\\d*(\\.\\d+)?$";
                        div.Controls.Add(expression);
                        break;
                }

                // As in the main form, the range check is added only when minval is set, and it
                // takes maxval as given.
                if (field.minval != null && field.minval != "")
                {
                    RangeValidator rangeValidator = new RangeValidator();
                    rangeValidator.ID = "validation_range_" + field.name;
                    rangeValidator.ForeColor = Color.Red;
                    rangeValidator.Display = ValidatorDisplay.Dynamic;
                    if (valType == ValidationType.valDateTime)
                    {
                        rangeValidator.ControlToValidate = "txtDate_" + field.name;
                    }
                    else
                    {
                        rangeValidator.ControlToValidate = "txt_" + field.name;
                    }
                    rangeValidator.ErrorMessage = "Please enter value between " + field.minval + " to " +
                                                  field.maxval + ". ";
                    rangeValidator.ValidationGroup = "vg_save";
                    rangeValidator.MinimumValue = field.minval;
                    rangeValidator.MaximumValue = field.maxval;
                    

                    // Money maps to Currency, integers to Integer and decimals or doubles to
                    // Double. Every other type compares as text.
                    switch (valType)
                    {
                        case ValidationType.valBigInt:
                        case ValidationType.valInteger:
                            rangeValidator.Type = ValidationDataType.Integer;
                            break;
                        case ValidationType.valDecimal:
                        case ValidationType.valDouble:
                            rangeValidator.Type = ValidationDataType.Double;
                            break;
                        case ValidationType.valMoney:
                            rangeValidator.Type = ValidationDataType.Currency;
                            break;
                        default:
                            break;
                    }
                    div.Controls.Add(rangeValidator);
                }

            }
            catch (Exception ex)
            {
                Exceptions.ProcessModuleLoadException(this, ex);
            }
        }


        /// <summary>
        /// Creates the Profiledrop down control.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="divName">Name of the div.</param>
        /// <param name="strLabel">The string label.</param>
        void createProfileDropDownControl(PanelField field, string divName, string strLabel, bool isPickList)
        {
            // Profile counterpart of the drop-down builder, with the same placeholder item, lookup
            // and picklist filling, and required rule. Its controls go under profilePlaceHolder,
            // and any exception is caught and ignored without being reported.
            try
            {
                DropDownList ddl = new DropDownList();

                ddl.ID = "ddl_" + field.name;
                ddl.AutoPostBack = false;
                ddl.CssClass = "input-text scp-form-control";
                if (!isPickList)
                    ddl.Items.Add(new ListItem("--Select " + strLabel + "--", "-1"));
                if ((HtmlGenericControl)profilePlaceHolder.FindControl(ddl.ID) != null)
                    return;


                HtmlGenericControl div = (HtmlGenericControl)profilePlaceHolder.FindControl(divName);

                if (!isPickList)
                {
                    // As in the main form, each item value is "id##entity", and lookup attributes
                    // are taken in id-then-name pairs.
                    string[] entities = field.lookup_entity.Split(',');
                    for (int j = 0; j < entities.Length; j++)
                    {
                        string entity = entities[j];
                        if (dropDownData != null && dropDownData.Count > 0)
                        {
                            string postData =
                                dropDownData.Where(t => (t.Key.Split(',')[0]).Equals(entity))
                                    .Select(t => t.Value)
                                    .FirstOrDefault();

                            if (postData != null && postData != string.Empty && !postData.Equals("No data found"))
                            {
                                List<LookUpWrapper> lst = JsonConvert.DeserializeObject<List<LookUpWrapper>>(postData);
                                string id = "";
                                string name = "";
                                int counter = 0;
                                foreach (LookUpWrapper lookup in lst)
                                {
                                    foreach (Attributes attributes in lookup.Attributes)
                                    {
                                        if (counter == 0)
                                        {
                                            id = attributes.Value;
                                            counter++;
                                        }
                                        else if (counter == 1)
                                        {
                                            name = attributes.Value;
                                            counter++;
                                        }
                                        if (counter == 2)
                                        {
                                            ListItem item = new ListItem();
                                            item.Text = name;
                                            item.Value = id + "##" + entity;
                                            item.Attributes.Add("OptionGroup", CultureInfo.CurrentCulture.TextInfo.ToTitleCase(lookup.LogicalName));
                                            ddl.Items.Add(item);
                                            counter = 0;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // add default picklists
                    foreach (var dic in
                        listOfOptions.Where(t => t.fieldName.Equals(field.name)).Select(t => t.fieldOptions).ToList
                            ())
                    {
                        foreach (var keyvalue in dic)
                        {
                            ListItem item = new ListItem();
                            item.Text = Convert.ToString(keyvalue.Key);
                            item.Value = Convert.ToString(keyvalue.Value);
                            ddl.Items.Add(item);
                        }

                    }


                }

                div.Controls.Add(ddl);

                // The required validator matches the "-1" placeholder value, so only lookup lists
                // can fail it.
                if (field.required)
                {
                    RequiredFieldValidator ReqValidator = new RequiredFieldValidator();
                    ReqValidator.ID = ("validation_req_" + field.name);
                    ReqValidator.Display = ValidatorDisplay.Dynamic;
                    ReqValidator.ControlToValidate = "ddl_" + field.name;
                    ReqValidator.ErrorMessage = "This field is required. ";
                    ReqValidator.InitialValue = "-1";
                    ReqValidator.ValidationGroup = "vg_save";
                    div.Controls.Add(ReqValidator);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Builds a check-box list under profilePlaceHolder with ID "check_" plus the field name,
        /// holding exactly one unlabeled box whose value is defaultOptions. A second call for the
        /// same field adds nothing, and any exception is caught and ignored.
        /// </summary>
        void createProfileCheckBox(PanelField field, string divName, string defaultOptions)
        {
            try
            {
                CheckBoxList chk = new CheckBoxList();
                chk.ID = "check_" + field.name;
                chk.AutoPostBack = false;
                if ((HtmlGenericControl)profilePlaceHolder.FindControl(chk.ID) != null)
                    return;

                ListItem item = new ListItem();
                item.Text = "";
                item.Value = defaultOptions;
                chk.Items.Add(item);
                ((HtmlGenericControl)profilePlaceHolder.FindControl(divName)).Controls.Add(chk);
            }
            catch (Exception ex)
            {
            }
        }

        
        /// <summary>
        /// Handles the Click event of an unnamed control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected void Unnamed_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Handles the ServerClick event of the linkOption control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        protected void linkOption_ServerClick(object sender, EventArgs e)
        {
            // Handles the module menu anchors. The CustomData attribute carries "add_" or "view_"
            // followed by a module name, e.g. "view_contact" gives "contact". The name is saved in
            // Session["LastPageClicked"] and Session["modulename"], which Sort_ServerClick reads
            // back. A value with neither prefix only resets txtPostBackValue to "0". Failures go
            // to the module's load-exception handling.
            try
            {
                txtPostBackValue.Text = "0";
                string customData = (sender as HtmlAnchor).Attributes["CustomData"];

                
                string sName = string.Empty;
                // The prefix is matched with Contains and removed with Replace. It is therefore
                // found anywhere in the string, and every occurrence is stripped.
                if (customData.Contains("add_"))
                {
                    sName = customData.Replace("add_","");
                    Session["LastPageClicked"] = sName;
                    ViewState["isEditCall"] = null;
                    // The add path clears the edit flag and sets the "AddEditLayout" layout before
                    // loadAddPage rebuilds the form. The placeholder is emptied first so controls
                    // from the previous view are not left beside the new ones.
                    ViewState["Layout"] = "AddEditLayout";
                    Session["modulename"] = sName;
                    if (isStandAlone)
                    {
                        Session["isAddSubModule"] = true;
                        fillUpRepeater();
                    }
                    mainPlaceHolder.Controls.Clear();
                    loadAddPage(sName, true);
                }
                else if (customData.Contains("view_"))
                {
                    // The view path clears the search box and the layout, so the list starts
                    // unfiltered.
                    txtSearchName.Text = string.Empty;
                    sName = customData.Replace("view_", "");
                    Session["LastPageClicked"] = sName;
                    ViewState["isEditCall"] = null;
                    ViewState["Layout"] = null;
                    Session["modulename"] = sName;
                    if (isStandAlone)
                    {
                        Session["isAddSubModule"] = false;
                        fillUpRepeater();
                    }
                    mainPlaceHolder.Controls.Clear();
                    // Calendar and knowledge-base views have their own loaders. The calendar also
                    // registers a startup script that calls the client-side getCalendarData once
                    // the page loads. Every other module lists page 1 of its records, sorted by
                    // createdon descending, with no search term.
                    if (sName == "calendar")
                    {
                        getCalendarData();
                        ScriptManager.RegisterStartupScript(this.Page, typeof(Page), "somekey", "getCalendarData()", true);
                    }
                    else if (sName == "kbarticle")
                    {
                        getArticleData("", 1);
                    }
                    else
                    {
                        getListofRecords(sName, "", "createdon", "desc", 1, true);
                    }
                }
            }
            catch (Exception ex)
            {
                Exceptions.ProcessModuleLoadException(this, ex);
            }


        }

        /// <summary>
        /// Re-sorts the current module's list from an anchor whose customdata holds a keyword, a
        /// sort field and a sort direction separated by "##". The separator becomes '^' before
        /// splitting: "_##createdon##asc" gives keyword "" (an empty or "_" keyword means no
        /// search), field "createdon" and direction "asc". The list reloads at page 1 for
        /// Session["modulename"]. A value with fewer than three parts throws, and this handler has
        /// no catch.
        /// </summary>
        protected void Sort_ServerClick(object sender, EventArgs e)
        {
            string customData = (sender as HtmlAnchor).Attributes["customdata"];


            customData = customData.Replace("##","^");
            string searchKeyWord = customData.Split('^')[0] == string.Empty || customData.Split('^')[0] == "_" ? "" : customData.Split('^')[0];
            string sortFieldName = customData.Split('^')[1];
                string sortType = customData.Split('^')[2];
            getListofRecords(Convert.ToString(Session["modulename"]), searchKeyWord, sortFieldName, sortType, 1, true);
        }

    }
}
