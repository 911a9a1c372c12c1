/*
 * Wraps one Act! custom sub-entity table, whose records have type T, behind name-based record and
 * field helpers. InitialiseEntity must run first: it resolves the entity descriptor and the
 * sub-entity manager, and almost every other method calls through that manager. Records are
 * created, linked to companies, contacts and opportunities, looked up by parent or ID, and
 * deleted. Field reads resolve a descriptor by name with getFieldDescriptor and then convert the
 * raw value to bool, date, number, phone or text. Field writes go through setField, which coerces
 * loose input to the field's Act type and by default skips the write when the stored value already
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;

namespace IxviVex
{
    /// <summary>
    /// Typed helper around a single custom sub-entity; T must be the record class that the table's
    /// manager produces, or the manager cast in InitialiseEntity yields null.
    /// </summary>
    public class CustomTables<T> where T : Act.Framework.CustomEntities.CustomSubEntity
    {
        /// <summary>
        /// Shared library object that supplies the framework connection and the date, time and
        /// phone parsing helpers used by setField.
        /// </summary>
        private ActLibrary al;
        /// <summary>
        /// Framework connection taken from the library at construction; used for entity, contact,
        /// company, picklist and phone lookups.
        /// </summary>
        private Act.Framework.ActFramework actfwk;
        /// <summary>
        /// Strings counted as true by getField_Bool when Boolean.TryParse rejects them; matching is
        /// exact, so "Y" is true but "y" is not.
        /// </summary>
        private List<string> TrueValues;

        /// <summary>
        /// The library must already hold an open framework connection, because actfwk is copied
        /// from it here and not refreshed later.
        /// </summary>
        public CustomTables(ActLibrary actLibrary)
        {
            al = actLibrary;
            actfwk = al.actfwk;
            TrueValues = new List<string> { "T", "True", "true", "t", "Yes", "yes", "Y" };
        }

        /// <summary>
        /// Descriptor of the table this instance works on; stays null until InitialiseEntity finds
        /// a match.
        /// </summary>
        public Act.Framework.CustomEntities.CustomEntityDescriptor ed { get; set; }
        /// <summary>
        /// Manager for T records; assigned only by InitialiseEntity, so record and field methods
        /// throw a null reference until that call succeeds.
        /// </summary>
        public Act.Framework.CustomEntities.CustomSubEntityManager<T> manager { get; set; }

        /// <summary>
        /// Returns the internal name of the resolved table, or an empty string before a successful
        /// InitialiseEntity.
        /// </summary>
        public string EntityName
        {
            get
            {
                if (ed != null)
                    return ed.Name;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Resolves the table first by an exact descriptor lookup, then by scanning all custom
        /// sub-entities for a case-insensitive match on either Name or DisplayName; the first match
        /// in the array wins.
        /// </summary>
        public void InitialiseEntity(string entityName)
        {
            ed = actfwk.CustomEntities.GetEntityDescriptor(entityName);

            if (ed == null)
            {
                // Fallback for callers that pass a display name or a name with different casing
                // that the direct lookup does not find.
                Act.Framework.CustomEntities.CustomEntityDescriptor[] eds = actfwk.CustomEntities.GetCustomSubEntities();

                if (eds != null && eds.Length > 0)
                {
                    foreach (Act.Framework.CustomEntities.CustomEntityDescriptor d in eds)
                    {
                        if (d.Name.Equals(entityName, StringComparison.CurrentCultureIgnoreCase)
                            || d.DisplayName.Equals(entityName, StringComparison.CurrentCultureIgnoreCase))
                        {
                            ed = d;
                            break;
                        }
                    }
                }
            }
            // When no table matches, ed stays null and manager keeps its previous value, so a
            // failed call leaves an earlier initialisation in place.
            if (ed != null)
            {
                // The as-cast yields null if T does not match the manager type the framework
                // returns.
                manager = actfwk.CustomEntities.GetSubEntityManager<T>(ed) as Act.Framework.CustomEntities.CustomSubEntityManager<T>;
            }
        }
        /// <summary>
        /// Counts records by loading the full entity list through the manager, so the cost grows
        /// with table size; a null list counts as 0.
        /// </summary>
        public int GetRecordCount()
        {
            Act.Framework.CustomEntities.CustomEntityList<T> rs = manager.GetCustomEntities();
            if (rs != null)
                return rs.Count;

            return 0;
        }

        //added 26 Aug 2011 to allow management and extraction of contacts linked to custom table

        public Act.Framework.Companies.Company GetCompany(T record)
        {
            // Only the first linked company is returned; other links are ignored, and null means
            // no company is linked.
            Act.Framework.Companies.CompanyList cl = record.GetCompanies();
            if (cl != null && cl.Count > 0)
                return cl[0];

            return null;
        }
        /// <summary>
        /// Returns the first linked contact, or null when the record has none; SetContact uses this
        /// to detect a change.
        /// </summary>
        public Act.Framework.Contacts.Contact GetContact(T record)
        {
            Act.Framework.Contacts.ContactList cl = record.GetContacts();
            if (cl != null && cl.Count > 0)
            {
                return cl[0];
            }
            return null;
        }
        /// <summary>
        /// A null contact clears every contact link; otherwise the record is re-linked to just this
        /// contact, and only when no contact is linked yet or the first linked contact has a
        /// different ID.
        /// </summary>
        public void SetContact(T record, Act.Framework.Contacts.Contact contact)
        {
            Act.Framework.Contacts.Contact currentContact = GetContact(record);
            if (contact == null)
            {
                ClearContacts(record);
            }
            else if ((currentContact != null && contact != null && contact.ID != currentContact.ID) || currentContact == null)
            {
                // Wraps the single contact in a contact list because SetContacts takes a list.
                record.SetContacts(actfwk.Contacts.GetContactAsContactList(contact));
            }
        }
        public void ClearContacts(T record)
        {
            record.ClearContacts();
        }
        //main record get/set functions

        public Act.Framework.CustomEntities.CustomEntityFieldDescriptor getFieldDescriptor(string fieldName)
        {
            // Naming rule: when the second character is upper case, for example "aBc", the name is
            // treated as the metadata name; otherwise, for example "Amount", it is treated as the
            // display name.
            bool requiresExactName = false;

            // if second character is Capital then tell the search logic to exactly match the passed in fieldName
            if (fieldName.Length > 1)
                requiresExactName = char.IsUpper(fieldName[1]); else requiresExactName = false;

            Act.Framework.CustomEntities.CustomEntityFieldDescriptor fieldDesc = null;
            try
            {
                // A lookup that returns null without throwing skips the column-name attempt below
                // and goes straight to the full scan.
                if (requiresExactName)
                    fieldDesc = manager.GetCustomEntityFieldDescriptor(fieldName, Act.Framework.MutableEntities.FieldNameType.Metadata);
                else
                    fieldDesc = manager.GetCustomEntityFieldDescriptor(fieldName, Act.Framework.MutableEntities.FieldNameType.DisplayName);
            }
            catch (Exception)
            {
                try
                {
                    // Second attempt, made only when the first lookup threw, treating the name as
                    // a database column name.
                    fieldDesc = manager.GetCustomEntityFieldDescriptor(fieldName, Act.Framework.MutableEntities.FieldNameType.ColumnName);
                }
                catch (Exception)
                {
                }


            }
            if (fieldDesc == null)
            {
                //fallback to search of all fields
                try
                {
                    // Last resort: compare the name case-insensitively with the display name of
                    // every descriptor, using invariant culture.
                    Act.Framework.CustomEntities.CustomEntityFieldDescriptor[] fds = manager.GetCustomEntityFieldDescriptors();

                    for (int i = 0; i < fds.Length; i++)
                    {
                        Act.Framework.CustomEntities.CustomEntityFieldDescriptor fd;
                        try
                        {
                            fd = fds[i] as Act.Framework.CustomEntities.CustomEntityFieldDescriptor;
                        }
                        catch
                        {
                            continue;
                        }
                        if (fieldName.Equals(fd.DisplayName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            fieldDesc = fd;
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                    // Used only when the custom descriptor scan throws; the matching mutable
                    // descriptor is as-cast, so a match of another type leaves fieldDesc null and
                    // leads to the exception below.
                    Act.Framework.MutableEntities.MutableEntityFieldDescriptor[] mfds = manager.GetMutableEntityFieldDescriptors();
                    for (int i = 0; i < mfds.Length; i++)
                    {
                        Act.Framework.MutableEntities.MutableEntityFieldDescriptor mfd = mfds[i];
                        if (fieldName.Equals(mfd.DisplayName, StringComparison.InvariantCultureIgnoreCase))
                        {
                            fieldDesc = mfd as Act.Framework.CustomEntities.CustomEntityFieldDescriptor;
                            break;
                        }
                    }
                }

            }
            // Every name-based getter and setter calls this method, so an unknown field name
            // surfaces as this exception in the caller.
            if (fieldDesc == null)
                throw new Exception(string.Format("Could not find field '{0}'", fieldName));

            return fieldDesc;

        }
        /// <summary>
        /// Creates a record through the manager without linking it or calling Update.
        /// </summary>
        public T NewSubEntity()
        {
            return manager.CreateCustomEntity();
        }

        /// <summary>
        /// Returns null, creating nothing, when there is no company list and no non-empty contact
        /// list; a non-null but empty company list still counts as input and is set on the record.
        /// </summary>
        public T NewSubEntity(Act.Framework.Companies.CompanyList companies, Act.Framework.Contacts.ContactList contacts)
        {
            if (companies == null && (contacts == null || contacts.Count == 0))
                return null;

            T r = NewSubEntity();
            if (companies != null)
            {
                r.SetCompanies(companies);
            }
            if (contacts != null && contacts.Count > 0)
            {
                r.SetContacts(contacts);
            }
            // Update is called on the new record after its links are set.
            r.Update();
            return r;

        }

        /// <summary>
        /// Optional-parameter overload that links at most one company, contact and opportunity,
        /// each wrapped in a one-item list; it creates nothing when all three are null.
        /// </summary>
        public T NewSubEntity(Act.Framework.Companies.Company company = null, Act.Framework.Contacts.Contact contact = null, Act.Framework.Opportunities.Opportunity opportunity = null)
        {
            //added 15 Jan 2014 in order to ensure that nulls are not set in the record
            if (company == null && contact == null && opportunity == null) return null;

            T r = NewSubEntity();
            if (company != null)
            {
                r.SetCompanies(al.actfwk.Companies.GetCompanyAsCompanyList(company));
            }
            if (contact != null)
            {
                r.SetContacts(al.actfwk.Contacts.GetContactAsContactList(contact));
            }
            if (opportunity != null)
            {
                r.SetOpportunities(al.actfwk.Opportunities.GetOpportunityAsOpportunityList(opportunity));
            }
            r.Update();
            return r;
        }

        //added 13 Mar 2013. to allow filtering of criteria (be sure to use fields of the actual record type of T).
        public Act.Framework.CustomEntities.CustomEntityList<T> GetSubEntities(Act.Framework.Companies.Company company, Act.Shared.Collections.SortCriteria[] sortBy = null, Act.Framework.IFilterCriteria[] filter = null)
        {
            // Returns records under the given company with optional sorting and filtering; filter
            // criteria must refer to fields of T's table.
            return manager.GetCustomSubEntities(company, sortBy, filter);
        }

        //Added 04 sep 2013. to allow all (somewhat like collection view). But does not restrict the link criteria, to allow Report entities to be linked to multiple parent entities.
        public Act.Framework.CustomEntities.CustomEntityList<T> GetSubEntities(Act.Framework.Contacts.Contact contact, Act.Shared.Collections.SortCriteria[] sortBy = null, Act.Framework.IFilterCriteria[] filter = null)
        {
            // Same query keyed by a contact.
            return manager.GetCustomSubEntities(contact, sortBy, filter);
        }

        public Act.Framework.CustomEntities.CustomEntityList<T> GetSubEntities(Act.Framework.Groups.Group group, Act.Shared.Collections.SortCriteria[] sortBy = null, Act.Framework.IFilterCriteria[] filter = null)
        {
            // Same query keyed by a group.
            return manager.GetCustomSubEntities(group, sortBy, filter);
        }

        public Act.Framework.CustomEntities.CustomEntityList<T> GetSubEntities(Act.Framework.Opportunities.Opportunity opportunity, Act.Shared.Collections.SortCriteria[] sortBy = null, Act.Framework.IFilterCriteria[] filter = null)
        {
            // Same query keyed by an opportunity.
            return manager.GetCustomSubEntities(opportunity, sortBy, filter);
        }

        // only returns all the child entities - For when the Record is not restricted to a parent
        public Act.Framework.CustomEntities.CustomEntityList<T> GetSubEntities(Act.Framework.IFilterCriteria[] filter = null, Act.Shared.Collections.SortCriteria[] sortBy = null)
        {
            // Returns every record in the table, with no parent restriction; the parameter order
            // is filter then sort, the reverse of the parent-keyed overloads.
            return manager.GetCustomEntities(sortBy, filter);
        }

        /// <summary>
        /// Accepts the ID as text; a malformed GUID string, or any exception from the lookup, gives
        /// null instead of an exception.
        /// </summary>
        public T GetSubEntity_ById(string idString)
        {

            try
            {
                Guid id = new Guid(idString);
                return GetSubEntity_ById(id);
            }
            catch
            {
                return null;
            }
        }


            /// <summary>
            /// Looks up by GUID with a null first argument and returns the first match, or null
            /// when no record has that ID.
            /// </summary>
            public T GetSubEntity_ById(Guid id)
            {
                Act.Framework.CustomEntities.CustomEntityList<T> rl = manager.GetCustomEntitiesByID(null, id);

                if (rl != null && rl.Count > 0)
                {
                    return rl[0];
                }

                return null;

            }

            //start of a series of get / set functions for the custom entity fields

            public Act.Framework.Phones.PhoneNumberFieldDescriptor getPhoneNumberFieldDescriptor(Act.Framework.MutableEntities.MutableEntityFieldDescriptor fd)
            {
                // Phone descriptors are keyed by "TableName.ColumnName" of the underlying field,
                // so a field on table X and column Y is fetched as "X.Y".
                return actfwk.PhoneManager.GetPhoneNumberFieldDescriptor(fd.TableName + "." + fd.ColumnName);
            }

            /// <summary>
            /// Raw value as the framework stores it, which can be null, DBNull or a typed object;
            /// the typed getters below build on this.
            /// </summary>
            public object getField(T entity, Act.Framework.CustomEntities.CustomEntityFieldDescriptor fd)
            {
                return fd.GetValue(entity);
            }

            public object getField(T entity, string fieldName)
            {
                return getFieldDescriptor(fieldName).GetValue(entity);
            }

            /// <summary>
            /// Name-based bool read; an unknown name throws from getFieldDescriptor rather than
            /// returning false.
            /// </summary>
            public bool getField_Bool(T entity, string fieldName)
            {
                return getField_Bool(entity, getFieldDescriptor(fieldName));
            }

            /// <summary>
            /// Converts the stored value to bool: a bool as is; a string via Boolean.TryParse and
            /// then the TrueValues list; an int or decimal as true when greater than zero;
            /// everything else, including null, DBNull and a null field or entity, as false.
            /// </summary>
            public bool getField_Bool(T entity, Act.Framework.CustomEntities.CustomEntityFieldDescriptor fd)
            {
                if (fd != null && entity != null)
                {
                    object obj = getField(entity, fd);
                    if (obj != DBNull.Value && obj != null)
                    {
                        if (obj is bool)
                        {
                            return (bool)obj;
                        }
                        if (obj is string)
                        {
                            bool result;
                            // "True" or "FALSE" parse here in any casing, so the list check only
                            // adds short forms such as "Y" or "Yes".
                            if (Boolean.TryParse(obj.ToString(), out result))
                            {
                                return result;
                            }
                            else if (TrueValues.Contains((string)obj))
                            {
                                return true;
                            }
                        }
                        else if (obj is int)
                        {
                            return ((int)obj) > 0;
                        }
                        else if (obj is decimal)
                        {
                            return ((decimal)obj) > 0;
                        }

                    }
                }
                return false;
            }

            /// <summary>
            /// Maps the bool reading to one of two caller-supplied strings, for example "Yes" and
            /// "No" for display.
            /// </summary>
            public string getField_Bool(T entity, string fieldName, string trueValue, string falseValue)
            {
                if (!getField_Bool(entity, fieldName))
                    return falseValue;

                return trueValue;
            }
            public string getField_Bool(T entity, Act.Framework.CustomEntities.CustomEntityFieldDescriptor fd, string trueValue, string falseValue)
            {
                if (!getField_Bool(entity, fd))
                    return falseValue;

                return trueValue;
            }

            /// <summary>
            /// Name-based date read; returns DateTime.MinValue when the field is empty.
            /// </summary>
            public DateTime getField_DateTime(T entity, string fieldName)
            {
                return getField_DateTime(entity, getFieldDescriptor(fieldName));
            }

            /// <summary>
            /// Returns a stored DateTime directly, parses a string with the current culture's date
            /// rules, and otherwise returns DateTime.MinValue as the empty marker.
            /// </summary>
            public DateTime getField_DateTime(T entity, Act.Framework.CustomEntities.CustomEntityFieldDescriptor fd)
            {
                if (fd != null && entity != null)
                {
                    object obj = getField(entity, fd);
                    if (obj != DBNull.Value && obj != null)
                    {
                        if (obj is DateTime)
                            return (DateTime)obj;

                        DateTime result;
                        if (obj.GetType() == typeof(string) && DateTime.TryParse(obj.ToString(), out result))
                            return result;
                    }
                }
                return DateTime.MinValue;
            }
            public DateTime? getField_DateTimeN(T entity, string fieldName)
            {
                return getField_DateTimeN(entity, getFieldDescriptor(fieldName));
            }

            /// <summary>
            /// Turns the DateTime.MinValue marker into null, so a stored value equal to MinValue
            /// cannot be told apart from an empty field.
            /// </summary>
            public DateTime? getField_DateTimeN(T entity, Act.Framework.CustomEntities.CustomEntityFieldDescriptor fd)
            {
                DateTime result = getField_DateTime(entity, fd);

                if (result == DateTime.MinValue)
                    return null;

                return result;
            }

            public decimal getField_Decimal(T entity, string fieldName)
            {
                return getField_Decimal(entity, getFieldDescriptor(fieldName));
            }

            /// <summary>
            /// Non-nullable form that reads an empty or unparsable value as 0.
            /// </summary>
            public decimal getField_Decimal(T entity, Act.Framework.CustomEntities.CustomEntityFieldDescriptor fd)
            {
                decimal? result = getField_DecimalN(entity, fd);

                if (result != null)
                    return result.Value;

                return decimal.Zero;
            }

            public decimal? getField_DecimalN(T entity, string fieldName)
            {
                Act.Framework.CustomEntities.CustomEntityFieldDescriptor fd = getFieldDescriptor(fieldName);
                return getField_DecimalN(entity, fd);
            }

            /// <summary>
            /// Accepts a decimal, an int widened to decimal, or a string that Decimal.TryParse
            /// accepts under the current culture; anything else gives null.
            /// </summary>
            public decimal? getField_DecimalN(T entity, Act.Framework.CustomEntities.CustomEntityFieldDescriptor fd)
            {
                if (fd != null && entity != null)
                {
                    object obj = fd.GetValue(entity);
                    if (obj != null)
                    {
                        if (obj is decimal)
                        {
                            return (decimal)obj;
                        }
                        if (obj is int)
                        {
                            return (decimal)(int)obj;
                        }
                        decimal result;
                        if (obj is string && Decimal.TryParse((String)obj, out result))
                        {
                            return result;
                        }
                    }
                }
                return null;
            }


            public int getField_Int(T entity, string fieldName)
            {
                return getField_Int(entity, getFieldDescriptor(fieldName));
            }

            /// <summary>
            /// Non-nullable form that reads an empty or unparsable value as 0.
            /// </summary>
            public int getField_Int(T entity, Act.Framework.CustomEntities.CustomEntityFieldDescriptor fd)
            {
                int? result = getField_IntN(entity, fd);

                if (result != null)
                    return result.Value;

                return 0;
            }

            public int? getField_IntN(T entity, string fieldName)
            {
                return getField_IntN(entity, getFieldDescriptor(fieldName));
            }

            /// <summary>
            /// Accepts an int, a decimal rounded by Convert.ToInt32, which rounds ties to even so
            /// 2.5 becomes 2 and 3.5 becomes 4, or a parsable string; a decimal outside the int
            /// range throws OverflowException.
            /// </summary>
            public int? getField_IntN(T entity, Act.Framework.CustomEntities.CustomEntityFieldDescriptor fd)
            {
                if (fd != null && entity != null)
                {
                    object obj = fd.GetValue(entity);
                    if (obj != null)
                    {
                        if (obj is int)
                        {
                            return (int)obj;
                        }
                        if (obj is decimal)
                        {
                            return Convert.ToInt32((decimal)obj);
                        }
                        int result;
                        if (obj is string && Int32.TryParse((String)obj, out result))
                        {
                            return result;
                        }
                    }
                }
                return null;
            }

            public Act.Framework.Phones.PhoneNumber getField_Phone(T entity, string fieldName)
            {
                return getField_Phone(entity, getFieldDescriptor(fieldName));
            }

            /// <summary>
            /// Reads the value through the phone descriptor instead of the plain field descriptor
            /// and returns the framework phone object, or null when no phone descriptor exists.
            /// </summary>
            public Act.Framework.Phones.PhoneNumber getField_Phone(T entity, Act.Framework.CustomEntities.CustomEntityFieldDescriptor fd)
            {
                if (fd != null && entity != null)
                {
                    Act.Framework.Phones.PhoneNumberFieldDescriptor pfd = getPhoneNumberFieldDescriptor(fd);
                    if (pfd != null)
                    {
                        Act.Framework.Phones.PhoneNumber phone = (Act.Framework.Phones.PhoneNumber)pfd.GetValue(entity);
                        return phone;
                    }
                }
                return null;
            }

            /// <summary>
            /// The pseudo-name "System-ID", matched ignoring case, returns the record's GUID in
            /// hyphenated "D" form without a descriptor lookup.
            /// </summary>
            public string getField_String(T entity, string fieldName, string stringFormat = null)
            {
                if (fieldName.Equals("System-ID", StringComparison.CurrentCultureIgnoreCase))
                {
                    return entity.ID.ToString("D");
                }

                return getField_String(entity, getFieldDescriptor(fieldName), stringFormat);
            }

            /// <summary>
            /// Same as getField_StringN but maps null to an empty string, so callers can use string
            /// methods without a null check.
            /// </summary>
            public string getField_String(T entity, Act.Framework.CustomEntities.CustomEntityFieldDescriptor fd, string stringFormat = null)
            {
                string result = getField_StringN(entity, fd, stringFormat);
                if (result == null)
                    return string.Empty;
                else
                    return result;
            }

            public string getField_StringN(T entity, string fieldName, string stringFormat = null)
            {
                return getField_StringN(entity, getFieldDescriptor(fieldName), stringFormat);
            }

            /// <summary>
            /// Formats the stored value as text; strings come back unchanged, null or a null field
            /// or entity gives null, and other types take the branches below.
            /// </summary>
            public string getField_StringN(T entity, Act.Framework.CustomEntities.CustomEntityFieldDescriptor fd, string stringFormat = null)
            {
                bool hasFormat = !string.IsNullOrWhiteSpace(stringFormat);
                if (fd != null && entity != null)
                {
                    object obj = getField(entity, fd);
                    if (obj != null)
                    {

                        if (obj is string)
                            return (string)obj;

                        if (obj is DateTime)
                        {
                            // DateTime.MinValue is the empty marker for dates, so it formats as an
                            // empty string.
                            if ((DateTime)obj == DateTime.MinValue)
                                return string.Empty;

                            // A caller's format wins; otherwise DateTime fields use
                            // day/month/year, Time fields use the current culture's short time,
                            // and other date types use its short date.
                            if (hasFormat)
                                return ((DateTime)obj).ToString(stringFormat);

                            if (fd.ACTFieldType == Act.Framework.Database.FieldDataType.DateTime)
                                return ((DateTime)obj).ToString("dd/MM/yyyy");
                            if (fd.ACTFieldType == Act.Framework.Database.FieldDataType.Time)
                                return ((DateTime)obj).ToShortTimeString();

                            return ((DateTime)obj).ToShortDateString();
                        }
                        // Money values use the current culture's currency format and ignore any
                        // caller format; other decimals use the caller format when given,
                        // otherwise they fall through to ToString.
                        if (obj is decimal)
                        {
                            if (fd.ACTFieldType == Act.Framework.Database.FieldDataType.Money)
                                return ((decimal)obj).ToString("C");
                            else if (hasFormat)
                                return ((decimal)obj).ToString(stringFormat);
                        }
                        else if (fd.ACTFieldType == Act.Framework.Database.FieldDataType.Phone)
                        {
                            // The format value "RemoveHTMLTags" is used here as a flag; when it
                            // applies, only the digit characters of the value are kept.
                            if (stringFormat == "RemoveHTMLTags")
                            {
                                if (obj != null)
                                {
                                    if (obj is string)
                                    {
                                        StringBuilder sb = new StringBuilder();
                                        string htmlstr = (string)obj;
                                        for (int i = 0; i < htmlstr.Length; i++)
                                        {
                                            char c = htmlstr[i];
                                            if (Char.IsDigit(c))
                                                sb.Append(c);
                                        }
                                        return sb.ToString();

                                    }
                                }
                            }
                        }

                        // Fallback for every other type, such as ints, bools or phone objects,
                        // using that type's own ToString.
                        return obj.ToString();
                    }
                }
                return null;
            }

            public string getField_StringHTML(T entity, string fieldName, string stringFormat = null)
            {
                return getField_StringHTML(entity, getFieldDescriptor(fieldName), stringFormat);
            }


            /// <summary>
            /// HTML-encodes the text, then turns line breaks into &lt;br/&gt;; when the platform
            /// newline is present, lone "\n" characters elsewhere in the same value are left as
            /// they are.
            /// </summary>
            public string getField_StringHTML(T entity, Act.Framework.CustomEntities.CustomEntityFieldDescriptor fd, string stringFormat = null)
            {
                string result = getField_StringN(entity, fd, stringFormat);
                if (!string.IsNullOrEmpty(result))
                {
                    result = System.Net.WebUtility.HtmlEncode(result);
                    if (result.Contains(Environment.NewLine))
                        result = result.Replace(Environment.NewLine, "<br/>");
                    else if (result.Contains("\n"))
                        result = result.Replace("\n", "<br/>");
                }
                return result;
            }



            public string getField_String(T entity, string fieldName, bool returnListDescription)
            {
                return getField_String(entity, getFieldDescriptor(fieldName), returnListDescription);
            }

            /// <summary>
            /// When returnListDescription is set and the field has a picklist, returns the
            /// description of the item whose value matches the stored text; with no match or a
            /// blank description, the stored text is returned.
            /// </summary>
            public string getField_String(T entity, Act.Framework.CustomEntities.CustomEntityFieldDescriptor fd, bool returnListDescription)
            {
                string value = getField_String(entity, fd, (string)null);
                if (!string.IsNullOrWhiteSpace(value) && returnListDescription)
                {
                    Act.Framework.PickLists.PickList pl = actfwk.PickLists.GetPickList(fd);
                    if (pl != null)
                    {
                        // Looks up the picklist item by its stored string value; the second
                        // argument is passed as true.
                        Act.Framework.PickLists.PickListItem pi = pl.Items.FindByStringValue(value, true);
                        if (pi != null && !string.IsNullOrWhiteSpace(pi.Description))
                            return pi.Description;
                    }
                }
                return value;
            }

            public string getField_String_ToUpper(T entity, string fieldName)
            {
                return getField_String_ToUpper(entity, getFieldDescriptor(fieldName));
            }

            /// <summary>
            /// Upper-cases with the current culture; an empty value stays empty.
            /// </summary>
            public string getField_String_ToUpper(T entity, Act.Framework.CustomEntities.CustomEntityFieldDescriptor fd)
            {
                string value = getField_String(entity, fd, (string)null);
                if (!String.IsNullOrEmpty(value))
                    return value.ToUpper();
                else
                    return string.Empty;
            }

            public string getField_String_ToLower(T entity, string fieldName)
            {
                return getField_String_ToLower(entity, getFieldDescriptor(fieldName));
            }

            /// <summary>
            /// Lower-cases with the current culture; an empty value stays empty.
            /// </summary>
            public string getField_String_ToLower(T entity, Act.Framework.CustomEntities.CustomEntityFieldDescriptor fd)
            {
                string value = getField_String(entity, fd, (string)null);
                if (!String.IsNullOrEmpty(value))
                    return value.ToLower();
                else
                    return string.Empty;
            }

            public string getField_String_ToInitialCaps(T entity, string fieldName)
            {
                return getField_String_ToInitialCaps(entity, getFieldDescriptor(fieldName));
            }

            /// <summary>
            /// Capitalisation is delegated to the library helper; an empty value stays empty.
            /// </summary>
            public string getField_String_ToInitialCaps(T entity, Act.Framework.CustomEntities.CustomEntityFieldDescriptor fd)
            {
                string value = getField_String(entity, fd, (string)null);
                if (!String.IsNullOrEmpty(value))
                    return ActLibrary.ToInitialCaps(value);
                else
                    return string.Empty;
            }

            //return the selected values of a multi-select picklist
            public List<string> getField_MultiSelect(T entity, string fieldName)
            {
                return getField_MultiSelect(entity, getFieldDescriptor(fieldName));
            }

            //return the selected values of a multi-select picklist
            public List<string> getField_MultiSelect(T entity, Act.Framework.CustomEntities.CustomEntityFieldDescriptor fd)
            {
                // Splits the stored text on ';', drops zero-length parts and trims each one, so
                // "Red; Blue;;Green" gives [Red, Blue, Green]; an empty field gives an empty list,
                // never null.
                List<string> ss;
                string value = getField_String(entity, fd, (string)null);
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // RemoveEmptyEntries runs before Trim, so a part made only of spaces stays in
                    // the list as an empty string.
                    ss = new List<string>(value.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries));

                    if (ss.Count > 0)
                    {
                        for (int i = 0; i < ss.Count; i++)
                        {
                            ss[i] = ss[i].Trim();
                        }
                    }
                }
                else
                {
                    ss = new List<string>();
                }
                return ss;
            }

            /// <summary>
            /// Two nulls are equal and null against a value differs; with onlyCompareDate, 1 May
            /// 09:00 and 1 May 17:00 count as the same.
            /// </summary>
            private bool areValuesDifferent(DateTime? v1, DateTime? v2, bool onlyCompareDate)
            {
                if (!v1.HasValue && !v2.HasValue)
                    return false;

                if (!v1.HasValue && v2.HasValue)
                    return true;

                if (v1.HasValue && !v2.HasValue)
                    return true;

                if (onlyCompareDate)
                    return v1.Value.Date != v2.Value.Date;
                else
                    return v1.Value != v2.Value;
            }

            /// <summary>
            /// Null-aware integer comparison used by setField's unchanged check.
            /// </summary>
            private bool areValuesDifferent(int? v1, int? v2)
            {
                if (!v1.HasValue && !v2.HasValue)
                    return false;

                if (!v1.HasValue && v2.HasValue)
                    return true;

                if (v1.HasValue && !v2.HasValue)
                    return true;

                return v1.Value != v2.Value;
            }

            /// <summary>
            /// Null-aware decimal comparison; decimal equality ignores trailing zeros, so 1.50
            /// equals 1.5.
            /// </summary>
            private bool areValuesDifferent(decimal? v1, decimal? v2)
            {
                if (!v1.HasValue && !v2.HasValue)
                    return false;

                if (!v1.HasValue && v2.HasValue)
                    return true;

                if (v1.HasValue && !v2.HasValue)
                    return true;

                return v1.Value != v2.Value;
            }
            /// <summary>
            /// Ordinal, case-sensitive comparison; a change in case alone counts as different and
            /// is written.
            /// </summary>
            private bool areValuesDifferent(string v1, string v2)
            {
                if (v1 == null && v2 != null)
                    return true;

                if (v1 != null && v2 == null)
                    return true;

                return v1 != v2;
            }

            /// <summary>
            /// Name-based setter; an unknown field name throws from getFieldDescriptor.
            /// </summary>
            public bool setField(T entity, string fieldName, object value, bool onlyIfDifferent = true)
            {
                return setField(entity, getFieldDescriptor(fieldName), value, onlyIfDifferent);
            }

            /// <summary>
            /// Coerces value to the field's Act data type and writes it, returning true when a
            /// write happened; with onlyIfDifferent, most types are first compared with the stored
            /// value and nothing is written when they match. No Update is called here.
            /// </summary>
            public bool setField(T entity, Act.Framework.CustomEntities.CustomEntityFieldDescriptor fd, object value, bool onlyIfDifferent = true)
            {
                if (entity == null)
                    return false;

                if (fd == null)
                    return false;

                // Empty values are allowed unless the field carries an AllowEmptyField attribute
                // that forbids them; a missing attribute makes the cast throw and keeps the
                // default of true.
                bool allowEmpty = true;
                try
                {
                    allowEmpty = ((Act.Framework.MutableEntities.AllowEmptyFieldAttribute)fd.Attributes[typeof(Act.Framework.MutableEntities.AllowEmptyFieldAttribute)]).AllowEmpty;
                }
                catch { }



                // An empty string or any value whose ToString gives "" counts as empty.
                bool isValueNullOrEmpty = value == null || value.ToString() == string.Empty;

                // For a blank Yes/No input, the field's default value is used instead when it has
                // one, so the field is set to that default rather than cleared.
                if (fd.ACTFieldType == Act.Framework.Database.FieldDataType.Yes_No && isValueNullOrEmpty)
                {
                    try
                    {
                        value = ((Act.Framework.MutableEntities.DefaultFieldValueAttribute)fd.Attributes[typeof(Act.Framework.MutableEntities.DefaultFieldValueAttribute)]).DefaultValue;
                        isValueNullOrEmpty = false;
                    }
                    catch
                    {
                    }
                }
                else if (fd.ACTFieldType == Act.Framework.Database.FieldDataType.Date || fd.ACTFieldType == Act.Framework.Database.FieldDataType.DateTime || fd.ACTFieldType == Act.Framework.Database.FieldDataType.TimeOnly)
                {
                    // DateTime.MinValue is the empty marker for dates, matching the getters, so it
                    // clears the field.
                    if (value is DateTime)
                    {
                        if ((DateTime)value == DateTime.MinValue)
                        {
                            isValueNullOrEmpty = true;
                        }
                    }
                }

                // A field that must not be empty is left unchanged and reported as not written.
                if (!allowEmpty && isValueNullOrEmpty)
                    return false;

                // Clearing: with onlyIfDifferent, an already blank field is not touched; otherwise
                // an empty string is written whatever the field type.
                if (isValueNullOrEmpty)
                {
                    string v = getField_String(entity, fd, (string)null);
                    if (onlyIfDifferent)
                    {
                        if (string.IsNullOrWhiteSpace(v))
                            return false;
                    }
                    fd.SetValue(entity, "");
                    return true;
                }
                // Text form of the input, trimmed, used by every parsing branch below.
                string s = value.ToString().Trim();
                switch (fd.ACTFieldType)
                {
                    case Act.Framework.Database.FieldDataType.Date:
                    case Act.Framework.Database.FieldDataType.DateTime:
                    case Act.Framework.Database.FieldDataType.TimeOnly:
                        // Dates accept a DateTime, an OLE Automation double such as a spreadsheet
                        // serial date, or text parsed by the library; text that cannot be parsed
                        // stores null.
                        DateTime? dValue = null;
                        if (value is DateTime)
                            dValue = (DateTime)value;
                        else
                        {
                            if (typeof(double) == value.GetType())
                            {
                                // from excel
                                dValue = DateTime.FromOADate((double)value);
                            }
                            else
                            {


                                DateTime? v = al.parseDate(s);
                                if (v != null)
                                    dValue = v;
                                else
                                    dValue = null;
                            }
                        }
                        // Only the calendar date is compared, so changing only the time of day
                        // does not cause a write when onlyIfDifferent is set.
                        if (onlyIfDifferent)
                        {
                            DateTime? v = getField_DateTimeN(entity, fd);
                            if (!areValuesDifferent(v, dValue, true))
                                return false;
                        }
                        fd.SetValue(entity, dValue);
                        return true;

                    // Time fields always write and return true; there is no unchanged check. Text
                    // that the library cannot parse as a time clears the field.
                    case Act.Framework.Database.FieldDataType.Time:
                        if (value is DateTime)
                            fd.SetValue(entity, value);
                        else if (typeof(double) == value.GetType())
                        {
                            fd.SetValue(entity, DateTime.FromOADate((double)value));
                        }
                        else
                        {
                            DateTime? t = al.parseTime(s);
                            if (t != null)
                            {
                                fd.SetValue(entity, t);
                            }
                            else
                            {
                                fd.SetValue(entity, "");
                            }
                        }

                        return true;
                    case Act.Framework.Database.FieldDataType.Phone:
                        // Phone input is cut to 32 characters and then formatted by the library
                        // for the country of the entity's own address before it is stored; there
                        // is no unchanged check.
                        Act.Framework.Phones.PhoneNumberFieldDescriptor pfd = getPhoneNumberFieldDescriptor(fd);
                        string country = actfwk.PhoneManager.CountryNameFromEntity(entity);
                        if (s.Length > 32)
                        {
                            s = s.Substring(0, 32);
                        }
                        pfd.SetValue(entity, al.formatPhone(s, country, false));
                        return true;
                    case Act.Framework.Database.FieldDataType.Integer:
                        // Integers: an int is used directly; text first has a leading '$' and
                        // trailing '%' removed, so "$42" and "12%" both give their numbers.
                        int? iv = null;
                        if (value is int)
                            iv = (int)value;
                        else
                        {
                            try
                            {
                                iv = Convert.ToInt32(s.TrimStart(new char[] { '$' }).TrimEnd(new char[] { '%' }));
                            }
                            catch
                            {
                                // When Convert fails, digits are collected up to the first '.', so
                                // "1,234.56" becomes 1234; if there are no digits,
                                // Convert.ToInt32("") throws out of setField.
                                string ss = "";
                                for (int i = 0; i < s.Length; i++)
                                {
                                    char c = s[i];
                                    if (Char.IsDigit(c))
                                        ss += c.ToString();
                                    else if (c == '.')
                                    {
                                        break;
                                    }
                                }
                                iv = Convert.ToInt32(ss);
                            }
                        }
                        if (onlyIfDifferent)
                        {
                            int? v = getField_IntN(entity, fd);
                            if (!areValuesDifferent(v, iv))
                                return false;
                        }
                        fd.SetValue(entity, iv);
                        return true;

                    case Act.Framework.Database.FieldDataType.Money:
                    case Act.Framework.Database.FieldDataType.Decimal:
                        // Money and decimal text has '$' and ',' removed and any trailing '%'
                        // dropped, so "$1,234.50" becomes 1234.50; the rest is parsed with the
                        // current culture, and failures throw.
                        decimal? dv = null;
                        if (value is decimal)
                            dv = (decimal)value;
                        else
                        {
                            dv = Convert.ToDecimal(
                                    s.Replace("$", "")
                                        .Replace(",", "")
                                        .TrimEnd(new char[] { '%' })
                            );
                        }
                        if (onlyIfDifferent)
                        {
                            decimal? v = getField_DecimalN(entity, fd);
                            if (!areValuesDifferent(v, dv))
                                return false;
                        }
                        fd.SetValue(entity, dv);
                        return true;
                    case Act.Framework.Database.FieldDataType.Yes_No:
                        // Only "y", "t", "yes" and "true" in any casing become true; any other
                        // text becomes false instead of being rejected.
                        bool bv = false;
                        if (value is bool)
                            bv = (bool)value;
                        else
                        {
                            string ls = s.ToLower();
                            if (ls == "y" || ls == "t" || ls == "yes" || ls == "true")
                                bv = true;
                        }
                        if (onlyIfDifferent)
                        {
                            // Compared through getField_Bool, so a stored empty value counts as
                            // false and writing false to it does nothing.
                            if (getField_Bool(entity, fd) == bv)
                                return false;
                        }
                        fd.SetValue(entity, bv);
                        return true;
                    case Act.Framework.Database.FieldDataType.HyperLink:
                    case Act.Framework.Database.FieldDataType.ImportantNote:
                    case Act.Framework.Database.FieldDataType.Memo:
                    case Act.Framework.Database.FieldDataType.Text:
                        string sv = null;

                        // Text is cut to the field's StringSize attribute, so a value of length
                        // 300 in a size-255 field keeps its first 255 characters; the lookup
                        // assumes the attribute is present.
                        Act.Framework.MutableEntities.StringSizeAttribute sas = (Act.Framework.MutableEntities.StringSizeAttribute)fd.Attributes[typeof(Act.Framework.MutableEntities.StringSizeAttribute)];
                        if (sas.Size < s.Length)
                        {
                            sv = s.Substring(0, (int)sas.Size);
                        }
                        else
                        {
                            sv = s;
                        }
                        if (onlyIfDifferent)
                        {
                            string v = getField_String(entity, fd, (string)null);
                            if (!areValuesDifferent(v, sv))
                                return false;
                        }
                        fd.SetValue(entity, sv);
                        return true;

                    // Any other field type stores the trimmed text as is, with no unchanged check.
                    default:
                        fd.SetValue(entity, s);
                        return true;
                }
            }
            //only set a field if it is empty
            public void setField_IfFieldBlank(T entity, string fieldName, object value)
            {
                setField_IfFieldBlank(entity, getFieldDescriptor(fieldName), value);
            }

            /// <summary>
            /// Writes only when the field currently reads as empty; onlyIfDifferent is passed as
            /// false, so the write goes ahead without a comparison.
            /// </summary>
            public void setField_IfFieldBlank(T entity, Act.Framework.CustomEntities.CustomEntityFieldDescriptor fd, object value)
            {
                if (string.IsNullOrEmpty(getField_String(entity, fd, (string)null)))
                {
                    //false will allow setting of fields not allowed to be legally empty.
                    setField(entity, fd, value, false);
                }
            }

            /// <summary>
            /// With notBlank, a null or whitespace value is ignored and the field is kept; the name
            /// lookup throws for an unknown field, so the null check on fd only matters for a
            /// descriptor that is null.
            /// </summary>
            public bool setField_IfDifferent(T entity, string fieldname, object value, bool notBlank = true, string formatString = null)
            {
                if (notBlank)
                {
                    if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
                        return false;
                }
                Act.Framework.CustomEntities.CustomEntityFieldDescriptor fd = getFieldDescriptor(fieldname);

                if (fd != null)
                {
                    return setField_IfDifferent(entity, fd, value, notBlank, formatString);
                }
                return false;
            }

            /// <summary>
            /// Writes through setField with its unchanged check and logs "Field changed from [old]
            /// to [new]" only when a write actually happened; the old text is read before the
            /// write.
            /// </summary>
            public bool setField_IfDifferent(T entity, Act.Framework.CustomEntities.CustomEntityFieldDescriptor fd, object value, bool notBlank = true, string formatString = null)
            {
                if (notBlank)
                {
                    if (value == null || string.IsNullOrWhiteSpace(value.ToString()))
                        return false;
                }
                if (fd != null)
                {
                    string of = getField_String(entity, fd, (string)null);
                    string nf = value == null ? "" : value.ToString();
                    bool changed = this.setField(entity, fd, value);
                    if (changed)
                    {
                        Logging.WriteLine(fd.DisplayName + " changed from [" + of + "] to [" + nf + "]", null, true, false, false, null);
                    }
                    return changed;
                }

                return false;
            }


            //end of a series of get / set functions for the custom entity fields

            public void DeleteEntity(T record)
            {
                // Runs the delete with the thread culture set to Australian English and then puts
                // back the caller's culture.
                CultureInfo li = new CultureInfo("en-AU");
                CultureInfo ci = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = li;
                manager.DeleteCustomEntity(record);
                Thread.CurrentThread.CurrentCulture = ci;
            }
            /// <summary>
            /// Deletes the whole custom table definition through the framework, not single records;
            /// nothing happens before InitialiseEntity has found a table.
            /// </summary>
            public void DeleteTable()
            {
                if (ed != null)
                {
                    actfwk.CustomEntities.DeleteCustomEntity(ed);
                }
            }


    /// <summary>
    /// Gets the next number in the sequence starting at _InitialValue. Number is calculated as highest number for records number digits after the prefix.
    /// </summary>
    public string nextNumber(string _FieldName, string _Prefix, char _PadChar, int _PadLength, int _InitialValue)
            {
                Act.Framework.CustomEntities.CustomEntityFieldDescriptor fd = getFieldDescriptor(_FieldName);
                return nextNumber(fd, _Prefix, _PadChar, _PadLength, _InitialValue);
            }

            /// <summary>
            /// Loads every record sorted by the field in descending order, then scans all of them
            /// for values that start with the prefix followed by a digit, and returns the prefix
            /// plus one more than the highest number found, padded on the left.
            /// </summary>
            public string nextNumber(Act.Framework.CustomEntities.CustomEntityFieldDescriptor _Field, string _Prefix, char _PadChar, int _PadLength, int _InitialValue)
            {
                int ni = _InitialValue;
                Act.Shared.Collections.SortCriteria[] sortBy = null;
                Act.Framework.CustomEntities.CustomEntityList<T> rowCollection;
                if (_Field != null)
                {
                    sortBy = new Act.Shared.Collections.SortCriteria[] { new Act.Shared.Collections.SortCriteria(_Field, System.ComponentModel.ListSortDirection.Descending) };

                    rowCollection = manager.GetCustomEntities(sortBy);
                }
                else
                {
                    // Reached only when no descriptor is supplied.
                    throw new Exception(ed.DisplayName + " does not have field "
                        + _Field.DisplayName + " defined to provide number check.");
                }

                int d;
                if (rowCollection.Count > 0)
                {
                    try
                    {
                        // Example: prefix "INV", pad '0', length 5, initial 1 and stored values
                        // "INV00041", "INV00007" and "X12" give a highest value of 41, so the
                        // result is "INV00042"; an empty table gives "INV00001".
                        foreach (T row in rowCollection)
                        {
                            string t = getField_String(row, _Field, (string)null);
                            string c = string.Empty;
                            string ns;
                            // The character right after the prefix must be a digit; a value equal
                            // to the prefix alone throws on the index, and the catch below then
                            // ends the scan with the highest number found so far.
                            if (t.StartsWith(_Prefix) && Char.IsDigit(t[_Prefix.Length]))
                            {
                                ns = getField_String(row, _Field, (string)null);
                                if (_Prefix != string.Empty)
                                {
                                    ns = ns.Substring(_Prefix.Length);
                                }
                            }
                            else
                            {
                                continue;
                            }
                            c = string.Empty;
                            // Non-digit characters are skipped and scanning stops at the first
                            // '.', so "12-3" reads as 123 and "45.9" reads as 45.
                            for (int i = 0; i < ns.Length; i++)
                            {
                                char pc = ns[i];
                                if (Char.IsDigit(pc))
                                {
                                    c += pc.ToString();
                                }
                                else if (pc == '.')
                                {
                                    break;
                                }

                            }
                            if (int.TryParse(c, out d))
                            {
                                // The result never drops below _InitialValue; a stored number only
                                // raises it when it is at least the current candidate.
                                if (d >= ni)
                                {
                                    ni = d + 1;
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }

                // PadLeft only adds characters, so a number longer than _PadLength is returned in
                // full, for example 123456 with length 5.
                return string.Format("{0}{1}", _Prefix, ni.ToString().PadLeft(_PadLength, _PadChar));
            }
        }
}
