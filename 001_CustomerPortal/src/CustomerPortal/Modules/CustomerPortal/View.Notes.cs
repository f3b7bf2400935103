/*
 * Handles the notes area of a case page, along with the edit, delete, profile and loading actions
 * of the portal view. createNoteForm builds the add-note form from a JSON layout.
 * btnSubmitNote_Click checks an upload against the rules returned by GetFilePermissions, sends the
 * note to the savedata service, and then calls bindNoteRepeater. bindNoteRepeater fetches the
 * notes of the record in ViewState["editRecordID"], binds them, and rebuilds the form when the
 * user may create notes. Each service call serializes a RequestData with credentials from
 * objAdmin, and an empty reply from savedata is shown as a failed CRM sign-in.
 */
using DotNetNuke.Common;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Actions;
using DotNetNuke.Services.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Services;

using System.Web.Script.Serialization;
using CustomerPortal.Modules.CustomerPortal.Class;
using Newtonsoft.Json;
using System.Web;
using DotNetNuke.Entities.Users;
using System.Web.UI.HtmlControls;

namespace CustomerPortal.Modules.CustomerPortal
{
    /// -----------------------------------------------------------------------------
    /// <summary>
    /// The View class displays the content
    /// 
    /// Typically your view control would be used to display content or functionality in your module.
    /// 
    /// View may be the only control you have in your project depending on the complexity of your module
    /// 
    /// Because the control inherits from CustomerPortalModuleBase you have access to any custom properties
    /// defined there, as well as properties from DNN such as PortalId, ModuleId, TabId, UserId and many more.
    /// 
    /// </summary>
    /// -----------------------------------------------------------------------------
    public partial class View : CustomerPortalModuleBase, IActionable
    {
        #region Note Methods

