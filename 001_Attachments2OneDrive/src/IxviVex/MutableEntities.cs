/*
 * Wraps an Act! framework connection, taken from an ActLibrary, to read, write and define fields
 * on contacts, companies, groups, opportunities and opportunity products. Most calls first resolve
 * a field name to a MutableEntityFieldDescriptor, either from the entity's runtime type or from
 * the recordType chosen at construction, and then convert the stored value to or from a .NET type.
 * Once a descriptor is found, the readers return fallback values (false, 0, DateTime.MinValue,
 * Guid.Empty, null or an empty string) for missing or unreadable data. The writers coerce input
 * into the field's declared data type, truncate it to size and apply the field's empty-value
 * rules. The remaining methods create new database fields, find accessors for users and teams,
 * check primary fields and re-fetch generic entity lists as typed lists.
 */
using Act.Framework;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.CustomEntities;
using Act.Framework.Database;
using Act.Framework.Groups;
using Act.Framework.Histories;
using Act.Framework.Lookups;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.Framework.PickLists;
using Act.Framework.Phones;
using Act.Framework.Teams;
using Act.Framework.Users;
using Act.Shared.Collections;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;

namespace IxviVex
{
    /// <summary>
    /// Overloads that take only a field name resolve it against recordType. Overloads that take a
    /// MutableEntity and a name resolve it against that entity's runtime type. The two can differ
    /// on one instance, so the same name can resolve to a different record type's field, or fail,
    /// depending on which overload is called.
    /// </summary>
    public class MutableEntities
    {
        #region Internal Variables

        /// <summary>
        /// Shared helper library. It supplies actfwk and the parse and format helpers used by
        /// setField (parseDate, parseTime, formatPhone), as well as the user and picklist lookups.
        /// </summary>
        internal ActLibrary ac;
        /// <summary>
        /// Framework handle copied from ac.actfwk at construction. Every descriptor lookup, field
        /// save and history write goes through it.
        /// </summary>
        internal ActFramework actfwk;
        /// <summary>
        /// Extra spellings that getField_Bool reads as true once bool.TryParse has failed.
        /// List.Contains compares exactly, so spellings such as "YES" or "On" are not matched.
        /// </summary>
        private List<string> TrueValues;

        /// <summary>
        /// Record type used by every overload that receives only a field name, and by the
        /// field-listing, field-creation and primary-field methods. Only the two-argument
        /// constructor sets it; the one-argument constructor leaves it at the enum's default value.
        /// </summary>
        public RecordType recordType { get; private set; }

        #endregion Internal Variables

        #region Constructor & Destructor

        /// <summary>
        /// Builds an instance without choosing a record type. It fits calls that resolve fields
        /// from an entity's runtime type, such as getField(entity, name) and setField(entity, name,
        /// value).
        /// </summary>
        public MutableEntities(ActLibrary actlibrary)
        {
            ac = actlibrary;
            actfwk = ac.actfwk;
            TrueValues = new List<string> { "T", "True", "true", "t", "Yes", "yes", "Y" };
        }

        /// <summary>
        /// Binds the instance to one record type. Name-only lookups, field listings, new field
        /// definitions and primary-field checks then target that type.
        /// </summary>
        public MutableEntities(ActLibrary actlibrary, RecordType rt)
        {
            ac = actlibrary;
            actfwk = ac.actfwk;
            recordType = rt;
            TrueValues = new List<string> { "T", "True", "true", "t", "Yes", "yes", "Y" };
        }

        #endregion

        #region Get Info

        #region Get Field Descriptor

