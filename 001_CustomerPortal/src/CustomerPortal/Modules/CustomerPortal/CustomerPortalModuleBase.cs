/*
 * Empty base class for the portal's module controls; all behavior comes from PortalModuleBase.
 */
using DotNetNuke.Entities.Modules;

namespace CustomerPortal.Modules.CustomerPortal
{
    public class CustomerPortalModuleBase : PortalModuleBase
    {
    }
}
