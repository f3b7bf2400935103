using System.Web;
using System.Web.UI.WebControls;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Extensions.Compression.Core.Compressors;
using System.Net.Http.Extensions;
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

		#endregion
	}
}