        /// <summary>
        /// Resolves the name against recordType first, so an unknown field throws the same
        /// exceptions as getFieldDescriptor.
        /// </summary>
        public CriteriaColumn GetCriteriaColumn(string fieldName)
        {
            return GetCriteriaColumn(getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// Asks the framework lookup service for the search-criteria column that corresponds to the
        /// descriptor, and casts the result to CriteriaColumn.
        /// </summary>
        public CriteriaColumn GetCriteriaColumn(MutableEntityFieldDescriptor field)
        {
            return (CriteriaColumn)actfwk.Lookups.GetCriteriaColumn(field);
        }

        /// <summary>
        /// Lists the display names of all fields of recordType, skipping descriptors whose display
        /// name is blank, sorted with the default string comparer. Duplicate display names are
        /// kept. recordType must be one of the five handled types; otherwise the descriptor array
        /// is null and the loop throws.
        /// </summary>
        public List<string> GetFieldNames()
        {
            MutableEntityFieldDescriptor[] fds = getFieldDescriptors(recordType);
            var returnThis = new List<string>();

            foreach (MutableEntityFieldDescriptor fd in fds)
                if (!string.IsNullOrWhiteSpace(fd.DisplayName))
                    returnThis.Add(fd.DisplayName);


            if (returnThis.Count > 0)
                returnThis.Sort();

            return returnThis;
        }

        /// <summary>
        /// Picks the record type from the entity's runtime class, testing in the order Group,
        /// Contact, Company, Opportunity, OpportunityProduct, then delegates to the RecordType
        /// overload. Any other class, or null, ends in an exception whose message names the type
        /// (or "null") and the field.
        /// </summary>
        public MutableEntityFieldDescriptor getFieldDescriptor(MutableEntity ExampleRecord, string fieldName)
        {
            if (ExampleRecord is Group)
                return getFieldDescriptor(RecordType.Group, fieldName);

            if (ExampleRecord is Contact)
                return getFieldDescriptor(RecordType.Contact, fieldName);

            if (ExampleRecord is Company)
                return getFieldDescriptor(RecordType.Company, fieldName);

            if (ExampleRecord is Opportunity)
                return getFieldDescriptor(RecordType.Opportunity, fieldName);

            if (ExampleRecord is OpportunityProduct)
                return getFieldDescriptor(RecordType.OpportunityProduct, fieldName);

            throw new Exception(string.Format("Unknown entity, type is {0}, need to find field {1}", (ExampleRecord == null) ? "null" : ExampleRecord.GetType().ToString(), fieldName));
        }

        /// <summary>
        /// Converts the type name with GetRecordType, so an unrecognised name resolves against
        /// Contact fields without any error.
        /// </summary>
        public MutableEntityFieldDescriptor getFieldDescriptor(string recordTypeName, string fieldName)
        {
            RecordType recordType = GetRecordType(recordTypeName);
            return getFieldDescriptor(recordType, fieldName);
        }

        /// <summary>
        /// Maps an exact, case-sensitive type name to a RecordType. Only four names are recognised.
        /// Anything else returns RecordType.Contact, including "contact" in lower case,
        /// "OpportunityProduct" and null.
        /// </summary>
        public RecordType GetRecordType(string recordTypeName)
        {
            if (recordTypeName == "Contact")
                return RecordType.Contact;
            else if (recordTypeName == "Company")
                return RecordType.Company;
            else if (recordTypeName == "Group")
                return RecordType.Group;
            else if (recordTypeName == "Opportunity")
                return RecordType.Opportunity;
            else
                return RecordType.Contact;
        }

        /// <summary>
        /// Resolves a field in two stages. First it asks the type's manager by database name (for
        /// special names) or by alias, ignoring any exception the manager throws. If that yields
        /// nothing, it scans every descriptor of the type and returns the first whose display name
        /// matches, ignoring case. Only when both stages fail does it throw. fieldName must not be
        /// null, because it is inspected before the try block.
        /// </summary>
        public MutableEntityFieldDescriptor getFieldDescriptor(RecordType rt, string fieldName)
        {
            MutableEntityFieldDescriptor returnThis = null;
            var isSpecialField = false;
            // A name counts as special when it contains "ZZZZ" and its second character is upper
            // case. For example, "ZZZZStage" qualifies and is looked up by database name. The &&
            // keeps fieldName[1] from being read for names without the marker, and any name
            // containing the marker is at least four characters long.
            isSpecialField = (fieldName.IndexOf("ZZZZ") > -1) && char.IsUpper(fieldName[1]);

            try
            {
                switch (rt)
                {
                    case RecordType.Contact:
                        // Contact aliases are looked up with a "Contact." prefix, so "Phone"
                        // becomes "Contact.Phone". The other record types pass the name through
                        // unchanged.
                        if (isSpecialField)
                            returnThis = actfwk.Contacts.GetContactFieldDescriptor(fieldName, FieldNameType.Database);
                        else
                            returnThis = actfwk.Contacts.GetContactFieldDescriptor("Contact." + fieldName, FieldNameType.Alias);
                        break;

                    case RecordType.Company:
                        if (isSpecialField)
                            returnThis = actfwk.Companies.GetCompanyFieldDescriptor(fieldName, FieldNameType.Database);
                        else
                            returnThis = actfwk.Companies.GetCompanyFieldDescriptor(fieldName, FieldNameType.Alias);
                        break;

                    case RecordType.Group:
                        if (isSpecialField)
                            returnThis = actfwk.Groups.GetGroupFieldDescriptor(fieldName, FieldNameType.Database);
                        else
                            returnThis = actfwk.Groups.GetGroupFieldDescriptor(fieldName, FieldNameType.Alias);
                        break;

                    case RecordType.Opportunity:
                        if (isSpecialField)
                            returnThis = actfwk.Opportunities.GetOpportunityFieldDescriptor(fieldName, FieldNameType.Database);
                        else
                            returnThis = actfwk.Opportunities.GetOpportunityFieldDescriptor(fieldName, FieldNameType.Alias);
                        break;

                    // Opportunity products come from the product manager's custom-entity
                    // descriptors, so the result is cast down to MutableEntityFieldDescriptor.
                    case RecordType.OpportunityProduct:
                        if (isSpecialField)
                            returnThis = (MutableEntityFieldDescriptor)actfwk.Products.OpportunityProductManager.GetCustomEntityFieldDescriptor(fieldName, FieldNameType.Database);
                        else
                            returnThis = (MutableEntityFieldDescriptor)actfwk.Products.OpportunityProductManager.GetCustomEntityFieldDescriptor(fieldName, FieldNameType.Alias);
                        break;
                }
            }
            catch (Exception)
            {
            }

            if (returnThis != null)
                return returnThis;

            // Fallback scan; null entries in the array are skipped. A record type the helper does
            // not handle yields a null array and the explicit NullReferenceException.
            MutableEntityFieldDescriptor[] fds = getFieldDescriptors(rt);
            if (fds == null)
                throw new NullReferenceException("Field descriptors could not be retrieved");

            foreach (var fd in fds)
            {
                if (fd == null)
                    continue;

                if (fieldName.Equals(fd.DisplayName, StringComparison.InvariantCultureIgnoreCase))
                    return fd;
            }

            throw new Exception(string.Format("RecordType {0} field {1} is not a recognized field", recordType, fieldName));
        }

        /// <summary>
        /// Uses the instance's recordType rather than any entity's type.
        /// </summary>
        public MutableEntityFieldDescriptor getFieldDescriptor(string fieldName)
        {
            return getFieldDescriptor(this.recordType, fieldName);
        }

        /// <summary>
        /// Builds the phone descriptor name from the ordinary descriptor as
        /// "&lt;TableName&gt;.&lt;ColumnName&gt;AreaCode" and asks the phone manager for it.
        /// getField_Phone and the Phone branch of setField both go through this method.
        /// </summary>
        public Act.Framework.Phones.PhoneNumberFieldDescriptor getPhoneNumberFieldDescriptor(MutableEntityFieldDescriptor fd)
        {
            return this.ac.actfwk.PhoneManager.GetPhoneNumberFieldDescriptor(string.Format("{0}.{1}AreaCode", fd.TableName, fd.ColumnName));
        }

        /// <summary>
        /// Collects the fields of recordType whose VirtualTypeID equals the template's ID. A field
        /// whose VirtualTypeID getter throws is skipped instead of aborting the scan.
        /// </summary>
        public FieldDescriptor[] getAddressFields(AddressTemplate addressTemplate)
        {
            List<FieldDescriptor> addressFields = new List<FieldDescriptor>();
            foreach (FieldDescriptor field in ac.actfwk.Fields.GetFields(this.recordType))
            {
                try
                {
                    if (field.VirtualTypeID == addressTemplate.ID)
                        addressFields.Add(field);
                }
                catch { }
            }

            return addressFields.ToArray();
        }

        /// <summary>
        /// Applies the same template filter as the overload above, but to an explicit record type
        /// instead of recordType.
        /// </summary>
        public FieldDescriptor[] getAddressFields(RecordType entityType, AddressTemplate addressTemplate)
        {
            List<FieldDescriptor> addressFields = new List<FieldDescriptor>();
            foreach (FieldDescriptor fieldDesc in this.ac.actfwk.Fields.GetFields(entityType))
            {
                try
                {
                    if (fieldDesc.VirtualTypeID == addressTemplate.ID)
                    {
                        addressFields.Add(fieldDesc);
                    }
                }
                catch
                {
                }
            }
            return addressFields.ToArray();
        }

        /// <summary>
        /// Returns the full descriptor array for one of the five supported record types, or null
        /// for any other value. Note that opportunities use GetMutableEntityFieldDescriptors here.
        /// </summary>
        private MutableEntityFieldDescriptor[] getFieldDescriptors(RecordType type)
        {
            MutableEntityFieldDescriptor[] fields;
            switch (type)
            {
                case RecordType.Contact:
                    fields = actfwk.Contacts.GetContactFieldDescriptors();
                    break;
                case RecordType.Company:
                    fields = actfwk.Companies.GetCompanyFieldDescriptors();
                    break;
                case RecordType.Group:
                    fields = actfwk.Groups.GetGroupFieldDescriptors();
                    break;
                case RecordType.Opportunity:
                    fields = actfwk.Opportunities.GetMutableEntityFieldDescriptors();
                    break;
                case RecordType.OpportunityProduct:
                    fields = actfwk.Products.OpportunityProductManager.GetCustomEntityFieldDescriptors();
                    break;
                default:
                    return null;
            }
            return fields;
        }

        /// <summary>
        /// Asks the manager for recordType to return only the descriptors whose data type is in
        /// fieldDataTypes. Returns null for an unsupported recordType.
        /// </summary>
        public MutableEntityFieldDescriptor[] getFieldDescriptors(FieldDataType[] fieldDataTypes)
        {
            switch (recordType)
            {
                case RecordType.Contact:
                    return actfwk.Contacts.GetContactFieldDescriptors(fieldDataTypes);
                case RecordType.Company:
                    return actfwk.Companies.GetCompanyFieldDescriptors(fieldDataTypes);
                case RecordType.Group:
                    return actfwk.Groups.GetGroupFieldDescriptors(fieldDataTypes);
                case RecordType.Opportunity:
                    return actfwk.Opportunities.GetOpportunityFieldDescriptors(fieldDataTypes);
                case RecordType.OpportunityProduct:
                    return actfwk.Products.OpportunityProductManager.GetCustomEntityFieldDescriptors(fieldDataTypes);
            }

            return null;
        }

        /// <summary>
        /// Returns the descriptors marked as primary for recordType, or null for an unsupported
        /// type. check_AllPrimaryFieldsHaveValues builds on this.
        /// </summary>
        public MutableEntityFieldDescriptor[] GetPrimaryFieldDescriptors()
        {
            switch (recordType)
            {
                case RecordType.Company:
                    return actfwk.Companies.GetPrimaryFieldDescriptors();
                case RecordType.Contact:
                    return actfwk.Contacts.GetPrimaryFieldDescriptors();
                case RecordType.Group:
                    return actfwk.Groups.GetPrimaryFieldDescriptors();
                case RecordType.Opportunity:
                    return actfwk.Opportunities.GetPrimaryFieldDescriptors();
                case RecordType.OpportunityProduct:
                    return actfwk.Products.OpportunityProductManager.GetPrimaryFieldDescriptors();
            }
            return null;
        }

        /// <summary>
        /// Returns the first descriptor of recordType, in the order the manager supplies them,
        /// whose database column name begins with columnName, ignoring case. Only a prefix is
        /// compared, so a short prefix matches whichever column comes first. Throws when nothing
        /// matches.
        /// </summary>
        public MutableEntityFieldDescriptor getFieldDescriptor_ColumnName_StartsWith(string columnName)
        {
            var fields = getFieldDescriptors(recordType);

            foreach (MutableEntityFieldDescriptor fd in fields)
            {
                if (fd.ColumnName.StartsWith(columnName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return fd;
                }
            }
            throw new Exception(string.Format("Could not find a field that starts with {0}", columnName));
        }


        /// <summary>
        /// Reports whether getFieldDescriptor(fieldName) succeeds for recordType. Every exception,
        /// including the not-found exception and a null name, becomes false, so this is the
        /// non-throwing way to probe a name.
        /// </summary>
        public bool FieldExists(string fieldName)
        {
            try
            {
                return (getFieldDescriptor(fieldName) != null);
            }
            catch
            {
                return false;
            }
        }

        #endregion Get Field Descriptor

        #region Get Field Value

        /// <summary>
        /// Returns the raw value as the framework stores it, with no conversion. The typed getters
        /// below build on this or call fd.GetValue directly.
        /// </summary>
        public object getField(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            return fd.GetValue(entity);
        }

        /// <summary>
        /// Resolves the name from the entity's own type before reading.
        /// </summary>
        public object getField(MutableEntity entity, string fieldName)
        {
            return getField(entity, getFieldDescriptor(entity, fieldName));
        }


        /// <summary>
        /// Resolves the name from the entity's type, then applies the boolean interpretation below.
        /// </summary>
        public bool getField_Bool(MutableEntity entity, string fieldName)
        {
            return getField_Bool(entity, getFieldDescriptor(entity, fieldName));
        }

        /// <summary>
        /// Interprets the stored value as a boolean. DBNull, null, a null entity or descriptor, and
        /// any type other than bool, string, int or decimal all give false. Strings are first tried
        /// with bool.TryParse, which accepts "true" or "false" in any case, then checked against
        /// TrueValues, so "Y" gives true while "N" or "0" give false. Numbers are true only when
        /// positive: 1 gives true, while 0 and -1 give false.
        /// </summary>
        public bool getField_Bool(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            object x;
            if (fd != null)
            {
                if (entity != null)
                {
                    x = getField(entity, fd);
                    if (x == System.DBNull.Value)
                    {
                        return false;
                    }
                    if (x != null)
                    {
                        if (x is bool)
                        {
                            return (bool)x;
                        }
                        if (x is string)
                        {
                            if (bool.TryParse(x.ToString(), out bool y))
                            {
                                return y;
                            }
                            if (TrueValues.Contains((string)x))
                            {
                                return true;
                            }
                            return false;
                        }
                        if (x is int)
                        {
                            return (int)x > 0;
                        }
                        if (x is decimal)
                        {
                            return ((decimal)x > System.Decimal.Zero);
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Maps the boolean reading to caller-chosen text, for example "Yes" and "No". falseValue
        /// covers every case in which getField_Bool falls back to false.
        /// </summary>
        public string getField_Bool(MutableEntity entity, string fieldName, string trueValue, string falseValue)
        {
            if (!getField_Bool(entity, fieldName))
                return falseValue;

            return trueValue;
        }

        /// <summary>
        /// Descriptor version of the text mapping above.
        /// </summary>
        public string getField_Bool(MutableEntity entity, MutableEntityFieldDescriptor fd, string trueValue, string falseValue)
        {
            if (!getField_Bool(entity, fd))
                return falseValue;

            return trueValue;
        }

        /// <summary>
        /// Unlike the bool and decimal name overloads, this one resolves the name against
        /// recordType, not against the entity's type.
        /// </summary>
        public DateTime getField_DateTime(MutableEntity entity, string fieldName)
        {
            return getField_DateTime(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// Returns the stored DateTime, or parses a string value with DateTime.TryParse under the
        /// current culture. DateTime.MinValue is the sentinel for null, DBNull, a null entity or
        /// descriptor, unparsable text and any other value type.
        /// </summary>
        public DateTime getField_DateTime(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            object value;

            if (fd != null)
            {
                if (entity != null)
                {
                    value = getField(entity, fd);
                    if (value == DBNull.Value)
                    {
                        return System.DateTime.MinValue;
                    }
                    if (value == null)
                    {
                        return System.DateTime.MinValue;
                    }

                    if (value is DateTime)
                    {
                        return (DateTime)value;
                    }
                    else if (value.GetType() == typeof(string))
                    {
                        if (DateTime.TryParse(value.ToString(), out DateTime x))
                        {
                            return x;
                        }
                    }
                }
            }

            return System.DateTime.MinValue;
        }

        /// <summary>
        /// Resolves the name against recordType.
        /// </summary>
        public DateTime? getField_DateTimeN(MutableEntity entity, string fieldName)
        {
            return getField_DateTimeN(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// Turns the MinValue sentinel into null. A field that really holds DateTime.MinValue looks
        /// the same as an empty one and also comes back as null.
        /// </summary>
        public DateTime? getField_DateTimeN(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            var returnThis = getField_DateTime(entity, fd);
            if (returnThis == DateTime.MinValue)
                return null;

            return returnThis;
        }

        /// <summary>
        /// Resolves the name against the entity's type. An empty or unreadable value becomes 0 via
        /// getField_DecimalN.
        /// </summary>
        public decimal getField_Decimal(MutableEntity entity, string fieldName)
        {
            return getField_Decimal(entity, getFieldDescriptor(entity, fieldName));
        }

        /// <summary>
        /// Collapses null from getField_DecimalN to 0, so callers cannot tell an empty field from a
        /// stored zero.
        /// </summary>
        public decimal getField_Decimal(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            decimal? value = getField_DecimalN(entity, fd);
            if (value != null)
                return (decimal)value;

            return 0;
        }

        /// <summary>
        /// Name overload resolving against the entity's type; keeps null for empty or unreadable
        /// values.
        /// </summary>
        public decimal? getField_DecimalN(MutableEntity entity, string fieldName)
        {
            MutableEntityFieldDescriptor fd = getFieldDescriptor(entity, fieldName);
            return getField_DecimalN(entity, fd);
        }

        /// <summary>
        /// Accepts decimals, ints (widened exactly), and strings that decimal.TryParse reads under
        /// the current culture, for example "12.5" in an English culture. Everything else returns
        /// null, including DBNull and unparsable text. It reads fd.GetValue directly rather than
        /// going through getField.
        /// </summary>
        public decimal? getField_DecimalN(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            object value;

            if (fd != null)
            {
                if (entity != null)
                {
                    value = fd.GetValue(entity);
                    if (value != null)
                    {
                        if (value is decimal)
                        {
                            return (decimal)value;
                        }
                        else if (value is int)
                        {
                            return Convert.ToDecimal((int)value);
                        }
                        else if (value.GetType() == typeof(string))
                        {
                            if (decimal.TryParse((string)value, out decimal y))
                            {
                                return y;
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The pseudo-field "id", in any case, returns the record's own ID without a descriptor
        /// lookup. Other names resolve against recordType.
        /// </summary>
        public Guid getField_Guid(MutableEntity entity, string fieldName, string stringFormat = null)
        {
            if (fieldName.Equals("id", StringComparison.CurrentCultureIgnoreCase))
            {
                return entity.ID;
            }

            return getField_Guid(entity, getFieldDescriptor(fieldName), stringFormat);
        }

        /// <summary>
        /// Reads the field as text via getField_StringN and parses it with the Guid string
        /// constructor, which accepts the standard hyphenated, braced, parenthesised and 32-digit
        /// forms. A null field or text that does not parse yields Guid.Empty. stringFormat only
        /// affects DateTime and decimal values on the way to text.
        /// </summary>
        public Guid getField_Guid(MutableEntity entity, MutableEntityFieldDescriptor fd, string stringFormat = null)
        {
            string sv = null;
            sv = getField_StringN(entity, fd, stringFormat);
            if (sv == null)
            {
                return Guid.Empty;
            }

            try
            {
                return new Guid(sv);
            }
            catch
            {
                return Guid.Empty;
            }
        }

        /// <summary>
        /// Resolves the name against recordType; empty values become 0.
        /// </summary>
        public int getField_Int(MutableEntity entity, string fieldName)
        {
            return getField_Int(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// Returns 0 when getField_IntN gives null, so an empty field and a stored 0 look the same.
        /// </summary>
        public int getField_Int(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            int? value = getField_IntN(entity, fd);
            if (value != null)
                return (int)value;

            return 0;
        }

        /// <summary>
        /// Resolves the name against recordType and keeps null for empty values.
        /// </summary>
        public int? getField_IntN(MutableEntity entity, string fieldName)
        {
            return getField_IntN(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// Accepts ints, decimals, and strings readable by int.TryParse. Decimals go through
        /// Convert.ToInt32, which rounds half to even (2.5 gives 2, 3.5 gives 4) and throws
        /// OverflowException outside the Int32 range. A string like "12.0" fails int.TryParse and
        /// gives null.
        /// </summary>
        public int? getField_IntN(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            object value;

            if (fd != null)
            {
                if (entity != null)
                {
                    value = fd.GetValue(entity);
                    if (value != null)
                    {
                        if (value is int)
                        {
                            return (int)value;
                        }
                        else if (value is decimal)
                        {
                            return Convert.ToInt32((decimal)value);
                        }
                        else if (value is string && int.TryParse((string)value, out int y))
                        {
                            return y;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves the name against recordType before delegating.
        /// </summary>
        public Act.Framework.Phones.PhoneNumber getField_Phone(MutableEntity entity, string fieldName)
        {
            return getField_Phone(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// Phone values live on a separate phone descriptor derived from the field's table and
        /// column names. This returns that descriptor's value cast to PhoneNumber. It returns null
        /// when the field descriptor, the entity or the phone descriptor is null.
        /// </summary>
        public Act.Framework.Phones.PhoneNumber getField_Phone(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            Act.Framework.Phones.PhoneNumberFieldDescriptor phoneNumberFieldDescriptor = null;

            if (fd != null)
            {
                if (entity != null)
                {
                    phoneNumberFieldDescriptor = this.getPhoneNumberFieldDescriptor(fd);
                    if (phoneNumberFieldDescriptor != null)
                    {
                        return (Act.Framework.Phones.PhoneNumber)phoneNumberFieldDescriptor.GetValue(entity);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The pseudo-field "id" returns the record ID in "N" format: 32 hex digits with no
        /// hyphens. Other names resolve against the entity's own type, and blank results are
        /// replaced by emptyValue.
        /// </summary>
        public string getField_String(MutableEntity entity, string fieldName, string stringFormat = null, string emptyValue = "")
        {
            if (fieldName.Equals("id", StringComparison.CurrentCultureIgnoreCase))
            {
                return entity.ID.ToString("N");
            }

            return getField_String(entity, getFieldDescriptor(entity, fieldName), stringFormat, emptyValue);
        }

        /// <summary>
        /// Whitespace-only text counts as blank here, so "   " is returned as emptyValue, which is
        /// an empty string by default. The address builders and the blank checks in the setters
        /// rely on this.
        /// </summary>
        public string getField_String(MutableEntity entity, MutableEntityFieldDescriptor fd, string stringFormat = null, string emptyValue = "")
        {
            string returnThis = getField_StringN(entity, fd, stringFormat);

            if (string.IsNullOrWhiteSpace(returnThis))
                return emptyValue;

            return returnThis;
        }

        /// <summary>
        /// Resolves the name against recordType and keeps null for an empty field.
        /// </summary>
        public string getField_StringN(MutableEntity entity, string fieldName, string stringFormat = null)
        {
            return getField_StringN(entity, getFieldDescriptor(fieldName), stringFormat);
        }

        /// <summary>
        /// Central formatter for all the string getters. Strings pass through unchanged.
        /// DateTime.MinValue becomes an empty string. Other dates use stringFormat when given;
        /// otherwise DateTime fields use "g" (short date and short time), Time fields use short
        /// time, and all other fields use short date. Decimals in Currency fields always use "C",
        /// ignoring stringFormat, and other decimals use stringFormat when given. Every remaining
        /// value uses ToString, which gives an empty string for DBNull. All formatting follows the
        /// current culture.
        /// </summary>
        public string getField_StringN(MutableEntity entity, MutableEntityFieldDescriptor fd, string stringFormat = null)
        {
            object X;
            bool formatExists = !string.IsNullOrWhiteSpace(stringFormat);

            if (fd != null)
            {
                if (entity != null)
                {
                    X = getField(entity, fd);
                    if (X == null)
                        return null;

                    if (X is string)
                        return (string)X;

                    if (X is DateTime)
                    {
                        DateTime thisDate = (DateTime)X;
                        if (thisDate == System.DateTime.MinValue)
                        {
                            return string.Empty;
                        }

                        if (formatExists)
                        {
                            return thisDate.ToString(stringFormat);
                        }

                        if (fd.ACTFieldType == FieldDataType.DateTime)
                        {
                            return thisDate.ToString("g");
                        }

                        if (fd.ACTFieldType == FieldDataType.Time)
                        {
                            return thisDate.ToShortTimeString();
                        }

                        return thisDate.ToShortDateString();
                    }

                    if (X is decimal)
                    {
                        decimal decimalData = (decimal)X;
                        if (fd.ACTFieldType == FieldDataType.Currency)
                        {
                            return decimalData.ToString("C");
                        }

                        if (formatExists)
                        {
                            return decimalData.ToString(stringFormat);
                        }
                    }

                    return X.ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// Resolves the name against recordType.
        /// </summary>
        public string getField_StringHTML(MutableEntity entity, string fieldName, string stringFormat = null)
        {
            return getField_StringHTML(entity, getFieldDescriptor(fieldName), stringFormat);
        }

        /// <summary>
        /// HTML-encodes the formatted value for use in markup. When the text contains
        /// Environment.NewLine, those breaks become &lt;br /&gt; and the method returns at once.
        /// Otherwise any remaining "&gt;" is replaced with &amp;gt;. Null and empty values are
        /// returned unchanged.
        /// </summary>
        public string getField_StringHTML(MutableEntity entity, MutableEntityFieldDescriptor fd, string stringFormat = null)
        {
            string str = getField_StringN(entity, fd, stringFormat);

            if (string.IsNullOrEmpty(str))
                return str;

            str = System.Net.WebUtility.HtmlEncode(str);

            if (str.Contains(Environment.NewLine))
                return str.Replace(Environment.NewLine, "<br />");

            if (str.Contains(">"))
                str = str.Replace(">", "&gt;");

            return str;
        }

        /// <summary>
        /// Resolves the name against recordType, then optionally swaps the stored picklist value
        /// for its description.
        /// </summary>
        public string getField_String(MutableEntity entity, string fieldName, bool returnListDescription)
        {
            return getField_String(entity, getFieldDescriptor(fieldName), returnListDescription);
        }

        /// <summary>
        /// When returnListDescription is set and the value is not blank, looks the value up in the
        /// field's picklist. It returns the matching item's description if that description is not
        /// blank; otherwise it returns the stored text.
        /// </summary>
        public string getField_String(MutableEntity entity, MutableEntityFieldDescriptor fd, bool returnListDescription)
        {
            string str = getField_String(entity, fd);
            if (!string.IsNullOrWhiteSpace(str) & returnListDescription)
            {
                Act.Framework.PickLists.PickList pl = (Act.Framework.PickLists.PickList)this.actfwk.PickLists.GetPickList(fd);
                if (pl != null)
                {
                    Act.Framework.PickLists.PickListItem pli = pl.Items.FindByStringValue(str, true);
                    if ((pli != null) && !string.IsNullOrWhiteSpace(pli.Description))
                    {
                        str = pli.Description;
                    }
                }
            }
            return str;
        }

        /// <summary>
        /// Resolves the name against recordType.
        /// </summary>
        public string getField_String_ToUpper(MutableEntity entity, string fieldName)
        {
            return getField_String_ToUpper(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// Upper-cases using the current culture. Blank values come back as an empty string, never
        /// null.
        /// </summary>
        public string getField_String_ToUpper(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            string str = getField_String(entity, fd);
            if (!string.IsNullOrEmpty(str))
            {
                return str.ToUpper();
            }
            return string.Empty;
        }

        /// <summary>
        /// Resolves the name against recordType.
        /// </summary>
        public string getField_String_ToLower(MutableEntity entity, string fieldName)
        {
            return getField_String_ToLower(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// Lower-cases using the current culture. Blank values come back as an empty string, never
        /// null.
        /// </summary>
        public string getField_String_ToLower(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            string str = getField_String(entity, fd);
            if (!string.IsNullOrEmpty(str))
            {
                return str.ToLower();
            }
            return string.Empty;
        }

        /// <summary>
        /// Resolves the name against recordType.
        /// </summary>
        public string getField_String_ToInitialCaps(MutableEntity entity, string fieldName)
        {
            return getField_String_ToInitialCaps(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// Hands the casing to ActLibrary.ToInitialCaps. Blank values come back as an empty string.
        /// </summary>
        public string getField_String_ToInitialCaps(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            string str = getField_String(entity, fd);

            if (!string.IsNullOrEmpty(str))
                return ActLibrary.ToInitialCaps(str);
            return string.Empty;
        }

        /// <summary>
        /// Resolves the name against recordType.
        /// </summary>
        public List<string> getField_MultiSelect(MutableEntity entity, string fieldName)
        {
            return getField_MultiSelect(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// Splits a multi-select value on semicolons, drops empty pieces, then trims each piece, so
        /// "Red; Blue;;Green " gives Red, Blue, Green. A piece made only of spaces survives the
        /// split and becomes an empty string after trimming, as in "Red; ;Blue". A blank field
        /// gives an empty list, never null.
        /// </summary>
        public List<string> getField_MultiSelect(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            List<string> returnThis;
            string str = getField_String(entity, fd);
            if (!string.IsNullOrWhiteSpace(str))
            {
                returnThis = new List<string>(str.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));
                if (returnThis.Count > 0)
                {
                    for (int i = 0; i < returnThis.Count; i++)
                    {
                        returnThis[i] = returnThis[i].Trim();
                    }
                }
            }
            else
            {
                returnThis = new List<string>();
            }

            return returnThis;
        }

        /// <summary>
        /// Builds a one-line address from the fields "Record.&lt;prefix&gt;_address1", address2,
        /// address3, suite, city, state and, optionally, country, joined by lineSeparator. Each
        /// part is read in its own try block, so a part whose field cannot be resolved is left out.
        /// With prefix "business", address1 "1 Main St", city "Springfield", state "IL" and the
        /// other parts blank, the result is "1 Main St,Springfield,IL".
        /// </summary>
        public string GetSingleLineAddress_ByColumnName(MutableEntity entity, string addressFieldPrefix, out string countryName, bool includeCountry = false, char lineSeparator = ',', bool includeBlankValues = false)
        {
            // Both branches set the same tag, so every record type reads fields named
            // "Record.<prefix>_<part>".
            string entityTag = "";

            if (entity is Company)
                entityTag = "Record";
            else
                entityTag = "Record";

            StringBuilder returnThis = new StringBuilder();

            // A non-blank prefix gains an underscore, so "business" gives "business_address1". A
            // blank prefix leaves names such as "Record.address1".
            if (!string.IsNullOrWhiteSpace(addressFieldPrefix))
                addressFieldPrefix += "_";

            try
            {
                string a = getField_String(entity, entityTag + "." + addressFieldPrefix + "address1", null, "");
                if (!string.IsNullOrWhiteSpace(a) | includeBlankValues)
                {
                    returnThis.Append(a);
                    returnThis.Append(lineSeparator);
                }
            }
            catch
            { }

            try
            {
                string a = getField_String(entity, entityTag + "." + addressFieldPrefix + "address2", null, "");
                if (!string.IsNullOrWhiteSpace(a) | includeBlankValues)
                {
                    returnThis.Append(a);
                    returnThis.Append(lineSeparator);
                }
            }
            catch
            { }

            try
            {
                string a = getField_String(entity, entityTag + "." + addressFieldPrefix + "address3", null, "");
                if (!string.IsNullOrWhiteSpace(a) | includeBlankValues)
                {
                    returnThis.Append(a);
                    returnThis.Append(lineSeparator);
                }
            }
            catch
            { }

            // The suite part prefers the "suitezzz" field. It falls back to "suite" when that
            // field is empty or its lookup throws. An exception from the fallback reaches the
            // outer catch and drops the part.
            try
            {
                string returnValue = null;
                try
                {
                    returnValue = getField_String(entity, entityTag + "." + addressFieldPrefix + "suitezzz", null, "");
                    if (string.IsNullOrEmpty(returnValue))
                    {
                        try
                        {
                            returnValue = getField_String(entity, entityTag + "." + addressFieldPrefix + "suite", null, "");
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                    returnValue = getField_String(entity, entityTag + "." + addressFieldPrefix + "suite", null, "");
                }

                if (!string.IsNullOrWhiteSpace(returnValue) | includeBlankValues)
                {
                    returnThis.Append(returnValue);
                    returnThis.Append(lineSeparator);
                }
            }
            catch
            { }

            try
            {
                string a = getField_String(entity, entityTag + "." + addressFieldPrefix + "city", null, "");
                if (!string.IsNullOrWhiteSpace(a) | includeBlankValues)
                {
                    returnThis.Append(a);
                    returnThis.Append(lineSeparator);
                }
            }
            catch
            { }

            try
            {
                string a = getField_String(entity, entityTag + "." + addressFieldPrefix + "state", null, "");
                if (!string.IsNullOrWhiteSpace(a) | includeBlankValues)
                {
                    returnThis.Append(a);
                    returnThis.Append(lineSeparator);
                }
            }
            catch
            { }

            // Assigned before the try, so the out parameter is set even when the country lookup
            // throws. countryName is filled whenever the field reads, even if includeCountry is
            // false.
            countryName = "";

            try
            {
                countryName = getField_String(entity, entityTag + "." + addressFieldPrefix + "country", null, "");
                if (includeCountry)
                {
                    if (!string.IsNullOrWhiteSpace(countryName) | includeBlankValues)
                    {
                        returnThis.Append(countryName);
                        returnThis.Append(lineSeparator);
                    }
                }
            }
            catch
            { }

            // Without blanks, all trailing separators are trimmed. With includeBlankValues, every
            // readable part adds its value and a separator, so the text keeps a trailing
            // separator: address1, city and state alone give "1 Main St,,,,Springfield,IL,".
            if (!includeBlankValues)
                return (string)returnThis.ToString().TrimEnd(new char[] { lineSeparator });

            return returnThis.ToString();
        }

        /// <summary>
        /// Assembles the address the same way as GetSingleLineAddress_ByColumnName, but with names
        /// such as "&lt;prefix&gt;_address1" resolved from the entity's type by alias or display
        /// name. The blank-value and separator rules are the same.
        /// </summary>
        public string GetSingleLineAddress(MutableEntity entity, string addressFieldPrefix, out string countryName, bool includeCountry = false, char lineSeparator = ',', bool includeBlankValues = false)
        {
            var returnThis = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(addressFieldPrefix))
                addressFieldPrefix += "_";

            try
            {
                string a = getField_String(entity, addressFieldPrefix + "address1", null, "");
                if (!string.IsNullOrWhiteSpace(a) | includeBlankValues)
                {
                    returnThis.Append(a);
                    returnThis.Append(lineSeparator);
                }
            }
            catch { }

            try
            {
                string a = getField_String(entity, addressFieldPrefix + "address2", null, "");
                if (!string.IsNullOrWhiteSpace(a) | includeBlankValues)
                {
                    returnThis.Append(a);
                    returnThis.Append(lineSeparator);
                }
            }
            catch { }

            try
            {
                string a = getField_String(entity, addressFieldPrefix + "address3", null, "");
                if (!string.IsNullOrWhiteSpace(a) | includeBlankValues)
                {
                    returnThis.Append(a);
                    returnThis.Append(lineSeparator);
                }
            }
            catch { }

            try
            {
                string returnValue = null;
                try
                {
                    returnValue = getField_String(entity, addressFieldPrefix + "suitezzz", null, "");
                    if (string.IsNullOrEmpty(returnValue))
                    {
                        try
                        {
                            returnValue = getField_String(entity, addressFieldPrefix + "suite", null, "");
                        }
                        catch
                        {
                        }
                    }
                }
                catch
                {
                    returnValue = getField_String(entity, addressFieldPrefix + "suite", null, "");
                }

                if (!string.IsNullOrWhiteSpace(returnValue) | includeBlankValues)
                {
                    returnThis.Append(returnValue);
                    returnThis.Append(lineSeparator);
                }
            }
            catch { }

            try
            {
                string a = getField_String(entity, addressFieldPrefix + "city", null, "");
                if (!string.IsNullOrWhiteSpace(a) | includeBlankValues)
                {
                    returnThis.Append(a);
                    returnThis.Append(lineSeparator);
                }
            }
            catch { }

            try
            {
                string a = getField_String(entity, addressFieldPrefix + "state", null, "");
                if (!string.IsNullOrWhiteSpace(a) | includeBlankValues)
                {
                    returnThis.Append(a);
                    returnThis.Append(lineSeparator);
                }
            }
            catch { }

            // Assigned before the try, so the out parameter is set even when the country field
            // cannot be resolved.
            countryName = "";

            try
            {
                countryName = getField_String(entity, addressFieldPrefix + "country", null, "");
                if (includeCountry)
                {
                    if (!string.IsNullOrWhiteSpace(countryName) | includeBlankValues)
                    {
                        returnThis.Append(countryName);
                        returnThis.Append(lineSeparator);
                    }
                }
            }
            catch { }

            // When blanks are kept, the text is returned with its trailing separator. Otherwise
            // trailing separators are removed.
            if (includeBlankValues)
                return returnThis.ToString();

            return (string)returnThis.ToString().TrimEnd(new char[] { lineSeparator });
        }

        #endregion Get Field Value

        #endregion Get Info

        #region Set Field

        /// <summary>
        /// Looks the user up by logon name and makes that user the record manager. An unknown logon
        /// leaves the entity unchanged and raises no error.
        /// </summary>
        public void setRecordManager(MutableEntity entity, string userLogon)
        {
            User userObj = actfwk.Users.GetUser(userLogon);

            if (userObj == null)
                return;

            entity.SetRecordManager(userObj);
        }

        #region Set Field
        /// <summary>
        /// Name-based setter; a few special names bypass descriptors. On an opportunity,
        /// "ZZZZStage" and "ZZZZStatus" set the typed Stage or Status property only when value
        /// already has the matching type, and return without change otherwise. "ZZZZRecordManager"
        /// with a non-empty value is treated as a user logon. Every other name, and a blank record
        /// manager, resolves against the entity's type and goes through the descriptor setter,
        /// whose success flag is discarded here.
        /// </summary>
        public void setField(MutableEntity entity, string fieldName, object value, string formatString = null)
        {
            if (entity is Opportunity)
            {
                if (fieldName == "ZZZZStage")
                {
                    if (value is Stage)
                    {
                        ((Opportunity)entity).Stage = (Stage)value;
                    }
                    return;
                }
                if (fieldName == "ZZZZStatus")
                {
                    if (value is OpportunityStatus)
                    {
                        ((Opportunity)entity).Status = (OpportunityStatus)value;
                    }
                    return;
                }
            }

            if (fieldName == "ZZZZRecordManager")
            {
                if (value != null && !string.IsNullOrEmpty(value.ToString()))
                {
                    setRecordManager(entity, value.ToString());
                    return;
                }
            }

            setField(entity, getFieldDescriptor(entity, fieldName), value, formatString);
        }

        /// <summary>
        /// Writes value into the field, converting it to the field's data type. Returns false
        /// without writing for a null entity or descriptor, a read-only field, or an empty value in
        /// a field that forbids empties; otherwise returns true. True is also returned when
        /// unreadable date or time text clears the field.
        /// </summary>
        public bool setField(MutableEntity entity, MutableEntityFieldDescriptor fd, object value, string formatString = null)
        {
            if (entity == null)
                return false;

            if (fd == null)
                return false;

            if (fd.IsReadOnly)
                return false;

            // Fields without an AllowEmptyFieldAttribute allow empties: the failed lookup or null
            // dereference is caught and the default true is kept.
            bool allowEmpty = true;
            try
            {
                var be = (AllowEmptyFieldAttribute)fd.Attributes[typeof(AllowEmptyFieldAttribute)];
                allowEmpty = be.AllowEmpty;
            }
            catch
            { }

            // Only null, or a value whose ToString is exactly empty, counts as empty here. "  " is
            // not empty; it trims to an empty string further down.
            bool isEmpty = (value == null) || (value.ToString() == string.Empty);

            // An empty boolean is replaced by the field's DefaultFieldValueAttribute value, so it
            // is written as that default rather than cleared. Without the attribute it stays
            // empty.
            if (fd.ACTFieldType == FieldDataType.Boolean & isEmpty)
            {
                try
                {
                    value = ((DefaultFieldValueAttribute)fd.Attributes[typeof(DefaultFieldValueAttribute)]).DefaultValue;
                    isEmpty = false;
                }
                catch
                { }
            }
            else if (fd.ACTFieldType == FieldDataType.Date || fd.ACTFieldType == FieldDataType.DateTime || fd.ACTFieldType == FieldDataType.AnnualEvent)
            {
                // For date fields, DateTime.MinValue counts as empty, matching the sentinel that
                // getField_DateTime returns.
                if (value is DateTime && (DateTime)value == DateTime.MinValue)
                    isEmpty = true;
            }

            // Refusal for fields that forbid empties: the field keeps its old value and false is
            // returned.
            if (!allowEmpty & isEmpty)
                return false;

            if (isEmpty)
            {
                // Empty values clear the field by writing an empty string, whatever its data type.
                fd.SetValue(entity, "");
                return true;
            }

            // Text form used by every conversion below. Surrounding spaces are removed, so " 42 "
            // becomes "42".
            string stringValue = value.ToString().Trim();

            switch (fd.ACTFieldType)
            {
                case FieldDataType.Boolean:
                    if (value is bool)
                    {
                        fd.SetValue(entity, value);
                    }
                    else
                    {
                        // Non-bool input is true only for "true", "yes", "y" or "1" in any case.
                        // Anything else, including "t" or "on", stores false.
                        bool boolValue = false;
                        string lowerValue = stringValue.ToLower();
                        if (lowerValue == "true" || lowerValue == "yes" || lowerValue == "y" || lowerValue == "1")
                            boolValue = true;
                        fd.SetValue(entity, boolValue);
                    }
                    break;

                case FieldDataType.AnsiString:
                case FieldDataType.Character:
                case FieldDataType.Masked:
                case FieldDataType.String:
                case FieldDataType.URL:
                    // Text is cut to the column size from StringSizeAttribute, so size 10 turns
                    // "Hello World!" into "Hello Worl". These types need that attribute on the
                    // descriptor, because its Size is read directly.
                    StringSizeAttribute s;
                    s = (StringSizeAttribute)fd.Attributes[typeof(StringSizeAttribute)];
                    if (s.Size >= stringValue.Length)
                        fd.SetValue(entity, stringValue);
                    else
                        fd.SetValue(entity, stringValue.Substring(0, s.Size));
                    break;

                case FieldDataType.Integer:
                    if (value is int)
                    {
                        fd.SetValue(entity, value);
                    }
                    else
                    {
                        // The first attempt strips a leading "$" and a trailing "%" and then
                        // parses, so "$25" and "40%" give 25 and 40.
                        try
                        {
                            fd.SetValue(entity, Convert.ToInt32(stringValue.TrimStart('$').TrimEnd('%')));
                        }
                        catch
                        {
                            // The fallback keeps the digits before the first "." and ignores every
                            // other character, so "1,234.56" gives 1234 and "12 units" gives 12.
                            // Text with no digits leaves sD empty, and Convert.ToInt32 then throws
                            // FormatException out of setField.
                            var sD = "";
                            var sValue = stringValue;
                            for (int i = 0; i < sValue.Length; i++)
                            {
                                var c = sValue[i];
                                if (Char.IsDigit(c)) sD += c.ToString();
                                else if (c == '.') break;
                            }
                            fd.SetValue(entity, Convert.ToInt32(sD));
                        }

                    }
                    break;

                case FieldDataType.Currency:
                case FieldDataType.Decimal:
                    if (value is decimal)
                    {
                        fd.SetValue(entity, value);
                    }
                    else
                    {
                        decimal dd;
                        // Commas and "$" are removed and a trailing "%" is dropped before parsing,
                        // so "$1,250.50" stores 1250.50 and "15%" stores 15, not 0.15. A parse
                        // failure is rethrown with the cleaned text in the message.
                        var stringVal = stringValue.Replace(",", "").Replace("$", "").TrimEnd('%');
                        try
                        {
                            dd = Convert.ToDecimal(stringVal);
                            fd.SetValue(entity, dd);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Error attempting to set value " + stringVal + " - " + ex.Message, ex);
                        }
                    }
                    break;

                case FieldDataType.Time:
                    // Time fields accept a DateTime, an exact double read as an OLE Automation
                    // date (0.5 is noon on 30 December 1899), or text parsed by ac.parseTime. Text
                    // that parseTime cannot read clears the field.
                    if (value is DateTime)
                    {
                        fd.SetValue(entity, value);
                    }
                    else if (value.GetType() == typeof(double))
                    {
                        fd.SetValue(entity, DateTime.FromOADate((double)value));
                    }
                    else
                    {
                        DateTime? time = ac.parseTime(stringValue);
                        if (time.HasValue)
                            fd.SetValue(entity, time.Value);
                        else
                            fd.SetValue(entity, "");
                    }
                    break;

                case FieldDataType.Date:
                case FieldDataType.DateTime:
                case FieldDataType.AnnualEvent:
                    // Date fields store a DateTime as it is. A DateTimeOffset is converted to
                    // local time before its DateTime part is stored. An exact double is read as an
                    // OLE Automation date, and other text goes to ac.parseDate with formatString.
                    // Unreadable text clears the field.
                    DateTime? dt;
                    if (value is DateTime)
                    {
                        fd.SetValue(entity, value);
                    }
                    else if (value is DateTimeOffset)
                    {
                        DateTimeOffset date = ((DateTimeOffset)value).ToLocalTime();
                        fd.SetValue(entity, date.DateTime);
                    }
                    else if (value.GetType() == typeof(double))
                    {
                        fd.SetValue(entity, DateTime.FromOADate((double)value));
                    }
                    else
                    {
                        dt = ac.parseDate(stringValue, formatString);
                        if (dt.HasValue)
                            fd.SetValue(entity, dt.Value);
                        else
                            fd.SetValue(entity, "");
                    }
                    break;

                case FieldDataType.Picture:
                    // Pictures are stored without conversion: the original object is passed, not
                    // the trimmed text.
                    fd.SetValue(entity, value);
                    break;

                case FieldDataType.Phone:
                    // Phone numbers are written through the related phone descriptor. The text is
                    // capped at 32 characters and formatted by ac.formatPhone for the country the
                    // phone manager derives from the entity.
                    Act.Framework.Phones.PhoneNumberFieldDescriptor phoneNumberFieldDescriptor = null;

                    phoneNumberFieldDescriptor = this.getPhoneNumberFieldDescriptor(fd);

                    string countryname = this.actfwk.PhoneManager.CountryNameFromEntity(entity);

                    if (stringValue.Length > 32)
                        stringValue = (string)stringValue.Substring(0, 32);

                    phoneNumberFieldDescriptor.SetValue(entity, ac.formatPhone(stringValue, countryname, false));

                    break;

                default:
                    // Any other data type stores the trimmed text unchanged.
                    fd.SetValue(entity, stringValue);
                    break;
            }

            return true;
        }
        #endregion Set Value
        #region Set Value If not Blank
        /// <summary>
        /// Skips null and blank values, then writes only when the value differs from the current
        /// one. The name resolves against recordType, and no history entry is added.
        /// </summary>
        public bool setField_IfValueNotBlank(MutableEntity entity, string fieldName, object value, string formatString = null)
        {
            if (value == null)
                return false;

            if (string.IsNullOrWhiteSpace(value.ToString()))
                return false;

            return setField_IfDifferent(entity, getFieldDescriptor(fieldName), value, formatString, false);
        }

        /// <summary>
        /// Descriptor version: skips null and blank values and writes only changed values.
        /// </summary>
        public bool setField_IfValueNotBlank(MutableEntity entity, MutableEntityFieldDescriptor fd, object value)
        {
            if (value == null)
                return false;

            if (string.IsNullOrWhiteSpace(value.ToString()))
                return false;

            return setField_IfDifferent(entity, fd, value);
        }
        #endregion
        #region Set Value If Field is Blank
        /// <summary>
        /// Resolves the name from the entity's type; the success flag is discarded.
        /// </summary>
        public void setField_IfFieldBlank(MutableEntity entity, string fieldName, object value, string formatString = null)
        {
            setField_IfFieldBlank(entity, getFieldDescriptor(entity, fieldName), value, formatString);
        }

        /// <summary>
        /// Writes only when the current formatted value is blank (whitespace counts as blank
        /// through getField_String), so existing data is never overwritten. Returns true whenever
        /// the write is attempted, even if setField itself refuses it.
        /// </summary>
        public bool setField_IfFieldBlank(MutableEntity entity, MutableEntityFieldDescriptor fd, object value, string formatString = null)
        {
            if (string.IsNullOrEmpty(getField_String(entity, fd)))
            {
                setField(entity, fd, value, formatString);
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion
        #region Set Value If Different
        /// <summary>
        /// With notBlank, the default, null or whitespace values are ignored and false is returned.
        /// With notBlank off, an empty value can clear the field. The name resolves against
        /// recordType, and getFieldDescriptor throws for unknown names.
        /// </summary>
        public bool setField_IfDifferent(MutableEntity entity, string fieldname, object value, bool notBlank = true, string formatString = null, bool addFieldChangeHistory = false)
        {
            if (notBlank)
            {
                if (value == null)
                {
                    return false;
                }

                if (string.IsNullOrWhiteSpace(value.ToString()))
                {
                    return false;
                }
            }

            MutableEntityFieldDescriptor fd = this.getFieldDescriptor(fieldname);

            if (fd != null)
                return setField_IfDifferent(entity, fd, value, formatString, addFieldChangeHistory);

            return false;
        }

        /// <summary>
        /// Compares the field's current display text with value.ToString(), ignoring case, and
        /// writes only when they differ: old "ACME" and new "Acme" count as equal, so nothing is
        /// written. A null value compares as an empty string, so it clears only a field that
        /// currently shows text. Each change is logged with its old and new text. Returns true once
        /// a write has been attempted.
        /// </summary>
        public bool setField_IfDifferent(MutableEntity entity, MutableEntityFieldDescriptor fd, object value, string formatString = null, bool addFieldChangeHistory = false)
        {
            string oldValue = getField_String(entity, fd);

            string newValue = ((value == null) ? string.Empty : value.ToString());
            if (newValue.Equals(oldValue, StringComparison.InvariantCultureIgnoreCase))
            {
                return false;
            }

            Logging.WriteLine(string.Concat(fd.DisplayName, " old value: '", oldValue, "', new value: '", newValue, "'"), null, true, false, false, null);

            setField(entity, fd, value, formatString);

            if (addFieldChangeHistory)
            {
                if (entity is Contact)
                {
                    // History is written only for Contact entities, using the "Field Change"
                    // history type, with the current local time as both start and end. Other
                    // record types get the log line only.
                    this.actfwk.Histories.CreateHistory((Act.Framework.Contacts.Contact)entity, System.Guid.Empty, this.actfwk.Histories.GetHistoryType("Field Change"), false, DateTime.Now, DateTime.Now, "Field changed", string.Concat(fd.DisplayName, " changed from '", oldValue, "' to '", newValue, "'"));
                }
            }

            return true;
        }
        #endregion
        #endregion

        #region Adding Fields

        #region is Limit List Checker

        /// <summary>
        /// Asks the picklist service how the field's picklist is bound and reports whether entries
        /// are limited to the list. The picklist manager must implement IPickListControlSupport for
        /// the cast to succeed.
        /// </summary>
        public bool isLimitList(MutableEntityFieldDescriptor FD)
        {
            return ((IPickListControlSupport)actfwk.PickLists).GetPickListBindingInfo(FD).IsLimitToList;
        }
        #endregion



        /// <summary>
        /// Creates, but does not save, a descriptor for recordType with the given name, alias and
        /// type, plus the blank, primary and history-tracking flags. Callers add attributes before
        /// passing it to Fields.Save.
        /// </summary>
        private FieldDescriptor newFieldDescriptor(string fieldName, string fieldAlias, FieldDataType fieldType, bool allowBlank, bool isPrimaryField, bool generateHistory)
        {

            var returnThis = new FieldDescriptor(fieldName, fieldAlias, recordType, fieldType);

            returnThis.AllowEmpty = allowBlank;
            returnThis.IsPrimary = isPrimaryField;
            returnThis.IsTracked = generateHistory;

            return returnThis;
        }

        /// <summary>
        /// Creates and saves a field with no extra attributes. The date, date-time and time
        /// definers use this.
        /// </summary>
        private void addField(string fieldName, string fieldAlias, FieldDataType fieldType, bool allowBlank, bool isPrimaryField, bool generateHistory)
        {
            FieldDescriptor field = newFieldDescriptor(fieldName, fieldAlias, fieldType, allowBlank, isPrimaryField, generateHistory);
            actfwk.Fields.Save(field);
        }

        #region PickList Attribute Builder
        /// <summary>
        /// Gets a picklist by name through the library helper and wraps it in a database
        /// PickListAttribute, ready for addField_Character. A null or empty name, or a null result
        /// from the helper, gives null, which addField_Character treats as no drop-down.
        /// </summary>
        public Act.Framework.Database.PickListAttribute newPickListAttribute(string pickListName, string pickListDescription, List<Act.Framework.PickLists.PickListItem> pickListItems)
        {
            Act.Framework.Database.PickListAttribute plA = null;

            if (pickListName != null)
            {
                if (pickListName != string.Empty)
                {
                    Act.Framework.PickLists.PickList pickList = ac.PickLists.getPickList(pickListName, true, pickListDescription, pickListItems, Act.Framework.PickLists.PickListType.ControlsRenderedAsListItems);

                    if (pickList != null)
                    {
                        plA = new Act.Framework.Database.PickListAttribute(pickList, false, false, true, false);
                    }
                }
            }
            return plA;
        }
        #endregion

        #region Character
        /// <summary>
        /// Defines a new text field for recordType, using the name as its alias too. Length,
        /// default value, mask and the optional picklist are attached only for AnsiString,
        /// Character, Masked and String. Other types, such as URL, are saved with none of them. The
        /// field is saved through Fields.Save before the method returns.
        /// </summary>
        public void addField_Character(string fieldName, int fieldLength, FieldDataType fieldType = FieldDataType.String, bool allowBlank = true, bool isPrimaryField = false, bool generateHistory = false, string defaultValue = null, string fieldMask = null, Act.Framework.Database.PickListAttribute dropdownList = null)
        {
            string fieldAlias = fieldName;

            FieldDescriptor fd;

            fd = this.newFieldDescriptor(fieldName, fieldAlias, fieldType, allowBlank, isPrimaryField, generateHistory);

            switch (fieldType)
            {
                case FieldDataType.AnsiString:
                case FieldDataType.Character:
                case FieldDataType.Masked:
                case FieldDataType.String:
                    fd.Attributes[FieldProperty.Length] = new Act.Framework.Database.LengthAttribute(fieldLength);
                    fd.Attributes[FieldProperty.DefaultValue] = new Act.Framework.Database.DefaultValueAttribute(defaultValue);
                    fd.Attributes[FieldProperty.Mask] = new Act.Framework.Database.MaskAttribute(fieldMask);

                    if (dropdownList != null)
                        fd.Attributes[FieldProperty.PickList] = dropdownList;

                    break;
            }

            actfwk.Fields.Save(fd);
        }
        #endregion

        #region Currency
        /// <summary>
        /// Defines a currency field for recordType through the shared numeric builder, with the
        /// name as alias and the given default value.
        /// </summary>
        public void addField_Currency(string fieldName, bool allowBlank = true, bool isPrimaryField = false, bool generateHistory = false, decimal defaultValue = 0)
        {
            this.addField_Decimal(fieldName, fieldName, FieldDataType.Currency, allowBlank, isPrimaryField, generateHistory, defaultValue, 16, 2, null);
        }
        #endregion

        #region Date
        /// <summary>
        /// Defines a date field for recordType with no default value or other attributes.
        /// </summary>
        public void addField_Date(string fieldname, bool allowBlank = true, bool isPrimaryField = false, bool generateHistory = false)
        {
            addField(fieldname, fieldname, FieldDataType.Date, allowBlank, isPrimaryField, generateHistory);
        }
        #endregion

        #region DateTime Add
        /// <summary>
        /// Defines a date-and-time field for recordType with no default value or other attributes.
        /// </summary>
        public void addField_DateTime(string fieldName, bool allowBlank = true, bool isPrimaryField = false, bool generateHistory = false)
        {
            addField(fieldName, fieldName, FieldDataType.DateTime, allowBlank, isPrimaryField, generateHistory);
        }
        #endregion

        #region Time
        /// <summary>
        /// Defines a time-of-day field for recordType with no default value or other attributes.
        /// </summary>
        public void addField_Time(string fieldName, bool allowBlank = true, bool isPrimaryField = false, bool generateHistory = false)
        {
            addField(fieldName, fieldName, FieldDataType.Time, allowBlank, isPrimaryField, generateHistory);
        }
        #endregion

        #region Decimal
        /// <summary>
        /// Defines a decimal field that allows blanks, defaults to 0, is not primary, keeps no
        /// history and has no picklist. Precision defaults to 16 digits left of the point and 9 to
        /// the right.
        /// </summary>
        public void addField_Decimal(string fieldName, int leftPrecision = 16, int rightPrecision = 9)
        {
            addField_Decimal(fieldName, fieldName, FieldDataType.Decimal, true, false, false, 0m, leftPrecision, rightPrecision, null);
        }

        /// <summary>
        /// Shared builder for numeric fields. It always attaches the default value, and attaches
        /// the precision and the optional picklist only when the type is Decimal.
        /// </summary>
        private void addField_Decimal(string fieldName, string fieldAlias, FieldDataType fieldType, bool allowBlank, bool isPrimaryField, bool generateHistory, decimal defaultValue, int leftPrecision, int rightPrecision, Act.Framework.Database.PickListAttribute dropdownList)
        {
            FieldDescriptor Fd;

            Fd = this.newFieldDescriptor(fieldName, fieldAlias, fieldType, allowBlank, isPrimaryField, generateHistory);

            Fd.Attributes[FieldProperty.DefaultValue] = new Act.Framework.Database.DefaultValueAttribute(defaultValue);

            if (fieldType == FieldDataType.Decimal)
            {
                Fd.Attributes[FieldProperty.DecimalPrecision] = new Act.Framework.Database.DecimalPrecisionAttribute(leftPrecision, rightPrecision);

                if (dropdownList != null)
                    Fd.Attributes[FieldProperty.PickList] = dropdownList;
            }

            this.actfwk.Fields.Save(Fd);
        }
        #endregion

        #region YesNo

        /// <summary>
        /// Defines a yes/no field for recordType with the name as alias and the given default
        /// value.
        /// </summary>
        public void addField_YesNo(string fieldName, bool allowBlank = true, bool isPrimaryField = false, bool generateHistory = false, bool defaultValue = false)
        {
            addField_YesNo(fieldName, fieldName, allowBlank, isPrimaryField, generateHistory, defaultValue);
        }

        private void addField_YesNo(string fieldName, string fieldAlias, bool allowBlank = true, bool isPrimaryField = false, bool generateHistory = false, bool defaultValue = false)
        {
            FieldDescriptor Fd;

            Fd = this.newFieldDescriptor(fieldName, fieldAlias, FieldDataType.Boolean, allowBlank, isPrimaryField, generateHistory);

            Fd.Attributes[FieldProperty.DefaultValue] = new Act.Framework.Database.DefaultValueAttribute(defaultValue);

            this.actfwk.Fields.Save(Fd);
        }
        #endregion

        #endregion Adding Fields
        #region Check, Load & Count Accessors

        /// <summary>
        /// Finds the accessor for a team by the team's name.
        /// </summary>
        public Act.Framework.MutableEntities.Accessor getAccessor_ForTeam(Act.Framework.Teams.Team t)
        {
            return getAccessor_ForTeam(t.Name);
        }

        /// <summary>
        /// Searches the contact manager's accessor list for an entry whose AccessorType text, plus
        /// ":", plus Name equals the team key. The comparison is exact and case-sensitive, and the
        /// first match wins. A blank name or no match gives Accessor.Empty.
        /// </summary>
        public Accessor getAccessor_ForTeam(string teamName)
        {
            Accessor[] accessors;

            if (string.IsNullOrEmpty(teamName))
                return Accessor.Empty;

            accessors = actfwk.Contacts.GetAccessors();

            string accessorKey = "Act.Framework.MutableEntities.AccessorType.Team:" + teamName;
            for (int i = 0; i < accessors.Length; i++)
            {
                if (((accessors[i].AccessorType.ToString() + ":" + accessors[i].Name) == accessorKey))
                {
                    return accessors[i];
                }
            }

            return Accessor.Empty;
        }

        /// <summary>
        /// Matches by the user's display name, not by the logon.
        /// </summary>
        public Accessor getAccessor_ForUser(Act.Framework.Users.User u)
        {
            return getAccessor_ForUser(u.DisplayName);
        }

        /// <summary>
        /// Runs the same search as the team version, using the user key. Unlike the team version,
        /// there is no shortcut for a blank name.
        /// </summary>
        public Accessor getAccessor_ForUser(string userName)
        {
            Accessor[] accessors;

            accessors = actfwk.Contacts.GetAccessors();

            string accessorKey = "Act.Framework.MutableEntities.AccessorType.User:" + userName;
            for (int i = 0; i < accessors.Length; i++)
            {
                if ((accessors[i].AccessorType.ToString() + ":" + accessors[i].Name == accessorKey))
                {
                    return accessors[i];
                }
            }

            return Accessor.Empty;
        }

        /// <summary>
        /// Resolves the name against recordType.
        /// </summary>
        public Accessor getAccessor_ForUser_FromField(MutableEntity entity, string fieldName)
        {
            return getAccessorForUser_FromField(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// Reads the field's text, resolves it to a user with ac.Users.getUser, and returns that
        /// user's accessor. A null descriptor, a blank value, an unknown user or any exception
        /// during the lookup gives Accessor.Empty.
        /// </summary>
        public Accessor getAccessorForUser_FromField(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            string currentValue = "";

            if (fd != null)
                currentValue = getField_String(entity, fd);

            if (currentValue != string.Empty)
            {
                try
                {
                    User mgr = this.ac.Users.getUser(currentValue, null, true);
                    if (mgr != null)
                        return getAccessor_ForUser(mgr);
                }
                catch
                {
                }
            }

            return Accessor.Empty;
        }

        #endregion Check Accessors
        #region Check Primary Fields

        /// <summary>
        /// Checks every primary field of recordType and lists the display names of those whose raw
        /// value is null; returns true when the list is empty. Only null counts as missing: an
        /// empty string or DBNull is treated as filled. An unsupported recordType gives a null
        /// array, and the loop then throws.
        /// </summary>
        public bool check_AllPrimaryFieldsHaveValues(MutableEntity entity, out List<string> emptyFields)
        {
            MutableEntityFieldDescriptor[] fds = GetPrimaryFieldDescriptors();
            int i;
            emptyFields = new List<string>();
            for (i = 0; i < fds.Length; i++)
            {
                var fd = fds[i];
                if (fd.GetValue(entity) == null)
                {
                    emptyFields.Add(fd.DisplayName);
                    continue;
                }
            }

            return (emptyFields.Count == 0);
        }

        #endregion Check Primary Fields

        #region Convert List to ContactList or CompanyList

        /// <summary>
        /// Collects the IDs in enumeration order and fetches the matching records again through the
        /// contact manager, returning the result as a ContactList.
        /// </summary>
        public Act.Framework.Contacts.ContactList ConvertToContactList(MutableEntityList meList)
        {
            List<Guid> ids = new List<Guid>();
            IEnumerator mEnum = meList.GetEnumerator();

            while (mEnum.MoveNext())
            {
                MutableEntity me = (MutableEntity)mEnum.Current;
                ids.Add(me.ID);
            }

            return (Act.Framework.Contacts.ContactList)this.actfwk.Contacts.GetContactsByID(null, ids.ToArray());
        }

        /// <summary>
        /// Collects the IDs in enumeration order and fetches the matching records again through the
        /// company manager, returning the result as a CompanyList.
        /// </summary>
        public Act.Framework.Companies.CompanyList ConvertToCompanyList(MutableEntityList meList)
        {
            List<Guid> ids = new List<Guid>();
            IEnumerator mEnum = meList.GetEnumerator();

            while (mEnum.MoveNext())
            {
                MutableEntity me = (MutableEntity)mEnum.Current;
                ids.Add(me.ID);
            }

            return (Act.Framework.Companies.CompanyList)this.actfwk.Companies.GetCompaniesByID(null, ids.ToArray());
        }

        /// <summary>
        /// Collects the IDs in enumeration order and fetches the matching records again through the
        /// group manager, returning the result as a GroupList.
        /// </summary>
        public Act.Framework.Groups.GroupList ConvertToGroupList(MutableEntityList meList)
        {
            List<Guid> ids = new List<Guid>();
            IEnumerator mEnum = meList.GetEnumerator();

            while (mEnum.MoveNext())
            {
                MutableEntity me = (MutableEntity)mEnum.Current;
                ids.Add(me.ID);
            }

            return (Act.Framework.Groups.GroupList)this.actfwk.Groups.GetGroupsByID(null, ids.ToArray());
        }

        /// <summary>
        /// Collects the IDs in enumeration order and fetches the matching records again through the
        /// opportunity manager, returning the result as an OpportunityList.
        /// </summary>
        public Act.Framework.Opportunities.OpportunityList ConvertToOpportunityList(MutableEntityList meList)
        {
            List<Guid> ids = new List<Guid>();
            IEnumerator mEnum = meList.GetEnumerator();

            while (mEnum.MoveNext())
            {
                MutableEntity me = (MutableEntity)mEnum.Current;
                ids.Add(me.ID);
            }

            return (Act.Framework.Opportunities.OpportunityList)this.actfwk.Opportunities.GetOpportunitiesByID(null, ids.ToArray());
        }

        #endregion Convert List to ContactList or CompanyList
    }
}
