/*
 * Builds the signed-in portal user's layout and module menus for the View page, and posts JSON to
 * the configured service. loadCRM_LoginInfo checks the session and loads the admin settings. It
 * takes the role matching the session role code and parses that role's login JSON into create,
 * edit, delete and view-only module lists. It also chooses standalone or full-width layout.
 * fillUpRepeater must run after it, because it reads loginData, objAdmin, createRightsModules and
 * isStandAlone to build each module's menu entry and bind one of two repeaters. The item-bound
 * handler then binds each item's sub-menu.
 */
#region Using Statements
using System.Collections.Generic;
using Newtonsoft.Json;
using System;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Framework.JavaScriptLibraries;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using CustomerPortal.Modules.CustomerPortal.Class;
using System.Web.UI;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Services.Localization;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Web.UI.HtmlControls;
#endregion
namespace CustomerPortal.Modules.CustomerPortal
{
    /// -----------------------------------------------------------------------------
    /// <summary>
    /// The View class displays the content
    /// </summary>
    /// -----------------------------------------------------------------------------
    public partial class View : CustomerPortalModuleBase, IActionable
    {
        #region Load Data
        /// <summary>
        /// Loads CRM Login 
        /// </summary>
        private void loadCRM_LoginInfo()
        {
            // If any of the three session keys is missing, the user is treated as signed out.
            if(Session["RoleCode"]==null || Session["isLoggedIn"] == null || Session["ContactId"] == null)
            {
                // The chained assignment clears all four session keys at once, so no stale rights
                // JSON survives to the next login.
                Session["ModuleAccessRights"] = Session["RoleCode"] = Session["isLoggedIn"] = Session["ContactId"] = null;
                // The login view is reached through the module's edit URL with the control key
                // "portal_login".
                string url = EditUrl("", "", "portal_login");
                Response.Redirect(url, true);
                return;

            }
            // Only the first admin record is used. If the list is empty, objAdmin keeps whatever
            // value it already had, and the check below decides whether loading goes on.
            List<CP_Admin> lstAdmin = getAdminData();
            if (lstAdmin.Count > 0)
            {
                objAdmin = lstAdmin.First();
            }
            // When admin settings are missing or unsuccessful, the method stops here without
            // redirecting, so the layout and rights lists stay unset.
            if (objAdmin == null || !objAdmin.IsSuccess)
            {
                return;
            }
            List<CP_Role> lstRole = getRolesList();
			 if (lstRole.Count > 0)
            {
                // The role is matched by an exact, case-sensitive comparison of RoleCode against
                // the session role code.
                objRole=lstRole.Where(t => t.RoleCode.Equals(Convert.ToString(Session["RoleCode"]))).FirstOrDefault();
                // A matched role without stored login JSON is treated like no match, which leads
                // to the redirect below.
                if(objRole!=null && objRole.LoginJSON!=null){
                    loginData = JsonConvert.DeserializeObject<RequestData>(objRole.LoginJSON);
                }else{
                    objRole=null;
                }
            }

			// Without a role or parsed login data the page cannot build menus, so the session is
			// cleared and the user is sent to login. A Redirect with endResponse true ends the
			// response, so the code below does not run.
			if(objRole==null || loginData==null){
				Session["ModuleAccessRights"] = Session["RoleCode"] = Session["isLoggedIn"] = Session["ContactId"] = null;
				stopLoading();
                string url = EditUrl("", "", "portal_login");
                Response.Redirect(url, true);
			}
            if (loginData != null && loginData.ResponseData != null && loginData.ResponseData != string.Empty)
            {
                linkStandAloneUser.InnerHtml = linkFullUser.InnerHtml = Convert.ToString(Session["username"]);
                string contactData = loginData.ResponseData;
                // ResponseData holds a JSON array of objects, and each object maps a key to a list
                // of PostData entries.
                List<Dictionary<string, List<PostData>>> contactDetails = JsonConvert.DeserializeObject<List<Dictionary<string, List<PostData>>>>(loginData.ResponseData);
                foreach (Dictionary<string, List<PostData>> item in contactDetails)
                {
                    List<PostData> moduleData = item.Where(t => t.Key.Trim().Equals("Accessible modules")).Select(t => t.Value).FirstOrDefault();
                    // This key is matched case-insensitively after trimming, e.g. "Accessible
                    // ModulesRights " matches.
                    List<PostData> modulePermission = item.Where(t => t.Key.ToLower().Trim().Equals("accessible modulesrights")).Select(t => t.Value).FirstOrDefault();

                    Dictionary<string, List<Dictionary<string, List<string>>>> rightsData;
                    // Rights JSON already cached in the session is used in place of the rights
                    // inside the login response.
                    if (Session["ModuleAccessRights"] != null && Convert.ToString(Session["ModuleAccessRights"]).Length > 0)
                    {
                        rightsData = JsonConvert.DeserializeObject<Dictionary<string, List<Dictionary<string, List<string>>>>>(Convert.ToString(Session["ModuleAccessRights"]));
                    }
                    else
                    {
                        // Otherwise the rights come from the Value of the first PostData under
                        // that key, which is itself a JSON string.
                        rightsData = JsonConvert.DeserializeObject<Dictionary<string, List<Dictionary<string, List<string>>>>>(modulePermission[0].Value);
                    }
                    // Only the first entry of the rights object is read. Its value is a list of
                    // single-key objects, one per module.
                    var rightsEntry = rightsData.FirstOrDefault();
                    var moduleRightsList = rightsEntry.Value;

                    List<ModuleRights> modulePermissionData = new List<ModuleRights>();
                    foreach (var modulePermissions in moduleRightsList)
                    {
                        ModuleRights moduleRightsData = new ModuleRights();
                        // Each module object's first key becomes the module name. For example,
                        // {"contact":["view","edit"]} gives ModuleName "contact" and
                        // PermissionList ["view","edit"].
                        moduleRightsData.ModuleName = new List<string>(modulePermissions.Keys)[0];
                        moduleRightsData.PermissionList = modulePermissions[moduleRightsData.ModuleName];
                        modulePermissionData.Add(moduleRightsData);
                    }
                    // The four lists are recreated for every item in contactDetails, so the rights
                    // from the last item are the ones left in the fields.
                    deleteRightsModules = new List<string>();
                    createRightsModules = new List<string>();
                    editRightsModules = new List<string>();
                    onlyViewModule = new List<string>();
                    foreach (var singleModuleData in modulePermissionData)
                    {
                        if (singleModuleData.PermissionList.Count > 0 && singleModuleData.PermissionList.Contains("delete"))
                        {
                            deleteRightsModules.Add(singleModuleData.ModuleName);
                        }

                        if (singleModuleData.PermissionList.Count > 0 && singleModuleData.PermissionList.Contains("create"))
                        {
                            createRightsModules.Add(singleModuleData.ModuleName);
                        }

                        if (singleModuleData.PermissionList.Count > 0 && singleModuleData.PermissionList.Contains("edit"))
                        {
                            editRightsModules.Add(singleModuleData.ModuleName);
                        }

                        // A module with any permissions but no "create" counts as view-only. For
                        // example, ["view","edit"] puts "contact" in both editRightsModules and
                        // onlyViewModule.
                        if (singleModuleData.PermissionList.Count > 0 && !singleModuleData.PermissionList.Contains("create"))
                        {
                            onlyViewModule.Add(singleModuleData.ModuleName);
                        }

                    }


                }
            }
			string portalTemplate = objAdmin.PortalTemplate;

            // Standalone mode is chosen only when PortalTemplate is exactly "StandAlone", compared
            // case-sensitively. Any other value gives full-width mode.
            this.isStandAlone = (portalTemplate != null && portalTemplate != string.Empty && portalTemplate == "StandAlone");
            if (this.isStandAlone)
            {
                fullwidth_wrapper.Attributes.Add("class", "crm_standalone fullwidth-fifteen-theme");
                responsedata.Attributes.Add("class", "scp-standalone-content");
                ul_standalone_sidemenu.Style.Add("display", "block");
                // The two startup scripts use the distinct keys "start" and "start2", so both get
                // registered. They rename the Panes element's id and hide LogoRow in standalone
                // mode.
                String thisScript = "<script type='text/javascript'>if ($('#Panes').attr('id') == 'Panes'){ $('#Panes').attr('id', 'NewPanes'); };</script>";
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "start", thisScript, false);
                String thisSc = "<script type='text/javascript'>$('#LogoRow').hide();</script>";
                ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "start2", thisSc, false);

