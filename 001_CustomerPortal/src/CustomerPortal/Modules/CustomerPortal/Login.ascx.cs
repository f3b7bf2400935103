/*
 * Handles the sign-in button. It reads the admin CRM account and sends the typed user name and
 * encrypted password to the service's "login" call. On success it stores the response, without its
 * contact fields, under the returned role code, then fills Session and redirects to the main page.
 * Any failure writes a message into divMessage and leaves the user on the page.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using CustomerPortal.Modules.CustomerPortal.Class;
using DotNetNuke.Common.Utilities;
using Newtonsoft.Json;

namespace CustomerPortal.Modules.CustomerPortal
{
    /// <summary>
    /// The portal's sign-in (control key portal_login): signs a contact in through the CRM service's login,
    /// keeps the role's login data in CP_Role and sets the Session keys that the portal controls read.
    /// </summary>
    public partial class Login : CustomerPortalModuleBase
    {
        protected void btnLogin_Click(object sender, EventArgs e)
        {
            View view = new View();
            // Only the first admin record is used. If it is missing or not successful, the method
            // stops before any CRM call is made.
            view.objAdmin = view.getAdminData().FirstOrDefault();
            if (view.objAdmin == null || !view.objAdmin.IsSuccess)
            {
                divMessage.InnerHtml = "CRM authentication failed";
                return;
            }
            CRMCredential credential = new CRMCredential();
            credential.Username = view.objAdmin.UserName;
            credential.Password = view.objAdmin.Password;
            credential.Uri = view.objAdmin.URL;

            RequestData request = new RequestData();
            request.Credential = credential;
            request.PostData = new List<PostData>();
            request.PostData.Add(new PostData() { Key = "new_username", Value = txtUserName.Text.Trim() });
            // The password is sent encrypted and untrimmed, while the user name is only trimmed.
            request.PostData.Add(new PostData() { Key = "new_password", Value = view.EncryptString(txtPassword.Text) });

            string responseString = view.getServiceData("login", JsonConvert.SerializeObject(request));
            // An empty reply counts as a failed call instead of being handed to the deserializer.
            RequestData response = responseString == string.Empty ? null : JsonConvert.DeserializeObject<RequestData>(responseString);
            if (response == null || !response.issuccess)
            {
                divMessage.InnerHtml = response == null ? "CRM authentication failed" : response.CallDetail.message;
                return;
            }
            // FirstOrDefault gives null when a key is absent, so the Session values set below can
            // hold null.
            string contactId = response.PostData.Where(t => t.Key == "contactid").Select(t => t.Value).FirstOrDefault();
            string fullName = response.PostData.Where(t => t.Key == "fullname").Select(t => t.Value).FirstOrDefault();
            // PostData is cleared so that the JSON kept per role does not carry this contact's id
            // and name.
            response.PostData = null;
            saveRole(response.RoleCode, JsonConvert.SerializeObject(response));

            Session["ContactId"] = contactId;
            Session["RoleCode"] = response.RoleCode;
            Session["isLoggedIn"] = true;
            Session["username"] = fullName;
            // Passing true ends the response, so no code after the redirect runs.
            Response.Redirect(EditUrl("portal_mainpage"), true);
        }

        private void saveRole(string roleCode, string loginJSON)
        {
            using (SqlConnection connection = new SqlConnection(Config.GetConnectionString()))
            {
                connection.Open();
                SqlCommand cmd = new SqlCommand("UPDATE CP_Role SET LoginJSON = @LoginJSON WHERE RoleCode = @RoleCode", connection);
                cmd.Parameters.Add("@RoleCode", SqlDbType.VarChar, 30).Value = roleCode;
                cmd.Parameters.Add("@LoginJSON", SqlDbType.VarChar, -1).Value = loginJSON;
                // The UPDATE runs first, and the INSERT runs only when no row has that role code.
                if (cmd.ExecuteNonQuery() == 0)
                {
                    cmd.CommandText = "INSERT INTO CP_Role (RoleCode, LoginJSON) VALUES (@RoleCode, @LoginJSON)";
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
