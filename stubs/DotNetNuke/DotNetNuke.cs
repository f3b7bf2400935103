// Stand-in for DotNetNuke (DNN): a plain replacement of the few DNN types and members that the
// CustomerPortal and CustomerPortalAdmin modules call, each doing the plain thing DNN does.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Xml;
using DotNetNuke.Entities.Modules.Actions;

namespace DotNetNuke.Entities.Modules
{
    public interface IActionable
    {
        ModuleActionCollection ModuleActions { get; }
    }

    public class PortalModuleBase : UserControl
    {
        private int nextActionId;

        // The folder of the control, e.g. /DesktopModules/CustomerPortal
        public string ControlPath
        {
            get { return TemplateSourceDirectory; }
        }

        public string LocalResourceFile
        {
            get { return ControlPath + "/App_LocalResources/" + Path.GetFileName(AppRelativeVirtualPath); }
        }

        public int GetNextActionID()
        {
            return ++nextActionId;
        }

        public string EditUrl()
        {
            return EditUrl("Edit");
        }

        public string EditUrl(string controlKey)
        {
            return EditUrl("", "", controlKey);
        }

        // The current page's URL with the control key as ctl (and keyName=keyValue when given).
        public string EditUrl(string keyName, string keyValue, string controlKey)
        {
            var query = HttpUtility.ParseQueryString(Request.Url.Query);
            query["ctl"] = controlKey;
            if (!string.IsNullOrEmpty(keyName))
            {
                query[keyName] = keyValue;
            }
            return Request.Path + "?" + query;
        }
    }
}

namespace DotNetNuke.Entities.Modules.Actions
{
    public class ModuleAction
    {
        public int ID { get; set; }
        public string Title { get; set; }
        public string Url { get; set; }
        public bool Visible { get; set; }
    }

    public class ModuleActionCollection : CollectionBase
    {
        /// <summary>
        /// Only ID, Title, Url and Visible are kept on the returned action; CmdName, CmdArg, Icon,
        /// UseActionEvent, Secure and NewWindow are ignored in this stub, whereas DNN's
        /// ModuleActionCollection.Add stores them on the ModuleAction it creates.
        /// </summary>
        public ModuleAction Add(int ID, string Title, string CmdName, string CmdArg, string Icon, string Url, bool UseActionEvent, DotNetNuke.Security.SecurityAccessLevel Secure, bool Visible, bool NewWindow)
        {
            var action = new ModuleAction { ID = ID, Title = Title, Url = Url, Visible = Visible };
            List.Add(action);
            return action;
        }
    }
}

namespace DotNetNuke.Security
{
    public enum SecurityAccessLevel
    {
        View = 0,
        Edit = 1,
        Admin = 2,
        Host = 3
    }
}

namespace DotNetNuke.Services.Localization
{
    public class Localization
    {
        // Reads key.Text from the resource file (resourceFileRoot + ".resx").
        public static string GetString(string key, string resourceFileRoot)
        {
            // Only this one default .resx is read, again on every call, with no culture-specific
            // file and no cache; DNN's Localization also looks in culture-specific resource files
            // and caches what it reads.
            string file = HostingEnvironment.MapPath(resourceFileRoot + ".resx");
            if (file == null || !File.Exists(file))
            {
                return null;
            }
            var doc = new XmlDocument();
            doc.Load(file);
            XmlNode node = doc.SelectSingleNode("/root/data[@name='" + key + ".Text']/value");
            return node == null ? null : node.InnerText;
        }
    }
}

namespace DotNetNuke.Services.Exceptions
{
    public class Exceptions
    {
        // Logs the error (to the server's standard error) and shows a plain message in place of the module.
        public static void ProcessModuleLoadException(Control ctrl, Exception exc)
        {
            Console.Error.WriteLine(exc);
            ctrl.Controls.Clear();
            ctrl.Controls.Add(new LiteralControl("<div class=\"dnnFormMessage dnnFormError\">Error: the module is currently unavailable.</div>"));
        }

        public static void ProcessModuleLoadException(DotNetNuke.Entities.Modules.PortalModuleBase ctrl, Exception exc)
        {
            ProcessModuleLoadException((Control)ctrl, exc);
        }
    }
}

namespace DotNetNuke.Web.Client.ClientResourceManagement
{
    public class ClientResourceManager
    {
        /// <summary>
        /// The priority argument is ignored here and in RegisterStyleSheet, so files come in
        /// registration order; DNN's client resource manager orders files by priority.
        /// </summary>
        public static void RegisterScript(Page page, string filePath, int priority)
        {
            page.ClientScript.RegisterClientScriptInclude(typeof(ClientResourceManager), filePath, filePath);
        }

        public static void RegisterStyleSheet(Page page, string filePath, int priority)
        {
            if (page.Items[filePath] != null)
            {
                return;
            }
            page.Items[filePath] = true;
            var link = new HtmlLink { Href = filePath };
            link.Attributes["rel"] = "stylesheet";
            link.Attributes["type"] = "text/css";
            if (page.Header != null)
            {
                page.Header.Controls.Add(link);
            }
            else
            {
                page.Form.Controls.AddAt(0, link);
            }
        }
    }
}

namespace DotNetNuke.Common.Utilities
{
    public class Config
    {
        public static string GetConnectionString()
        {
            var setting = ConfigurationManager.ConnectionStrings["SiteSqlServer"];
            return setting == null ? null : setting.ConnectionString;
        }
    }

    public class DataCache
    {
        public static void SetCache(string CacheKey, object objObject)
        {
            HttpRuntime.Cache.Insert(CacheKey, objObject);
        }
    }

    public class Null
    {
        /// <summary>
        /// Only null and DBNull count as empty in this stub; DNN's Null.GetNull also maps its own
        /// typed null values, such as Null.NullInteger.
        /// </summary>
        public static object GetNull(object objField, object objDBNull)
        {
            return objField == null || objField == DBNull.Value ? objDBNull : objField;
        }
    }
}

namespace DotNetNuke.Framework.Providers
{
    public class Provider
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public NameValueCollection Attributes { get; } = new NameValueCollection();
    }

    // Reads <dotnetnuke><name defaultProvider=".."><providers><add name=".." type=".." .../></providers></name></dotnetnuke> of web.config.
    public class ProviderConfiguration : IConfigurationSectionHandler
    {
        public string DefaultProvider { get; private set; }
        public Hashtable Providers { get; } = new Hashtable();

        public static ProviderConfiguration GetProviderConfiguration(string strProvider)
        {
            return (ProviderConfiguration)ConfigurationManager.GetSection("dotnetnuke/" + strProvider);
        }

        public object Create(object parent, object configContext, XmlNode section)
        {
            var config = new ProviderConfiguration { DefaultProvider = section.Attributes["defaultProvider"]?.Value };
            foreach (XmlNode add in section.SelectNodes("providers/add"))
            {
                var provider = new Provider { Name = add.Attributes["name"].Value, Type = add.Attributes["type"]?.Value };
                foreach (XmlAttribute attribute in add.Attributes)
                {
                    provider.Attributes.Add(attribute.Name, attribute.Value);
                }
                config.Providers[provider.Name] = provider;
            }
            return config;
        }
    }
}