                // Convert.ToString returns an empty string for a null array, so the default icon
                // is used when no avatar bytes are stored.
                if (Convert.ToString(objAdmin.PortalUserAvatarData) == string.Empty)
                {
                    portalUserAvatar.ImageUrl = "~/Icons/Sigma/User_32x32_Standard.png";
                }
                else
                {
                    // The stored bytes are embedded inline as a base64 data URI.
                    portalUserAvatar.ImageUrl = "data:image;base64," + Convert.ToBase64String(objAdmin.PortalUserAvatarData);
                }
                // Returning here skips the full-width setup in the else branch.
                return;
            }
            else
            {
                if (Convert.ToString(objAdmin.PortalUserAvatarData) == string.Empty)
                {
                    portalUserAvatarStandAlone.ImageUrl = "~/Icons/Sigma/User_32x32_Standard.png";
                }
                else
                {
                    portalUserAvatarStandAlone.ImageUrl = "data:image;base64," + Convert.ToBase64String(objAdmin.PortalUserAvatarData);
                }                  
                // Full-width mode hides the standalone side menu and applies the full-width
                // wrapper and content classes.
                ul_standalone_sidemenu.Style.Add("display", "none");
                fullwidth_wrapper.Attributes.Add("class", "crm_fullwidth fullwidth-fifteen-theme");
                responsedata.Attributes.Add("class", "scp-fullwidth-content");
            }
        } 
        /// <summary>
        /// Function to fill up data to standalone and fullwidthmode dashboard repeaters  
        /// </summary>
        private void fillUpRepeater()
        {
            // The active-menu class is removed from the dashboard and calendar links, so no
            // top-level link stays highlighted while module menus are built.
            string className = a_dashboard.Attributes["class"];
            className = className.Replace("scp-active-menu", "");
            a_dashboard.Attributes.Add("class", className);

            string calendarClassName = a_calendar.Attributes["class"];
            calendarClassName = calendarClassName.Replace("scp-active-menu", "");
            a_calendar.Attributes.Add("class", calendarClassName);

            // This relies on loginData having been set by loadCRM_LoginInfo. Without it, no
            // repeater is bound.
            if (loginData != null && loginData.ResponseData != null && loginData.ResponseData != string.Empty)
            {
                //Show username on the view page.
                linkStandAloneUser.InnerHtml = linkFullUser.InnerHtml = Convert.ToString(Session["username"]);

                string contactData = loginData.ResponseData;
                List<Dictionary<string, List<PostData>>> contactDetails = JsonConvert.DeserializeObject<List<Dictionary<string, List<PostData>>>>(loginData.ResponseData);
                foreach (Dictionary<string, List<PostData>> item in contactDetails)
                {
                    List<PostData> moduleData = item.Where(t => t.Key.Trim().Equals("Accessible modules")).Select(t => t.Value).FirstOrDefault();
                    // The "annotation" module is removed so it never appears as a menu entry.
                    PostData annotationModule = moduleData.Where(t => t.Key.Equals("annotation")).FirstOrDefault();
                    if (annotationModule != null)
                    {
                        moduleData.Remove(annotationModule);
                    }
                                        
                    // Modules are sorted by their Value field, not by display name.
                    moduleData = moduleData.OrderBy(p => p.Value).ToList();
                    // The calendar is offered when any module key contains "appointment",
                    // "phonecall" or "task", case-insensitively. For example, "PhoneCall" matches.
                    bool showCalendar = moduleData.Where(t => t.Key.Trim().ToLower().Contains("appointment") || t.Key.Trim().ToLower().Contains("phonecall") || t.Key.Trim().ToLower().Contains("task")).Any();
                    //disable calendar module if not allowed
                    if (objAdmin.IsCalendarEnable == false)
                        showCalendar = false;

                    //Add the sub menu for each module
                    foreach (PostData itemModule in moduleData)
                    {
                        // Entityname carries an inline style here. Only the module named in the
                        // session gets "display:block", so its sub-menu is the one expanded.
                        if (Session["modulename"] != null && Convert.ToString(Session["modulename"]).Equals(itemModule.Key))
                        {
                            itemModule.Entityname = "display:block";
                            itemModule.isModuleActive = true;
                        }
                        else
                        {
                            itemModule.Entityname = "display:none";
                            itemModule.isModuleActive = false;
                        }
                        List<SideMenu> options = new List<SideMenu>();
                        SideMenu menu = new SideMenu();
                        menu.PluralName = itemModule.DisplayName;
                        menu.Key = itemModule.Key;


                        // For the current module, the session's isAddSubModule flag decides
                        // whether Add or View is marked active. Other modules keep the default
                        // flags.
                        if (Session["modulename"] != null && Convert.ToString(Session["modulename"]).Equals(itemModule.Key))
                        {
                            if (Session["isAddSubModule"] != null && Convert.ToBoolean(Session["isAddSubModule"]))
                            {
                                menu.isAddActive = true;
                                menu.isViewActive = false;
                            }
                            else
                            {
                                menu.isAddActive = false;
                                menu.isViewActive = true;
                            }
                        }

                        // Show ADD menu only for modules with create rights
                        if (createRightsModules != null && createRightsModules.Count > 0 && createRightsModules.Contains(itemModule.Key))
                        {
                            menu.Add = "Add";
                            menu.AddClass = "";
                        }
                        else
                        {
                            menu.Add = "Add";
                            menu.AddClass = "scp-hideli";
                        }
                        menu.View = "View";
                        options.Add(menu);
                        // Each module carries one SideMenu in its options, and the item-bound
                        // handler binds that list to the nested repeater.
                        itemModule.options = options;
                    }
                    //Standanlone mode
                    if (this.isStandAlone)
                    {
                        fullwidth_wrapper.Attributes.Add("class", "crm_standalone fullwidth-fifteen-theme");
                        responsedata.Attributes.Add("class", "scp-standalone-content");
                        div_fullwidth_title.Visible = true;
                        div_entry_header.Visible = false;
                        rptDashboard.Visible = true;
                        //Bind data to dashboard repeater
                        rptDashboard.DataSource = moduleData;
                        rptDashboard.DataBind();
                        if (showCalendar)
                        {
                            Calendar_id.Style.Add("display", "block");

                        }
                        else
                        {
                            Calendar_id.Style.Add("display", "none");

                        }

                    }
                    else
                    {
                        fullwidth_wrapper.Attributes.Add("class", "crm_fullwidth fullwidth-fifteen-theme");
                        responsedata.Attributes.Add("class", "scp-fullwidth-content");

                        div_entry_header.Visible = true;
                        div_fullwidth_title.Visible = false;
                        rptDashboard.Visible = false;
                        //Bind data to header dashboard repeater
                        rptHeaderDashboard.DataSource = moduleData;
                        rptHeaderDashboard.DataBind();

                        if (!showCalendar)
                        {
                            // The repeater's last child control is taken as its footer item, and
                            // Calendar_id_footer is looked up inside that item's first child. If
                            // it is not found, the footer calendar stays visible.
                            HtmlGenericControl calendarFooter = rptHeaderDashboard.Controls[rptHeaderDashboard.Controls.Count - 1].Controls[0].FindControl("Calendar_id_footer") as HtmlGenericControl;
                            if (calendarFooter != null)
                            {
                                calendarFooter.Style.Add("display", "none");

                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Function to Develop Wrapper Section for Sub Pages
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void rptDashboard_ItemDataBound(Object sender, RepeaterItemEventArgs e)
        {
            // Header, footer and separator items are skipped because only data items carry a
            // PostData with options.
            if (e.Item.ItemType == ListItemType.Item ||
                e.Item.ItemType == ListItemType.AlternatingItem)
            {
                // The nested repeater is chosen by layout mode: rptSubPage in standalone mode,
                // rptHeaderSubPage in full-width mode. Its data is the options list built in
                // fillUpRepeater.
                if (this.isStandAlone)
                {
                    //Bind data to sub page repeater 
                    Repeater subpageRepeater = e.Item.FindControl("rptSubPage") as Repeater;
                    subpageRepeater.DataSource = (e.Item.DataItem as PostData).options;
                    subpageRepeater.DataBind();
                    return;
                }
                else
                {

                    //Bind data to sub page repeater
                    Repeater subpageRepeater = e.Item.FindControl("rptHeaderSubPage") as Repeater;
                    subpageRepeater.DataSource = (e.Item.DataItem as PostData).options;
                    subpageRepeater.DataBind();
                }
            }
        }
        #endregion

        #region Service
        /// <summary>
        /// Function to post the data to an API
        /// </summary>
        protected internal string getServiceData(string methodName, string requestData)
        {
            // An empty string is returned when the status is not successful or when any exception
            // is thrown.
            string serviceData = string.Empty;
            try
            {
                // The URL joins ServiceURL and methodName with a slash. For example, "X" and
                // "GetData" give "X/GetData". This needs objAdmin to be loaded first.
                string url = string.Format("{0}/{1}", objAdmin.ServiceURL, methodName);
                // A new HttpClient is created for each call and disposed when the method returns.
                using var client = new HttpClient();
                client.BaseAddress = new Uri(url);
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // The request body is sent as UTF-8 JSON.
                HttpContent requestContent = new StringContent(requestData, UnicodeEncoding.UTF8, "application/json");

                using HttpResponseMessage response = client.PostAsync(url, requestContent).Result;

                if (response.IsSuccessStatusCode)
                {
                    serviceData = response.Content.ReadAsStringAsync().Result;
                }
                return serviceData;
            }
            catch (Exception ex)
            {
                // Any failure, including a null objAdmin or a bad URI, falls through to the same
                // empty result.
                return serviceData;
            }
        }
        #endregion

        #region Done By Original Team
        #region Buttons
        protected void btnGoToAuth_Click(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Clears the same four session keys as a failed login check, then redirects to the login
        /// view.
        /// </summary>
        protected void btnLogin_Click(object sender, EventArgs e)
        {
            Session["ModuleAccessRights"] = Session["RoleCode"] = Session["isLoggedIn"] = Session["ContactId"] = null;
            string url = EditUrl("", "", "portal_login");
            Response.Redirect(url, true);
        }

        #endregion

        #region Old. No longer in use.

        protected void Button1_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Redirects to the dashboard view, which ends the response.
        /// </summary>
        protected void btnDashboard_Click(object sender, EventArgs e)
        {
            try
            {
                string url = EditUrl("", "", "portal_dashboard");
                Response.Redirect(url, true);
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // stopLoading runs whether the redirect completes or throws.
                stopLoading();
            }
        }

        #endregion
        #endregion
    }
}
