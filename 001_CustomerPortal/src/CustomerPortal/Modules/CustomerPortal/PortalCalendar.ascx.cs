/*
 * Shows a contact's CRM activities on a calendar inside a DotNetNuke module. On the first request,
 * Page_Load checks the session login values, reads the admin settings and roles from SQL tables,
 * and parses the matching role's login JSON; if anything is missing, the session is cleared and
 * the user is redirected to login. getCalendarData then asks the service for task, phone call and
 * appointment lists, flattens each reply through SetDictionaryData, and writes the events as JSON
 * into label_json. btnLink_Click stores the chosen event's module and id in session before
 * redirecting.
 */
#region Using Directives

using System;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using System.Collections.Generic;
using CustomerPortal.Modules.CustomerPortal.Class;
using System.Data.SqlClient;
using Newtonsoft.Json;
using System.Linq;
using Newtonsoft.Json.Converters;
using System.Net.Http;
using System.Text;
using DotNetNuke.Common.Utilities;
using System.Security.Cryptography;
using System.IO;
using DotNetNuke.Web.Client.ClientResourceManagement;
using System.Web.Script.Serialization;
using System.Globalization;

#endregion

namespace CustomerPortal.Modules.CustomerPortal
{
    public partial class PortalCalendar : CustomerPortalModuleBase, IActionable
    {
        #region Global Variables

        /// <summary>
        /// Role login data parsed in loadCRM_LoginInfo; its ResponseData holds the
        /// accessible-module list that getCalendarData reads.
        /// </summary>
        RequestData loginData;
        /// <summary>
        /// First CP_Admin row, which supplies the CRM credentials and the service base URL for
        /// every request.
        /// </summary>
        CP_Admin objAdmin;
        /// <summary>
        /// Role row whose RoleCode equals the session RoleCode, or null when none matches or its
        /// LoginJSON is null.
        /// </summary>
        CP_Role objRole;
        /// <summary>
        /// Rebuilt by each list call to SetDictionaryData, one dictionary per returned record;
        /// getCalendarData reads it right after each call, so it only ever holds the latest
        /// module's records.
        /// </summary>
        private List<Dictionary<string, dynamic>> listDicAllRecords;
        /// <summary>
        /// Working dictionary for the record currently being flattened; a new instance is created
        /// for every record.
        /// </summary>
        private Dictionary<string, dynamic> dicAllFields;
        #endregion

        #region IActionable Members

        /// <summary>
        /// Offers a single Edit Module menu action, shown at Edit access level.
        /// </summary>
        public ModuleActionCollection ModuleActions
        {
            get
            {
                var actions = new ModuleActionCollection();
                actions.Add(GetNextActionID(), Localization.GetString("EditModule", LocalResourceFile), "", "", "", EditUrl(), false, SecurityAccessLevel.Edit, true, false);
                return actions;
            }
        }

        #endregion

        /// <summary>
        /// Registers the calendar, app and blockUI scripts and the calendar stylesheet, all at
        /// priority 100, before the page renders.
        /// </summary>
        protected void Page_PreRender(object sender, EventArgs e)
        {
            ClientResourceManager.RegisterScript(this.Page, ControlPath + "/Assets/JS/fullcalendar.min.js", 100);
            ClientResourceManager.RegisterScript(this.Page, ControlPath + "/Assets/JS/app.js", 100);
            ClientResourceManager.RegisterScript(this.Page, ControlPath + "/Assets/JS/jquery.blockui.min.js", 100);
            ClientResourceManager.RegisterStyleSheet(this.Page, ControlPath + "/Assets/CSS/fullcalendar.css", 100);
        }

        /// <summary>
        /// Runs only on the first request; postbacks do not repeat the login check or the data load
        /// here.
        /// </summary>
        protected void Page_Load(object sender, EventArgs e)
        {
            if (!IsPostBack)
            {
                loadCRM_LoginInfo();
                getCalendarData();
            }
        }

