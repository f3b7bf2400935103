// Stand-in for DotNetNuke: namespaces that the modules import but use nothing from.
// A namespace only exists in an assembly through a type, so each holds one internal marker.
namespace DotNetNuke { internal class Marker { } }
namespace DotNetNuke.Common { internal class Marker { } }
namespace DotNetNuke.Entities.Users { internal class Marker { } }
namespace DotNetNuke.Entities.Users.Membership { internal class Marker { } }
namespace DotNetNuke.Entities.Portals { internal class Marker { } }
namespace DotNetNuke.Entities.Tabs { internal class Marker { } }
namespace DotNetNuke.Entities.Host { internal class Marker { } }
namespace DotNetNuke.Security.Membership { internal class Marker { } }
namespace DotNetNuke.Security.Roles { internal class Marker { } }
namespace DotNetNuke.Security.Roles.Internal { internal class Marker { } }
namespace DotNetNuke.Security.Permissions { internal class Marker { } }
namespace DotNetNuke.Services.Mail { internal class Marker { } }
namespace DotNetNuke.Services.Log.EventLog { internal class Marker { } }
namespace DotNetNuke.Framework { internal class Marker { } }
namespace DotNetNuke.Framework.JavaScriptLibraries { internal class Marker { } }
namespace DotNetNuke.UI.UserControls { internal class Marker { } }
namespace DotNetNuke.UI.Skins { internal class Marker { } }
namespace DotNetNuke.Web.Client { internal class Marker { } }
