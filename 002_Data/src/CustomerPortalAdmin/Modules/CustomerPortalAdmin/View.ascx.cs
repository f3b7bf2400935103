/*
 * Settings page for a customer portal module. It keeps one row of connection and display settings
 * in a CP_Admin table and checks those settings against an external JSON service. On first render
 * Page_Load reads the stored row through getAdminData, fills the form, and uses the saved
 * credentials in getServiceData to list roles for the two module list boxes. btnSave_Click creates
 * the tables if they are missing, builds a CP_Admin from the form, posts the credentials to the
 * service, and writes the row through InsertUpdateData whether or not the login works. ViewState
 * carries the first-render flag, the row id and a first-time marker between requests.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Data.SqlClient;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using System.Data;
using System.Web.UI.WebControls;
using Newtonsoft.Json;
using CustomerPortalAdmin.Modules.CustomerPortalAdmin.Class;
using DotNetNuke.Security.Roles;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Framework;
using DotNetNuke.Web.Client.ClientResourceManagement;


using System.Security.Cryptography;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Configuration;

namespace CustomerPortalAdmin.Modules.CustomerPortalAdmin
{
    /// <summary>
    /// Module control for the settings form. It implements IActionable so the host can add an Edit
    /// entry to the module menu through ModuleActions.
    /// </summary>
    public class View : CustomerPortalAdminModuleBase, IActionable
    {
        /// <summary>
        /// Status box. btnSave_Click hides it at the start of a save and shows it again at the end
        /// with a success or error CSS class.
        /// </summary>
        protected HtmlGenericControl div_Setting_Message;
        /// <summary>
        /// Receives the status text as HTML: either a fixed success or failure message, or the
        /// message returned by the service.
        /// </summary>
        protected HtmlGenericControl id_Strong_Error_Message;
        /// <summary>
        /// The possible-reasons link is shown only when the save ends in a failed connection, and
        /// hidden after a successful one.
        /// </summary>
        protected HtmlAnchor a_PossibleReasons;
        protected HiddenField hiddenLogoName;
        protected TextBox txtPortalName;
        protected RegularExpressionValidator RegularExpressionValidator4;
        protected RegularExpressionValidator RegularExpressionValidator5;
        protected TextBox txtURL;
        protected RequiredFieldValidator req_txtURL;
        protected TextBox txtUserName;
        protected RequiredFieldValidator req_txtUserName;
        protected TextBox txtPassword;
        protected RequiredFieldValidator req_txtPassword;
        protected TextBox txtServerURL;
        protected RequiredFieldValidator req_txtServerURI;
        /// <summary>
        /// Section holding the settings after the connection. Page_Load shows it when a stored row
        /// exists, and btnSave_Click shows it after a successful first-time login.
        /// </summary>
        protected HtmlTable table_otherDetails;
        protected TextBox txtRecordPerPage;
        protected RegularExpressionValidator RegularExpressionValidator3;
        protected System.Web.UI.WebControls.Image portalImage;
        /// <summary>
        /// When this box is checked at save time, the stored portal logo is dropped. Page_Load
        /// hides it whenever no logo bytes are stored.
        /// </summary>
        protected CheckBox chkLogo;
        protected FileUpload FileUpload1;
        protected RegularExpressionValidator RegularExpressionValidator1;
        protected System.Web.UI.WebControls.Image portalUserAvatar;
        /// <summary>
        /// Same role as chkLogo, but for the user avatar image and its stored bytes.
        /// </summary>
        protected CheckBox chkUserLogo;
        protected FileUpload FileUpload2;
        protected RegularExpressionValidator RegularExpressionValidator2;
        /// <summary>
        /// Filled from the service's GetRoles answer. The values of its selected items are saved as
        /// one comma-joined string in TopModules.
        /// </summary>
        protected ListBox lstTopModules;
        protected HtmlGenericControl pModuleDescription;
        /// <summary>
        /// Filled from the same role list as lstTopModules. Its selected values are saved
        /// comma-joined in RecentActivities.
        /// </summary>
        protected ListBox lstRecentActivities;
        protected TextBox txtAppointmentCallColor;
        protected TextBox txtPhoneCallColor;
        protected CheckBox ChkCalendar;
        protected CheckBox ChkThemeColor;
        protected HtmlGenericControl divThemeColorWrapper;
        protected TextBox txtThemeColor;
        /// <summary>
        /// The stored PortalTemplate string is matched against the values of these items on load,
        /// and the first selected item's value is saved on save.
        /// </summary>
        protected DropDownList ddlPortalTemplate;
        protected Button btnSave;
        protected HtmlGenericControl TB_window;

        /// <summary>
        /// Registers the color picker scripts and the module's style sheets on every request,
        /// postbacks included. Each one is given priority 100.
        /// </summary>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            ClientResourceManager.RegisterScript(Page, ControlPath + "/Assets/JS/bootstrap-color.min.js", 100);

            ClientResourceManager.RegisterScript(Page, ControlPath + "/Assets/JS/standalone.js", 100);

            ClientResourceManager.RegisterScript(Page, ControlPath + "/Assets/JS/bootstrap-colorpicker.js", 100);

            ClientResourceManager.RegisterStyleSheet(Page, ControlPath + "/Assets/CSS/bootstrap-color.min.css", 100);

            ClientResourceManager.RegisterStyleSheet(Page, ControlPath + "/Assets/CSS/bootstrap-colorpicker.min.css", 100);

            ClientResourceManager.RegisterStyleSheet(Page, ControlPath + "/Assets/CSS/scp-style.css", 100);

            ClientResourceManager.RegisterStyleSheet(Page, ControlPath + "/Assets/CSS/font-awesome.css", 100);
            ClientResourceManager.RegisterStyleSheet(Page, ControlPath + "/Assets/CSS/font-awesome.min.css", 100);
        }

        /// <summary>
        /// Fills the form from the stored settings row. This happens only on the first render of
        /// the control; later postbacks just default the portal name.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            try
            {
                // ViewState round-trips with the page, so this marker is null only on the first
                // render. Postbacks, such as the save click, go to the else branch and keep the
                // values btnSave_Click set.
                if (this.ViewState["CRM_Auth"] == null)
                {
                    this.ViewState["CRM_Auth"] = "OK";
                    
                    // checkTableExist also returns false when the query itself throws. In that
                    // case the form starts empty and is marked as first time, the same as when the
                    // table is absent.
                    if (checkTableExist())
                    {
                        List<CP_Admin> lstAdmin = getAdminData();
                        try
                        {
                            if (lstAdmin.Count > 0)
                            {
                                // Only the first row read is used. btnSave_Click also reads and
                                // updates the row using the first row's id.
                                CP_Admin objAdmin = lstAdmin.First();
                                
                                // The row id is kept in ViewState. btnSave_Click refreshes it
                                // after each successful save.
                                this.ViewState["adminID"] = objAdmin.CP_AdminID;

                                txtPortalName.Text = objAdmin.PortalName;
                                // This must be set before getServiceData is called below.
                                // getServiceData builds its address from this text box, not from a
                                // parameter.
                                txtServerURL.Text = objAdmin.ServiceURL;
                                
                                // A null, empty or all-whitespace stored user name is shown as
                                // "Customer Portal". Any other name is shown trimmed.
                                txtUserName.Text = (objAdmin.UserName == null || objAdmin.UserName.Trim().Length == 0) ? "Customer Portal" : objAdmin.UserName.Trim();
                                // InsertUpdateData always stores the URL with the organization
                                // service path added. Here that path is stripped for display. For
                                // example, a stored value ending in
                                // "/XRMServices/2011/Organization.svc" is shown without that
                                // ending.
                                if (objAdmin.URL.ToLower().EndsWith(".svc"))
                                {
                                    txtURL.Text = objAdmin.URL.Replace("/XRMServices/2011/Organization.svc", "");
                                }
                                else
                                {
                                    txtURL.Text = objAdmin.URL;
                                }


                                table_otherDetails.Style.Add("display", "block");

                                // The stored password is already the output of EncryptString, so
                                // it is sent unchanged. The Uri is rebuilt with the same three-way
                                // rule as btnSave_Click: keep a ".svc" URL as it is, add the path
                                // straight after a trailing "/", and otherwise add "/" and then
                                // the path.
                                CRMCredential objCred = new CRMCredential();
                                objCred.Username = objAdmin.UserName;
                                objCred.Password = objAdmin.Password;

                                if (objAdmin.URL.ToLower().EndsWith(".svc"))
                                {
                                    objCred.Uri = objAdmin.URL;
                                }
                                else if (objAdmin.URL.ToLower().EndsWith("/"))
                                {
                                    objCred.Uri = string.Format("{0}XRMServices/2011/Organization.svc", objAdmin.URL);
                                }
                                else
                                {
                                    objCred.Uri = string.Format("{0}/XRMServices/2011/Organization.svc", objAdmin.URL);
                                }


                                System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();

                                string requestData = serializer.Serialize(objCred);

                                // getServiceData returns an empty string when the HTTP status is
                                // not a success or the call throws. In that case the role lists
                                // keep their markup items.
                                string strReturnValue = getServiceData("GetRoles", requestData);

                                if (strReturnValue != string.Empty)
                                {
                                    RequestData objRequest = JsonConvert.DeserializeObject<RequestData>(strReturnValue);
                                    if (objRequest.issuccess)
                                    {
                                        // Each PostData value is a comma-separated list of
                                        // "value:text" pairs. Both lists are cleared inside this
                                        // loop, so when there are several entries only the roles
                                        // of the last one remain.
                                        foreach (var item in objRequest.PostData)
                                        {
                                            string[] stringRole = item.Value.Split(',');

                                            lstRecentActivities.Items.Clear();
                                            lstTopModules.Items.Clear();

                                            foreach (string strRole in stringRole)
                                            {
                                                // The check is a case-sensitive substring test on
                                                // the whole pair. So a pair with "Note" or "Article"
                                                // anywhere, in either its value or its text, is left
                                                // out.
                                                if (!strRole.Contains("Note") && !strRole.Contains("Article"))
                                                {
                                                    // Duplicates are skipped before adding. A pair with
                                                    // no ':' makes Split(':')[1] throw
                                                    // IndexOutOfRangeException, which the surrounding
                                                    // catch passes to ProcessModuleLoadException.
                                                    if (!lstRecentActivities.Items.Contains(new ListItem() { Value = strRole.Split(':')[0], Text = strRole.Split(':')[1] }))
                                                        lstRecentActivities.Items.Add(new ListItem() { Value = strRole.Split(':')[0], Text = strRole.Split(':')[1] });
                                                    if (!lstTopModules.Items.Contains(new ListItem() { Value = strRole.Split(':')[0], Text = strRole.Split(':')[1] }))
                                                        lstTopModules.Items.Add(new ListItem() { Value = strRole.Split(':')[0], Text = strRole.Split(':')[1] });
                                                }
                                            }
                                        }
                                    }
                                }
                                // A null or empty stored page size is shown as "10". The column
                                // holds at most 3 characters.
                                txtRecordPerPage.Text = (objAdmin.RecordsPerPage == null || objAdmin.RecordsPerPage == string.Empty) ? "10" : objAdmin.RecordsPerPage;

                                // RecentActivities holds the comma-joined values written by
                                // btnSave_Click. Each list item whose Value appears in it is
                                // selected. For example, "a,c" selects the items with values a and
                                // c. getAdminData maps NULL to "", which splits to one empty
                                // entry, so it only matches an item whose value is empty.
                                string recentActivities = objAdmin.RecentActivities;
                                List<string> lstActivities = new List<string>();

                                if (recentActivities != null)
                                {
                                    foreach (string strActivities in recentActivities.Split(','))
                                    {
                                        lstActivities.Add(strActivities);
                                    }
                                    foreach (ListItem lstItem in lstRecentActivities.Items)
                                    {
                                        if (lstActivities.Contains(lstItem.Value))
                                        {
                                            lstItem.Selected = true;
                                        }
                                    }
                                }

                                // Same selection rule as RecentActivities, applied to the top
                                // modules list.
                                string topModules = objAdmin.TopModules;
                                List<string> lstModules = new List<string>();

                                if (topModules != null)
                                {
                                    foreach (string strActivities in topModules.Split(','))
                                    {
                                        lstModules.Add(strActivities);
                                    }
                                    foreach (ListItem lstItem in lstTopModules.Items)
                                    {
                                        if (lstModules.Contains(lstItem.Value))
                                        {
                                            lstItem.Selected = true;
                                        }
                                    }
                                }

                                //choose color
                                txtAppointmentCallColor.Text = objAdmin.AppointmentColor;
                                txtPhoneCallColor.Text = objAdmin.PhoneCallColor;

                                //chk theme color
                                if (objAdmin.isThemeColorEnable == true)
                                {
                                    ChkThemeColor.Checked = true;
                                    txtThemeColor.Text = objAdmin.ThemeColor;
                                    // The wrapper with the theme color picker is shown only when
                                    // the theme color is enabled. When it is disabled, the stored
                                    // ThemeColor is not copied into the box.
                                    divThemeColorWrapper.Style.Add("display", "block");
                                }
                                else
                                {
                                    ChkThemeColor.Checked = false;
                                    divThemeColorWrapper.Style.Add("display", "none");

                                }

                                ////chk Calender
                                if (objAdmin.isCalendarEnable == true)
                                {
                                    ChkCalendar.Checked = true;
                                }
                                else
                                {
                                    ChkCalendar.Checked = false;
                                }

                                // Defaults are applied after loading, so an empty stored
                                // appointment or phone call color shows as #660000 or #006600. The
                                // theme box falls back to #00AABB when it is still empty, which
                                // includes the case where the theme color is disabled and its
                                // markup text is blank.
                                txtAppointmentCallColor.Text = (txtAppointmentCallColor.Text == null || txtAppointmentCallColor.Text == string.Empty) ? "#660000" : txtAppointmentCallColor.Text;
                                txtPhoneCallColor.Text = (txtPhoneCallColor.Text == null || txtPhoneCallColor.Text == string.Empty) ? "#006600" : txtPhoneCallColor.Text;
                                txtThemeColor.Text = (txtThemeColor.Text == null || txtThemeColor.Text == string.Empty) ? "#00AABB" : txtThemeColor.Text;

                                // Readonly inputs are still sent with the form, unlike disabled
                                // ones. So btnSave_Click can read whatever value these boxes hold
                                // when it is posted.
                                txtAppointmentCallColor.Attributes.Add("readonly", "readonly");
                                txtPhoneCallColor.Attributes.Add("readonly", "readonly");
                                txtThemeColor.Attributes.Add("readonly", "readonly");

                                //chk Portal logo
                                chkLogo.Checked = false;

                                //chk User avatar
                                chkUserLogo.Checked = false;

                                //logo
                                if (objAdmin.PortalLogoData == null)
                                {
                                    // With no logo bytes stored, there is nothing to remove, so
                                    // the remove box is hidden and the image is cleared.
                                    chkLogo.Style.Add("display", "none");
                                    portalImage.ImageUrl = "";
                                }
                                else
                                {
                                    chkLogo.Style.Add("display", "inline-block");
                                    // The stored bytes are embedded as a Base64 data URL with no
                                    // specific image subtype, so the browser works out the format
                                    // itself.
                                    portalImage.ImageUrl = ("data:image;base64," + Convert.ToBase64String(objAdmin.PortalLogoData));
                                }

                                //user avatar
                                if (objAdmin.PortalUserAvatarData == null)
                                {
                                    chkUserLogo.Style.Add("display", "none");
                                    portalUserAvatar.ImageUrl = "";
                                }
                                else
                                {
                                    chkUserLogo.Style.Add("display", "inline-block");
                                    // The avatar uses the same embedding as the logo, and its
                                    // remove box is shown only when avatar bytes exist.
                                    portalUserAvatar.ImageUrl = ("data:image;base64," + Convert.ToBase64String(objAdmin.PortalUserAvatarData));
                                }

                                string strLayout = objAdmin.PortalTemplate;

                                // A null template becomes "", so the Contains test below does not
                                // throw.
                                strLayout = (strLayout == null ? "" : strLayout);

                                // All selections are cleared first. Otherwise an item selected in
                                // markup could remain selected alongside the stored one.
                                foreach (ListItem item in ddlPortalTemplate.Items)
                                {
                                    item.Selected = false;
                                }

                                foreach (ListItem listItem in ddlPortalTemplate.Items)
                                {
                                    // An item is selected when its Value is a substring of the
                                    // stored template string. With a stored "", only an item whose
                                    // value is empty matches.
                                    if (strLayout.Contains(listItem.Value))
                                    {
                                        listItem.Selected = true;
                                    }
                                }

                            }
                            else
                            {
                                //if table had not any records
                                txtPortalName.Text = txtPortalName.Text.Trim() == "" ? "Customer Portal" : txtPortalName.Text;
                                // No row exists yet. IsFirstTime tells btnSave_Click to reveal the
                                // settings section after its first successful login.
                                this.ViewState["IsFirstTime"] = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            //exception for getAdminData
                            Exceptions.ProcessModuleLoadException(this, ex);
                        }
                    }
                    else
                    {
                        //tables are not exists into database
                        txtPortalName.Text = txtPortalName.Text.Trim() == "" ? "Customer Portal" : txtPortalName.Text;
                        // The table is missing or could not be checked. This is treated the same
                        // as an empty table.
                        this.ViewState["IsFirstTime"] = true;
                    }
                }
                else
                {
                    // On postbacks, only the portal name gets its default. All other fields keep
                    // their posted values.
                    txtPortalName.Text = txtPortalName.Text.Trim() == "" ? "Customer Portal" : txtPortalName.Text;
                }
            }
            catch (Exception ex)
            {
                Exceptions.ProcessModuleLoadException(this, ex);
            }
        }

        /// <summary>
        /// Saves the form and tests the connection. The order matters: the selections are read from
        /// the list boxes before the role lists are rebuilt from the service, the row is written,
        /// and then the form is refreshed from the saved row.
        /// </summary>
        protected void btnSave_Click(object sender, EventArgs e)
        {
            //Creating Tables if not exists.
            if (!checkTableExist())
            {
                // The tables are created before any read, because getAdminData further down throws
                // if CP_Admin does not exist.
                createTables();
            }

            //hiding Setting Message
            div_Setting_Message.Style.Add("display", "none");

            //object of CP_Admin Class.
            CP_Admin objAdmin = new CP_Admin();

            //setting Admin Object
            objAdmin.PortalName = txtPortalName.Text.Trim();

            objAdmin.UserName = txtUserName.Text;

            // The password is stored as EncryptString output. The same input always gives the same
            // text, so the credential built below carries an identical value.
            objAdmin.Password = EncryptString(txtPassword.Text.Trim());

            // Examples of the normalization: a URL already ending in ".svc" is kept as it is; "…/"
            // gets "XRMServices/2011/Organization.svc" added; anything else gets
            // "/XRMServices/2011/Organization.svc" added. InsertUpdateData runs the same rule
            // again, and it leaves a ".svc" URL unchanged.
            if (txtURL.Text.ToLower().EndsWith(".svc"))
            {
                objAdmin.URL = txtURL.Text;
            }
            else if (txtURL.Text.ToLower().EndsWith("/"))
            {
                objAdmin.URL = string.Format("{0}XRMServices/2011/Organization.svc", txtURL.Text);
            }
            else
            {
                objAdmin.URL = string.Format("{0}/XRMServices/2011/Organization.svc", txtURL.Text);
            }

            objAdmin.ServiceURL = txtServerURL.Text;

            string recentActivities = string.Empty;
            // The flag stops a leading comma. For example, selected values a and c produce "a,c",
            // and no selection produces "".
            bool isFirstActivity = false;

            foreach (ListItem lstItem in lstRecentActivities.Items)
            {
                if (lstItem.Selected)
                {
                    if (!isFirstActivity)
                    {
                        recentActivities = lstItem.Value;
                        isFirstActivity = true;
                    }
                    else
                    {
                        recentActivities = recentActivities + "," + lstItem.Value;
                    }
                }
            }

            string topModules = string.Empty;

            bool isFirstModule = false;

            foreach (ListItem lstItem in lstTopModules.Items)
            {
                if (lstItem.Selected)
                {
                    if (!isFirstModule)
                    {
                        topModules = lstItem.Value;
                        isFirstModule = true;
                    }
                    else
                    {
                        topModules = topModules + "," + lstItem.Value;
                    }
                }
            }

            // A blank page size is saved as "10". Otherwise the trimmed text is saved, into a
            // column three characters wide.
            objAdmin.RecordsPerPage = txtRecordPerPage.Text.Trim() == string.Empty ? "10" : txtRecordPerPage.Text.Trim();


            objAdmin.RecentActivities = recentActivities;
            objAdmin.TopModules = topModules;

            //choose color
            objAdmin.AppointmentColor = txtAppointmentCallColor.Text;
            // TaskColor is always written as empty. The form has no input for it.
            objAdmin.TaskColor = "";
            objAdmin.PhoneCallColor = txtPhoneCallColor.Text;

            // The existing rows are read once, before the save. They decide between update and
            // insert, and they supply the current images when no new file is uploaded.
            List<CP_Admin> lstAdmin = getAdminData();
            //chk theme color
            if (ChkThemeColor.Checked == true)
            {
                objAdmin.isThemeColorEnable = true;
                objAdmin.ThemeColor = txtThemeColor.Text;
            }
            else
            {
                objAdmin.isThemeColorEnable = false;
                // The theme color text is saved even when the theme color is off, so the chosen
                // color is kept if the option is turned back on.
                objAdmin.ThemeColor = txtThemeColor.Text;
            }

            //chk Calender
            if (ChkCalendar.Checked == true)
            {
                objAdmin.isCalendarEnable = true;
            }
            else
            {
                objAdmin.isCalendarEnable = false;
            }

            //chk portal pic
            if (chkLogo.Checked == true)
            {
                // A checked remove box wins over any upload. Otherwise the order is: a newly
                // uploaded file, then the existing row's logo, then nothing.
                objAdmin.PortalLogo = "";
                objAdmin.PortalLogoData = null;
            }
            else
            {
                if (FileUpload1.HasFile)
                {
                    objAdmin.PortalLogo = FileUpload1.FileName;
                    objAdmin.PortalLogoData = FileUpload1.FileBytes;
                }
                else if (lstAdmin.Count > 0)
                {
                    objAdmin.PortalLogo = lstAdmin.First().PortalLogo;
                    objAdmin.PortalLogoData = lstAdmin.First().PortalLogoData;
                }
                else
                {
                    objAdmin.PortalLogo = "";
                    objAdmin.PortalLogoData = null;
                }
            }

           
            //chk user avatar
            if (chkUserLogo.Checked == true)
            {
                // The avatar follows the same order as the logo: the remove box, then a new
                // upload, then the stored avatar, then nothing.
                objAdmin.PortalUserAvatar = "";
                objAdmin.PortalUserAvatarData = null;
            }
            else
            {
                if (FileUpload2.HasFile)
                {
                    objAdmin.PortalUserAvatar = FileUpload2.FileName;
                    objAdmin.PortalUserAvatarData = FileUpload2.FileBytes;
                }
                else if (lstAdmin.Count > 0)
                {
                    objAdmin.PortalUserAvatar = lstAdmin.First().PortalUserAvatar;
                    objAdmin.PortalUserAvatarData = lstAdmin.First().PortalUserAvatarData;
                }
                else
                {
                    objAdmin.PortalUserAvatar = "";
                    objAdmin.PortalUserAvatarData = null;
                }
            }

            string strPortalLayout = string.Empty;

            // The first selected item's value is saved. If nothing is selected the value stays "",
            // which still meets the NOT NULL rule on PortalTemplate.
            foreach (ListItem liPortal in ddlPortalTemplate.Items)
            {
                if (liPortal.Selected)
                {
                    strPortalLayout = liPortal.Value;
                    break;
                }
            }
            objAdmin.PortalTemplate = strPortalLayout;

            //login crm
            CRMCredential objCred = new CRMCredential();
            // Unlike objAdmin.URL above, this credential is built from the trimmed URL text. The
            // password goes through EncryptString, just like the stored value.
            objCred.Username = txtUserName.Text;
            objCred.Password = EncryptString(txtPassword.Text.Trim());

            if (txtURL.Text.Trim().ToLower().EndsWith(".svc"))
            {
                objCred.Uri = txtURL.Text.Trim();
            }
            else if (txtURL.Text.Trim().ToLower().EndsWith("/"))
            {
                objCred.Uri = string.Format("{0}XRMServices/2011/Organization.svc", txtURL.Text.Trim());
            }
            else
            {
                objCred.Uri = string.Format("{0}/XRMServices/2011/Organization.svc", txtURL.Text.Trim());
            }

            System.Web.Script.Serialization.JavaScriptSerializer serializer = new System.Web.Script.Serialization.JavaScriptSerializer();

            string strRequestData = serializer.Serialize(objCred);
            // The credentials are posted to the service's authentication method. An empty answer
            // means the service could not be reached or returned a non-success status.
            string retValue = getServiceData("authentication", strRequestData);

            if (retValue != string.Empty)
            {

                RequestData objReq = JsonConvert.DeserializeObject<RequestData>(retValue);
                if (objReq.issuccess)
                {
                    // Both branches fetch roles in the same way. Only the first-time branch also
                    // shows the settings section, which Page_Load did not reveal because no row
                    // existed.
                    if (this.ViewState["IsFirstTime"] != null && Convert.ToBoolean(this.ViewState["IsFirstTime"]))
                    {
                        table_otherDetails.Style.Add("display", "block");
                        strRequestData = serializer.Serialize(objCred);

                        // This rebuild clears the list boxes and loses the user's selections. They
                        // are restored further down from the row that was just saved.
                        string strRolesData = getServiceData("GetRoles", strRequestData);

                        if (strRolesData != string.Empty)
                        {
                            RequestData objRoles = JsonConvert.DeserializeObject<RequestData>(strRolesData);
                            if (objRoles.issuccess)
                            {
                                foreach (var item in objRoles.PostData)
                                {
                                    string[] stringRole = item.Value.Split(',');

                                    lstRecentActivities.Items.Clear();
                                    lstTopModules.Items.Clear();

                                    foreach (string strRole in stringRole)
                                    {
                                        if (!strRole.Contains("Note") && !strRole.Contains("Article"))
                                        {
                                            if (!lstRecentActivities.Items.Contains(new ListItem() { Value = strRole.Split(':')[0], Text = strRole.Split(':')[1] }))
                                                lstRecentActivities.Items.Add(new ListItem() { Value = strRole.Split(':')[0], Text = strRole.Split(':')[1] });
                                            if (!lstTopModules.Items.Contains(new ListItem() { Value = strRole.Split(':')[0], Text = strRole.Split(':')[1] }))
                                                lstTopModules.Items.Add(new ListItem() { Value = strRole.Split(':')[0], Text = strRole.Split(':')[1] });
                                        }
                                    }
                                }
                            }
                        }

                    }
                    else
                    {
                        strRequestData = serializer.Serialize(objCred);
                        string strRolesData = getServiceData("GetRoles", strRequestData);

                        if (strRolesData != string.Empty)
                        {
                            RequestData objRoles = JsonConvert.DeserializeObject<RequestData>(strRolesData);
                            if (objRoles.issuccess)
                            {
                                foreach (var item in objRoles.PostData)
                                {
                                    string[] stringRole = item.Value.Split(',');

                                    lstRecentActivities.Items.Clear();
                                    lstTopModules.Items.Clear();

                                    foreach (string strRole in stringRole)
                                    {
                                        if (!strRole.Contains("Note") && !strRole.Contains("Article"))
                                        {
                                            if (!lstRecentActivities.Items.Contains(new ListItem() { Value = strRole.Split(':')[0], Text = strRole.Split(':')[1] }))
                                                lstRecentActivities.Items.Add(new ListItem() { Value = strRole.Split(':')[0], Text = strRole.Split(':')[1] });
                                            if (!lstTopModules.Items.Contains(new ListItem() { Value = strRole.Split(':')[0], Text = strRole.Split(':')[1] }))
                                                lstTopModules.Items.Add(new ListItem() { Value = strRole.Split(':')[0], Text = strRole.Split(':')[1] });
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // IsSuccess records whether the last saved settings passed the authentication
                    // call.
                    objAdmin.IsSuccess = true;

                    if (lstAdmin.Count > 0)
                    {
                        // An existing row is updated by the id of the first row read before the
                        // save. Otherwise a new row is inserted, and the id argument is ignored.
                        InsertUpdateData(objAdmin, true, lstAdmin.First().CP_AdminID);
                    }
                    else
                    {
                        InsertUpdateData(objAdmin, false, 0);
                    }

                    //Getting admin data from database.
                    List<CP_Admin> lstSavedAdmin = getAdminData();
                    if (lstSavedAdmin.Count > 0)
                    {
                        objAdmin = lstSavedAdmin.First();
                        this.ViewState["adminID"] = objAdmin.CP_AdminID;
                        txtRecordPerPage.Text = (objAdmin.RecordsPerPage == null || objAdmin.RecordsPerPage == string.Empty) ? "10" : objAdmin.RecordsPerPage;

                        // Whether the logo is shown here depends on the stored file name.
                        // Page_Load decides it from the stored bytes instead.
                        if (objAdmin.PortalLogo == null || objAdmin.PortalLogo == string.Empty)
                        {
                            chkLogo.Style.Add("display", "none");
                            chkLogo.Checked = false;
                            portalImage.ImageUrl = string.Empty;
                        }
                        else
                        {
                            chkLogo.Checked = false;
                            chkLogo.Style.Add("display", "inline-block");
                            portalImage.ImageUrl = ("data:image;base64," + Convert.ToBase64String(objAdmin.PortalLogoData));
                        }


                        if (objAdmin.PortalUserAvatar == null || objAdmin.PortalUserAvatar == string.Empty)
                        {
                            chkUserLogo.Style.Add("display", "none");
                            chkUserLogo.Checked = false;
                            portalUserAvatar.ImageUrl = string.Empty;
                        }
                        else
                        {
                            chkUserLogo.Checked = false;
                            chkUserLogo.Style.Add("display", "inline-block");
                            portalUserAvatar.ImageUrl = ("data:image;base64," + Convert.ToBase64String(objAdmin.PortalUserAvatarData));
                        }

                        //chk theme color
                        if (objAdmin.isThemeColorEnable == true)
                        {
                            ChkThemeColor.Checked = true;
                            txtThemeColor.Text = objAdmin.ThemeColor;
                            divThemeColorWrapper.Style.Add("display", "block");
                        }
                        else
                        {
                            ChkThemeColor.Checked = false;
                            divThemeColorWrapper.Style.Add("display", "none");

                        }

                        //chk Calender
                        if (objAdmin.isCalendarEnable == true)
                        {
                            ChkCalendar.Checked = true;
                        }
                        else
                        {
                            ChkCalendar.Checked = false;
                        }

                        //for setting Recent Activities
                        if (objAdmin.RecentActivities != null && objAdmin.RecentActivities != "")
                        {
                            List<string> lstPermissions = new List<string>();
                            foreach (string item in objAdmin.RecentActivities.Split(','))
                            {
                                lstPermissions.Add(item);
                            }
                            foreach (ListItem listItem in lstRecentActivities.Items)
                            {
                                if (lstPermissions.Contains(listItem.Value))
                                {
                                    listItem.Selected = true;
                                }
                            }
                        }

                        //for setting Top Modules
                        if (objAdmin.TopModules != null && objAdmin.TopModules != "")
                        {
                            List<string> lstNavMenu = new List<string>();
                            foreach (string item in objAdmin.TopModules.Split(','))
                            {
                                lstNavMenu.Add(item);
                            }
                            foreach (ListItem listItem in lstTopModules.Items)
                            {
                                if (lstNavMenu.Contains(listItem.Value))
                                {
                                    listItem.Selected = true;
                                }
                            }
                        }

                    }
                    else
                    {
                        // No row could be read back after the save, so ViewState's adminID is
                        // reset to 0.
                        this.ViewState["adminID"] = 0;
                    }
                    // The success styling and message are applied only after a successful
                    // authentication call. The possible-reasons link is hidden.
                    div_Setting_Message.Style.Add("display", "block");
                    div_Setting_Message.Attributes["Class"] = "success settings-error scp-auth-msg";
                    id_Strong_Error_Message.InnerHtml = "Connection Successful!<br/>Your Settings Updated Successfully!";
                    a_PossibleReasons.Style.Add("display", "none");
                }
                else
                {
                    // Even when authentication fails, the entered settings are still saved, with
                    // IsSuccess set to false, so the admin's input is not lost.
                    objAdmin.IsSuccess = false;
                    if (lstAdmin.Count > 0)
                    {
                        InsertUpdateData(objAdmin, true, lstAdmin.First().CP_AdminID);
                    }
                    else
                    {
                        InsertUpdateData(objAdmin, false, 0);
                    }
                    div_Setting_Message.Style.Add("display", "block");
                    div_Setting_Message.Attributes["Class"] = "error settings-error scp-auth-msg";
                    // The message comes from the service's CallDetail and is inserted as HTML.
                    id_Strong_Error_Message.InnerHtml = objReq.CallDetail.message;
                    a_PossibleReasons.Style.Add("display", "block");
                }
            }
            else
            {
                // No answer from the service: the settings are still saved with IsSuccess false,
                // and a fixed message asks the admin to check the service URI.
                objAdmin.IsSuccess = false;
                if (lstAdmin.Count > 0)
                {
                    InsertUpdateData(objAdmin, true, lstAdmin.First().CP_AdminID);
                }
                else
                {
                    InsertUpdateData(objAdmin, false, 0);
                }
                div_Setting_Message.Style.Add("display", "block");
                div_Setting_Message.Attributes["Class"] = "error settings-error scp-auth-msg";
                id_Strong_Error_Message.InnerHtml = "Connection failed. Please check dynamic service URI";
                a_PossibleReasons.Style.Add("display", "block");
            }


        }

        // method for Checking tables are exists or not.
        private bool checkTableExist()
        {
            // Asks INFORMATION_SCHEMA whether a table named CP_Admin exists. CP_Role is not
            // checked. The query returns 1 or 0, and any exception, such as an unreachable
            // database, also results in false.
            try
            {
                using (SqlConnection conn = new SqlConnection(Config.GetConnectionString()))
                {
                    string strTableName = "CP_Admin";
                    string strQuery = "IF EXISTS(SELECT * FROM INFORMATION_SCHEMA.TABLES \r\n                       WHERE TABLE_NAME='" + strTableName + "') SELECT 1 ELSE SELECT 0";
                    conn.Open();
                    int exists = Convert.ToInt32(new SqlCommand(strQuery, conn).ExecuteScalar());
                    conn.Close();
                    if (exists == 1)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        // method for Creating tables.
        private void createTables()
        {
            // Creates CP_Admin and CP_Role in two separate try blocks. So CP_Role is still
            // attempted if creating CP_Admin fails, for example because it already exists. Errors
            // from either one are discarded.
            using (SqlConnection connection = new SqlConnection(Config.GetConnectionString()))
            {
                try
                {
                    connection.Open();
                    // The column sizes match the parameter sizes used in InsertUpdateData. For
                    // example, RecordsPerPage is VARCHAR(3), and Password and the image data
                    // columns are MAX.
                    string strQuery
                        = "CREATE TABLE CP_Admin("
                        + "CP_AdminID INT NOT NULL IDENTITY(1,1), "
                        + "PortalName VARCHAR(50) NOT NULL, "
                        + "URL  VARCHAR(100) NOT NULL, "
                        + "UserName  VARCHAR(50) NOT NULL, "
                        + "Password  VARCHAR(MAX) NOT NULL, "
                        + "ServiceURL  VARCHAR(100) NOT NULL,"
                        + "RecordsPerPage  VARCHAR(3), "
                        + "PortalLogo  VARCHAR(100), "
                        + "PortalLogoData VARBINARY(max), "
                        + "PortalUserAvatar  VARCHAR(100), "
                        + "PortalUserAvatarData VARBINARY(max), "
                        + "RecentActivities  VARCHAR(200), "
                        + "TopModules  VARCHAR(200), "
                        + "AppointmentColor  VARCHAR(10), "
                        + "PhoneCallColor  VARCHAR(10), "
                        + "TaskColor  VARCHAR(10), "
                        + "IsThemeColorEnable BIT, "
                        + "ThemeColor  VARCHAR(10), "
                        + "IsCalendarEnable BIT, "
                        + "PortalTemplate  VARCHAR(30) NOT NULL, "
                        + "IsSuccess BIT, "
                        + "PRIMARY KEY(CP_AdminID));";
                    using (SqlCommand command = new SqlCommand(strQuery, connection))
                    {
                        command.ExecuteNonQuery();
                    }
                    connection.Close();
                }
                catch (Exception ex)
                {
                    connection.Close();
                }
                try
                {
                    connection.Open();
                    // CP_Role is only created here. Nothing in this control reads or writes it.
                    string strQuery = "CREATE TABLE CP_Role(CP_RoleID INT NOT NULL IDENTITY(1,1), RoleCode VARCHAR(30) NOT NULL, LoginJSON VARCHAR(MAX) NOT NULL, PRIMARY KEY(CP_RoleID));";
                    using (SqlCommand command = new SqlCommand(strQuery, connection))
                    {
                        command.ExecuteNonQuery();
                    }
                    connection.Close();
                }
                catch (Exception ex)
                {
                    connection.Close();
                }
            }
        }

        //Read Admin Data From the table and return list
        private List<CP_Admin> getAdminData()
        {
            // Reads every CP_Admin row into CP_Admin objects. Callers use only the first one.
            SqlConnection connection = new SqlConnection(Config.GetConnectionString());
            List<CP_Admin> lstAdmin = new List<CP_Admin>();
            try 
            {
                connection.Open();
                string sqlQry = @"Select * from CP_Admin";
                SqlCommand cmd = new SqlCommand(sqlQry, connection);
                using (SqlDataReader sqlreader = cmd.ExecuteReader())
                {
                    while (sqlreader.Read())
                    {
                        CP_Admin objAdmin = new CP_Admin();
                        // NULL columns become 0, "" or false, so callers can call string methods
                        // such as ToLower without null checks. The image byte arrays are the
                        // exception: they stay null.
                        objAdmin.CP_AdminID = sqlreader["CP_AdminID"] is DBNull ? 0 : Convert.ToInt32(sqlreader["CP_AdminID"]);
                        objAdmin.PortalName = sqlreader["PortalName"] is DBNull ? "" : Convert.ToString(sqlreader["PortalName"]);
                        objAdmin.URL = sqlreader["URL"] is DBNull ? "" : Convert.ToString(sqlreader["URL"]);
                        objAdmin.UserName = sqlreader["UserName"] is DBNull ? "" : Convert.ToString(sqlreader["UserName"]);
                        objAdmin.Password = sqlreader["Password"] is DBNull ? "" : Convert.ToString(sqlreader["Password"]);
                        objAdmin.ServiceURL = sqlreader["ServiceURL"] is DBNull ? "" : Convert.ToString(sqlreader["ServiceURL"]);
                        objAdmin.RecordsPerPage = sqlreader["RecordsPerPage"] is DBNull ? "" : Convert.ToString(sqlreader["RecordsPerPage"]);
                        objAdmin.PortalLogo = sqlreader["PortalLogo"] is DBNull ? "" : Convert.ToString(sqlreader["PortalLogo"]);

                        if (sqlreader["PortalLogoData"] is DBNull)
                        {
                            objAdmin.PortalLogoData = null;
                        }
                        else
                        {
                            // VARBINARY values come back from the reader as byte[], so a direct
                            // cast is enough.
                            objAdmin.PortalLogoData = (byte[])sqlreader["PortalLogoData"];
                        }

                        objAdmin.PortalUserAvatar = sqlreader["PortalUserAvatar"] is DBNull ? "" : Convert.ToString(sqlreader["PortalUserAvatar"]);

                        if (sqlreader["PortalUserAvatarData"] is DBNull)
                        {
                            objAdmin.PortalUserAvatarData = null;
                        }
                        else
                        {
                            objAdmin.PortalUserAvatarData = (byte[])sqlreader["PortalUserAvatarData"];
                        }

                        objAdmin.RecentActivities = sqlreader["RecentActivities"] is DBNull ? "" : Convert.ToString(sqlreader["RecentActivities"]);
                        objAdmin.TopModules = sqlreader["TopModules"] is DBNull ? "" : Convert.ToString(sqlreader["TopModules"]);
                        objAdmin.AppointmentColor = sqlreader["AppointmentColor"] is DBNull ? "" : Convert.ToString(sqlreader["AppointmentColor"]);
                        objAdmin.PhoneCallColor = sqlreader["PhoneCallColor"] is DBNull ? "" : Convert.ToString(sqlreader["PhoneCallColor"]);
                        objAdmin.TaskColor = sqlreader["TaskColor"] is DBNull ? "" : Convert.ToString(sqlreader["TaskColor"]);
                        objAdmin.isThemeColorEnable = sqlreader["IsThemeColorEnable"] is DBNull ? false : Convert.ToBoolean(sqlreader["IsThemeColorEnable"]);
                        objAdmin.isCalendarEnable = sqlreader["IsCalendarEnable"] is DBNull ? false : Convert.ToBoolean(sqlreader["IsCalendarEnable"]);
                        objAdmin.ThemeColor = sqlreader["ThemeColor"] is DBNull ? "" : Convert.ToString(sqlreader["ThemeColor"]);
                        objAdmin.PortalTemplate = sqlreader["PortalTemplate"] is DBNull ? "" : Convert.ToString(sqlreader["PortalTemplate"]);
                        objAdmin.IsSuccess = sqlreader["IsSuccess"] is DBNull ? false : Convert.ToBoolean(sqlreader["IsSuccess"]);

                        lstAdmin.Add(objAdmin);
                    }
                }
                connection.Close();
                return lstAdmin;
            }
            catch (Exception ex) 
            {
                connection.Close();
                // The connection is closed and the exception is rethrown. Page_Load reports it
                // through ProcessModuleLoadException, while btnSave_Click has no handler around
                // its calls.
                throw;
            }
        }

        // Insert Update Data into database.
        private void InsertUpdateData(CP_Admin objAdmin, bool isUpdate, int adminID)
        {
            try
            {
                // The URL normalization is applied again before writing. A URL already normalized
                // by btnSave_Click ends in ".svc" and passes through unchanged.
                if (objAdmin.URL.ToLower().EndsWith(".svc"))
                {
                    objAdmin.URL = objAdmin.URL;
                }
                else if (objAdmin.URL.ToLower().EndsWith("/"))
                {
                    objAdmin.URL = string.Format("{0}XRMServices/2011/Organization.svc", objAdmin.URL);
                }
                else
                {
                    objAdmin.URL = string.Format("{0}/XRMServices/2011/Organization.svc", objAdmin.URL);
                }
                string connectionString = Config.GetConnectionString();

                string strQuery = string.Empty;

                // The insert lets the identity column assign CP_AdminID. The update targets a
                // single row by @CP_AdminID.
                if (!isUpdate)
                {
                    strQuery = "INSERT INTO CP_Admin "
                + "(PortalName, URL, UserName, Password, ServiceURL, " 
                +"RecordsPerPage, PortalLogo, PortalLogoData, PortalUserAvatar, "
                +"PortalUserAvatarData, RecentActivities, TopModules, AppointmentColor, PhoneCallColor, "
                +"TaskColor, IsThemeColorEnable, ThemeColor, IsCalendarEnable, PortalTemplate, IsSuccess) "
                + "VALUES (@PortalName, @URL, @UserName, @Password, @ServiceURL, "
                 + "@RecordsPerPage, @PortalLogo, @PortalLogoData, @PortalUserAvatar, "
                 + "@PortalUserAvatarData, @RecentActivities, @TopModules, @AppointmentColor, @PhoneCallColor, "
                + "@TaskColor, @IsThemeColorEnable, @ThemeColor, @IsCalendarEnable, @PortalTemplate, @IsSuccess) ";
                }
                else
                {
                    strQuery = "UPDATE dbo.CP_Admin SET "
                +"PortalName = @PortalName, "
                 + "URL = @URL, "
                 + "UserName = @UserName, "
                 + "Password = @Password, "
                 + "ServiceURL = @ServiceURL, "
                 + "RecordsPerPage = @RecordsPerPage, "
                 + "PortalLogo = @PortalLogo, "
                 + "PortalLogoData = @PortalLogoData, "
                 + "PortalUserAvatar = @PortalUserAvatar, "
                 + "PortalUserAvatarData = @PortalUserAvatarData, "
                 + "RecentActivities = @RecentActivities, "
                 + "TopModules = @TopModules, "
                 + "AppointmentColor = @AppointmentColor, "
                 + "PhoneCallColor = @PhoneCallColor, "
                 + "TaskColor = @TaskColor, "
                 + "IsThemeColorEnable = @IsThemeColorEnable, "
                 + "ThemeColor = @ThemeColor, "
                 + "IsCalendarEnable = @IsCalendarEnable, "
                 + "PortalTemplate = @PortalTemplate, "
                 + "IsSuccess = @IsSuccess "
                 + "WHERE CP_AdminID = @CP_AdminID";

                }
                using (SqlConnection connection = new SqlConnection(connectionString))
                {
                    using (SqlCommand command = new SqlCommand(strQuery, connection))
                    {
                        if (isUpdate)
                        {
                            // @CP_AdminID is added only for the update, because the insert text
                            // has no such placeholder.
                            command.Parameters.Add("@CP_AdminID", SqlDbType.Int).Value = adminID;
                        }

                        command.Parameters.Add("@PortalName", SqlDbType.VarChar, 50).Value = objAdmin.PortalName;
                        command.Parameters.Add("@URL", SqlDbType.VarChar, 100).Value = objAdmin.URL;
                        command.Parameters.Add("@UserName", SqlDbType.VarChar, 50).Value = objAdmin.UserName;
                        // A size of -1 maps the parameter to VARCHAR(MAX) or VARBINARY(MAX),
                        // matching the MAX columns.
                        command.Parameters.Add("@Password", SqlDbType.VarChar, -1).Value = objAdmin.Password;
                        command.Parameters.Add("@ServiceURL", SqlDbType.VarChar, 100).Value = objAdmin.ServiceURL;
                        command.Parameters.Add("@RecordsPerPage", SqlDbType.VarChar, 3).Value = objAdmin.RecordsPerPage;
                        command.Parameters.Add("@PortalLogo", SqlDbType.VarChar, 100).Value = objAdmin.PortalLogo;


                        if (objAdmin.PortalLogoData == null)
                        {
                            // An ADO.NET parameter whose Value is null is treated as not supplied,
                            // so a missing image is sent as DBNull.Value to store SQL NULL.
                            command.Parameters.Add("@PortalLogoData", SqlDbType.VarBinary, -1).Value = System.DBNull.Value;
                        }
                        else
                        {
                            command.Parameters.Add("@PortalLogoData", SqlDbType.VarBinary, -1).Value = objAdmin.PortalLogoData;
                        }

                        command.Parameters.Add("@PortalUserAvatar", SqlDbType.VarChar, 100).Value = objAdmin.PortalUserAvatar;

                        if (objAdmin.PortalUserAvatarData == null)
                        {
                            command.Parameters.Add("@PortalUserAvatarData", SqlDbType.VarBinary, -1).Value = System.DBNull.Value;
                        }
                        else
                        {
                            command.Parameters.Add("@PortalUserAvatarData", SqlDbType.VarBinary, -1).Value = objAdmin.PortalUserAvatarData;
                        }
                        command.Parameters.Add("@RecentActivities", SqlDbType.VarChar, 200).Value = objAdmin.RecentActivities;
                        command.Parameters.Add("@TopModules", SqlDbType.VarChar, 200).Value = objAdmin.TopModules;
                        command.Parameters.Add("@AppointmentColor", SqlDbType.VarChar, 10).Value = objAdmin.AppointmentColor;
                        command.Parameters.Add("@PhoneCallColor", SqlDbType.VarChar, 10).Value = objAdmin.PhoneCallColor;
                        command.Parameters.Add("@TaskColor", SqlDbType.VarChar, 10).Value = objAdmin.TaskColor;
                        command.Parameters.Add("@IsThemeColorEnable", SqlDbType.Bit).Value = objAdmin.isThemeColorEnable;
                        command.Parameters.Add("@IsCalendarEnable", SqlDbType.Bit).Value = objAdmin.isCalendarEnable;
                        command.Parameters.Add("@ThemeColor", SqlDbType.VarChar, 10).Value = objAdmin.ThemeColor;
                        command.Parameters.Add("@PortalTemplate", SqlDbType.VarChar, 30).Value = objAdmin.PortalTemplate;
                        command.Parameters.Add("@IsSuccess", SqlDbType.Bit).Value = objAdmin.IsSuccess;

                        connection.Open();
                        command.ExecuteNonQuery();
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        //method to read data from crm
        private string getServiceData(string methodName, string requestData)
        {
            string strData = string.Empty;
            try
            {
                // The address is the server URL text box plus "/" and the method name. For
                // example, server text "X" and method "GetRoles" give "X/GetRoles". A trailing
                // slash in the box would give a double slash.
                string strServiceURI = string.Format("{0}/{1}", txtServerURL.Text.Trim(), methodName);

                using HttpClient httpClient = new HttpClient();
                // BaseAddress is set to the full address, and PostAsync also gets that absolute
                // address. The absolute one is the address actually posted to.
                httpClient.BaseAddress = new Uri(strServiceURI);
                httpClient.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

                HttpContent content = new StringContent(requestData, Encoding.UTF8, "application/json");

                using HttpResponseMessage result = httpClient.PostAsync(strServiceURI, content).Result;

                if (result.IsSuccessStatusCode)
                {
                    // The body is read only on a 2xx status. Any other status leaves strData
                    // empty.
                    strData = result.Content.ReadAsStringAsync().Result;
                }
                return strData;
            }
            catch (Exception ex)
            {
                // Any exception, including an invalid URI from a blank server box, gives an empty
                // string. Callers treat that as no answer.
                return strData;
            }
        }


        /// <summary>
        /// AES-CBC encrypts the text and returns Base64. The key is the 32-byte SHA-256 hash of
        /// baseKey, so AES runs with a 256-bit key. The key and IV are the same on every call, so
        /// equal inputs always give equal outputs.
        /// </summary>
        public string EncryptString(string plainText)
        {
            string baseKey = "ENCRYPTION_KEY_PLACEHOLDER";

            var sha256 = System.Security.Cryptography.SHA256.Create();
            byte[] keyBytes = sha256.ComputeHash(System.Text.Encoding.ASCII.GetBytes(baseKey));

            // The IV is a new 16-byte array, the AES block size, and no other value is assigned to
            // it.
            byte[] iv = new byte[16];
            
            var aes = System.Security.Cryptography.Aes.Create();
            // The default PKCS7 padding pads to whole 16-byte blocks. For example, 20 UTF-8 bytes
            // become 32 encrypted bytes, which Base64 turns into 44 characters.
            aes.Mode = CipherMode.CBC;
            aes.Key = keyBytes;
            aes.IV = iv;

            var memoryStream = new MemoryStream();
            var encryptor = aes.CreateEncryptor();
            var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
            var plainBytes = System.Text.Encoding.UTF8.GetBytes(plainText);
            cryptoStream.Write(plainBytes, 0, plainBytes.Length);
            // FlushFinalBlock writes the last padded block. Without it, ToArray would miss the
            // final block.
            cryptoStream.FlushFinalBlock();
            var encryptedBytes = memoryStream.ToArray();
            memoryStream.Close();
            cryptoStream.Close();
            return Convert.ToBase64String(encryptedBytes, 0, encryptedBytes.Length);

        }

        /// <summary>
        /// Adds one menu action that links to the module's edit page. It is visible only to users
        /// with Edit access to the module.
        /// </summary>
        public ModuleActionCollection ModuleActions
        {
            get
            {
                var Actions = new ModuleActionCollection();
                Actions.Add(GetNextActionID(), Localization.GetString("EditModule", LocalResourceFile),
                    "", "", "", EditUrl(), false, SecurityAccessLevel.Edit, true, false);
                return Actions;
            }
        }
    }
}