        private void loadCRM_LoginInfo()
        {
            // Missing any of the three session values counts as logged out; all four keys are
            // nulled together so no partial session remains, and Redirect with true ends the
            // response, so nothing below runs.
            if (Session["RoleCode"] == null || Session["isLoggedIn"] == null || Session["ContactId"] == null)
            {
                Session["ModuleAccessRights"] = Session["RoleCode"] = Session["isLoggedIn"] = Session["ContactId"] = null;
                string pageLink = EditUrl("portal_login");
                Response.Redirect(pageLink, true);
            }
            else
            {
                List<CP_Admin> portalData = getAdminData();
                if (portalData.Count > 0)
                {
                    // Only the first admin row is used; with no rows objAdmin stays null and the
                    // gate below redirects.
                    objAdmin = portalData.First();
                }

                List<CP_Role> roleData = getRolesList();
                if (roleData.Count > 0)
                {
                    // RoleCode must match exactly, case-sensitive; the first matching row wins.
                    objRole = roleData.Where(t => t.RoleCode.Equals(Convert.ToString(Session["RoleCode"]))).FirstOrDefault();
                    if (objRole != null && objRole.LoginJSON != null)
                    {
                        loginData = JsonConvert.DeserializeObject<RequestData>(objRole.LoginJSON);
                    }
                    else
                    {
                        // A role without login JSON is treated the same as no matching role.
                        objRole = null;
                    }
                }

                // Final gate: the admin row, the role, the parsed login data and the session role
                // code must all exist, otherwise the session is cleared and the user goes to
                // login, as above.
                if (objAdmin == null || objRole == null || loginData == null || Session["RoleCode"] == null)
                {
                    Session["ModuleAccessRights"] = Session["RoleCode"] = Session["isLoggedIn"] = Session["ContactId"] = null;
                    string pageLink = EditUrl("portal_login");
                    Response.Redirect(pageLink, true);
                }
            }
        }

