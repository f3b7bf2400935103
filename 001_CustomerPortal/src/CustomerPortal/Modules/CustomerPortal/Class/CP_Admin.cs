/*
 * Declares the plain data types the portal passes around: portal settings, role login data, one
 * request envelope with the smaller records nested in it, and shapes for lookups, edit values,
 * panels and grid rendering. None of the types has logic. Every constructor is empty, so each
 * reference-typed property, including every list, starts as null and must be assigned before it is
 * read or added to. RequestData is the hub: it nests PostData, Paging, sorting, searching,
 * LayoutData, AttachmetData and PartyListData records beside a CallDetails status. Counts and
 * sizes such as RecordsPerPage, TotalRecord and MaxFileSize are kept as strings and need parsing
 * by whoever uses them.
 */
using System;
using System.Collections.Generic;

namespace CustomerPortal.Modules.CustomerPortal.Class
{
    /// <summary>
    /// Holds portal-wide settings in one object; the logo and the user avatar are each kept twice,
    /// as a string and as raw bytes, and the appointment, phone call, task and theme colors are all
    /// strings.
    /// </summary>
    public class CP_Admin
    {
        public int CP_AdminID { get; set; }
        public string PortalName { get; set; }
        public string URL { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string ServiceURL { get; set; }
        /// <summary>
        /// Kept as text, so a value such as "10" must be parsed to an int before it can size a
        /// page; a non-numeric value fails that parse.
        /// </summary>
        public string RecordsPerPage { get; set; }
        public string PortalLogo { get; set; }
        public byte[] PortalLogoData { get; set; }
        public string PortalUserAvatar { get; set; }
        public byte[] PortalUserAvatarData { get; set; }
        public string RecentActivities { get; set; }
        public string TopModules { get; set; }
        public string AppointmentColor { get; set; }
        public string PhoneCallColor { get; set; }
        public string TaskColor { get; set; }
        public bool IsThemeColorEnable { get; set; }
        public bool IsCalendarEnable { get; set; }
        public string ThemeColor { get; set; }
        public string PortalTemplate { get; set; }
        public bool IsSuccess { get; set; }
        public CP_Admin()
        {

        }
    }
    /// <summary>
    /// Pairs a role code with LoginJSON, which this type keeps as one unparsed string.
    /// </summary>
    public class CP_Role
    {
        public int CP_RoleID { get; set; }
        public string RoleCode { get; set; }
        public string LoginJSON { get; set; }
        public CP_Role()
        {

        }
    }
    /// <summary>
    /// Bundles, for one role and module, the field values to post, paging, sort and search
    /// settings, layout rows, attachments and party-list entries, alongside string slots for
    /// response payloads, option lists and a CallDetails status.
    /// </summary>
    public class RequestData
    {
        public string RoleCode { get; set; }
        public string ModuleCode { get; set; }
        public string ModuleDisplayName { get; set; }
        public string DataRequest { get; set; }
        public string DisplayType { get; set; }
        public List<PostData> PostData { get; set; }
        public bool issuccess { get; set; }
        public CallDetails CallDetail { get; set; }
        public CRMCredential Credential { get; set; }
        public string ResponseData { get; set; }
        /// <summary>
        /// Paging_limit, order_type, search and othersearch are separate objects, each null on a
        /// new instance, so reading Paging_limit.Pagesize before assigning Paging_limit throws
        /// NullReferenceException.
        /// </summary>
        public Paging Paging_limit { get; set; }
        public sorting order_type { get; set; }
        public searching search { get; set; }
        public string Fields {  get; set; }
        public string ResponseDataOfOptions { get; set; }
        /// <summary>
        /// A string like RecordsPerPage, so "25" must be parsed before it is compared or used in
        /// arithmetic.
        /// </summary>
        public string TotalRecord { get; set; }
        public List<LayoutData> ListOfLayoutData {  get; set; }
        public bool HaveMasterDetail { get; set; }
        public string ReferenceEntity { get; set; }
        public string ReferenceId { get; set; }
        public ReferenceEntityPostData ReferenceEntityPostData { get; set; }
        public string ReferenceEntityFields { get; set; }
        public string ResponseDataOfReferenceOptions { get; set; }
        public string Currency { get; set; }
        /// <summary>
        /// Same shape as search but with its own property names, so a request can carry two
        /// independent key/field search pairs.
        /// </summary>
        public othersearching othersearch { get; set; }
        public List<AttachmetData> AttachmetData { get; set; }
        public string AllowModfyFields { get; set; }
        public string TimeZone {  get; set; }
        public string DateFormat { get; set; }
        public List<PartyListData> PartyListData { get; set; }
        public string TimeFormat { get; set; }
        public string PrimaryName { get; set; }
        public string DateSeprator { get; set; }
        public RequestData()
        {

        }
    }
    /// <summary>
    /// Describes one field: its key, its value as text, a data type name, an entity name and two
    /// int codes, state and status, which default to 0; options attaches a SideMenu list to the
    /// same record.
    /// </summary>
    public class PostData
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string Datatype { get; set; }
        public string DisplayName { get; set; }
        public string Entityname { get; set; }
        public int state { get; set; }
        public int status { get; set; }
        public bool isModuleActive { get; set; }
        public List<SideMenu> options { get; set; }
        public PostData()
        {
            
        }
    }
    /// <summary>
    /// Maps each option label of one field to an int code; Dictionary.Add throws ArgumentException
    /// on a duplicate label, while assigning through the indexer overwrites the earlier code.
    /// </summary>
    public class DropOptions
    {
        public string fieldName { get; set; }
        public Dictionary<string ,int> fieldOptions { get; set; }
        public DropOptions()
        {

        }
    }
    /// <summary>
    /// Holds one menu entry's add and view texts, a class string for each, and separate active
    /// flags for add and view, both false until set.
    /// </summary>
    public class SideMenu
    {
        public string Key { get; set; }
        public string Add { get; set; }
        public string PluralName { get; set; }
        public string View { get; set; }
        public string AddClass { get; set; }
        public string ViewClass { get; set; }
        public bool isAddActive { get; set; }
        public bool isViewActive { get; set; }
        public SideMenu()
        {

        }
    }
    /// <summary>
    /// A string code and message pair, shared by RequestData and FilePermission to carry a call's
    /// status.
    /// </summary>
    public class CallDetails
    {
        public string code { get; set; }
        public string message { get; set; }
        public CallDetails()
        {

        }
    }
    /// <summary>
    /// Both numbers default to 0 on a new instance; nothing here checks that they are positive.
    /// </summary>
    public class Paging
    {
        public int Pagesize { get; set; }
        public int Pagenumber { get; set; }
        public Paging()
        {
            
        }
    }
    public class sorting
    {
        public string Orderby { get; set; }
        public string Orderfield { get; set; }
        public sorting()
        {

        }
    }
    public class searching
    {
        public string search_key { get; set; }
        public string search_field {  get; set; }
        public searching()
        {
            
        }
    }
    /// <summary>
    /// Mirrors searching with distinct property names so both can sit on RequestData without
    /// clashing.
    /// </summary>
    public class othersearching
    {
        public string othersearch_key { get; set; }
        public string othersearch_field { get; set; }
        public othersearching()
        {
            
        }
    }
    /// <summary>
    /// Repeats several RequestData fields (role, module, display type, fields, primary name,
    /// reference entity and id) and adds Ref-prefixed layout, field and option strings; its
    /// AllowModifyFields is spelled differently from RequestData.AllowModfyFields, so a name-based
    /// copy between the two does not pair them.
    /// </summary>
    public class LayoutData
    {
        public string RoleCode { get; set; }
        public string ModuleCode { get; set; }
        public string DisplayType { get; set; }
        public string Layout { get; set; }
        public string Fields { get; set; }
        public string AllowModifyFields { get; set; }
        public string OptionsList { get; set; }
        public string PrimaryName { get; set; }
        public bool HaveMasterDetail { get; set; }
        public string ReferenceEntity { get; set; }
        public string ReferenceId { get; set; }
        public string RefLayout { get; set; }
        public string RefFields { get; set; }
        public string RefOptionsList { get; set; }
        /// <summary>
        /// A string, not a DateTime, so comparing two values compares text rather than time.
        /// </summary>
        public string ModifiedDate { get; set; }
        public LayoutData()
        {

        }
    }
    /// <summary>
    /// Links one record's field to one party through four strings: field key, record id, party id
    /// and party name.
    /// </summary>
    public class PartyListData
    {
        public string FieldKey { get; set; }
        public string RecordId {  get; set; }
        public string PartyId { get; set; }
        public string PartyName { get; set; }
        public PartyListData()
        {

        }
    }
    /// <summary>
    /// Holds one attachment's subject, file name and owning object id as strings, with the file
    /// content itself as raw bytes in DocumentBody.
    /// </summary>
    public class AttachmetData
    {
        public string Subject { get; set; }
        public string Filename { get; set; }
        public byte[] DocumentBody { get; set; }
        public string ObjectId { get; set; }
        public AttachmetData()
        {

        }
    }
    /// <summary>
    /// MaxFileSize is text and BlockedFileType is a single string, so checking a file against them
    /// needs parsing and splitting by the caller.
    /// </summary>
    public class FilePermission
    {
        public string MaxFileSize { get; set; }
        public string BlockedFileType { get; set; }
        public CallDetails CallDetail { get; set; }
        public FilePermission()
        {

        }
    }
    /// <summary>
    /// Same fields as PostData except DisplayName, isModuleActive and options.
    /// </summary>
    public class ReferenceEntityPostData
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string Datatype { get; set; }
        public string Entityname { get; set; }
        public int state { get; set; }
        public int status { get; set; }
        public ReferenceEntityPostData()
        {

        }
    }
    /// <summary>
    /// Keys panels by string with the default comparer, so "Main" and "main" are two different
    /// panels.
    /// </summary>
    public class PanelWrapper
    {
        public Dictionary<string, PanelList> panels { get; set; }
        public PanelWrapper()
        {

        }
    }
    public class PanelList
    {
        public string lable_value { get; set; }
        /// <summary>
        /// Outer list is rows and each inner list holds that row's fields, so rows[1][0] is the
        /// first field of the second row.
        /// </summary>
        public List<List<PanelField>> rows { get; set; }
        public PanelList()
        {

        }
    }
    public class Attributes
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public Attributes()
        {

        }
    }
    /// <summary>
    /// FormattedValues is a list of Attributes, so it can hold a key more than once and finding a
    /// key means scanning the list.
    /// </summary>
    public class LookUpWrapper
    {
        public string LogicalName { get; set; }
        public string Name { get; set; }
        public string Id { get; set; }
        public List<Attributes> Attributes { get; set; }
        public List<Attributes> FormattedValues { get; set; }
        public LookUpWrapper()
        {

        }
    }
    /// <summary>
    /// Written without type arguments, KeyValuePair resolves to this class; the generic
    /// KeyValuePair&lt;TKey,TValue&gt; from System.Collections.Generic stays distinct because of
    /// its two type parameters.
    /// </summary>
    public class KeyValuePair
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public KeyValuePair()
        {

        }
    }
    /// <summary>
    /// Attributes carries EditFieldValue items whose Value is object, so any value type fits, while
    /// FormattedValues keeps plain string pairs; EntityState is also object.
    /// </summary>
    public class EditValueFields
    {
        public string LogicalName { get; set; }
        public string Id { get; set; }
        public List<EditFieldValue> Attributes { get; set; }
        public List<Attributes> FormattedValues { get; set; }
        public object EntityState { get; set; }
        public EditValueFields()
        {

        }
    }
    /// <summary>
    /// Value and ExtensionData.Value are both object, so a party-list value can be read at two
    /// levels.
    /// </summary>
    public class PartyListValue
    {
        public object Value { get; set; }
        public ExtensionData ExtensionData { get; set; }
        public PartyListValue()
        {

        }
    }
    public class ExtensionData
    {
        public object Value { get; set; }
        public ExtensionData()
        {

        }
    }
    public class EditFieldValue
    {
        public string Key { get; set; }
        public object Value { get; set; }
        public EditFieldValue()
        {

        }
    }
    /// <summary>
    /// Five strings per grid column: class, sort class, title, name and custom sort data.
    /// </summary>
    public class TableHeaderDetails
    {
        public string GridHeaderClass { get; set; }
        public string GridHeaderSortClass { get; set; }
        public string GridHeaderTitle { get; set; }
        public string GridHeaderName { get; set; }
        public string GridSortCustomData { get; set; }
        public TableHeaderDetails()
        {

        }
    }
    public class TableDataDetails
    {
        public string FieldValue { get; set; }
        public TableDataDetails()
        {

        }
    }
    /// <summary>
    /// One row's record id plus custom data, style and link class strings for each of edit, view
    /// and delete.
    /// </summary>
    public class TableActionDetails
    {
        public string RecordID { get; set; }
        public string EditCustomData { get; set; }
        public string EditRecordStyle { get; set; }
        public string EditRecordLinkClass { get; set; }
        public string ViewCustomData { get; set; }
        public string ViewRecordStyle { get; set; }
        public string ViewRecordLinkClass { get; set; }
        public string DeleteCustomData { get; set; }
        public string DeleteRecordLinkClass { get; set; }
        public string DeleteRecordStyle { get; set; }
        public TableActionDetails()
        {

        }
    }
    public class TableNoteDetails
    {
        public string NoteAnnotationID { get; set; }
        public string NoteLiClass { get; set; }
        public string NoteName { get; set; }
        public string NoteDescription { get; set; }
        public string NoteDescriptionClass { get; set; }
        /// <summary>
        /// A string, not a bool, so its meaning depends on the text the caller puts in it.
        /// </summary>
        public string NoteViewMoreVisible { get; set; }
        public string NoteDescriptionLong { get; set; }
        public string NoteDescriptionLongClass { get; set; }
        public string NoteDownloadStyle { get; set; }
        public string NoteViewLessClass { get; set; }
        public string NoteViewMoreClass { get; set; }
        public TableNoteDetails()
        {

        }
    }
    /// <summary>
    /// Names a module and lists its permissions as strings; the list is null until assigned.
    /// </summary>
    public class ModuleRights
    {
        public string ModuleName { get; set; }
        public List<string> PermissionList { get; set; }
        public ModuleRights()
        {
            
        }
    }
}
