/*
 * Reads, writes and creates fields on Act framework Company, Contact, Group, Opportunity and
 * opportunity-product records, by field name or by descriptor. Most calls first turn a name into a
 * MutableEntityFieldDescriptor, using either the record's runtime class or the recordType fixed at
 * construction. The raw value read through that descriptor is then coerced to a bool, date,
 * number, Guid, string, list or address text, with fallback values instead of exceptions for null,
 * DBNull or unparseable data. Writes use the same name resolution, and the conditional setters
 * compare the current value as text before writing. Field creation builds a database
 * FieldDescriptor for recordType and saves it through the framework held in actfwk.
 */
namespace IxviVex
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using Act.Framework.Phones;
    using Act.Framework.MutableEntities;
    using Act.Framework.Users;
    using Act.Framework.Companies;
    using Act.Framework.Groups;
    using Act.Framework.Opportunities;
    using Act.Framework.Contacts;
    using Act.Framework.Database;
    using Act.Framework.PickLists;
    using Act.Shared.Collections;

    using enumRecordType = Act.Framework.RecordType;
    using Act.Framework.Entities;

    public partial class MutableEntities
    {
        #region Class Fields
        /// <summary>
        /// Library wrapper passed to the constructor. Its actfwk supplies the framework used
        /// everywhere here, and its PickLists and Users helpers serve picklist attributes and user
        /// lookups.
        /// </summary>
        internal ActLibrary ac;
        /// <summary>
        /// Framework instance copied from ac at construction. Every descriptor lookup, value read,
        /// history entry and field save goes through it; only setRecordManager checks it for null.
        /// </summary>
        internal Act.Framework.ActFramework actfwk;
        /// <summary>
        /// Text values that getField_Bool treats as true when bool.TryParse cannot read them.
        /// List.Contains compares case-sensitively, so "Yes" and "Y" count as true but "yes" and
        /// "y" do not.
        /// </summary>
        private System.Collections.Generic.List<string> TrueValues;
        #endregion

        #region Constructors
        /// <summary>
        /// Leaves recordType at the enum's default value. Callers of the recordType-based members
        /// (name-only lookups, GetFieldNames, field creation, primary-field checks) should use the
        /// two-argument constructor.
        /// </summary>
        public MutableEntities(ActLibrary actlibrary)
        {
            // Keeps the library so that later calls can reach its picklist and user helpers as
            // well as the framework.
            ac = actlibrary;
            actfwk = ac.actfwk;
            // Fixed per instance. Nothing in the shown code changes this list after construction.
            TrueValues = new System.Collections.Generic.List<string> { "True", "1", "T", "Yes", "Y", "X", "/" };
        }

        /// <summary>
        /// Chains to the one-argument constructor for the shared setup, then fixes the record type
        /// that name-only lookups and field creation work against.
        /// </summary>
        public MutableEntities(ActLibrary actlibrary, enumRecordType rt)
            : this(actlibrary)
        {
            recordType = rt;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Set only by the constructors. It decides which entity manager answers every overload
        /// that takes neither an entity nor an explicit record type.
        /// </summary>
        public enumRecordType recordType { get; private set; }
        #endregion
        #region Methods


        #region Misc
        /// <summary>
        /// Resolves the name against recordType, not against any entity's class, before asking the
        /// framework for the lookup column. An unknown name throws from getFieldDescriptor.
        /// </summary>
        public Act.Framework.Lookups.CriteriaColumn GetCriteriaColumn(string fieldName)
        {
            return GetCriteriaColumn(getFieldDescriptor(fieldName));
        }

        public Act.Framework.Lookups.CriteriaColumn GetCriteriaColumn(MutableEntityFieldDescriptor field)
        {
            return actfwk.Lookups.GetCriteriaColumn(field);
        }

        /// <summary>
        /// Collects the display names of every descriptor of recordType, skips blank ones and sorts
        /// the rest with the default culture-aware comparison. Duplicate display names are kept.
        /// For a record type outside the private getFieldDescriptors switch, the null array makes
        /// the foreach throw NullReferenceException.
        /// </summary>
        public System.Collections.Generic.List<string> GetFieldNames()
        {
            MutableEntityFieldDescriptor[] fds = getFieldDescriptors(recordType);
            System.Collections.Generic.List<string> names = new List<string>();
            foreach (MutableEntityFieldDescriptor fd in fds)
            {
                if (!string.IsNullOrWhiteSpace(fd.DisplayName))
                {
                    names.Add(fd.DisplayName);
                }
            }
            if (names.Count > 0)
            {
                names.Sort();
            }
            return names;
        }

        /// <summary>
        /// Picks the record type from the entity's runtime class, so lookups follow what the record
        /// actually is rather than recordType. A null entity, or an entity of any other class,
        /// fails every test and throws with the type name (or "Null") and the field name in the
        /// message.
        /// </summary>
        public MutableEntityFieldDescriptor getFieldDescriptor(Act.Framework.MutableEntities.MutableEntity ExampleRecord, string fieldName)
        {
            if (ExampleRecord is Act.Framework.Companies.Company)
            {
                return getFieldDescriptor(enumRecordType.Company, fieldName);
            }
            else if (ExampleRecord is Act.Framework.Groups.Group)
            {
                return getFieldDescriptor(enumRecordType.Group, fieldName);
            }
            else if (ExampleRecord is Act.Framework.Contacts.Contact)
            {
                return getFieldDescriptor(enumRecordType.Contact, fieldName);
            }
            else if (ExampleRecord is Act.Framework.Opportunities.Opportunity)
            {
                return getFieldDescriptor(enumRecordType.Opportunity, fieldName);
            }
            else if (ExampleRecord is Act.Framework.Opportunities.OpportunityProduct)
            {
                return getFieldDescriptor(enumRecordType.OpportunityProduct, fieldName);
            }
            else
            {
                throw new Exception(
                    string.Format("Unexpected Entity Type [{0}] getting the Field [{1}].",
                    ExampleRecord == null ? "Null" : ExampleRecord.GetType().ToString(),
                    fieldName));
            }
        }

        /// <summary>
        /// Translates the type name through GetRecordType, so an unrecognised name silently
        /// resolves against Contact fields.
        /// </summary>
        public MutableEntityFieldDescriptor getFieldDescriptor(string recordTypeName, string fieldName)
        {
            enumRecordType rt = GetRecordType(recordTypeName);
            return getFieldDescriptor(rt, fieldName);
        }

        /// <summary>
        /// Compares recordTypeName exactly, case-sensitively, with the enum member names of
        /// Company, Contact, Group and Opportunity.
        /// </summary>
        public enumRecordType GetRecordType(string recordTypeName)
        {
            if (recordTypeName == Enum.GetName(typeof(enumRecordType), enumRecordType.Company))
            {
                return enumRecordType.Company;
            }
            else if (recordTypeName == Enum.GetName(typeof(enumRecordType), enumRecordType.Contact))
            {
                return enumRecordType.Contact;
            }
            else if (recordTypeName == Enum.GetName(typeof(enumRecordType), enumRecordType.Group))
            {
                return enumRecordType.Group;
            }
            else if (recordTypeName == Enum.GetName(typeof(enumRecordType), enumRecordType.Opportunity))
            {
                return enumRecordType.Opportunity;
            }
            else
            {
                // Anything else falls back to Contact rather than failing: "company",
                // "OpportunityProduct", an empty string and null included.
                return enumRecordType.Contact;
            }
        }

        /// <summary>
        /// Resolves a name in two stages: a direct framework lookup first, then a case-insensitive
        /// scan of display names. It either returns a non-null descriptor or throws, so callers
        /// never receive null from it.
        /// </summary>
        public MutableEntityFieldDescriptor getFieldDescriptor(enumRecordType rt, string fieldName)
        {
            // Decides how the direct lookup reads the name. If the name contains an underscore
            // anywhere and its second character is upper case, it is treated as a column name;
            // otherwise as a display name. "AB_NAME" has 'B' at index 1 and goes by column name,
            // while "Ab_name" goes by display name. A null name throws here, outside the try, and
            // so does the one-character name "_", which has no index 1.
            bool isGuid = fieldName.IndexOf("_") > -1 ? char.IsUpper(fieldName[1]) : false;
            MutableEntityFieldDescriptor fd = null;
            // Any exception from the direct lookup is swallowed, so the display-name scan below
            // still runs.
            try
            {
                switch (rt)
                {
                    case enumRecordType.Company:
                        {
                            if (isGuid)
                            {
                                fd = actfwk.Companies.GetCompanyFieldDescriptor(fieldName, FieldNameType.ColumnName);
                            }
                            else
                            {
                                fd = actfwk.Companies.GetCompanyFieldDescriptor(fieldName, FieldNameType.DisplayName);
                            }
                            break;
                        }
                    case enumRecordType.Contact:
                        {
                            if (isGuid)
                            {
                                fd = actfwk.Contacts.GetContactFieldDescriptor(fieldName, FieldNameType.ColumnName);
                            }
                            else
                            {
                                fd = actfwk.Contacts.GetContactFieldDescriptor(fieldName, FieldNameType.DisplayName);
                            }
                            break;
                        }
                    case enumRecordType.Group:
                        {
                            if (isGuid)
                            {
                                fd = actfwk.Groups.GetGroupFieldDescriptor(fieldName, FieldNameType.ColumnName);
                            }
                            else
                            {
                                fd = actfwk.Groups.GetGroupFieldDescriptor(fieldName, FieldNameType.DisplayName);
                            }
                            break;
                        }
                    case enumRecordType.Opportunity:
                        {
                            if (isGuid)
                            {
                                fd = actfwk.Opportunities.GetOpportunityFieldDescriptor(fieldName, FieldNameType.ColumnName);
                            }
                            else
                            {
                                fd = actfwk.Opportunities.GetOpportunityFieldDescriptor(fieldName, FieldNameType.DisplayName);
                            }
                            break;
                        }
                    case enumRecordType.OpportunityProduct:
                        {
                            if (isGuid)
                            {
                                // Opportunity products are served by the product manager's
                                // custom-entity lookup rather than a dedicated entity manager.
                                fd = actfwk.Products.OpportunityProductManager.GetCustomEntityFieldDescriptor(fieldName, FieldNameType.ColumnName);
                            }
                            else
                            {
                                fd = actfwk.Products.OpportunityProductManager.GetCustomEntityFieldDescriptor(fieldName, FieldNameType.DisplayName);
                            }
                            break;
                        }
                    // Any other record type leaves fd null and goes straight to the scan, which
                    // then throws because it gets no descriptor list.
                    default:
                        {
                            break;
                        }
                }
            }
            catch (Exception) { }
            // A hit from the direct lookup wins, even if another descriptor's display name would
            // also match case-insensitively.
            if (fd != null)
            {
                return fd;
            }
            // Fallback scan over every descriptor of the type. getFieldDescriptors returns null
            // only for types outside its switch, and that case becomes the explicit exception
            // below.
            MutableEntityFieldDescriptor[] subFDs = getFieldDescriptors(rt);
            if (subFDs == null)
                throw new NullReferenceException("No Field Descriptors returned.");
            int n = subFDs.Length;
            for (int j = 0; j < n; j++)
            {
                fd = subFDs[j];
                // Invariant culture with case ignored: "first name" finds a descriptor whose
                // display name is "First Name". The first match in framework order is returned,
                // and null entries are skipped.
                if (fd != null && string.Equals(fieldName, fd.DisplayName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return fd;
                }
            }
            // Reached only when neither stage found the name. FieldExists turns this exception
            // into false.
            throw new Exception(string.Format("Field named [{0}] not found in Entity Type [{1}].", fieldName, recordType));
        }

        /// <summary>
        /// Uses recordType, not the class of any entity. Every fieldName overload built on this
        /// call therefore depends on the record type chosen at construction.
        /// </summary>
        public MutableEntityFieldDescriptor getFieldDescriptor(string fieldName)
        {
            return getFieldDescriptor(recordType, fieldName);
        }

        /// <summary>
        /// Phone values are exposed through a separate descriptor keyed by the table and column
        /// names joined with an underscore: table T and column C give "T_C".
        /// </summary>
        public PhoneNumberFieldDescriptor getPhoneNumberFieldDescriptor(MutableEntityFieldDescriptor fd)
        {
            return actfwk.PhoneManager.GetPhoneNumberFieldDescriptor(
                string.Format("{0}_{1}", fd.TableName, fd.ColumnName));

        }

        /// <summary>
        /// Returns the recordType fields whose column name ends with "_Address" and whose
        /// VirtualTypeID equals the template's ID. Each field is tested inside its own try, so a
        /// field that throws is skipped. With a null template, reading its ID throws for every
        /// matching column, and the result is an empty array rather than an exception.
        /// </summary>
        public FieldDescriptor[] getAddressFields(AddressTemplate addressTemplate)
        {
            var list = new List<FieldDescriptor>();
            foreach (FieldDescriptor d in actfwk.Fields.GetFields(this.recordType))
            {
                try
                {
                    // EndsWith(string) compares with the current culture and is case-sensitive, so
                    // "_address" does not match.
                    if (d.ColumnName.EndsWith("_Address"))
                    {
                        if (d.VirtualTypeID == addressTemplate.ID)
                        {
                            list.Add(d);
                        }
                    }
                }
                catch { }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Same filter as the overload above, but over the fields of entityType instead of
        /// recordType.
        /// </summary>
        public FieldDescriptor[] getAddressFields(enumRecordType entityType, AddressTemplate addressTemplate)
        {
            var list = new List<FieldDescriptor>();
            foreach (FieldDescriptor d in actfwk.Fields.GetFields(entityType))
            {
                try
                {
                    if (d.ColumnName.EndsWith("_Address"))
                    {
                        if (d.VirtualTypeID == addressTemplate.ID)
                        {
                            list.Add(d);
                        }
                    }
                }
                catch { }
            }
            return list.ToArray();
        }

        /// <summary>
        /// Maps a record type to its manager's full descriptor list. Types outside the five handled
        /// cases return null, which callers must expect; getFieldDescriptor turns it into an
        /// exception.
        /// </summary>
        private MutableEntityFieldDescriptor[] getFieldDescriptors(enumRecordType type)
        {
            MutableEntityFieldDescriptor[] fds;
            switch (type)
            {
                case enumRecordType.Company:
                    fds = actfwk.Companies.GetCompanyFieldDescriptors();
                    break;
                case enumRecordType.Contact:
                    fds = actfwk.Contacts.GetContactFieldDescriptors();
                    break;
                case enumRecordType.Group:
                    fds = actfwk.Groups.GetGroupFieldDescriptors();
                    break;
                case enumRecordType.Opportunity:
                    fds = actfwk.Opportunities.GetOpportunityFieldDescriptors();
                    break;
                case enumRecordType.OpportunityProduct:
                    // Opportunity products again go through the product manager's custom-entity
                    // descriptors.
                    fds = actfwk.Products.OpportunityProductManager.GetCustomEntityFieldDescriptors();
                    break;
                default:
                    return null;
            }
            return fds;
        }

        /// <summary>
        /// Asks the manager for recordType for only the descriptors of the given data types. Any
        /// recordType outside the five handled cases gives null.
        /// </summary>
        public Act.Framework.MutableEntities.MutableEntityFieldDescriptor[] getFieldDescriptors(FieldDataType[] fieldDataTypes)
        {
            Act.Framework.RecordType type = this.recordType;
            switch (type)
            {
                case enumRecordType.Contact:
                    return actfwk.Contacts
                        .GetContactFieldDescriptors(fieldDataTypes);
                case enumRecordType.Group:
                    return actfwk.Groups
                        .GetGroupFieldDescriptors(fieldDataTypes);
                case enumRecordType.Opportunity:
                    return actfwk.Opportunities
                        .GetOpportunityFieldDescriptors(fieldDataTypes);
                case enumRecordType.OpportunityProduct:
                    return actfwk.Products
                        .OpportunityProductManager
                        .GetCustomEntityFieldDescriptors(fieldDataTypes);
                case enumRecordType.Company:
                    return actfwk.Companies
                        .GetCompanyFieldDescriptors(fieldDataTypes);

            }
            return null;
        }

        /// <summary>
        /// Primary descriptors come from the manager matching recordType. Other types return null,
        /// which check_AllPrimaryFieldsHaveValues does not guard against.
        /// </summary>
        public Act.Framework.MutableEntities.MutableEntityFieldDescriptor[] GetPrimaryFieldDescriptors()
        {
            switch (recordType)
            {
                case enumRecordType.Company:
                    return actfwk.Companies.GetPrimaryFieldDescriptors();
                case enumRecordType.Contact:
                    return actfwk.Contacts.GetPrimaryFieldDescriptors();
                case enumRecordType.Group:
                    return actfwk.Groups.GetPrimaryFieldDescriptors();
                case enumRecordType.Opportunity:
                    return actfwk.Opportunities.GetPrimaryFieldDescriptors();
                case enumRecordType.OpportunityProduct:
                    return actfwk.Products.OpportunityProductManager.GetPrimaryFieldDescriptors();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the first descriptor, in framework order, whose column name begins with the
        /// given text, ignoring case. A short prefix can match several columns, and only the first
        /// is returned. Throws when nothing matches; an unsupported recordType gives a
        /// NullReferenceException from the foreach instead.
        /// </summary>
        public Act.Framework.MutableEntities.MutableEntityFieldDescriptor getFieldDescriptor_ColumnName_StartsWith(string columnName)
        {
            foreach (MutableEntityFieldDescriptor fd in getFieldDescriptors(recordType))
            {
                if (fd.ColumnName.StartsWith(columnName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return fd;
                }
            }
            throw new Exception(
                string.Format("Field Column Name [{0}] not found in Entity Type [{1}].", columnName, recordType));
        }

        /// <summary>
        /// Any exception during resolution, such as an unknown name, a null name or an unsupported
        /// record type, is reported as false. Because getFieldDescriptor never returns null, true
        /// means a descriptor was found against recordType.
        /// </summary>
        public bool FieldExists(string fieldName)
        {
            try
            {
                return getFieldDescriptor(fieldName) != null;
            }
            catch
            {
                return false;
            }
        }
        #endregion Misc

        #region getField() Methods
        /// <summary>
        /// Raw read: whatever the descriptor yields, which may be null or DBNull. The typed getters
        /// below add coercion on top of this.
        /// </summary>
        public object getField(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            return fd.GetValue(entity);
        }

        /// <summary>
        /// Resolves by the entity's own class, then reads the raw value. An unknown name throws.
        /// </summary>
        public object getField(MutableEntity entity, string fieldName)
        {
            return getFieldDescriptor(entity, fieldName).GetValue(entity);
        }

        /// <summary>
        /// Resolves by the entity's class. An unknown field throws from resolution instead of
        /// returning false.
        /// </summary>
        public bool getField_Bool(MutableEntity entity, string fieldName)
        {
            return getField_Bool(entity, getFieldDescriptor(entity, fieldName));
        }

        /// <summary>
        /// Coerces the raw value to bool. A null entity or descriptor, null, DBNull and any
        /// unhandled type all give false. Text is tried with bool.TryParse first, which accepts
        /// "true" and "false" in any case, then against TrueValues; numbers are true only when
        /// greater than zero. Trace: "TRUE" is true via TryParse, "Y" is true via the list, "y" is
        /// false, int -1 is false and decimal 0.5 is true.
        /// </summary>
        public bool getField_Bool(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            object o;
            if (fd != null && entity != null)
            {
                o = getField(entity, fd);
                if (o != System.DBNull.Value)
                {
                    if (o != null)
                    {
                        if (o is bool)
                        {
                            return (bool)o;
                        }
                        if (o is string)
                        {
                            bool b;
                            if (bool.TryParse(o.ToString(), out b))
                            {
                                return b;
                            }
                            // Reached only when TryParse fails, so "false" never gets here:
                            // TryParse has already returned false for it.
                            if (TrueValues.Contains((string)o))
                            {
                                return true;
                            }
                        }
                        // Long, double and other numeric types match neither this test nor the
                        // decimal one, so they fall through to false.
                        if (o is int)
                        {
                            return (int)o > 0;
                        }
                        if (o is decimal)
                        {
                            return ((decimal)o) > 0;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Maps the bool onto caller-chosen text, for example "Yes" and "No". The name resolves by
        /// the entity's class.
        /// </summary>
        public string getField_Bool(MutableEntity entity, string fieldName, string trueValue, string falseValue)
        {
            return getField_Bool(entity, fieldName) ? trueValue : falseValue;
        }

        /// <summary>
        /// Descriptor form of the same mapping. A null entity or descriptor yields falseValue.
        /// </summary>
        public string getField_Bool(MutableEntity entity, MutableEntityFieldDescriptor fd, string trueValue, string falseValue)
        {
            return getField_Bool(entity, fd) ? trueValue : falseValue;
        }

        /// <summary>
        /// Unlike the bool getter, this resolves fieldName against recordType, not against the
        /// entity's class.
        /// </summary>
        public DateTime getField_DateTime(MutableEntity entity, string fieldName)
        {
            return getField_DateTime(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// Returns DateTime.MinValue as the "no date" marker for a null entity or descriptor, null,
        /// DBNull, unhandled types, or text that DateTime.TryParse cannot read in the current
        /// culture. A DateTime value is returned unchanged.
        /// </summary>
        public DateTime getField_DateTime(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            object o;
            DateTime d;
            if (fd != null && entity != null)
            {
                o = getField(entity, fd);
                if (o != System.DBNull.Value)
                {
                    if (o != null)
                    {
                        if (o is DateTime)
                        {
                            return (DateTime)o;
                        }
                        else if (o.GetType().Equals(typeof(String)))
                        {
                            if (DateTime.TryParse(o.ToString(), out d))
                            {
                                return d;
                            }
                        }
                    }
                }
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Resolves against recordType, like the non-nullable name overload.
        /// </summary>
        public DateTime? getField_DateTimeN(MutableEntity entity, string fieldName)
        {
            return getField_DateTimeN(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// Turns the MinValue marker into null. A field genuinely holding DateTime.MinValue is
        /// therefore also reported as null.
        /// </summary>
        public DateTime? getField_DateTimeN(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            DateTime d = getField_DateTime(entity, fd);
            if (d == DateTime.MinValue)
            {
                return null;
            }
            else
            {
                return d;
            }
        }

        /// <summary>
        /// Resolves by the entity's class. An unknown name throws rather than giving zero.
        /// </summary>
        public decimal getField_Decimal(MutableEntity entity, string fieldName)
        {
            return getField_Decimal(entity, getFieldDescriptor(entity, fieldName));
        }

        /// <summary>
        /// Zero-defaulting wrapper: null from getField_DecimalN becomes 0M, so a blank field and a
        /// stored zero look the same to the caller.
        /// </summary>
        public decimal getField_Decimal(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            decimal? n = getField_DecimalN(entity, fd);
            if (n != null)
            {
                return (decimal)n;
            }
            else
            {
                return 0M;
            }
        }

        /// <summary>
        /// Resolves by the entity's class before delegating.
        /// </summary>
        public decimal? getField_DecimalN(MutableEntity entity, string fieldName)
        {
            MutableEntityFieldDescriptor fd = getFieldDescriptor(entity, fieldName);
            return getField_DecimalN(entity, fd);
        }

        /// <summary>
        /// Reads through the descriptor directly. A decimal is returned as is, an int is widened,
        /// and text is parsed with decimal.TryParse in the current culture. DBNull and other types
        /// match no branch and give null, as does unparseable text such as "abc".
        /// </summary>
        public decimal? getField_DecimalN(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            if (fd != null && entity != null)
            {
                var o = fd.GetValue(entity);
                if (o != null)
                {
                    if (o is decimal)
                    {
                        return (decimal)o;
                    }
                    else if (o is int)
                    {
                        return (decimal)(int)o;
                    }
                    else if (o is string)
                    {
                        if (decimal.TryParse((string)o, out decimal i))
                        {
                            return i;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// "ID", in any case, returns the record's own ID without a field lookup; a null entity
        /// then throws. Other names resolve against recordType. Unlike getField_String, "RecordID"
        /// is not special-cased here.
        /// </summary>
        public Guid getField_Guid(MutableEntity entity, string fieldName, string stringFormat = null)
        {
            if (fieldName.Equals("ID", StringComparison.CurrentCultureIgnoreCase))
            {
                return entity.ID;
            }
            else
            {
                return getField_Guid(entity, getFieldDescriptor(fieldName), stringFormat);
            }
        }

        /// <summary>
        /// Formats the field as text through getField_StringN and parses it with the Guid
        /// constructor. A null entity, a null value, or text the constructor rejects all give
        /// Guid.Empty.
        /// </summary>
        public Guid getField_Guid(MutableEntity entity, MutableEntityFieldDescriptor fd, string stringFormat = null)
        {
            string s;
            if (entity != null)
            {
                // A stringFormat that changes how the value prints changes what is parsed: any
                // text that is not a Guid representation ends in the catch below.
                s = getField_StringN(entity, fd, stringFormat);
                if (s != null)
                {
                    try
                    {
                        return new Guid(s);
                    }
                    catch
                    {
                        return Guid.Empty;
                    }
                }
            }
            return Guid.Empty;
        }

        /// <summary>
        /// Resolves against recordType.
        /// </summary>
        public int getField_Int(MutableEntity entity, string fieldName)
        {
            return getField_Int(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// Null from getField_IntN becomes 0, so a blank field and a stored zero are
        /// indistinguishable.
        /// </summary>
        public int getField_Int(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            int? n = getField_IntN(entity, fd);
            if (n != null)
            {
                return (int)n;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Resolves against recordType.
        /// </summary>
        public int? getField_IntN(MutableEntity entity, string fieldName)
        {
            return getField_IntN(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// An int is returned as is. A decimal goes through Convert.ToInt32, which rounds to the
        /// nearest integer with ties to even (2.5 gives 2, 3.5 gives 4) and throws
        /// OverflowException outside the int range. Text must be a whole number for int.TryParse,
        /// so "12.5" yields null.
        /// </summary>
        public int? getField_IntN(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            if (fd != null && entity != null)
            {
                var o = fd.GetValue(entity);
                if (o != null)
                {
                    if (o is int)
                    {
                        return (int)o;
                    }
                    else if (o is decimal)
                    {
                        return Convert.ToInt32((decimal)o);
                    }
                    else if (o is string)
                    {
                        if (int.TryParse((string)o, out int i))
                        {
                            return i;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves against recordType.
        /// </summary>
        public Act.Framework.Phones.PhoneNumber getField_Phone(MutableEntity entity, string fieldName)
        {
            return getField_Phone(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// Reads through the phone descriptor derived from fd's table and column names. A null
        /// descriptor, entity or phone descriptor gives null. The result is cast, so a non-phone
        /// value would throw InvalidCastException, while null passes through.
        /// </summary>
        public Act.Framework.Phones.PhoneNumber getField_Phone(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            if (fd != null && entity != null)
            {
                Act.Framework.Phones.PhoneNumberFieldDescriptor fieldDescriptor = getPhoneNumberFieldDescriptor(fd);
                if (fieldDescriptor != null)
                {
                    return (Act.Framework.Phones.PhoneNumber) (fieldDescriptor.GetValue(entity));
                }
            }
            return null;
        }

        /// <summary>
        /// "RecordID" or "ID", in any case, return the record's ID in "N" format: 32 hex digits
        /// with no hyphens or braces. Any other name resolves by the entity's class.
        /// </summary>
        public string getField_String(MutableEntity entity, string fieldName, string stringFormat = null, string emptyValue = "")
        {
            if (fieldName.Equals("RecordID", StringComparison.CurrentCultureIgnoreCase) ||
                fieldName.Equals("ID", StringComparison.CurrentCultureIgnoreCase))
            {
                return entity.ID.ToString("N");
            }
            else
            {
                return getField_String(entity, getFieldDescriptor(entity, fieldName), stringFormat, emptyValue);
            }
        }

        /// <summary>
        /// Null and whitespace-only text both become emptyValue, so by default a field holding "
        /// " returns "".
        /// </summary>
        public string getField_String(MutableEntity entity, MutableEntityFieldDescriptor fd, string stringFormat = null, string emptyValue = "")
        {
            string s = getField_StringN(entity, fd, stringFormat);
            if (string.IsNullOrWhiteSpace(s))
            {
                return emptyValue;
            }
            else
            {
                return s;
            }
        }

        /// <summary>
        /// Resolves against recordType, unlike the emptyValue overload above, which uses the
        /// entity's class.
        /// </summary>
        public string getField_StringN(MutableEntity entity, string fieldName, string stringFormat = null)
        {
            return getField_StringN(entity, getFieldDescriptor(fieldName), stringFormat);
        }

        /// <summary>
        /// Central formatter behind most string getters. It returns null for a null entity,
        /// descriptor or value. Text is returned unchanged, dates and decimals get type-aware
        /// formatting, and everything else falls through to ToString, which gives an empty string
        /// for DBNull.
        /// </summary>
        public string getField_StringN(MutableEntity entity, MutableEntityFieldDescriptor fd, string stringFormat = null)
        {
            object o = null;
            DateTime d;
            decimal n;
            bool hasFormat = !string.IsNullOrWhiteSpace(stringFormat);
            StringBuilder sb;
            string s;
            int i;
            char c;
            if (fd != null && entity != null)
            {
                o = getField(entity, fd);
                if (o != null)
                {
                    if (o is string)
                    {
                        return (string)o;
                    }
                    else if (o is DateTime)
                    {
                        d = (DateTime)o;
                        // MinValue is treated as "no date" and rendered as "" before any format
                        // applies. This matches the marker that getField_DateTime returns.
                        if (d == DateTime.MinValue)
                        {
                            return string.Empty;
                        }
                        else if (hasFormat)
                        {
                            return d.ToString(stringFormat);
                        }
                        else if (fd.ACTFieldType == FieldDataType.DateTime)
                        {
                            return d.ToString("g");
                        }
                        else if (fd.ACTFieldType == FieldDataType.Time)
                        {
                            return d.ToShortTimeString();
                        }
                        else
                        {
                            return d.ToShortDateString();
                        }
                    }
                    else if (o is decimal)
                    {
                        n = (decimal)o;
                        // Currency always uses "N" and ignores stringFormat: group separators with
                        // the culture's default decimal digits, so 1234.5 gives "1,234.50" under
                        // en-US. A non-currency decimal uses stringFormat when one is given;
                        // otherwise it falls through to ToString below.
                        if (fd.ACTFieldType == FieldDataType.Currency)
                        {
                            return n.ToString("N");
                        }
                        else if (hasFormat)
                        {
                            return n.ToString(stringFormat);
                        }
                    }
                    else if (fd.ACTFieldType == FieldDataType.PhoneNumber)
                    {
                        if (stringFormat == "M/d/yyyy" && o is string)
                        {
                            sb = new StringBuilder();
                            s = (string)o;
                            for (i = 0; i < s.Length; i++)
                            {
                                c = s[i];
                                if (char.IsDigit(c))
                                {
                                    sb.Append(c);
                                }
                            }
                            return sb.ToString();
                        }
                    }
                    // Fallback for ints, bools, DBNull and all other types, and for non-currency
                    // decimals without a format.
                    return o.ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// Resolves against recordType.
        /// </summary>
        public string getField_StringHTML(MutableEntity entity, string fieldName, string stringFormat = null)
        {
            return getField_StringHTML(entity, getFieldDescriptor(fieldName), stringFormat);
        }

        /// <summary>
        /// Replaces &lt; and &gt; with their entities and line breaks with &lt;br /&gt; tags; all
        /// other characters pass through unchanged. Returns null when the entity, descriptor or
        /// value is null.
        /// </summary>
        public string getField_StringHTML(MutableEntity entity, MutableEntityFieldDescriptor fd, string stringFormat = null)
        {
            string s = null;
            if (fd != null && entity != null)
            {
                s = getField_StringN(entity, fd, stringFormat);
                if (s != null)
                {
                    s = s.Replace("<", "&lt;");
                    s = s.Replace(">", "&gt;");
                    // Only one newline style is converted. If the text contains
                    // Environment.NewLine, only those sequences change and any bare "\n" stays.
                    // Otherwise bare "\n" characters are converted.
                    if (s.Contains(System.Environment.NewLine))
                    {
                        s = s.Replace(System.Environment.NewLine, "<br />");
                    }
                    else if (s.Contains("\n"))
                    {
                        s = s.Replace("\n", "<br />");
                    }
                }
            }
            return s;
        }

        /// <summary>
        /// Resolves against recordType.
        /// </summary>
        public string getField_String(MutableEntity entity, string fieldName, bool returnListDescription)
        {
            return getField_String(entity, getFieldDescriptor(fieldName), returnListDescription);
        }

        /// <summary>
        /// Returns the stored text or, with returnListDescription, the description of the matching
        /// picklist item. Blank values skip the picklist lookup and return "". A missing picklist,
        /// no matching item or a blank description all fall back to the stored text. A null entity
        /// or descriptor gives null.
        /// </summary>
        public string getField_String(MutableEntity entity, MutableEntityFieldDescriptor fd, bool returnListDescription)
        {
            string s;
            PickList p;
            PickListItem itm;
            if (entity != null && fd != null)
            {
                // Passing "" as emptyValue makes blank fields read as "", which the
                // IsNullOrWhiteSpace test below then skips.
                s = getField_String(entity, fd, null, "");
                if (returnListDescription && !string.IsNullOrWhiteSpace(s))
                {
                    p = actfwk.PickLists.GetPickList(fd);
                    if (p != null)
                    {
                        itm = p.Items.FindByStringValue(s, true);
                        if (itm != null)
                        {
                            if (!string.IsNullOrWhiteSpace(itm.Description))
                            {
                                return itm.Description;
                            }
                        }
                    }
                }
                return s;
            }
            return null;
        }

        public string getField_String_ToUpper(MutableEntity entity, string fieldName)
        {
            return getField_String_ToUpper(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// Upper-cases with the current culture. Blank values return "" because getField_String
        /// already maps them to the empty emptyValue.
        /// </summary>
        public string getField_String_ToUpper(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            string s = getField_String(entity, fd, null, "");
            if (!string.IsNullOrEmpty(s))
            {
                return s.ToUpper();
            }
            else
            {
                return string.Empty;
            }
        }

        public string getField_String_ToLower(MutableEntity entity, string fieldName)
        {
            return getField_String_ToLower(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// Lower-cases with the current culture. Blank values return "".
        /// </summary>
        public string getField_String_ToLower(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            string s = getField_String(entity, fd, null, "");
            if (!string.IsNullOrEmpty(s))
            {
                return s.ToLower();
            }
            else
            {
                return string.Empty;
            }
        }

        public string getField_String_ToInitialCaps(MutableEntity entity, string fieldName)
        {
            return getField_String_ToInitialCaps(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// Casing is delegated to ActLibrary.ToInitialCaps. Blank values return "" without calling
        /// it.
        /// </summary>
        public string getField_String_ToInitialCaps(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            string s = getField_String(entity, fd, null, "");
            if (!string.IsNullOrEmpty(s))
            {
                return ActLibrary.ToInitialCaps(s);
            }
            else
            {
                return string.Empty;
            }
        }

        public System.Collections.Generic.List<string> getField_MultiSelect(MutableEntity entity, string fieldName)
        {
            return getField_MultiSelect(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// Splits the stored text on semicolons, drops empty entries and trims each item. Trace:
        /// "A; B;;C " gives ["A", "B", "C"], while "A; ;B" keeps the space-only entry, which trims
        /// to "", giving ["A", "", "B"]. A blank field gives an empty list, never null.
        /// </summary>
        public System.Collections.Generic.List<string> getField_MultiSelect(MutableEntity entity, MutableEntityFieldDescriptor fd)
        {
            System.Collections.Generic.List<string> l;
            string s = getField_String(entity, fd, null, "");
            if (!string.IsNullOrWhiteSpace(s))
            {
                l = new System.Collections.Generic.List<string>(
                    s.Split(
                        new char[] { ';' }, 
                        options: StringSplitOptions.RemoveEmptyEntries));
                if (l.Count > 0)
                {
                    for (int i = 0; i < l.Count; i++)
                    {
                        l[i] = l[i].Trim();
                    }
                }
            }
            else
            {
                l = new System.Collections.Generic.List<string>();
            }
            return l;
        }
        #endregion

        #region getField_String_Address() Methods
        /// <summary>
        /// Return an address with the separator specified.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="addressFieldPrefix"></param>
        /// <param name="countryName"></param>
        /// <param name="includeCountry"></param>
        /// <param name="lineSeparator"></param>
        /// <returns></returns>
        public string GetSingleLineAddress_ByColumnName(
            Act.Framework.MutableEntities.MutableEntity entity,
            string addressFieldPrefix,
            out string countryName,
            bool includeCountry = false,
            char lineSeparator = ',',
            bool includeBlankValues = false)
        {
            string temp = "";
            StringBuilder sb;

            // The field-name prefix depends on the record kind: companies read "[MainBilAdr]"
            // fields and every other entity reads "[Adr]" fields.
            temp = "[Adr]";
            if (entity is Act.Framework.Companies.Company)
            {
                temp = "[MainBilAdr]";
            }

            sb = new StringBuilder();
            // A non-blank prefix gains an underscore, so prefix X produces names like
            // "[Adr].X_Street1[0]"; a blank prefix gives "[Adr].Street1[0]".
            if (!string.IsNullOrWhiteSpace(addressFieldPrefix))
            {
                addressFieldPrefix += "_";
            }

            // Each part sits in its own try, so a field that does not resolve for this entity is
            // skipped instead of aborting the whole address. A part is appended with a trailing
            // separator when it has text, or always when includeBlankValues is set.
            try
            {
                // These names go through getField_String, which resolves by the entity's class and
                // maps blank values to "".
                string line1 = getField_String(entity, $"{temp}.{addressFieldPrefix}Street1[0]");
                if (!string.IsNullOrWhiteSpace(line1) || includeBlankValues)
                {
                    sb.Append(line1);
                    sb.Append(lineSeparator);
                }
            }
            catch { }

            try
            {
                string line2 = getField_String(entity, $"{temp}.{addressFieldPrefix}Street2[0]");
                if (!string.IsNullOrWhiteSpace(line2) || includeBlankValues)
                {
                    sb.Append(line2);
                    sb.Append(lineSeparator);
                }
            }
            catch { }

            try
            {
                string line3 = getField_String(entity, $"{temp}.{addressFieldPrefix}Street3[0]");
                if (!string.IsNullOrWhiteSpace(line3) || includeBlankValues)
                {
                    sb.Append(line3);
                    sb.Append(lineSeparator);
                }
            }
            catch { }

            try
            {
                string streetLine4 = null;
                try
                {
                    streetLine4 = getField_String(entity, $"{temp}.{addressFieldPrefix}Street4[0]");
                    if (string.IsNullOrEmpty(streetLine4))
                    {
                        try
                        {
                            streetLine4 = getField_String(entity, $"{temp}.{addressFieldPrefix}Street4[0]");
                        }
                        catch { }
                    }
                }
                catch
                {
                    streetLine4 = getField_String(entity, $"{temp}.{addressFieldPrefix}Street4[0]");
                }
                if (!string.IsNullOrWhiteSpace(streetLine4) || includeBlankValues)
                {
                    sb.Append(streetLine4);
                    sb.Append(lineSeparator);
                }
            }
            catch { }

            try
            {
                var line5 = getField_String(entity, $"{temp}.{addressFieldPrefix}Street5[0]");
                if (!string.IsNullOrWhiteSpace(line5) || includeBlankValues)
                {
                    sb.Append(line5);
                    sb.Append(lineSeparator);
                }
            }
            catch { }

            try
            {
                // City comes after the five street lines. Country, optionally, comes last.
                var line6 = getField_String(entity, $"{temp}.{addressFieldPrefix}City[0]");
                if (!string.IsNullOrWhiteSpace(line6) || includeBlankValues)
                {
                    sb.Append(line6);
                    sb.Append(lineSeparator);
                }
            }
            catch { }

            // countryName is filled whether or not includeCountry is set, and stays "" if the
            // lookup throws. It is appended only when includeCountry is true.
            countryName = "";

            try
            {
                countryName = getField_String(entity, $"{temp}.{addressFieldPrefix}Country[0]");
                if (includeCountry)
                {
                    if (!string.IsNullOrWhiteSpace(countryName) || includeBlankValues)
                    {
                        sb.Append(countryName);
                        sb.Append(lineSeparator);
                    }
                }
            }
            catch { }
            // With includeBlankValues every part keeps its separator, including the last one: only
            // a city B gives ",,,,,B,". Otherwise trailing separators are trimmed, so street A and
            // city B give "A,B". TrimEnd removes every trailing separator character, including any
            // at the end of the last value itself.
            if (includeBlankValues)
            {
                return sb.ToString();
            }
            else
            {
                return sb.ToString().TrimEnd(lineSeparator);
            }
        }

        /// <summary>
        /// Used to return the address in a single string with the 
        /// separator specified.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="addressFieldPrefix"></param>
        /// <param name="countryName"></param>
        /// <param name="includeCountry"></param>
        /// <param name="lineSeparator"></param>
        /// <param name="includeBlankValues"></param>
        /// <returns></returns>
        public string GetSingleLineAddress(
            Act.Framework.MutableEntities.MutableEntity entity,
            string addressFieldPrefix,
            out string countryName,
            bool includeCountry = false,
            char lineSeparator = ',',
            bool includeBlankValues = false)
        {
            // Same assembly as the column-name version, but with plain names such as "Street1" or
            // "X_Street1", which go through getFieldDescriptor's display-name or column-name
            // rules.
            StringBuilder sb;

            sb = new StringBuilder();
            // A non-blank prefix gains an underscore, so prefix X reads "X_Street1", "X_City" and
            // so on.
            if (!string.IsNullOrWhiteSpace(addressFieldPrefix))
            {
                addressFieldPrefix += "_";
            }
            try
            {
                string line1 = getField_String(entity, $"{addressFieldPrefix}Street1");
                if (!string.IsNullOrWhiteSpace(line1) || includeBlankValues)
                {
                    sb.Append(line1);
                    sb.Append(lineSeparator);
                }
            }
            catch { }

            try
            {
                string line2 = getField_String(entity, $"{addressFieldPrefix}Street2");
                if (!string.IsNullOrWhiteSpace(line2) || includeBlankValues)
                {
                    sb.Append(line2);
                    sb.Append(lineSeparator);
                }
            }
            catch { }

            try
            {
                string line3 = getField_String(entity, $"{addressFieldPrefix}Street3");
                if (!string.IsNullOrWhiteSpace(line3) || includeBlankValues)
                {
                    sb.Append(line3);
                    sb.Append(lineSeparator);
                }
            }
            catch { }

            try
            {
                // The fourth street line is read as "Street4" first. An empty result, or an
                // exception, switches to "StreetLine4". If that second read throws inside the
                // catch branch, the outer catch drops the line.
                string streetLine4 = null;
                try
                {
                    streetLine4 = getField_String(entity, $"{addressFieldPrefix}Street4");
                    if (string.IsNullOrEmpty(streetLine4))
                    {
                        try
                        {
                            streetLine4 = getField_String(entity, $"{addressFieldPrefix}StreetLine4");
                        }
                        catch { }
                    }
                }
                catch
                {
                    streetLine4 = getField_String(entity, $"{addressFieldPrefix}StreetLine4");
                }
                if (!string.IsNullOrWhiteSpace(streetLine4) || includeBlankValues)
                {
                    sb.Append(streetLine4);
                    sb.Append(lineSeparator);
                }
            }
            catch { }

            try
            {
                string line5 = getField_String(entity, $"{addressFieldPrefix}Street5");
                if (!string.IsNullOrWhiteSpace(line5) || includeBlankValues)
                {
                    sb.Append(line5);
                    sb.Append(lineSeparator);
                }
            }
            catch { }

            try
            {
                string line6 = getField_String(entity, $"{addressFieldPrefix}City");
                if (!string.IsNullOrWhiteSpace(line6) || includeBlankValues)
                {
                    sb.Append(line6);
                    sb.Append(lineSeparator);
                }
            }
            catch { }

            // As in the column-name version, countryName is returned through the out parameter
            // regardless of includeCountry, and is "" when the lookup fails.
            countryName = "";

            try
            {
                countryName = getField_String(entity, $"{addressFieldPrefix}Country");
                if (includeCountry)
                {
                    if (!string.IsNullOrWhiteSpace(countryName) || includeBlankValues)
                    {
                        sb.Append(countryName);
                        sb.Append(lineSeparator);
                    }
                }
            }
            catch { }
            // The same trailing-separator rule as the column-name version: kept with
            // includeBlankValues, trimmed otherwise.
            if (includeBlankValues)
            {
                return sb.ToString();
            }
            else
            {
                return sb.ToString().TrimEnd(lineSeparator);
            }
        }
        #endregion getField_String_Address() Methods

        /// <summary>
        /// Looks up the user by logon through the framework and assigns them as record manager. If
        /// actfwk is null, the entity receives a null user, and SetRecordManager decides what that
        /// means.
        /// </summary>
        public void setRecordManager(MutableEntity entity, string userLogon)
        {
            Act.Framework.Users.User u = null;
            if (actfwk != null)
            {
                u = actfwk.Users.GetUser(userLogon);
            }
            entity.SetRecordManager(u);
        }

        #region setField(), setField_IfBlank() Methods
        /// <summary>
        /// Handles names that are not plain field writes before normal resolution. On an
        /// Opportunity, "Stage" and "Status" are assigned through the typed properties only when
        /// value has the matching type; otherwise the call returns with no change and no error. The
        /// pseudo-field "initRecordOwnerDBUserName" with a non-blank value sets the record manager
        /// instead of a field.
        /// </summary>
        public void setField(MutableEntity entity, string fieldName, object value, string formatString = null)
        {
            if (entity is Act.Framework.Opportunities.Opportunity)
            {
                if (fieldName == "Stage")
                {
                    if (value is Act.Framework.Opportunities.Stage)
                    {
                        ((Act.Framework.Opportunities.Opportunity)entity).Stage
                            = (Act.Framework.Opportunities.Stage)value;
                    }
                    return;
                }
                else if (fieldName == "Status")
                {
                    if (value is Act.Framework.Opportunities.OpportunityStatus)
                    {
                        ((Act.Framework.Opportunities.Opportunity)entity).Status
                            = (Act.Framework.Opportunities.OpportunityStatus)value;
                    }
                    return;
                }
            }

            if (fieldName == "initRecordOwnerDBUserName" && value != null && !string.IsNullOrEmpty(value.ToString()))
            {
                setRecordManager(entity, value.ToString());
                return;
            }
            else
            {
                // Every other name resolves by the entity's class and goes to the descriptor-based
                // overload. An unknown name throws here.
                setField(entity, getFieldDescriptor(entity, fieldName), value, formatString);
            }
        }

        /// <summary>
        /// Sets the field value to the specified value only
        /// if the value is not blank.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="fieldName"></param>
        /// <param name="value"></param>
        /// <param name="formatString"></param>
        public bool setField_IfValueNotBlank(MutableEntity entity, string fieldName, object value, string formatString = null)
        {
            // Blank means null, or text that is empty or whitespace after ToString; such values
            // skip the write and return false. The name resolves against recordType. The result
            // tells whether setField_IfDifferent actually wrote.
            if ((value != null) && (!string.IsNullOrWhiteSpace(value.ToString())))
            {
                return setField_IfDifferent(entity, getFieldDescriptor(fieldName), value, formatString);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the field value to the specified value only
        /// if the value is not blank.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="fd"></param>
        /// <param name="value"></param>
        public bool setField_IfValueNotBlank(MutableEntity entity, MutableEntityFieldDescriptor fd, object value)
        {
            // Descriptor form of the same rule. It passes no format string, so the write uses
            // setField_IfDifferent's default.
            if ((value != null) && (!string.IsNullOrWhiteSpace(value.ToString())))
            {
                return setField_IfDifferent(entity, fd, value);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the field value to the specified value only if the
        /// value of the field is blank.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="fieldName"></param>
        /// <param name="value"></param>
        /// <param name="formatString"></param>
        public void setField_IfFieldBlank(MutableEntity entity, string fieldName, object value, string formatString = null)
        {
            // The name resolves by the entity's class. The bool returned by the descriptor
            // overload is discarded.
            setField_IfFieldBlank(entity, getFieldDescriptor(entity, fieldName), value, formatString);
        }

        /// <summary>
        /// Sets the field value to the specified value only if the 
        /// value of the field is blank.
        /// </summary>
        /// <param name="entity"></param>
        /// <param name="fd"></param>
        /// <param name="value"></param>
        /// <param name="formatString"></param>
        public bool setField_IfFieldBlank(MutableEntity entity, MutableEntityFieldDescriptor fd, object value, string formatString = null)
        {
            // getField_String maps null and whitespace-only values to "", so a field holding only
            // spaces counts as blank and is overwritten.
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

        /// <summary>
        /// Sets the field value to the specified value only
        /// if the values are different -- this prevents
        /// field history log entries when the values are
        /// the same.
        /// </summary>
        /// <param name="fieldname"></param>
        /// <param name="entity"></param>
        /// <param name="value"></param>
        /// <param name="formatString"></param>
        public bool setField_IfDifferent(
            MutableEntity entity,
            string fieldname,
            object value,
            bool notBlank = true,
            string formatString = null,
            bool addFieldChangeHistory = false)
        {
            MutableEntityFieldDescriptor fd = null;
            // With notBlank, the default, a null or whitespace value returns false before any
            // lookup. With notBlank false, a null value can clear the field when the current text
            // is not already blank.
            if (notBlank)
            {
                if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
                {
                    return false;
                }
            }
            // Resolves against recordType. An unknown name throws from getFieldDescriptor.
            fd = getFieldDescriptor(fieldname);
            if (fd != null)
            {
                return setField_IfDifferent(entity, fd, value, formatString, addFieldChangeHistory);
            }
            return false;
        }

        /// <summary>
        /// Sets the field value to the specified value only
        /// if the values are different -- this prevents
        /// field history log entries when the values are
        /// the same.
        /// </summary>
        /// <param name="fd"></param>
        /// <param name="entity"></param>
        /// <param name="value"></param>
        /// <param name="formatString"></param>
        /// <param name="addFieldChangeHistory"></param>
        public bool setField_IfDifferent(
            MutableEntity entity,
            MutableEntityFieldDescriptor fd,
            object value,
            string formatString = null,
            bool addFieldChangeHistory = false)
        {
            // Compares the current value, as formatted by getField_String, with value.ToString(),
            // ignoring case, and writes only when they differ. Trace: current "abc" against new
            // "ABC" is equal, so nothing is written and false is returned. A blank current value
            // against a null value compares "" with "", also false. The comparison is textual: a
            // Date-type field reads back as a short date, so a DateTime value whose ToString
            // includes a time counts as different even for the same day.
            string strOld, strNew;
            strOld = getField_String(entity, fd);
            if (!string.Equals(strOld, strNew = value == null ? "" : value.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                // Every detected change is logged with the display name and the old and new text
                // before the write happens.
                Logging.WriteLine(
                    string.Concat(fd.DisplayName, ": Changed From[", strOld, "] to [", strNew, "]"),
                    null, true, false, false, null);
                setField(entity, fd, value, formatString);
                // History is added only for Contact entities: a "Letter"-type entry titled "Field
                // Changed", dated now, carrying the same change text as the log line. Other entity
                // kinds are written without history. The method returns true whether or not
                // history was added.
                if (addFieldChangeHistory)
                {
                    if (entity is Contact)
                    {
                        actfwk.Histories.CreateHistory((Contact)entity, Guid.Empty, actfwk.Histories.GetHistoryType("Letter"),
                            false, DateTime.Now, DateTime.Now,
                            "Field Changed",
                            string.Concat(fd.DisplayName, ": Changed From[", strOld, "] to [", strNew, "]"));
                    }
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion setField(), setField_IfBlank() Methods

        #region Picklist Methods
        /// <summary>
        /// Reports whether the field's picklist binding is restricted to the list's items.
        /// </summary>
        public bool isLimitList(MutableEntityFieldDescriptor FD)
        {
            return actfwk.PickLists.GetPickListBindingInfo(FD).IsLimitToList;
        }
        #endregion Picklist Methods

        #region newFieldDescriptor(), addField() Methods
        /// <summary>
        /// Creates and returns a new Field Descriptor of the indicated Type.
        /// </summary>
        private FieldDescriptor newFieldDescriptor(
            string fieldName,
            string fieldAlias,
            FieldDataType fieldType,
            bool allowBlank,
            bool isPrimaryField,
            bool generateHistory)
        {
            // The new field always belongs to recordType. AllowEmpty and IsPrimary are set in the
            // initializer and tracking afterwards. Nothing is saved here; callers add attributes
            // and save.
            Act.Framework.Database.FieldDescriptor fd;
            fd = new Act.Framework.Database.FieldDescriptor(fieldName, fieldAlias, this.recordType, fieldType) { AllowEmpty = allowBlank, IsPrimary = isPrimaryField };
            fd.IsTracked = generateHistory;
            return fd;
        }

        /// <summary>
        /// Adds a new field to the ACT Database.
        /// </summary>
        private void addField(
            string fieldName,
            string fieldAlias,
            FieldDataType fieldType,
            bool allowBlank,
            bool isPrimaryField,
            bool generateHistory)
        {
            // Builds the descriptor and saves it in one step, with no attributes beyond the flags.
            Act.Framework.Database.FieldDescriptor fd = newFieldDescriptor(fieldName, fieldAlias, fieldType, allowBlank, isPrimaryField, generateHistory);
            actfwk.Fields.Save(fd);
        }

        /// <summary>
        /// Returns null for a null or empty name, or when the library supplies no picklist.
        /// Otherwise it wraps the picklist returned by ac.PickLists.getPickList in an attribute
        /// meant for a new field's PickList property.
        /// </summary>
        public PickListAttribute newPickListAttribute(string pickListName, string pickListDescription, List<PickListItem> pickListItems)
        {
            PickListAttribute p = null;
            if (pickListName != null)
            {
                if (pickListName != string.Empty)
                {
                    PickList _pickList = ac.PickLists.getPickList(pickListName, true, pickListDescription, pickListItems, PickListType.YesNo);
                    if (_pickList != null)
                    {
                        p = new Act.Framework.Database.PickListAttribute(_pickList, false, false, true, false);
                    }
                }
            }
            return p;
        }
        #endregion

        #region addField_Character() Methods
        /// <summary>
        /// Creates and a new Character Field and adds it to the Specified Record Type based on the
        /// boolean flag passed in.
        /// </summary>
        public void addField_Character(string fieldName,
            int fieldLength,
            FieldDataType fieldType = FieldDataType.String,
            bool allowBlank = true,
            bool isPrimaryField = false,
            bool generateHistory = false,
            string defaultValue = null,
            string fieldMask = null,
            PickListAttribute dropdownList = null)
        {
            string fieldAlias;
            // The public creators always use the field name as its alias.
            fieldAlias = fieldName;

            // Only String, Email, URL and PhoneNumber types are accepted. Any other fieldType
            // returns without creating anything and without reporting it.
            if ((fieldType == FieldDataType.String || fieldType == FieldDataType.Email || fieldType == FieldDataType.URL || fieldType == FieldDataType.PhoneNumber))
            {
                Act.Framework.Database.FieldDescriptor fd;
                fd = newFieldDescriptor(fieldName, fieldAlias, fieldType, allowBlank, isPrimaryField, generateHistory);
                // Length, default value and mask attributes are set unconditionally, even when
                // defaultValue or fieldMask is null.
                fd.Attributes[Act.Framework.Database.FieldProperty.Length] = new Act.Framework.Database.LengthAttribute(fieldLength);
                fd.Attributes[Act.Framework.Database.FieldProperty.DefaultValue] = new Act.Framework.Database.DefaultValueAttribute(defaultValue);
                fd.Attributes[Act.Framework.Database.FieldProperty.Mask] = new Act.Framework.Database.MaskAttribute(fieldMask);
                if (dropdownList != null)
                {
                    // The picklist attribute is attached only when one is supplied, typically from
                    // newPickListAttribute.
                    fd.Attributes[FieldProperty.PickList] = dropdownList;
                }
                actfwk.Fields.Save(fd);
            }
        }
        #endregion addField_Character() Methods

        #region addField_Currency() Methods
        /// <summary>
        /// Creates and a new Currency (Decimal) Field and adds it to the Specified Record Type based on the
        /// boolean flag passed in.
        /// </summary>
        public void addField_Currency(string fieldName, bool allowBlank = true, bool isPrimaryField = false, bool generateHistory = false, decimal defaultValue = 0)
        {
            // Currency fields reuse the private decimal creator with Currency as the type, the
            // name as alias and defaultValue as the default.
            this.addField_Decimal(fieldName, fieldName, FieldDataType.Currency, allowBlank, isPrimaryField, generateHistory, defaultValue, 16, 2, null);
        }
        #endregion addField_Currency() Methods

        #region addField_Date() Methods
        /// <summary>
        /// Creates and a new Date Field and adds it to the Specified Record Type based on the
        /// boolean flag passed in.
        /// </summary>
        public void addField_Date(string fieldname, bool allowBlank = true, bool isPrimaryField = false, bool generateHistory = false)
        {
            // A plain field with no attributes beyond the blank, primary and history flags. The
            // same holds for the DateTime and Time creators below.
            this.addField(fieldname, fieldname, FieldDataType.Date, allowBlank, isPrimaryField, generateHistory);
        }
        #endregion addField_Date() Methods

        #region addField_DateTime() Methods
        /// <summary>
        /// Creates and a new Date/Time Field and adds it to the Specified Record Type based on the
        /// boolean flag passed in.
        /// </summary>
        public void addField_DateTime(string fieldName, bool allowBlank = true, bool isPrimaryField = false, bool generateHistory = false)
        {
            addField(fieldName, fieldName, FieldDataType.DateTime, allowBlank, isPrimaryField, generateHistory);
        }
        #endregion addField_DateTime() Methods

        #region addField_Time() Method
        /// <summary>
        /// Creates and a new Time Field and adds it to the Specified Record Type based on the
        /// boolean flag passed in.
        /// </summary>
        public void addField_Time(string fieldName, bool allowBlank = true, bool isPrimaryField = false, bool generateHistory = false)
        {
            this.addField(fieldName, fieldName, FieldDataType.Time, allowBlank, isPrimaryField, generateHistory);
        }

        #endregion addField_Time() Method

        #region addField_Decimal() Method
        /// <summary>
        /// Creates and a new Decimal Field and adds it to the Specified Record Type based on the
        /// boolean flag passed in.
        /// </summary>
        public void addField_Decimal(string fieldName, int leftPrecision = 16, int rightPrecision = 9)
        {
            // Public shortcut: blank allowed, not primary, no history, default 0 and no picklist.
            // Only the precision is configurable, with 16 and 9 as defaults.
            this.addField_Decimal(fieldName, fieldName, FieldDataType.Decimal, true, false, false, 0M, leftPrecision, rightPrecision, null);
        }

        /// <summary>
        /// Creates and a new Decimal Field and adds it to the Specified Record Type based on the
        /// boolean flag passed in.
        /// </summary>
        private void addField_Decimal(
            string fieldName, 
            string fieldAlias, 
            FieldDataType fieldType,
            bool allowBlank,
            bool isPrimaryField, 
            bool generateHistory, 
            decimal defaultValue, 
            int leftPrecision, 
            int rightPrecision,
            PickListAttribute dropdownList)
        {
            FieldDescriptor fd = this.newFieldDescriptor(fieldName, fieldAlias, fieldType, allowBlank, isPrimaryField, generateHistory);
            
            // DecimalPrecision and the picklist are applied only when fieldType is Decimal. The
            // default value is applied for every type just before saving.
            if (fieldType == FieldDataType.Decimal)
            {
                fd.Attributes[FieldProperty.DecimalPrecision] = new DecimalPrecisionAttribute(leftPrecision, rightPrecision);
                if (dropdownList != null)
                {
                    fd.Attributes[FieldProperty.PickList] = dropdownList;
                }
            }
            fd.Attributes[FieldProperty.DefaultValue] = new DefaultValueAttribute(defaultValue);
            actfwk.Fields.Save(fd);
        }
        #endregion addField_Decimal() Method

        #region addField_YesNo() Methods
        /// <summary>
        /// Creates and a new YesNo Field and adds it to the Specified Record Type based on the
        /// boolean flag passed in.
        /// </summary>
        public void addField_YesNo(string fieldName, bool allowBlank = true, bool isPrimaryField = false, bool generateHistory = false, bool defaultValue = false)
        {
            // Delegates with the name as alias.
            addField_YesNo(fieldName, fieldName, allowBlank, isPrimaryField, generateHistory, defaultValue);
        }

        /// <summary>
        /// Creates and a new YesNo Field and adds it to the Specified Record Type based on the
        /// boolean flag passed in.  This version allows the Aliased name of the field to be
        /// different than the Column Name.
        /// </summary>
        private void addField_YesNo(string fieldName, string fieldAlias, bool allowBlank = true, bool isPrimaryField = false, bool generateHistory = false, bool defaultValue = false)
        {
            // Boolean-typed field whose default is the given bool.
            Act.Framework.Database.FieldDescriptor fd = this.newFieldDescriptor(fieldName, fieldAlias, FieldDataType.Boolean, allowBlank, isPrimaryField, generateHistory);
            fd.Attributes[FieldProperty.DefaultValue] = new DefaultValueAttribute(defaultValue);
            actfwk.Fields.Save(fd);
        }
        #endregion addField_YesNo() Methods

        #region Accessor Methods
        /// <summary>
        /// Matches on the team's Name. A null team throws NullReferenceException.
        /// </summary>
        public Act.Framework.MutableEntities.Accessor getAccessor_ForTeam(Act.Framework.Teams.Team t)
        {
            return getAccessor_ForTeam(t.Name);
        }

        /// <summary>
        /// Finds the accessor whose AccessorType text and Name, concatenated, equal "Team" followed
        /// by teamName; team "Sales" matches an accessor whose type prints as "Team" and whose name
        /// is "Sales". The comparison is case-sensitive, and the list always comes from the
        /// Contacts manager whatever recordType is. An empty name or no match returns
        /// Accessor.Empty.
        /// </summary>
        public Act.Framework.MutableEntities.Accessor getAccessor_ForTeam(string teamName)
        {
            Accessor[] list;
            string userText;
            int i;
            AccessorType type;

            if (string.IsNullOrEmpty(teamName))
            {
                return Accessor.Empty;
            }

            userText = string.Concat("Team", teamName);
            list = actfwk.Contacts.GetAccessors();
            for (i = 0; i < list.Length; i++)
            {
                type = list[i].AccessorType;
                if (string.Concat(type.ToString(), list[i].Name) == userText)
                {
                    return list[i];
                }
            }
            return Accessor.Empty;
        }

        /// <summary>
        /// Matches on the user's DisplayName, not the logon name. A null user throws.
        /// </summary>
        public Act.Framework.MutableEntities.Accessor getAccessor_ForUser(Act.Framework.Users.User u)
        {
            return getAccessor_ForUser(u.DisplayName);
        }

        /// <summary>
        /// Same concatenation match as the team lookup, with "User" as the prefix, but with no
        /// blank-name guard; the first matching accessor wins.
        /// </summary>
        public Act.Framework.MutableEntities.Accessor getAccessor_ForUser(string userName)
        {
            Accessor[] list;
            string userText;
            int i;
            AccessorType type;

            list = actfwk.Contacts.GetAccessors();
            userText = string.Concat("User", userName);
            for (i = 0; i < list.Length; i++)
            {
                type = list[i].AccessorType;
                if (string.Concat(type.ToString(), list[i].Name) == userText)
                {
                    return list[i];
                }
            }
            return Accessor.Empty;
        }

        /// <summary>
        /// Resolves the field against recordType.
        /// </summary>
        public Act.Framework.MutableEntities.Accessor getAccessor_ForUser_FromField(Act.Framework.MutableEntities.MutableEntity entity, string fieldName)
        {
            return getAccessorForUser_FromField(entity, getFieldDescriptor(fieldName));
        }

        /// <summary>
        /// Reads the field's text as a user name, finds the user through the library and returns
        /// that user's accessor. A null descriptor, a blank field, a user that cannot be found or
        /// any exception during the user lookup all give Accessor.Empty.
        /// </summary>
        public Act.Framework.MutableEntities.Accessor getAccessorForUser_FromField(Act.Framework.MutableEntities.MutableEntity entity, Act.Framework.MutableEntities.MutableEntityFieldDescriptor fd)
        {
            string accessorName = "";
            if (fd != null)
            {
                accessorName = getField_String(entity, fd);
                if (accessorName != string.Empty)
                {
                    try
                    {
                        User u = ac.Users.getUser(accessorName, null, true);
                        if (u != null)
                        {
                            return getAccessor_ForUser(u);
                        }
                    }
                    catch { }
                }
            }
            return Accessor.Empty;
        }
        #endregion

        #region Data Check Methods
        /// <summary>
        /// Fills emptyFields with the display names of primary fields whose raw value is null, and
        /// returns true when there are none. Only null counts as empty, so DBNull or an empty
        /// string pass the check. A recordType with no primary descriptor array (null) throws
        /// NullReferenceException at Length.
        /// </summary>
        public bool check_AllPrimaryFieldsHaveValues(MutableEntity entity, out List<string> emptyFields)
        {
            MutableEntityFieldDescriptor[] allPrimaryFields;

            emptyFields = new List<string>();
            allPrimaryFields = GetPrimaryFieldDescriptors();
            for (int i = 0; i < allPrimaryFields.Length; i++)
            {
                MutableEntityFieldDescriptor fd;
                fd = allPrimaryFields[i];
                if (fd.GetValue(entity) == null)
                {
                    emptyFields.Add(fd.DisplayName);
                }
            }
            return emptyFields.Count == 0;
        }
        #endregion

        #region Conversion Methods
        /// <summary>
        /// Collects the IDs in enumeration order and fetches them again as contacts. How IDs of
        /// other record kinds are handled is left to the framework call.
        /// </summary>
        public ContactList ConvertToContactList(Act.Framework.MutableEntities.MutableEntityList meList)
        {
            List<Guid> idList;
            idList = new List<Guid>();
            foreach (MutableEntity entity in meList)
            {
                idList.Add(entity.ID);
            }
            return actfwk.Contacts.GetContactsByID(null, idList.ToArray());
        }

        /// <summary>
        /// Same ID round trip, fetching companies.
        /// </summary>
        public CompanyList ConvertToCompanyList(Act.Framework.MutableEntities.MutableEntityList meList)
        {
            List<Guid> idList;
            idList = new List<Guid>();
            foreach (MutableEntity entity in meList)
            {
                idList.Add(entity.ID);
            }
            return actfwk.Companies.GetCompaniesByID(null, idList.ToArray());
        }

        /// <summary>
        /// Same ID round trip, fetching groups.
        /// </summary>
        public GroupList ConvertToGroupList(Act.Framework.MutableEntities.MutableEntityList meList)
        {
            List<Guid> idList;
            idList = new List<Guid>();
            foreach (MutableEntity entity in meList)
            {
                idList.Add(entity.ID);
            }
            return actfwk.Groups.GetGroupsByID(null, idList.ToArray());
        }

        /// <summary>
        /// Same ID round trip, fetching opportunities.
        /// </summary>
        public OpportunityList ConvertToOpportunityList(Act.Framework.MutableEntities.MutableEntityList meList)
        {
            List<Guid> idList;
            idList = new List<Guid>();
            foreach (MutableEntity entity in meList)
            {
                idList.Add(entity.ID);
            }
            return actfwk.Opportunities.GetOpportunitiesByID(null, idList.ToArray());
        }
        #endregion
        #endregion
    }
}
