/*
 * Declares plain data types that hold values in auto-properties and have no logic of their own.
 * RequestData is the central container: it nests PostData lists, Paging, sorting, searching,
 * othersearching, CRMCredential, CallDetails, LayoutData, AttachmetData and PartyListData lists,
 * and a single ReferenceEntityPostData. It keeps most payloads, counts and settings as raw strings
 * that callers must parse. PanelWrapper nests PanelList, which nests rows of PanelField, to
 * describe panels of labelled fields. The other types describe lookup and edited records, grid
 * headers, actions and notes, calendar entries and articles, and three enums list field data types
 * and validation kinds.
 */
using System;
using System.Collections.Generic;

namespace CustomerPortalAdmin.Modules.CustomerPortalAdmin.Class
{
    /// <summary>
    /// Holds one portal's settings. The logo and the avatar each appear twice, once as a string and
    /// once as raw bytes. RecordsPerPage is a string, so any paging code has to parse it. IsSuccess
    /// is a flag kept in the same object as the settings.
    /// </summary>
    public class CP_Admin
    {
        public Int32 CP_AdminID { get; set; }
        public String PortalName { get; set; }
        public String URL { get; set; }
        public String UserName { get; set; }
        public String Password { get; set; }
        public String ServiceURL { get; set; }
        public String RecordsPerPage { get; set; }
        public String PortalLogo { get; set; }
        public byte[] PortalLogoData { get; set; }
        public String PortalUserAvatar { get; set; }
        public byte[] PortalUserAvatarData { get; set; }
        public String RecentActivities { get; set; }
        public String TopModules { get; set; }
        public string AppointmentColor { get; set; }
        public string PhoneCallColor { get; set; }
        public string TaskColor { get; set; }
        /// <summary>
        /// Both flags default to false, so a new instance has them off until a caller sets them.
        /// </summary>
        public bool isThemeColorEnable { get; set; }
        public bool isCalendarEnable { get; set; }
        public String ThemeColor { get; set; }
        public String PortalTemplate { get; set; }
        public Boolean IsSuccess { get; set; }
    }
    /// <summary>
    /// Pairs a role code with login data kept as one text string; no parsed form of that data is
    /// held here.
    /// </summary>
    public class CP_Role
    {
        public Int32 CP_RoleID { get; set; }
        public String RoleCode { get; set; }
        public String LoginJSON { get; set; }
    }

    /// <summary>
    /// Gathers in one object the role, module, field values, paging, sorting, search and credential
    /// for a data call, together with string fields for response payloads. TotalRecord is a string,
    /// so a record count has to be parsed before use.
    /// </summary>
    public class RequestData
    {
        public string RoleCode { get; set; }
        public string ModuleCode { get; set; }
        public string DataRequest { get; set; }
        public string DisplayType { get; set; }
        /// <summary>
        /// PostData and the other list properties start as null, not as empty lists, so code must
        /// create them before adding items.
        /// </summary>
        public List<PostData> PostData { get; set; }
        public bool issuccess { get; set; }
        public CallDetails CallDetail { get; set; }
        public CRMCredential Credential { get; set; }
        public string ResponseData { get; set; }
        public Paging Paging_limit { get; set; }
        /// <summary>
        /// order_type, search and othersearch use the lowercase-named types below, and each is null
        /// until assigned.
        /// </summary>
        public sorting order_type { get; set; }
        public searching search { get; set; }
        public string Fields { get; set; }
        public string ResponseDataOfOptions { get; set; }
        public string TotalRecord { get; set; }
        public List<LayoutData> ListOfLayoutData { get; set; }
        public bool HaveMasterDetail { get; set; }
        public string ReferenceEntity { get; set; }
        public string ReferenceId { get; set; }
        /// <summary>
        /// Only one ReferenceEntityPostData is held, unlike the PostData list, so a call carries at
        /// most one such entry.
        /// </summary>
        public ReferenceEntityPostData ReferenceEntityPostData { get; set; }
        public string ReferenceEntityFields { get; set; }
        public string ResponseDataOfReferenceOptions { get; set; }
        public string Currency { get; set; }
        public othersearching othersearch { get; set; }
        public List<AttachmetData> AttachmetData { get; set; }
        public string AllowModfyFields { get; set; }
        public string TimeZone { get; set; }
        public string DateFormat { get; set; }
        public List<PartyListData> PartyListData { get; set; }
        public string TimeFormat { get; set; }
        public string PrimaryName { get; set; }
        public string DateSeprator { get; set; }
    }

    /// <summary>
    /// Sku, Version and Framework are public fields, not properties, and have fixed initial values,
    /// so every new instance carries them unless a caller overwrites them. Username, Password, Uri
    /// and Contactid start as null.
    /// </summary>
    public class CRMCredential
    {

        public String Username { get; set; }

        public String Password { get; set; }

        public String Uri { get; set; }
        public String Contactid { get; set; }

        public String Sku = "DynamicCRM-customer-portal-Dotnetnuke";

