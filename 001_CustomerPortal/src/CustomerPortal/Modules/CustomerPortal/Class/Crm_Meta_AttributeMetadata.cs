/*
 * Defines three enums whose EnumMember values set the text a data-contract serializer writes and
 * reads for each member. FieldDataTypesLower and FieldDataTypes list the same 19 types in the same
 * order, differing only in the case of that text, and ValidationType prefixes eight of those type
 * names with "val".
 */
using System.Runtime.Serialization;

namespace CustomerPortal.Modules.CustomerPortal.Class
{
	/// <summary>
	/// Underlying values run from BIGINT = 0 to STRING = 18, matching FieldDataTypes member for
	/// member, so a cast through int keeps the meaning:
	/// (FieldDataTypes)(int)FieldDataTypesLower.LOOKUP is Lookup, both 9.
	/// </summary>
	[DataContract]
	public enum FieldDataTypesLower
	{
		[EnumMember (Value = "bigint")] BIGINT,
		[EnumMember (Value = "boolean")] BOOLEAN,
		[EnumMember (Value = "calendarrules")] CALENDARRULES,
		[EnumMember (Value = "customer")] CUSTOMER,
		[EnumMember (Value = "datetime")] DATETIME,
		[EnumMember (Value = "decimal")] DECIMAL,
		[EnumMember (Value = "double")] DOUBLE,
		[EnumMember (Value = "entityname")] ENTITYNAME,
		[EnumMember (Value = "integer")] INTEGER,
		[EnumMember (Value = "lookup")] LOOKUP,
		[EnumMember (Value = "managedproperty")] MANAGEDPROPERTY,
		[EnumMember (Value = "memo")] MEMO,
		[EnumMember(Value = "money")] MONEY,
		[EnumMember (Value = "owner")] OWNER,
		[EnumMember (Value = "partylist")] PARTYLIST,
		[EnumMember (Value = "picklist")] PICKLIST,
		[EnumMember (Value = "state")] STATE,
		[EnumMember (Value = "status")] STATUS,
		[EnumMember (Value = "string")] STRING
	}

	/// <summary>
	/// Each EnumMember value equals the member name, so the serialized text is the identifier
	/// itself, e.g. Picklist is written "Picklist" with a lowercase l.
	/// </summary>
	[DataContract]
	public enum FieldDataTypes
	{
		[EnumMember (Value = "BigInt")] BigInt,
		[EnumMember (Value = "Boolean")] Boolean,
		[EnumMember (Value = "CalendarRules")] CalendarRules,
		[EnumMember (Value = "Customer")] Customer,
		[EnumMember (Value = "DateTime")] DateTime,
		[EnumMember (Value = "Decimal")] Decimal,
		[EnumMember (Value = "Double")] Double,
		[EnumMember (Value = "EntityName")] EntityName,
		[EnumMember (Value = "Integer")] Integer,
		[EnumMember (Value = "Lookup")] Lookup,
		[EnumMember (Value = "ManagedProperty")] ManagedProperty,
		[EnumMember (Value = "Memo")] Memo,
		[EnumMember (Value = "Money")] Money,
		[EnumMember (Value = "Owner")] Owner,
		[EnumMember (Value = "PartyList")] PartyList,
		[EnumMember (Value = "Picklist")] Picklist,
		[EnumMember (Value = "State")] State,
		[EnumMember (Value = "Status")] Status,
		[EnumMember (Value = "String")] String
	}

	/// <summary>
	/// Covers String, BigInt, DateTime, Decimal, Double, Integer, Memo and Money; its values 0 to 7
	/// do not line up with FieldDataTypes, where String is 18.
	/// </summary>
	[DataContract]
	public enum ValidationType
	{

		[EnumMember (Value= "valString")]valString,
		[EnumMember (Value = "valBigInt")] valBigInt,
		[EnumMember (Value = "valDateTime")] valDateTime,
		[EnumMember (Value = "valDecimal")] valDecimal,
		[EnumMember (Value = "valDouble")] valDouble,
		[EnumMember (Value = "valInteger")] valInteger,
		[EnumMember (Value = "valMemo")] valMemo,
		[EnumMember (Value = "valMoney")] valMoney
	}
}
