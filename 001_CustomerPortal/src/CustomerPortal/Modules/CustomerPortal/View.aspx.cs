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
		protected CP_Admin objAdmin;
		protected CP_Role objRole;
		protected Dictionary<string, object> dicAllFields;
		protected List<Dictionary<string, dynamic>> listDicAllRecords;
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
	}
}