        public String Version = "1.2.1";

        public String Framework = "Dotnetnuke";
    }

    /// <summary>
    /// One field entry: key, value, data type and display name as strings, state and status as ints
    /// that default to 0, and options as a list of SideMenu items.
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
        public List<SideMenu> options { get; set; }
    }
    /// <summary>
    /// Maps each option's string key to an integer for one field. Dictionary.Add throws on a
    /// duplicate key and the indexer overwrites it, so two options with the same key cannot both be
    /// stored.
    /// </summary>
    public class DropOptions
    {
        public string fieldName { get; set; }
        public Dictionary<string, int> fieldOptions { get; set; }
    }
    /// <summary>
    /// Holds a key with Add and View strings, each paired with its own class string.
    /// </summary>
    public class SideMenu
    {
        public string Key { get; set; }
        public string Add { get; set; }
        public string View { get; set; }
        public string AddClass { get; set; }
        public string ViewClass { get; set; }
    }
    /// <summary>
    /// Code and message are both strings; RequestData and FilePermission both reuse this type.
    /// </summary>
    public class CallDetails
    {
        public string code { get; set; }
        public string message { get; set; }
    }
    /// <summary>
    /// Both values are ints that default to 0, and nothing here checks their range, so zero or
    /// negative values pass through to whatever reads them.
    /// </summary>
    public class Paging
    {
        public int Pagesize { get; set; }
        public int Pagenumber { get; set; }
    }
    /// <summary>
    /// sorting, searching and othersearching share one shape, a pair of strings, but they are
    /// separate types, so a value of one cannot be assigned to another without copying.
    /// </summary>
    public class sorting
    {
        public string Orderby { get; set; }
        public string Orderfield { get; set; }
    }
    public class searching
    {
        public string search_key { get; set; }
        public string search_field { get; set; }
    }
    public class othersearching
    {
        public string othersearch_key { get; set; }
        public string othersearch_field { get; set; }
    }
    /// <summary>
    /// Stores one layout per role, module and display type. The Ref* properties hold the reference
    /// entity's layout, fields and options as strings. ModifiedDate is a string, so comparing dates
    /// means parsing it first.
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
        public string ModifiedDate { get; set; }
    }
    /// <summary>
    /// Links one field key and record id to a single party id and name, so several parties on one
    /// field need several entries.
    /// </summary>
    public class PartyListData
    {
        public string FieldKey { get; set; }
        public string RecordId { get; set; }
        public string PartyId { get; set; }
        public string PartyName { get; set; }
    }
    /// <summary>
    /// Carries one attachment, with its content as raw bytes in DocumentBody.
    /// </summary>
    public class AttachmetData
    {
        public string Subject { get; set; }
        public string Filename { get; set; }
        public byte[] DocumentBody { get; set; }
        public string ObjectId { get; set; }
    }

    /// <summary>
    /// MaxFileSize and BlockedFileType are strings, so the size limit and the type list must be
    /// parsed before they can be checked.
    /// </summary>
    public class FilePermission
    {
        public string MaxFileSize { get; set; }
        public string BlockedFileType { get; set; }
        public CallDetails CallDetail { get; set; }
    }

    /// <summary>
    /// Has the same field shape as PostData, without DisplayName and options.
    /// </summary>
    public class ReferenceEntityPostData
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string Datatype { get; set; }
        public string Entityname { get; set; }
        public int state { get; set; }
        public int status { get; set; }
    }
    /// <summary>
    /// Maps a string key to a PanelList. Each PanelList holds its rows as a list of lists, so
    /// rows[0][1] is the second field in the first row.
    /// </summary>
    public class PanelWrapper
    {
        public Dictionary<string, PanelList> panels { get; set; }
    }
    public class PanelList
    {
        public string lable_value { get; set; }
        public List<List<PanelField>> rows { get; set; }
    }
    /// <summary>
    /// Describes one field. required and the three CanBeSecuredFor flags default to false. minval
    /// and maxval are strings, so numeric limits must be parsed.
    /// </summary>
    public class PanelField
    {
        public string name { get; set; }
        public string label_value { get; set; }
        public string label { get; set; }
        public string type { get; set; }
        public bool required { get; set; }
        public bool CanBeSecuredForCreate { get; set; }
        public bool CanBeSecuredForRead { get; set; }
        public bool CanBeSecuredForUpdate { get; set; }
        public string minval { get; set; }
        public string maxval { get; set; }
        public string lookup_entity { get; set; }
        public string datetimeformat { get; set; }
    }
    public class Attributes
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Describes a looked-up record by logical name, name and id, with its attributes and formatted
    /// values as lists of key/value strings.
    /// </summary>
    public class LookUpWrapper
    {
        public string LogicalName { get; set; }
        public string Name { get; set; }
        public string Id { get; set; }
        public List<Attributes> Attributes { get; set; }
        public List<Attributes> FormattedValues { get; set; }
    }

    /// <summary>
    /// Shares its simple name with the generic KeyValuePair&lt;TKey, TValue&gt;. Because the two
    /// differ in type-parameter count, KeyValuePair written without type arguments means this
    /// class.
    /// </summary>
    public class KeyValuePair
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Unlike LookUpWrapper, Attributes holds EditFieldValue entries whose Value is object, so
    /// callers must check the runtime type. EntityState is also untyped.
    /// </summary>
    public class EditValueFields
    {
        public string LogicalName { get; set; }
        public string Id { get; set; }
        public List<EditFieldValue> Attributes { get; set; }
        public List<Attributes> FormattedValues { get; set; }
        public Object EntityState { get; set; }
    }

    /// <summary>
    /// Wraps an untyped Value together with an ExtensionData that holds a second untyped value.
    /// </summary>
    public class PartyListValue
    {
        public object Value { get; set; }
        public ExtensionData ExtensionData { get; set; }
    }

    public class ExtensionData
    {
        public object Value { get; set; }
    }

    public class EditFieldValue
    {
        public string Key { get; set; }
        public object Value { get; set; }
    }

    /// <summary>
    /// Holds strings for one grid column header: the header and sort class strings, title, name and
    /// sort data.
    /// </summary>
    public class TableHeaderDetails
    {
        public string GridHeaderClass { get; set; }
        public string GridHeaderSortClass { get; set; }
        public string GridHeaderTitle { get; set; }
        public string GridHeaderName { get; set; }
        public string GridSortCustomData { get; set; }
    }

    public class TableDataDetails
    {
        public string FieldValue { get; set; }
    }

    /// <summary>
    /// Holds per-row action strings: the record id plus custom data, link class and style for edit
    /// and delete, and custom data and link class for view, which has no style.
    /// </summary>
    public class TableActionDetails
    {
        public string RecordID { get; set; }
        public string EditCustomData { get; set; }
        public string EditRecordStyle { get; set; }
        public string EditRecordLinkClass { get; set; }
        public string ViewCustomData { get; set; }
        public string ViewRecordLinkClass { get; set; }
        public string DeleteCustomData { get; set; }
        public string DeleteRecordLinkClass { get; set; }
        public string DeleteRecordStyle { get; set; }
    }

    /// <summary>
    /// Holds one note entry: annotation id, list item class, name, description and download style.
    /// </summary>
    public class TableNoteDetails
    {
        public string NoteAnnotationID { get;set;}
        public string NoteLiClass { get; set; }
        public string NoteName { get; set; }
        public string NoteDescription { get; set; }
        public string NoteDownloadStyle { get; set; }
    }

    /// <summary>
    /// Holds one calendar entry with lowercase property names. start and end are strings, so their
    /// date format is set by whoever fills them. allDay defaults to false.
    /// </summary>
    public class Calendar_Class
    {
        public string id { get; set; }
        public string title { get; set; }
        public string start { get; set; }
        public bool allDay { get; set; }
        public string end { get; set; }
        public string backgroundColor { get; set; }
        public string url { get; set; }
    }

    /// <summary>
    /// All article values, including the created date, are strings.
    /// </summary>
    public class KBArticle
    {
        public string ArticleId { get; set; }
        public string ArticleTitle { get; set; }
        public string ArticleCategory { get; set; }
        public string ArticleCreatedDate { get; set; }
        public string ArticleContent { get; set; }
    }

    /// <summary>
    /// Has nineteen members with implicit values 0 to 18 in declared order; for example, Picklist
    /// is 15.
    /// </summary>
    public enum FieldDataTypes
    {
        BigInt,
        Boolean,
        CalendarRules,
        Customer,
        DateTime,
        Decimal,
        Double,
        EntityName,
        Integer,
        Lookup,
        ManagedProperty,
        Memo, // Substitute For Multiline
        Money,
        Owner,
        PartyList,
        Picklist,
        State,
        Status,
        String
    }

    /// <summary>
    /// Has the same 19 names in uppercase and in the same order, so each member has the same
    /// numeric value as its FieldDataTypes counterpart. For example,
    /// (FieldDataTypesLower)FieldDataTypes.Picklist gives PICKLIST.
    /// </summary>
    public enum FieldDataTypesLower
    {
        BIGINT,
        BOOLEAN,
        CALENDARRULES,
        CUSTOMER,
        DATETIME,
        DECIMAL,
        DOUBLE,
        ENTITYNAME,
        INTEGER,
        LOOKUP,
        MANAGEDPROPERTY,
        MEMO, // Substitute For Multiline
        MONEY,
        OWNER,
        PARTYLIST,
        PICKLIST,
        STATE,
        STATUS,
        STRING
    }

    /// <summary>
    /// Has eight members with values 0 to 7, covering only string, big integer, date-time, decimal,
    /// double, integer, memo and money. Types such as Lookup have no validation kind here.
    /// </summary>
    public enum ValidationType
    {
        valString,
        valBigInt,
        valDateTime,
        valDecimal,
        valDouble,
        valInteger,
        valMemo,
        valMoney
    }

}
