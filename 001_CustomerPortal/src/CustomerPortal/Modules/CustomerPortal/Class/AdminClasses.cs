// The portal uses these types of the admin module (CustomerPortalAdmin, Class/Core_Class.cs).
global using CRMCredential = CustomerPortalAdmin.Modules.CustomerPortalAdmin.Class.CRMCredential;
global using PanelField = CustomerPortalAdmin.Modules.CustomerPortalAdmin.Class.PanelField;
global using Calendar_Class = CustomerPortalAdmin.Modules.CustomerPortalAdmin.Class.Calendar_Class;
