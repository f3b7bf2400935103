namespace CustomerPortal.Modules.CustomerPortal
{
    public partial class Login
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl divMessage;
        protected global::System.Web.UI.WebControls.TextBox txtUserName;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator req_txtUserName;
        protected global::System.Web.UI.WebControls.TextBox txtPassword;
        protected global::System.Web.UI.WebControls.RequiredFieldValidator req_txtPassword;
        protected global::System.Web.UI.WebControls.Button btnLogin;
    }
}
