/*
 * Empty base class for the admin module's controls; all behavior comes from PortalModuleBase.
 */
using DotNetNuke.Entities.Modules;

namespace CustomerPortalAdmin.Modules.CustomerPortalAdmin
{
    public class CustomerPortalAdminModuleBase : PortalModuleBase
    {
    }
}
