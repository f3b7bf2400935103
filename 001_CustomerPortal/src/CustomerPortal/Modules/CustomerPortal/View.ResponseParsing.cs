/*
 * Turns a JSON service response into listDicAllRecords, a list with one field-name-to-value
 * dictionary per returned record. The fieldList argument pairs names with declared data types by
 * position. Each attribute is formatted according to its declared type, and attributes with no
 * declared type are copied as they are. The record id is added under "recordID". Any declared
 * field that the response did not supply ends up null. Any exception is handed to the module's
 * load-exception handler, which leaves the list holding only the records built before the failure.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Services.Description;
using CustomerPortal.Modules.CustomerPortal;
using System.Runtime.Serialization.Json;
using System.Xml.Serialization;
using CustomerPortal.Modules.CustomerPortal.Class;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Users.Membership;
using DotNetNuke.Framework.JavaScriptLibraries;
using DotNetNuke.Security.Membership;
using DotNetNuke.UI.UserControls;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using DotNetNuke.Entities.Portals;
using DotNetNuke.UI.Skins;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Exceptions;

#endregion

namespace CustomerPortal.Modules.CustomerPortal
{
    public partial class View : CustomerPortalModuleBase, IActionable
    {
        private void SetDictionaryData(string fieldList, string responseData, bool isListCall)
        {
            try
            {
                // The list is replaced on every call, so results from a previous call are
                // discarded rather than appended to.
                listDicAllRecords = new List<Dictionary<string, object>>();

                // fieldList is expected as "names;types", for example
                // "title,createdon;string,datetime", which gives names [title, createdon] and
                // types [string, datetime]. Without a semicolon, or with fewer types than names,
                // indexing throws and the catch below handles it.
                var fieldListArr = fieldList.Split(';');
                var fieldNames = fieldListArr[0].Split(',');
                var fieldDataTypes = fieldListArr[1].Split(',');

                // The payload is wrapped twice: the outer RequestData carries ResponseData, which
                // is itself a JSON string holding the record array.
                var requestData = JsonConvert.DeserializeObject<RequestData>(responseData);
                var records = JsonConvert.DeserializeObject<List<EditValueFields>>(requestData.ResponseData);

                string fieldType = string.Empty;
                foreach (EditValueFields record in records)
                {
                    // The class-level dicAllFields gets a fresh instance for each record, so after
                    // the loop it refers to the last record's dictionary.
                    dicAllFields = new Dictionary<string, object>();
                    var recordFields = new Dictionary<string, dynamic>();

                    // Every declared field is first seeded with its type name as a placeholder
                    // value. If a name is repeated, the first type listed for it is kept.
                    for (var index = 0; index < fieldNames.Length; index++)
                    {
                        if (!recordFields.Keys.Contains(fieldNames[index]))
                        {
                            recordFields.Add(fieldNames[index], fieldDataTypes[index]);
                        }
                    }

                    var formattedValues = record.FormattedValues;
                    foreach (var item in record.Attributes)
                    {
                        // A non-empty result means the attribute is a declared field. It is routed
                        // through the type switch and then skips the generic copy below.
                        fieldType = recordFields.Where(t => t.Key.Equals(item.Key)).Select(t => t.Value).FirstOrDefault();
                        if (fieldType != null && fieldType != string.Empty)
                        {
                            // The type is matched case-insensitively by upper-casing it first. An
                            // unknown type name makes Enum.Parse throw, which abandons this record
                            // and all records after it.
                            var parsedData = (FieldDataTypesLower)Enum.Parse(typeof(FieldDataTypesLower), fieldType.ToUpper());
                            switch (parsedData)
                            {
                                case FieldDataTypesLower.BIGINT:
                                case FieldDataTypesLower.DECIMAL:
                                case FieldDataTypesLower.DOUBLE:
                                case FieldDataTypesLower.INTEGER:
                                    recordFields[item.Key] = Convert.ToString(item.Value);
                                    break;

                                case FieldDataTypesLower.STRING:
                                case FieldDataTypesLower.MEMO:
                                    {
                                        string convertedValue = item.Value == null ? string.Empty : Convert.ToString(item.Value);
                                        // Text longer than 100 characters is cut to 100 characters
                                        // plus "...", giving 103 characters in total, unless the
                                        // session module name is "kbarticle". For example, a
                                        // 250-character description keeps only its first 100
                                        // characters.
                                        if (Convert.ToString(Session["modulename"]) != "kbarticle" && convertedValue.Length > 100)
                                        {
                                            convertedValue = convertedValue.Substring(0, 100);
                                            convertedValue += "...";
                                        }
                                        recordFields[item.Key] = convertedValue;
                                    }
                                    break;

                                case FieldDataTypesLower.BOOLEAN:
                                    // The formatted label is preferred. The next line falls back
                                    // to the raw value when no formatted entry exists for this
                                    // key.
                                    recordFields[item.Key] = formattedValues.Where(t => t.Key.Equals(item.Key)).Select(t => t.Value).FirstOrDefault();
                                    recordFields[item.Key] = recordFields[item.Key] == null ? item.Value : recordFields[item.Key];
                                    break;

                                case FieldDataTypesLower.DATETIME:
                                    recordFields[item.Key] = formattedValues.Where(t => t.Key.Equals(item.Key)).Select(t => t.Value).FirstOrDefault();
                                    break;

                                case FieldDataTypesLower.CUSTOMER:
                                case FieldDataTypesLower.LOOKUP:
                                case FieldDataTypesLower.OWNER:
                                    // Lookup-style values arrive as JSON text, and only their Name
                                    // is shown.
                                    var lookupValue = JsonConvert.DeserializeObject<LookUpWrapper>(Convert.ToString(item.Value));
                                    recordFields[item.Key] = Convert.ToString(lookupValue.Name);
                                    break;

                                case FieldDataTypesLower.MONEY:
                                    recordFields[item.Key] = formattedValues.Where(t => t.Key.Equals(item.Key)).Select(t => t.Value).FirstOrDefault();
                                    break;

                                case FieldDataTypesLower.STATE:
                                case FieldDataTypesLower.STATUS:
                                case FieldDataTypesLower.PICKLIST:
                                    // List views show the formatted label, while detail views take
                                    // the Value field parsed from the raw JSON.
                                    if (isListCall)
                                    {
                                        recordFields[item.Key] = formattedValues.Where(t => t.Key.Equals(item.Key.Trim())).Select(t => t.Value).FirstOrDefault();
                                    }
                                    else
                                    {
                                        var partyLstRes = JsonConvert.DeserializeObject<PartyListValue>(Convert.ToString(item.Value));
                                        recordFields[item.Key] = Convert.ToString(partyLstRes.Value);
                                    }
                                    break;

                                case FieldDataTypesLower.PARTYLIST:
                                    if (isListCall)
                                    {
                                        // In list views the party name must match both the field
                                        // key and this record's id. The detail branch below
                                        // matches on field key only and returns the first RecordId
                                        // found.
                                        recordFields[item.Key] = requestData.PartyListData.Where(t => t.FieldKey.Equals(item.Key.Trim()) && t.RecordId.Equals(record.Id.Trim()))
                                            .Select(t => t.PartyName).FirstOrDefault();
                                    }
                                    else
                                    {
                                        recordFields[item.Key] = requestData.PartyListData.Where(t => t.FieldKey.Equals(item.Key.Trim()))
                                        .Select(t => t.RecordId).FirstOrDefault();
                                    }
                                    break;
                            }
                            // Typed fields are finished at this point, so the untyped copy below
                            // is skipped.
                            continue;
                        }

                        // Undeclared attributes are added once. "createdon" uses its formatted
                        // display value instead of the raw one.
                        if (!recordFields.Keys.Contains(item.Key))
                        {
                            if (item.Key.Equals("createdon"))
                            {
                                recordFields.Add(item.Key, record.FormattedValues.Where(t => t.Key.Equals(item.Key)).Select(t => t.Value).FirstOrDefault());
                            }
                            else
                            {
                                recordFields.Add(item.Key, item.Value);
                            }
                        }
                    }

                    // The record id is stored alongside the fields so that later code can identify
                    // the record.
                    recordFields.Add("recordID", record.Id);
                    foreach (var item in recordFields)
                    {
                        if (item.Value != null)
                        {
                            // These are the type names that were used as placeholders when the
                            // fields were seeded.
                            var arrDataKind = new List<string>()
                                {
                                    "BIGINT", "BOOLEAN",
                                    "CALENDARRULES", "CUSTOMER",
                                    "DATETIME", "DECIMAL",
                                    "DOUBLE", "ENTITYNAME",
                                    "INTEGER", "LOOKUP",
                                    "MANAGEDPROPERTY", "MEMO",
                                    "MONEY", "OWNER",
                                    "PARTYLIST", "PICKLIST",
                                    "STATE", "STATUS",
                                    "STRING"
                                };
                            // A value that still equals a type name means the declared field never
                            // appeared in the record's attributes. For example, "priority"
                            // declared as "picklist" but not returned still holds "picklist",
                            // which upper-cases to "PICKLIST" and is stored as null.
                            if (arrDataKind.Contains(Convert.ToString(item.Value).ToUpper()))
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
                            // Null values are stored unchanged, so the key is still present in the
                            // record's dictionary.
                            dicAllFields.Add(item.Key, item.Value);
                        }
                        
                    }
                    // Records are appended in the same order the service returned them.
                    listDicAllRecords.Add(dicAllFields);
                }
            }
            catch (Exception ex)
            {
                // The error is reported through the module's exception handling instead of being
                // rethrown. Records already added to listDicAllRecords stay there.
                Exceptions.ProcessModuleLoadException(this, ex);
            }
        }

    }
}
