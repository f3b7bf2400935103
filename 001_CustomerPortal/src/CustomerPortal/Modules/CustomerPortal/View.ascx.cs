/*
 * A DNN module view that registers calendar, script and style assets before rendering, and on each
 * load picks which layout to show. Page_Load first calls loadCRM_LoginInfo and expects it to set
 * objAdmin and loginData; if that fails, the page shows only the authentication-failure panel. On
 * the first request it fills the repeater, then either opens a record handed over through session
 * keys by a calendar call or resets the module to the dashboard. On postbacks it chooses the
 * layout from the ViewState "Layout" value and the session "modulename".
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI.WebControls;
using System.Net.Http;
using System.Net.Http.Headers;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using System.Linq;
using Newtonsoft.Json;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json.Linq;
using CustomerPortal.Modules.CustomerPortal.Class;
using DotNetNuke.Web.Client.ClientResourceManagement;
using System.Web.UI;
using System.Security.Policy;
using static System.Net.Mime.MediaTypeNames;

namespace CustomerPortal.Modules.CustomerPortal
{
	/// -----------------------------------------------------------------------------
	/// <summary>
	/// The View class displays the content
	/// 
	/// Because the control inherits from CustomerPortalModuleBase you have access to any custom properties
	/// defined there, as well as properties from DNN such as PortalId, ModuleId, TabId, UserId and many more.
	/// 
	/// </summary>
	/// -----------------------------------------------------------------------------
	public partial class View : CustomerPortalModuleBase, IActionable
	{
		#region Properties

		protected RequestData loginData;
		protected internal CP_Admin objAdmin;
		protected CP_Role objRole;
		protected Dictionary<string, object> dicAllFields;
		protected List<Dictionary<string, dynamic>> listDicAllRecords;
		/// <summary>
		/// The list fields start empty, since ASP.NET builds a new page instance for each request.
		/// </summary>
		protected List<PostData> dropDownData = new List<PostData>();
		protected List<DropOptions> listOfOptions = new List<DropOptions>();
		protected List<Dictionary<string, bool>> lstEditableFields = new List<Dictionary<string, bool>>();
		protected List<TableHeaderDetails> listHeadersWithClass = new List<TableHeaderDetails>();
		protected List<string> createRightsModules = new List<string>();
		protected List<string> deleteRightsModules = new List<string>();
		protected List<string> editRightsModules = new List<string>();
		protected List<string> onlyViewModule = new List<string>();
		protected bool isStandAlone;
		protected bool isRefresh;
		protected bool refreshState;

		#endregion

		protected void Page_PreRender(object sender, EventArgs e)
		{
			// All assets are given the same priority of 100.
			ClientResourceManager.RegisterScript(this.Page, ControlPath + "/Assets/JS/fullcalendar.min.js", 100);
			ClientResourceManager.RegisterScript(this.Page, ControlPath + "/Assets/JS/app.js", 100);
			ClientResourceManager.RegisterScript(this.Page, ControlPath + "/Assets/JS/jquery.blockui.min.js", 100);
			ClientResourceManager.RegisterStyleSheet(this.Page, ControlPath + "/Assets/CSS/fullcalendar.css", 100);
			ClientResourceManager.RegisterStyleSheet(this.Page, ControlPath + "/Assets/CSS/font-awesome.min.css", 100);
		}

		protected void Page_Load(object sender, EventArgs e)
		{
			loadCRM_LoginInfo();
			// objAdmin is null-checked before IsSuccess is read, so a missing admin object cannot
			// throw here.
			if (objAdmin == null || !objAdmin.IsSuccess || loginData == null)
			{
				div_CRMAuthenticationFailed.Style.Add("display", "block");
				fullwidth_wrapper.Style.Add("display", "none");
				return;
			}
			if (objAdmin.IsThemeColorEnable)
			{
				overrideThemeColorCSS(objAdmin.ThemeColor);
			}
			// Convert.ToString turns a missing session value into an empty string, which matches
			// none of the module branches below.
			string moduleName = Convert.ToString(Session["modulename"]);
			if (!IsPostBack)
			{
				fillUpRepeater();
				if (Convert.ToBoolean(Session["isCalendarCall"]))
				{
					// The event id moves into ViewState and the session flags are cleared, so a
					// later first load does not reopen the same record.
					ViewState["editRecordID"] = Session["calendarEventID"];
					Session["isCalendarCall"] = Session["calendarEventID"] = null;
					// The record opens only if checkpermission returns true; otherwise the page
					// renders with just the repeater filled.
					if (checkpermission())
					{
						showDetailofRecord(moduleName);
					}
				}
				else
				{
					Session["modulename"] = "dashboard";
					loadDashboard();
				}
			}
			else if (Convert.ToString(ViewState["Layout"]) == "AddEditLayout")
			{
				loadAddPage(moduleName, false);
			}
			else if (Convert.ToBoolean(Session["NoteAdd"]) && moduleName == "incident")
			{
				showDetailofRecord(moduleName);
			}
			else if (moduleName == "dashboard")
			{
				loadDashboard();
			}
			else if (moduleName == "contact")
			{
				loadProfileLayout(moduleName);
			}
		}
	}
}