        /// <summary>
        /// Builds the calendar event list; it relies on loginData and objAdmin having been set by
        /// loadCRM_LoginInfo.
        /// </summary>
        public void getCalendarData()
        {
            JavaScriptSerializer js = new JavaScriptSerializer();
            List<Calendar_Class> lstCalendar = new List<Calendar_Class>();

            // ResponseData is a JSON array of objects, each mapping section names to lists of
            // PostData.
            List<Dictionary<string, List<PostData>>> loginResponse = JsonConvert.DeserializeObject<List<Dictionary<string, List<PostData>>>>(loginData.ResponseData);
            List<PostData> accessibleModules = new List<PostData>();

            foreach (Dictionary<string, List<PostData>> item in loginResponse)
            {
                // Every array element is scanned; an element carrying the trimmed key "Accessible
                // modules" replaces the list, and other elements keep the previous value through
                // ??, so the last such element wins and none leaves it empty.
                accessibleModules = item.Where(t => t.Key.Trim().Equals("Accessible modules")).Select(t => t.Value).FirstOrDefault() ?? accessibleModules;
            }

            // Only these three module keys become calendar events; the comparison is exact and
            // case-sensitive.
            List<string> listToCheck = new List<string>()
            {
                "task","phonecall","appointment"
            };

            // The same credential goes with every request: the admin's CRM user, password and URL,
            // plus the session contact id.
            CRMCredential obj = new CRMCredential();
            obj.Username = objAdmin.UserName;
            obj.Password = objAdmin.Password;
            obj.Uri = objAdmin.URL;
            obj.Contactid = Convert.ToString(Session["ContactId"]);

            foreach (PostData item in accessibleModules)
            {
                if (listToCheck.Contains(item.Key))
                {
                    // Format is names;types, each comma-separated and in the same order;
                    // SetDictionaryData pairs them by index, so both halves need equal counts.
                    string fieldList = "activityid,subject,scheduledstart,scheduledend,actualdurationminutes;Integer,String,DateTime,DateTime,Integer";

                    object objPaging = new Paging()
                    {
                        Pagesize = 10,
                        Pagenumber = 1
                    };

                    // Asks for this module's records as a list, newest created first, with only
                    // the fields above.
                    RequestData rd = new RequestData()
                    {
                        RoleCode = "default",
                        ModuleCode = item.Key,
                        DataRequest = "data",
                        DisplayType = "list",
                        order_type = new sorting() { Orderby = "DESC", Orderfield = "createdon" },
                        Credential = obj,
                        Fields = fieldList
                    };


                    var serializedData = js.Serialize(rd);

                    // getServiceData returns an empty string on a failed call or a non-success
                    // status, which skips this module.
                    var responseData = getServiceData("savedata", serializedData);

                    if (responseData != string.Empty)
                    {
                        // Refills listDicAllRecords from this reply before the loop below reads
                        // it.
                        SetDictionaryData(fieldList, responseData, true);
                        RequestData tempData = JsonConvert.DeserializeObject<RequestData>(responseData);
                        if (tempData.TotalRecord != null && tempData.TotalRecord != string.Empty)
                        {
                            int totalRecord = Convert.ToInt32(tempData.TotalRecord);
                        }
                        if (listDicAllRecords != null || listDicAllRecords.Count >= 0)
                        {
                            foreach (Dictionary<string, dynamic> record in listDicAllRecords)
                            {
                                Calendar_Class calendarEvent = new Calendar_Class();
                                // A key that is absent yields null here; values are dynamic, so
                                // they are assigned straight to string.
                                string id = record.Where(t => t.Key.Equals("activityid")).Select(t => t.Value).FirstOrDefault();
                                calendarEvent.id = id;

                                string title = record.Where(t => t.Key.Equals("subject")).Select(t => t.Value).FirstOrDefault();
                                calendarEvent.title = (title == null) ? "" : title;

                                string startDateTimeString = record.Where(t => t.Key.Equals("scheduledstart")).Select(t => t.Value).FirstOrDefault();
                                // A record becomes an event only when it has both a start and an
                                // end; the values are the formatted strings kept by
                                // SetDictionaryData, parsed with the current culture and rewritten
                                // invariantly, so a 2:30 PM start is output as 14:30:00.
                                if (startDateTimeString != null)
                                {
                                    DateTime startDateTime = Convert.ToDateTime(startDateTimeString);
                                    calendarEvent.start = startDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                                    string endDateTimeString = record.Where(t => t.Key.Equals("scheduledend")).Select(t => t.Value).FirstOrDefault();
                                    if (endDateTimeString != null)
                                    {
                                        DateTime endDateTime = Convert.ToDateTime(endDateTimeString);
                                        calendarEvent.end = endDateTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                                        calendarEvent.allDay = false;
                                        // Packs the module key and activity id as "task##<id>";
                                        // btnLink_Click splits assignedIDHiddenInput on the same
                                        // marker.
                                        calendarEvent.url = string.Format("{0}##{1}", item.Key, calendarEvent.id);

                                        // Each module type gets its own fixed background color.
                                        if (item.Key.Equals("phonecall"))
                                        {
                                            calendarEvent.backgroundColor = "#8224e3";
                                        }
                                        else if (item.Key.Equals("task"))
                                        {
                                            calendarEvent.backgroundColor = "#81d742";
                                        }
                                        else if (item.Key.Equals("appointment"))
                                        {
                                            calendarEvent.backgroundColor = "#1e73be";
                                        }
                                        lstCalendar.Add(calendarEvent);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The whole list, possibly empty, is serialized into label_json's inner HTML.
            label_json.InnerHtml = js.Serialize(lstCalendar);
        }

        /// <summary>
        /// Reloads the calendar data on this button's postback.
        /// </summary>
        protected void textbutton_Click(object sender, EventArgs e)
        {
            getCalendarData();
        }

        /// <summary>
        /// Turns a service reply into one dictionary per record, keyed by field name. With
        /// isListCall the list is reset and each record appended; otherwise only dicAllFields keeps
        /// the last record. Any exception goes to the module-load handler, leaving the records
        /// added so far.
        /// </summary>
        private void SetDictionaryData(string fieldList, string responseData, bool isListCall)
        {
            try
            {
                if (isListCall)
                {
                    listDicAllRecords = new List<Dictionary<string, dynamic>>();
                }
                // "activityid,subject;Integer,String" gives the fields [activityid, subject] and
                // the types [Integer, String]; a list with no semicolon throws at index 1 and
                // lands in the catch.
                string fields = fieldList.Split(new[] { ';' })[0];
                string[] fieldListArray = fields.Split(new[] { ',' });
                string types = fieldList.Split(new[] { ';' })[1];
                string[] dataTypeArray = types.Split(new[] { ',' });

                RequestData tempData = JsonConvert.DeserializeObject<RequestData>(responseData);
                // ResponseData is itself a JSON string listing records, each with raw Attributes
                // and display FormattedValues.
                List<EditValueFields> evList = JsonConvert.DeserializeObject<List<EditValueFields>>(tempData.ResponseData);

                string currentDataType = string.Empty;

                foreach (EditValueFields record in evList)
                {
                    dicAllFields = new Dictionary<string, dynamic>();

                    // Seeded with field name to type name; returned attributes overwrite their
                    // entry, so fields the service left out still hold the type name until the
                    // final pass.
                    Dictionary<string, dynamic> dicFields = new Dictionary<string, dynamic>();

                    for (int countField = 0; countField < fieldListArray.Length; countField++)
                    {
                        // A field named twice makes Add throw.
                        dicFields.Add(fieldListArray[countField], dataTypeArray[countField]);
                    }

                    List<Attributes> formattedFields = record.FormattedValues;
                    foreach (EditFieldValue item in record.Attributes)
                    {
                        // Attributes outside the field list get a null type and go to the else
                        // branch unchanged.
                        currentDataType = dicFields.Where(t => t.Key.Equals(item.Key)).Select(t => t.Value).FirstOrDefault();
                        if (currentDataType != null && currentDataType != string.Empty)
                        {
                            // The type name is upper-cased and parsed as an enum member name, e.g.
                            // "DateTime" to DATETIME; an unknown name throws and is caught below.
                            switch ((FieldDataTypesLower)Enum.Parse(typeof(FieldDataTypesLower), currentDataType.ToUpper()))
                            {
                                case FieldDataTypesLower.STRING:
                                case FieldDataTypesLower.BIGINT:
                                case FieldDataTypesLower.DOUBLE:
                                case FieldDataTypesLower.INTEGER:
                                case FieldDataTypesLower.DECIMAL:
                                case FieldDataTypesLower.MEMO:
                                    // Text and numeric types are all stored as strings.
                                    dicFields[item.Key] = Convert.ToString(item.Value);
                                    break;
                                case FieldDataTypesLower.BOOLEAN:
                                    dicFields[item.Key] = item.Value;
                                    break;
                                case FieldDataTypesLower.DATETIME:
                                    // Dates keep the formatted display text, which getCalendarData
                                    // later parses.
                                    dicFields[item.Key] = formattedFields.Where(t => t.Key.Equals(item.Key)).Select(t => t.Value).FirstOrDefault();
                                    break;
                                case FieldDataTypesLower.OWNER:
                                case FieldDataTypesLower.CUSTOMER:
                                case FieldDataTypesLower.LOOKUP:
                                    // Owner, customer and lookup values are reduced to the
                                    // referenced record's Id.
                                    LookUpWrapper lkupData = JsonConvert.DeserializeObject<LookUpWrapper>(Convert.ToString(item.Value));
                                    dicFields[item.Key] = Convert.ToString(lkupData.Id);
                                    break;
                                case FieldDataTypesLower.MONEY:
                                    // List calls keep the formatted money text. Otherwise the
                                    // first currency record's symbol is stripped from it, so
                                    // "$1,250.00" with "$" becomes "1,250.00", and the raw value
                                    // is kept when no symbol is found.
                                    if (isListCall)
                                    {
                                        dicFields[item.Key] = formattedFields.Where(t => t.Key.Equals(item.Key)).Select(t => t.Value).FirstOrDefault();
                                    }
                                    else
                                    {
                                        string currency = tempData.Currency;
                                        List<LookUpWrapper> currencyList = JsonConvert.DeserializeObject<List<LookUpWrapper>>(currency);

                                        if (currencyList != null)
                                        {
                                            currency = currencyList[0]
                                               .Attributes.Where(t => t.Key.Equals("currencysymbol"))
                                               .Select(t => t.Value)
                                               .FirstOrDefault();

                                            if (currency != null)
                                            {
                                                string formattedvalue = formattedFields.Where(t => t.Key.Equals(item.Key)).Select(t => t.Value).FirstOrDefault();
                                                dicFields[item.Key] = formattedvalue.Replace(currency, "");
                                            }
                                            else
                                            {
                                                dicFields[item.Key] = item.Value;
                                            }
                                        }
                                        else
                                        {
                                            dicFields[item.Key] = item.Value;
                                        }
                                    }
                                    break;
                                case FieldDataTypesLower.PARTYLIST:
                                    if (isListCall)
                                    {
                                        // List calls take the party name for this field and
                                        // record; otherwise the first RecordId for the field,
                                        // whatever the record.
                                        dicFields[item.Key] = tempData.PartyListData.Where(t => t.FieldKey.Equals(item.Key.Trim()) && t.RecordId.Equals(record.Id.Trim())).Select(t => t.PartyName).FirstOrDefault();
                                    }
                                    else
                                    {
                                        dicFields[item.Key] = tempData.PartyListData.Where(t => t.FieldKey.Equals(item.Key.Trim())).Select(t => t.RecordId).FirstOrDefault();
                                    }
                                    break;
                                case FieldDataTypesLower.PICKLIST:
                                case FieldDataTypesLower.STATE:
                                case FieldDataTypesLower.STATUS:
                                    {
                                        if (isListCall)
                                        {
                                            // List calls keep the option's display label;
                                            // otherwise the option's value is read from the raw
                                            // JSON.
                                            dicFields[item.Key] = formattedFields.Where(t => t.Key.Equals(item.Key.Trim())).Select(t => t.Value).FirstOrDefault();
                                        }
                                        else
                                        {
                                            PartyListValue pl = JsonConvert.DeserializeObject<PartyListValue>(Convert.ToString(item.Value));
                                            dicFields[item.Key] = Convert.ToString(pl.Value);
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            // Attributes not requested are still kept, with their raw value.
                            dicFields.Add(item.Key, item.Value);
                        }
                    }

                    // Every record also carries its id under the key recordID.
                    dicFields.Add("recordID", record.Id);

                    // Any value that still equals a type name, ignoring case, marks a field the
                    // service did not return and is stored as null; e.g. a missing subject still
                    // holds "String" and becomes null, and so would a real value that happens to
                    // read "string".
                    foreach (KeyValuePair<string, dynamic> item in dicFields)
                    {
                        if (item.Value != null)
                        {
                            List<string> listToCheck = new List<string>()
                            {
                                "BIGINT","BOOLEAN","CALENDARRULES","CUSTOMER","DATETIME","DECIMAL","DOUBLE","ENTITYNAME","INTEGER","LOOKUP","MANAGEDPROPERTY","MEMO","MONEY","OWNER","PARTYLIST","PICKLIST","STATE","STATUS","STRING",
                            };
                            if (listToCheck.Contains(Convert.ToString(item.Value).ToUpper()))
                            {
                                dicAllFields.Add(item.Key, null);
                            }
                            else
                            {
                                dicAllFields.Add(item.Key, item.Value);
                            }
                        }
                        else
                        {
                            dicAllFields.Add(item.Key, item.Value);
                        }
                    }

                    // Only list calls collect records; the single-record path leaves its result in
                    // dicAllFields.
                    if (isListCall)
                    {
                        listDicAllRecords.Add(dicAllFields);
                    }
                }
            }
            catch (Exception err)
            {
                // Hands the error to DotNetNuke's module-load exception handling instead of
                // rethrowing.
                Exceptions.ProcessModuleLoadException(this, err);
            }
        }

        /// <summary>
        /// Posts the JSON body to the service method and blocks on the results. It returns the
        /// response body on a success status, or an empty string on any other status or exception.
        /// </summary>
        private string getServiceData(string methodName, string requestData)
        {
            string jSONString = string.Empty;
            try
            {

                // The method name is appended to the admin's ServiceURL with a single slash.
                string url = string.Format("{0}/{1}", objAdmin.ServiceURL, methodName);
                using HttpClient client = new HttpClient();
                client.BaseAddress = new Uri(url);
                client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
                HttpContent content = new StringContent(requestData, Encoding.UTF8, "application/json");

                using HttpResponseMessage result = client.PostAsync(url, content).Result;
                // A non-success status leaves the result as an empty string without reading the
                // body.
                if (result.IsSuccessStatusCode)
                {
                    jSONString = result.Content.ReadAsStringAsync().Result;
                }

                return jSONString;
            }
            catch (Exception e)
            {
                return jSONString;
            }
        }

        /// <summary>
        /// Splits the posted "module##id" value by swapping "##" for "^" and splitting, e.g.
        /// "phonecall##abc" gives phonecall and abc. The value must contain the marker, or index 1
        /// throws. The session flags tell the main page which record to open.
        /// </summary>
        protected void btnLink_Click(object sender, EventArgs e)
        {
            string[] splitValue = assignedIDHiddenInput.Value.Replace("##", "^").Split(new[] { '^' });
            Session["modulename"] = splitValue[0];
            Session["calendarEventID"] = splitValue[1];
            Session["isCalendarCall"] = true;
            string pageLink = EditUrl("portal_mainpage");

            Response.Redirect(pageLink, true);
        }

        /// <summary>
        /// Reads every CP_Role row, mapping DBNull to 0 or an empty string. On any error it returns
        /// the rows read so far, possibly none, which makes loadCRM_LoginInfo redirect to login.
        /// </summary>
        private List<CP_Role> getRolesList()
        {
            SqlConnection conn = new SqlConnection(Config.GetConnectionString());
            List<CP_Role> data = new List<CP_Role>();
            try
            {
                conn.Open();
                SqlCommand command = new SqlCommand(@"Select * from CP_Role", conn);
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        CP_Role row = new CP_Role();
                        row.CP_RoleID = reader["CP_RoleID"] is DBNull ? 0 : Convert.ToInt32(reader["CP_RoleID"]);
                        row.RoleCode = reader["RoleCode"] is DBNull ? "" : Convert.ToString(reader["RoleCode"]);
                        row.LoginJSON = reader["LoginJSON"] is DBNull ? "" : Convert.ToString(reader["LoginJSON"]);

                        data.Add(row);
                    }
                }
                conn.Close();
                return data;
            }
            catch (Exception err)
            {
                conn.Close();
                return data;
            }
        }

        /// <summary>
        /// Reads every CP_Admin row, mapping DBNull to an empty string, 0, false, or null for the
        /// binary image columns. On error it returns what was read, possibly empty.
        /// </summary>
        private List<CP_Admin> getAdminData()
        {
            SqlConnection conn = new SqlConnection(Config.GetConnectionString());
            List<CP_Admin> data = new List<CP_Admin>();
            try
            {
                conn.Open();
                SqlCommand command = new SqlCommand(@"Select * from CP_Admin", conn);
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        CP_Admin row = new CP_Admin();
                        row.CP_AdminID = reader["CP_AdminID"] is DBNull ? 0 : Convert.ToInt32(reader["CP_AdminID"]);
                        row.PortalName = reader["PortalName"] is DBNull ? "" : Convert.ToString(reader["PortalName"]);
                        row.URL = reader["URL"] is DBNull ? "" : Convert.ToString(reader["URL"]);
                        row.UserName = reader["UserName"] is DBNull ? "" : Convert.ToString(reader["UserName"]);
                        row.Password = reader["Password"] is DBNull ? "" : Convert.ToString(reader["Password"]);
                        row.ServiceURL = reader["ServiceURL"] is DBNull ? "" : Convert.ToString(reader["ServiceURL"]);
                        row.RecordsPerPage = reader["RecordsPerPage"] is DBNull ? "" : Convert.ToString(reader["RecordsPerPage"]);
                        row.PortalLogo = reader["PortalLogo"] is DBNull ? "" : Convert.ToString(reader["PortalLogo"]);
                        row.PortalLogoData = reader["PortalLogoData"] is DBNull ? null : (byte[])(reader["PortalLogoData"]);
                        row.PortalUserAvatar = reader["PortalUserAvatar"] is DBNull ? "" : Convert.ToString(reader["PortalUserAvatar"]);
                        row.PortalUserAvatarData = reader["PortalUserAvatarData"] is DBNull ? null : (byte[])(reader["PortalUserAvatarData"]);
                        row.RecentActivities = reader["RecentActivities"] is DBNull ? "" : Convert.ToString(reader["RecentActivities"]);
                        row.TopModules = reader["TopModules"] is DBNull ? "" : Convert.ToString(reader["TopModules"]);
                        row.AppointmentColor = reader["AppointmentColor"] is DBNull ? "" : Convert.ToString(reader["AppointmentColor"]);
                        row.PhoneCallColor = reader["PhoneCallColor"] is DBNull ? "" : Convert.ToString(reader["PhoneCallColor"]);
                        row.TaskColor = reader["TaskColor"] is DBNull ? "" : Convert.ToString(reader["TaskColor"]);
                        row.IsThemeColorEnable = reader["IsThemeColorEnable"] is DBNull ? false : Convert.ToBoolean(reader["IsThemeColorEnable"]);
                        row.IsCalendarEnable = reader["IsCalendarEnable"] is DBNull ? false : Convert.ToBoolean(reader["IsCalendarEnable"]);
                        row.ThemeColor = reader["ThemeColor"] is DBNull ? "" : Convert.ToString(reader["ThemeColor"]);
                        row.PortalTemplate = reader["PortalTemplate"] is DBNull ? "" : Convert.ToString(reader["PortalTemplate"]);
                        row.IsSuccess = reader["IsSuccess"] is DBNull ? false : Convert.ToBoolean(reader["IsSuccess"]);

                        data.Add(row);
                    }
                }
                conn.Close();
                return data;
            }
            catch (Exception err)
            {
                conn.Close();
                return data;
            }
        }

        /// <summary>
        /// Hashes the ASCII bytes of the PortalEncryptionKey app setting with SHA-256 to get a
        /// 256-bit AES key. It then encrypts the UTF-8 text in CBC mode with the iv array as its IV
        /// and returns the ciphertext as Base64.
        /// </summary>
        public string EncryptString(string plainText)
        {
            string Key = System.Web.Configuration.WebConfigurationManager.AppSettings["PortalEncryptionKey"];

            byte[] iv = new byte[16];
            byte[] encrypted;
            using (SHA256 sha256 = SHA256.Create())
            {
                Aes aes = Aes.Create();
                aes.Mode = CipherMode.CBC;
                aes.Key = sha256.ComputeHash(Encoding.ASCII.GetBytes(Key));
                aes.IV = iv;

                MemoryStream memoryStream = new MemoryStream();
                ICryptoTransform transform = aes.CreateEncryptor();

                CryptoStream cryptoStream = new CryptoStream(memoryStream, transform, CryptoStreamMode.Write);

                byte[] bytes = Encoding.UTF8.GetBytes(plainText);

                cryptoStream.Write(bytes, 0, bytes.Length);
                // Writes the final padded block; without it ToArray would miss the last block.
                cryptoStream.FlushFinalBlock();
                encrypted = memoryStream.ToArray();

                memoryStream.Close();
                cryptoStream.Close();

            }
            // A 5-byte plaintext pads to one 16-byte block, which encodes to 24 Base64 characters.
            return Convert.ToBase64String(encrypted, 0, encrypted.Length);
        }
    }
}