        //adding dynamic fields to the note form
        public void createNoteForm()
        {
            // A failure while reading or applying the layout goes to DNN's module-load exception
            // handling instead of propagating to the caller.
            try
            {
                // Takes the first layout whose display type is "EditView" and whose module code is
                // "annotation"; if none matches, layOut is null and no form is built.
                string layOut = loginData.ListOfLayoutData.Where(t => t.DisplayType == "EditView" && t.ModuleCode == "annotation")
                                         .Select(t => t.Layout)
                                         .FirstOrDefault();
                
                if (layOut != null && layOut != string.Empty)
                {
                    // The layout holds named panels, each with rows of fields; the panel key
                    // becomes part of every element id and class, so a panel keyed "main" yields
                    // "div_AddNote_Panel_main".
                    PanelWrapper Wrapper = JsonConvert.DeserializeObject<PanelWrapper>(layOut);
                    foreach (KeyValuePair<string, PanelList> panel in Wrapper.panels)
                    {
                        // Later calls pass this div's id as their last argument, the way this call
                        // passes noteAddPlaceholder, so the panel div is created before its title
                        // and rows.
                        createDiv("div_AddNote_Panel_" + panel.Key, "panel " + panel.Key + " scp-dtl-panel", "noteAddPlaceholder");

                        createDiv("div_AddNote_ColTitle_" + panel.Key, "scp-col-12 panel-title", "div_AddNote_Panel_" + panel.Key);

                        // The title text is fixed as "Note Details" whatever the panel's key is.
                        createSpan("span_AddNote_ColTitle_" + panel.Key, "panel_name", "Note Details", "div_AddNote_ColTitle_" + panel.Key);

                        // j numbers the clearfix divs that follow each row: rows 0, 1 and 2 of a
                        // panel get breakNote_0, breakNote_1 and breakNote_2.
                        int j = 0;
                        foreach (List<PanelField> row in panel.Value.rows)
                        {
                            // Each row of fields is rendered into the panel by createFormDesign;
                            // the submit handler later looks up txt_subject, txt_notetext and
                            // fileUpload_documentbody by id inside noteAddPlaceholder.
                            createFormDesign(row, "div_AddNote_Panel_" + panel.Key);
                            createDiv("breakNote_" + j, "clearfix", "div_AddNote_Panel_" + panel.Key);
                            j++;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Exceptions.ProcessModuleLoadException(this, e);
            }
            
        }

        /// <summary>
        /// Saves a new note, with an optional attachment, against the record whose id is in
        /// ViewState["editRecordID"], then rebinds the note list so the new note appears.
        /// </summary>
        protected void btnSubmitNote_Click(object sender, EventArgs e)
        {
            /*hard coded display type and module Code*/
            try
            {
                // When isRefresh is set, the click is not treated as a new submission: the
                // incident list is reloaded at page 1, newest first by createdon, and the handler
                // returns before anything is read or saved.
                if (isRefresh)
                {
                    if (isStandAlone)
                    {
                        // In standalone mode Session["isAddSubModule"] is reset to false before
                        // fillUpRepeater, the same step deleteRecord and btnCancelNote_Click take.
                        Session["isAddSubModule"] = false;
                        fillUpRepeater();
                    }
                    getListofRecords("incident", "", "createdon", "desc", 1, false);
                    return;
                }
                txtPostBackValue.Text = "0";
                String NoteSubject = string.Empty;
                String NoteText = string.Empty;
                String uploadFileName = string.Empty;


                // A missing subject or text box yields an empty string rather than an exception.
                TextBox subjectTextbox = (TextBox)noteAddPlaceholder.FindControl("txt_subject");
                NoteSubject = subjectTextbox == null ? "" : subjectTextbox.Text;

                TextBox noteTextbox = (TextBox)noteAddPlaceholder.FindControl("txt_notetext");
                NoteText = noteTextbox == null ? "" : noteTextbox.Text;
                TextBox txt_filename = (TextBox)noteAddPlaceholder.FindControl("txt_filename");
                // Only the part after the last backslash is kept, so a browser that posts a full
                // path such as C:\docs\report.pdf gives report.pdf.
                uploadFileName = ((FileUpload)noteAddPlaceholder.FindControl("fileUpload_documentbody")).FileName.Split('\\').Last();
                if (txt_filename != null)
                    txt_filename.Text.Trim();
                FileUpload documentbodyUpload = (FileUpload)noteAddPlaceholder.FindControl("fileUpload_documentbody");
                // HasFile is false when nothing was chosen; documentFileSize then stays 0, so the
                // size check below cannot reject a note that has no attachment.
                bool HasFile = documentbodyUpload.HasFile;
                byte[] documentFile = documentbodyUpload.FileBytes;
                long documentFileSize = 0;

                if (HasFile)
                {
                    documentFileSize = documentbodyUpload.PostedFile.ContentLength;
                }

                
                // This first credential has no Contactid and is used only for the
                // GetFilePermissions call; the save request below builds a fresh one that carries
                // the session's ContactId.
                CRMCredential credentials = new CRMCredential();

                credentials.Username = objAdmin.UserName;
                credentials.Password = objAdmin.Password;
                credentials.Uri = objAdmin.URL;
                var credentialsSerializer = new JavaScriptSerializer();
                string credentialsJson = credentialsSerializer.Serialize(credentials);

                string filePermissionData = getServiceData("GetFilePermissions", credentialsJson);
                string moduledisplayname = getModuleDisplayName();
                // The note is saved only when the permission call returns data and its message
                // equals "success" in any letter case; otherwise the handler falls through without
                // posting anything.
                if (filePermissionData != string.Empty)
                {
                    FilePermission filerep = JsonConvert.DeserializeObject<FilePermission>(filePermissionData);
                    if (filerep.CallDetail.message.ToLower().Equals("success"))
                    {
                        List<string> blockedFile = new List<string>();

                        // BlockedFileType is a semicolon-separated list, e.g. "exe;bat" gives the
                        // entries exe and bat, each compared with the text after the last dot of
                        // the upload name.
                        foreach (string fileExtension in filerep.BlockedFileType.Split(';'))
                        {
                            blockedFile.Add(fileExtension);
                        }

                        // MaxFileSize is compared with ContentLength, which counts bytes: with a
                        // limit of "5242880", an upload of 6000000 bytes is rejected and nothing
                        // is sent. A limit that is not a number makes Convert.ToInt64 throw into
                        // the catch below.
                        if(documentFileSize > Convert.ToInt64(filerep.MaxFileSize))
                        {
                            this.span_addNote_message.Attributes["Class"] = "error";
                            this.span_addNote_message.Style.Add("display", "block");
                            this.span_addNote_message.InnerHtml = "File size exceed the limits of "+filerep.MaxFileSize;
                        }
                        else if (blockedFile.Contains(uploadFileName.Split('.').Last(), StringComparer.OrdinalIgnoreCase))
                        {
                            // The extension match ignores case, so report.EXE is blocked when the
                            // list holds exe; a name with no dot is compared as a whole, since
                            // Split('.').Last() returns the entire string.
                            this.span_addNote_message.Attributes["Class"] = "error";
                            this.span_addNote_message.Style.Add("display", "block");
                            this.span_addNote_message.InnerHtml = "Invalid file";
                        }
                        else
                        {
                            // The add request posts five fields; objectid is sent as a lookup with
                            // entity name incident, pointing at the id held in
                            // ViewState["editRecordID"].
                            List<PostData> postdata = new List<PostData>();

                            postdata.Add(new PostData()
                            {
                                Key = "objectid",
                                Value = Convert.ToString(ViewState["editRecordID"]),
                                Datatype = "lookup",
                                Entityname = "incident"
                            });

                            postdata.Add(new PostData()
                            {
                                Key = "subject",
                                Value = NoteSubject,
                                Datatype = "string"
                            });

                            postdata.Add(new PostData()
                            {
                                Key = "notetext",
                                Value = NoteText,
                                Datatype = "memo"
                            });

                            postdata.Add(new PostData()
                            {
                                Key = "filename",
                                Value = uploadFileName,
                                Datatype = "string"
                            });

                            // The attachment bytes travel Base64-encoded inside the JSON; without
                            // a file the value is an empty string.
                            postdata.Add(new PostData()
                            {
                                Key = "documentbody",
                                Value = HasFile == true ? Convert.ToBase64String(documentFile) : "",
                                Datatype = "string"
                            });

                            credentials = new CRMCredential();
                            credentials.Username = objAdmin.UserName;
                            credentials.Password = objAdmin.Password;
                            credentials.Uri = objAdmin.URL;
                            credentials.Contactid = Convert.ToString(Session["ContactId"]);

                            // The same savedata endpoint serves the adds, detail reads and deletes
                            // in this file; DisplayType ("add", "detail" or "delete") is what
                            // tells the requests apart.
                            RequestData requestdata = new RequestData();
                            requestdata.ModuleCode = "annotation";
                            requestdata.ModuleDisplayName = moduledisplayname;
                            requestdata.DataRequest = "data";
                            requestdata.DisplayType = "add";
                            requestdata.PostData = postdata;
                            requestdata.Credential = credentials;
                            requestdata.RoleCode = Convert.ToString(Session["RoleCode"]);

                            var serializer = new JavaScriptSerializer();
                            string serializedJson = serializer.Serialize(requestdata);

                            string responseData = getServiceData("savedata", serializedJson);

                            // An empty reply is handled as a failed CRM sign-in: the
                            // authentication-failed panel is shown, the main wrapper is hidden,
                            // and the handler returns.
                            if (responseData != string.Empty)
                            {
                                RequestData resRecord = JsonConvert.DeserializeObject<RequestData>(responseData);

                                // On success the list is rebound first, which also clears and
                                // rebuilds the add-note form when the user has create rights, and
                                // then the success message is shown.
                                if (resRecord.issuccess)
                                {
                                    bindNoteRepeater();
                                    this.span_addNote_message.Attributes["Class"] = "success";
                                    this.span_addNote_message.Style.Add("display", "block");
                                    this.span_addNote_message.InnerHtml = "Note added successfully.";
                                }
                                else
                                {
                                    // On failure the service's own message is shown as the error
                                    // text.
                                    this.span_addNote_message.Attributes["Class"] = "error";
                                    this.span_addNote_message.Style.Add("display", "block");
                                    this.span_addNote_message.InnerHtml = resRecord.CallDetail.message;
                                }
                            }
                            else
                            {
                                div_CRMAuthenticationFailed.Style.Add("display", "block");
                                fullwidth_wrapper.Style.Add("display", "none");
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Exceptions.ProcessModuleLoadException(this, ex);
            }
            
        }
        /// <summary>
        /// Reads every note of the record in ViewState["editRecordID"] through a "detail" request
        /// and binds them to rptNoteList, then shows and rebuilds the add-note form only when
        /// createRightsModules contains "annotation".
        /// </summary>
        protected void bindNoteRepeater()
        {
            CRMCredential credentials = new CRMCredential();
            credentials.Username = objAdmin.UserName;
            credentials.Password = objAdmin.Password;
            credentials.Uri = objAdmin.URL;
            credentials.Contactid = Convert.ToString(Session["ContactId"]);
   
            List<PostData> postdata = new List<PostData>();
            postdata.Add(new PostData()
            {
                Key = "id",
                Value = Convert.ToString(ViewState["editRecordID"])
            });

            // Fields are two comma lists separated by a semicolon, names first and then types in
            // the same order, so subject is string and notetext is memo.
            String requestFields = "subject,notetext,filename,annotationid,documentbody;string,memo,string,string,string";

            RequestData requestdata = new RequestData();
            requestdata.RoleCode = Convert.ToString(Session["RoleCode"]);
            requestdata.ModuleCode = "annotation";
            requestdata.DataRequest = "data";
            requestdata.DisplayType = "detail";
            requestdata.Credential = credentials;
            requestdata.Fields = requestFields;
            requestdata.PostData = postdata;

            var serializer = new JavaScriptSerializer();
            string serializedJson = serializer.Serialize(requestdata);

            string responseData = getServiceData("savedata", serializedJson);

            List<TableNoteDetails> noteRows = new List<TableNoteDetails>();
            // With an empty reply or the message "No data found", noteRows stays empty and the
            // repeater is bound to an empty list, which removes any rows bound earlier.
            if (responseData != string.Empty)
            {
                RequestData resRecord = JsonConvert.DeserializeObject<RequestData>(responseData);
                if(!resRecord.CallDetail.message.Trim().Equals("No data found"))
                {
                    // ResponseData is itself a JSON string holding one entry per note, each with
                    // an Attributes list of key/value pairs.
                    List<EditValueFields> EditFields = JsonConvert.DeserializeObject<List<EditValueFields>>(resRecord.ResponseData);

                    List<Attributes> EditValue = EditFields.Select(t => t.FormattedValues).FirstOrDefault();

                    string strKeysInView = string.Empty;

                    string[] reqFieldNames = requestFields.Split(';')[0].Split(',');
                    string[] reqFieldTypes = requestFields.Split(';')[1].Split(',');
                    int keycount = EditFields.Count;
                    int count=0;
                    int countdisplay = 0;
                    foreach (EditValueFields obj in EditFields)
                    {
                        // Each field is looked up by exact key; a missing key gives null, which
                        // the lines below turn into an empty string so the Length and equality
                        // checks never see null.
                        string subject = obj.Attributes.Where(t => t.Key.Equals("subject")).Select(t => Convert.ToString(t.Value)).FirstOrDefault();
                        string notetext = obj.Attributes.Where(t => t.Key.Equals("notetext")).Select(t => Convert.ToString(t.Value)).FirstOrDefault();
                        string filename = obj.Attributes.Where(t => t.Key.Equals("filename")).Select(t => Convert.ToString(t.Value)).FirstOrDefault();
                        string annotationid = obj.Attributes.Where(t => t.Key.Equals("annotationid")).Select(t => Convert.ToString(t.Value)).FirstOrDefault();
                        string documentbody = obj.Attributes.Where(t => t.Key.Equals("documentbody")).Select(t => Convert.ToString(t.Value)).FirstOrDefault();

                        subject = subject == null ? "" : subject;
                        notetext = notetext == null ? "" : notetext;
                        filename = filename == null ? "" : filename;
                        annotationid = annotationid == null ? "" : annotationid;
                        documentbody = documentbody == null ? "" : documentbody;

                        // increment view class
                        countdisplay++;

                        // count reaches keycount only on the final note, which gets the li class
                        // "last"; the other branch differs only in leaving that class empty.
                        count++;
                        if (keycount == count)
                        {
                            TableNoteDetails notedata = new TableNoteDetails();
                            // The file name and annotation id are joined with "##", e.g.
                            // "report.pdf##abc"; the download handler splits them back apart.
                            notedata.NoteAnnotationID = String.Format("{0}##{1}", filename, annotationid);
                            notedata.NoteLiClass = "last";
                            notedata.NoteName = subject;
                            notedata.NoteDescriptionLong = notetext;
                            // countdisplay is 1 for the first note, so its classes are
                            // "description note1", "description notelong1", "noteviewmore1" and
                            // "noteviewless1", giving each note its own toggle classes on the
                            // page.
                            notedata.NoteDescriptionClass = "description note" + countdisplay.ToString();
                            notedata.NoteDescriptionLongClass = "description notelong" + countdisplay.ToString();
                            notedata.NoteViewMoreClass = "noteviewmore" + countdisplay.ToString();
                            notedata.NoteViewLessClass = "noteviewless" + countdisplay.ToString();
                            // Text longer than 100 characters is cut for the short view: a
                            // 150-character note shows its first 100 characters plus "..." and the
                            // view-more link, while the full text stays in NoteDescriptionLong.
                            if (notetext.Length > 100)
                            {
                                notedata.NoteDescription = notetext.Substring(0, 100) + "...";
                                notedata.NoteViewMoreVisible = "display:inline-block;";
                            }
                            else
                            {
                                notedata.NoteDescription = notetext;
                                notedata.NoteViewMoreVisible = "display:none;";
                            }
                            // The download link is hidden unless both a file name and a document
                            // body came back.
                            notedata.NoteDownloadStyle = filename == string.Empty || documentbody == string.Empty ? "display:none;" : "display:block;";
                            noteRows.Add(notedata);

                        }
                        else
                        {
                            // Same mapping as the branch above, used for every note except the
                            // last.
                            TableNoteDetails notedata = new TableNoteDetails();
                            notedata.NoteAnnotationID = String.Format("{0}##{1}", filename, annotationid);
                            notedata.NoteLiClass = "";
                            notedata.NoteName = subject;
                            notedata.NoteDescriptionLong = notetext;
                            notedata.NoteDescriptionClass = "description note" + countdisplay.ToString();
                            notedata.NoteDescriptionLongClass = "description notelong" + countdisplay.ToString();
                            notedata.NoteViewMoreClass = "noteviewmore" + countdisplay.ToString();
                            notedata.NoteViewLessClass = "noteviewless" + countdisplay.ToString();
                            if (notetext.Length > 100)
                            {
                                notedata.NoteDescription = notetext.Substring(0, 100) + "...";
                                notedata.NoteViewMoreVisible = "display:inline-block;";
                            }
                            else
                            {
                                notedata.NoteDescription = notetext;
                                notedata.NoteViewMoreVisible = "display:none;";
                            }
                            notedata.NoteDownloadStyle = filename == string.Empty || documentbody == string.Empty ? "display:none;" : "display:block;";
                            noteRows.Add(notedata);
                        }
                    }
                }
            }

            rptNoteList.DataSource = noteRows;
            rptNoteList.DataBind();
            if (createRightsModules != null && createRightsModules.Contains("annotation"))
            {
                divCaseAddNote.Style.Add("display", "block");
                // The placeholder is emptied before createNoteForm runs, so calling this method
                // more than once in a request does not leave two copies of the form controls.
                noteAddPlaceholder.Controls.Clear();
                createNoteForm();
                // Session["NoteAdd"] records whether the add form was offered: true when shown,
                // null when hidden.
                Session["NoteAdd"] = true;
            }
            else
            {
                divCaseAddNote.Style.Add("display", "none");
                Session["NoteAdd"] = null;
            }
        }

        /// <summary>
        /// Leaves the current record: resets the ViewState flags that
        /// linkEdit_Record_View_ServerClick sets, clears the detail controls, and reloads page 1 of
        /// the session's module list, newest first.
        /// </summary>
        protected void btnCancelNote_Click(object sender, EventArgs e)
        {
            try
            {
                txtPostBackValue.Text = "0";
                ViewState["isEditCall"] = null;
                ViewState["Layout"] = null;

                detailPlaceHolder.Controls.Clear();

                if (isStandAlone)
                {
                    Session["isAddSubModule"] = false;
                    fillUpRepeater();
                }
                getListofRecords(Convert.ToString(Session["modulename"]), "", "createdon", "desc", 1, true);
            }
            catch(Exception ex)
            {
                Exceptions.ProcessModuleLoadException(this, ex);
            }
        }

        /// <summary>
        /// Streams one note's attachment to the browser, taking the file name and annotation id
        /// from the anchor that was clicked.
        /// </summary>
        protected void annotationDownloadCall_ServerClick(object sender, EventArgs e)
        {
            try
            {
                testError.InnerHtml = "Inside method";
                string annotationid = (sender as HtmlAnchor).Attributes["CustomData"];
                // CustomData holds "filename##annotationid"; "##" becomes "^" and the string is
                // split, so "report.pdf##abc" gives report.pdf and abc.
                annotationid = annotationid.Replace("##", "^");

                string filename = annotationid.Split('^')[0];
                annotationid = annotationid.Split('^')[1];
                CRMCredential credentials = new CRMCredential();
                credentials.Username = objAdmin.UserName;
                credentials.Password = objAdmin.Password;
                credentials.Uri = objAdmin.URL;
                credentials.Contactid = Convert.ToString(Session["ContactId"]);

                List<PostData> postdata = new List<PostData>();
                    postdata.Add(new PostData()
                    {
                        Key = "annotationid",
                        Value = annotationid,
                    });

                // Only filename and documentbody are requested; the name used in the download
                // header comes from the anchor, not from this reply.
                String requestFields = "filename,documentbody;string,string";

                RequestData requestdata = new RequestData();
                requestdata.RoleCode = Convert.ToString(Session["RoleCode"]);
                requestdata.ModuleCode = "annotation";
                requestdata.DataRequest = "data";
                requestdata.DisplayType = "detail";
                requestdata.Credential = credentials;
                requestdata.Fields = requestFields;
                requestdata.PostData = postdata;

                var serializer = new JavaScriptSerializer();
                string serializedJson = serializer.Serialize(requestdata);

                string responseData = getServiceData("savedata", serializedJson);

                testError.InnerHtml = testError.InnerHtml + "post data";

                if (responseData != string.Empty)
                {
                    RequestData resRecord = JsonConvert.DeserializeObject<RequestData>(responseData);
                    List<LookUpWrapper> EditFields = JsonConvert.DeserializeObject<List<LookUpWrapper>>(resRecord.ResponseData);
                    if (resRecord.issuccess)
                    {
                        testError.InnerHtml = testError.InnerHtml + "success response";

                        // The documentbody of the first returned entry is decoded from Base64 back
                        // to the original bytes.
                        byte[] bytes = Convert.FromBase64String(EditFields[0].Attributes.Where(t => t.Key.Equals("documentbody")).Select(t => t.Value).FirstOrDefault());

                        // The buffered page output is cleared and replaced by the file. No
                        // caching, a generic binary type and an attachment disposition make the
                        // browser save it under the note's file name, and Response.End stops the
                        // rest of the page from rendering.
                        Response.Clear();
                        Response.Buffer = true;
                        Response.Charset = "";
                        Response.Cache.SetCacheability(HttpCacheability.NoCache);
                        Response.ContentType = "application/octet-stream";
                        Response.AppendHeader("Content-Disposition", "attachment; filename=\"" + filename + "\"");
                        Response.BinaryWrite(bytes);
                        Response.Flush();
                        Response.End();
                    }
                }
            }
            catch(System.Threading.ThreadAbortException)
            {
                // Response.End ends the request by throwing ThreadAbortException; rethrowing it
                // here keeps the general handler below from reporting a finished download as an
                // error.
                throw;
            }
            catch(Exception exc)
            {
                Exceptions.ProcessModuleLoadException(this, exc);
            }
        }
        #endregion

        #region Delete

        /// <summary>
        /// Deletes one record of the given module through a "delete" request and, on success,
        /// reloads page 1 of that module's list, newest first.
        /// </summary>
        private void deleteRecord(string moduleCode, string deleteID)
        {
            try
            {
                stopLoading();
                string moduleDisplayName = getModuleDisplayName();
                // When the posted form field confirm_value is "No", nothing is sent; the finally
                // block still runs stopLoading.
                if (Request.Form["confirm_value"] == "No")
                {
                    return;
                }

                // create credentials
                CRMCredential credentials = new CRMCredential();
                credentials.Username = objAdmin.UserName;
                credentials.Password = objAdmin.Password;
                credentials.Uri = objAdmin.URL;
                credentials.Contactid = Convert.ToString(Session["ContactId"]);
                // create postdata
                List<PostData> postdata = new List<PostData>();
                postdata.Add(new PostData()
                {
                    Key = "DeleteID",
                    Value = deleteID
                });

                RequestData requestdata = new RequestData();
                requestdata.ModuleCode = moduleCode;
                requestdata.ModuleDisplayName = moduleDisplayName;
                requestdata.DataRequest = "data";
                requestdata.DisplayType = "delete";
                requestdata.PostData = postdata;
                requestdata.Credential = credentials;

                var serializer = new JavaScriptSerializer();
                string serializedJson = serializer.Serialize(requestdata);

                string responseData = getServiceData("savedata", serializedJson);

                // As with the other savedata calls, an empty reply is shown as a failed CRM
                // sign-in instead of a delete error.
                if (responseData != string.Empty)
                {
                    RequestData resRecord = JsonConvert.DeserializeObject<RequestData>(responseData);

                    if (resRecord.issuccess)
                    {
                        // The service message is kept in ViewState["NewRecordAdded"] before the
                        // list is reloaded.
                        ViewState["NewRecordAdded"] = resRecord.CallDetail.message;
                        if (isStandAlone)
                        {
                            Session["isAddSubModule"] = false;
                            fillUpRepeater();
                        }
                        getListofRecords(moduleCode, "", "createdon", "desc", 1, false);
                    }
                    else
                    {
                        this.id_span_view_message.Attributes["Class"] = "error";
                        this.id_span_view_message.Style.Add("display", "inline-block");
                        this.id_span_view_message.InnerHtml = resRecord.CallDetail.message;

                        // The message is stored as ViewState["SecurityError"] and the list
                        // reloaded only when it is not null; a null message leaves the error span
                        // empty.
                        if (resRecord.CallDetail.message != null)
                        {
                            ViewState["SecurityError"] = resRecord.CallDetail.message;
                            getListofRecords(moduleCode, "", "createdon", "desc", 1, false);
                        }
                    }


                }
                else
                {
                    div_CRMAuthenticationFailed.Style.Add("display", "block");
                    fullwidth_wrapper.Style.Add("display", "none");

                }


                return;
            }
            catch (Exception ex)
            {
                Exceptions.ProcessModuleLoadException(this, ex);
                return;
            }
            finally
            {
                // finally runs on every way out, including the early return and the catch.
                stopLoading();
            }
        }

        #endregion

        #region StartLoading and StopLoading

        /// <summary>
        /// Opens the current record for editing. It clears mainPlaceHolder and checks permission,
        /// then sets the same two ViewState flags btnCancelNote_Click clears, builds the add/edit
        /// page and loads the record for the module in Session["modulename"].
        /// </summary>
        protected void linkEdit_Record_View_ServerClick(object sender, EventArgs e)
        {
            txtPostBackValue.Text = "0";
            mainPlaceHolder.Controls.Clear();

            // If checkpermission returns false, the handler stops after clearing the form area,
            // before any loading script is registered.
            if (!checkpermission())
                return;
            ViewState["Layout"] = "AddEditLayout";
            ViewState["isEditCall"] = true;
            startLoading();
            if (isStandAlone)
            {
                fillUpRepeater();
            }

            loadAddPage(Convert.ToString(Session["modulename"]), false);
            getRecord(Convert.ToString(Session["modulename"]), false);
            Page.Title = "Edit Record";
            stopLoading();
        }

        /// <summary>
        /// Registers a startup script that calls App.blockUI on the .scp-entry-header element; its
        /// key "start" differs from stopLoading's "stop", so both can be registered in one request
        /// and are emitted in the order registered.
        /// </summary>
        private void startLoading()
        {
            string js = "<script type='text/javascript'>var el = jQuery('.scp-entry-header');App.blockUI(el);</script>";
            ScriptManager.RegisterStartupScript(this.Page, Page.GetType(), "start", js, false);
        }

        /// <summary>
        /// ScriptManager keeps one startup script per type and key, so calling stopLoading twice in
        /// one request, as deleteRecord does, emits the unblock script once.
        /// </summary>
        private void stopLoading()
        {
            string js = "<script type='text/javascript'>var el = jQuery('.scp-entry-header');App.unblockUI(el);</script>";
            ScriptManager.RegisterStartupScript(this.Page, this.Page.GetType(), "stop", js, false);
        }

        #endregion

        #region Button Actions

        /// <summary>
        /// Deletes the record that is currently open, taking the module from Session["modulename"]
        /// and the id from ViewState["editRecordID"].
        /// </summary>
        protected void linkDelete_Record_View_ServerClick(object sender, EventArgs e)
        {
            txtPostBackValue.Text = "0";
            string moduleCode = Convert.ToString(Session["modulename"]);
            string deleteID = Convert.ToString(ViewState["editRecordID"]);
            deleteRecord(moduleCode, deleteID);
        }

        /// <summary>
        /// Shows the contact profile by loading the "contact" layout before fetching its record.
        /// </summary>
        protected void linkProfile_ServerClick(object sender, EventArgs e)
        {
            txtPostBackValue.Text = "0";
            loadProfileLayout("contact");
            getProfileRecord("contact", false);
        }

        /// <summary>
        /// Hides the add/edit form, removes its dynamic controls, and empties and hides its message
        /// span.
        /// </summary>
        private void hideAddEditContent()
        {
            divAddEditForm.Style.Add("display", "none");
            mainPlaceHolder.Controls.Clear();
            id_span_addedit_message.Style.Add("display", "none");
            id_span_addedit_message.InnerHtml = "";
        }

        private void showAddEditContent()
        {
            divAddEditForm.Style.Add("display", "block");
        }

        /// <summary>
        /// Hides the dashboard and clears both of its placeholders.
        /// </summary>
        private void hideDashboardContent()
        {
            divDashboard.Style.Add("display", "none");
            dbTopModulesPlaceholder.Controls.Clear();
            dbRecentActivityPlaceholder.Controls.Clear();
        }
        #endregion
    }
}
