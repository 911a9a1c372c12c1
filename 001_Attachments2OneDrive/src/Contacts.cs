/*
 * Wraps contact-record operations of the Act! framework on top of the MutableEntities base class.
 * It resolves contact field descriptors by name and splits names using the FullName, FirstName and
 * LastName values. It computes the next numeric ID and runs lookups that become Criteria arrays
 * passed to LookupContactsReplace. It builds SortCriteria arrays and copies a contact into a new
 * record. Most members reach the database through the actfwk member, and they resolve field
 * descriptors through the base helpers getFieldDescriptor and GetCriteriaColumn, so every call
 * queries the framework anew and nothing is cached here.
 */
#region "Using Directives"

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;


#endregion

namespace IxviVex
{
    public class Contacts : MutableEntities
    {

        /// <summary>
        /// Assigned once by the static constructor before any Contacts member is first used. It is
        /// public and not readonly, so other code can still replace the value at run time.
        /// </summary>
        public static string MenuURN;

        static Contacts()
        {
            MenuURN = "5067ae80-e505-436c-8bb6-0b343c0019ab";
        }


        

        /// <summary>
        /// Passing RecordType.Contact fixes the record type the base helpers work on, so
        /// getFieldDescriptor and getField_String resolve contact fields for this instance.
        /// </summary>
        public Contacts(ActLibrary actLibrary)
        : base(actLibrary, Act.Framework.RecordType.Contact)
        {
        }


        #region "Helper Procedures"

        public Act.Framework.Contacts.ContactFieldDescriptor GetContactFieldDescriptor(string fieldName)
        {
            // The cast throws InvalidCastException if the base returns a descriptor of another
            // kind. A null result passes through unchanged, so callers must check for null.
            return (Act.Framework.Contacts.ContactFieldDescriptor)getFieldDescriptor(fieldName);
        }


        /// <summary>
        /// Each property read looks the descriptor up again; nothing is cached, so repeated use in
        /// a loop repeats the lookup.
        /// </summary>
        public Act.Framework.Contacts.ContactFieldDescriptor fdContactName
        {
            get
            {
                return GetContactFieldDescriptor("Name");
            }
        }
        
        
        public Act.Framework.Contacts.ContactFieldDescriptor fdCompanyName
        {
            get
            {
                return GetContactFieldDescriptor("Company_Name");
            }
        }

        public Act.Framework.Contacts.ContactFieldDescriptor fdEmail
        {
            get
            {
                return GetContactFieldDescriptor("Email");
            }
        }
        

        /// <summary>
        /// Scans the secondary contact field descriptors in order and returns the first one whose
        /// DisplayName, not its internal Name, matches case-insensitively. With no match it throws
        /// a plain Exception rather than returning null. A null fieldName throws
        /// NullReferenceException.
        /// </summary>
        public Act.Framework.Contacts.ContactFieldDescriptor GetSecondaryContactFieldDescriptor(string fieldName)
        {
            foreach (Act.Framework.Contacts.ContactFieldDescriptor fd in actfwk.Contacts.GetSecondaryContactFieldDescriptors())
            {
                if (fieldName.Equals(fd.DisplayName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return (Act.Framework.Contacts.ContactFieldDescriptor)fd;
                }
            }

            throw new Exception(string.Format("Database view does not exist for secondary field '{0}'", fieldName));
        }




        /// <summary>
        /// Gets the given names by cutting LastName's length off the end of FullName, without
        /// checking that FullName actually ends with LastName. Example: FullName "Mary Ann Smith",
        /// LastName "Smith", so 14 minus 5 leaves "Mary Ann " and Trim gives "Mary Ann". With no
        /// last name the whole FullName is returned.
        /// </summary>
        public string Get_GivenNames(Act.Framework.Contacts.Contact c)
        {
            if (string.IsNullOrWhiteSpace(c.FullName))
            {
                return "";
            } 
            else if (string.IsNullOrWhiteSpace(c.LastName))
            {
                return c.FullName;
            }
            else if (c.FullName == c.LastName)
            {
                return "";
            }
            else
            {
                // Substring throws ArgumentOutOfRangeException if LastName is longer than
                // FullName.
                return (c.FullName.Substring(0, c.FullName.Length - c.LastName.Length)).Trim();
            }
        }





        /// <summary>
        /// Takes FirstName's length off the front of FullName and LastName's length off the back,
        /// then trims what is left. Example: "John Paul Smith" with "John" and "Smith" gives " Paul
        /// Smith", then " Paul ", then "Paul". For "John Smith" only " " remains, and Trim turns it
        /// into an empty string.
        /// </summary>
        public string GetMiddleName(Act.Framework.Contacts.Contact c)
        {
            string s = default(string);

            if (! string.IsNullOrEmpty(c.FullName))
            {
                s = c.FullName;

                if (! string.IsNullOrEmpty(c.FirstName))
                {
                    // Only lengths are used, not the text, so the result is wrong if FullName does
                    // not start with FirstName. A FirstName longer than FullName throws.
                    s = s.Substring(c.FirstName.Length);
                } 

                if (! string.IsNullOrEmpty(c.LastName))
                {
                    s = (s.Substring(0, s.Length - c.LastName.Length));
                }

                if (string.IsNullOrEmpty(s))
                {
                    return string.Empty;
                }

                return s.Trim(); 
            }
            else
            {
                return string.Empty;
            }
        }
        #endregion



        /// <summary>
        /// Returns one more than the first value of _FieldName that parses as an int, with contacts
        /// walked in descending order of that field. The result is left-padded to _PaddingCount
        /// with _PaddingCharacter. Example: _Default 0, padding 5 with '0', first parsable value
        /// "41", so 42 becomes "00042". If no value parses, the result is _Default + 1.
        /// </summary>
        public string nextID(string _FieldName, int _Default, int _PaddingCount, char _PaddingCharacter)
        {
            Act.Framework.Contacts.ContactList contacts;
            int numID = _Default;
            int c;

            Act.Framework.Contacts.Contact contact;
            // Every contact is loaded sorted on the field. The loop stops at the first parsable
            // value, so only that value's position in this sort order decides the result.
            contacts = actfwk.Contacts.GetContacts(new Act.Shared.Collections.SortCriteria[] { new Act.Shared.Collections.SortCriteria(getFieldDescriptor(_FieldName), System.ComponentModel.ListSortDirection.Descending) });

            if (contacts != null && contacts.Count > 0)
            {
                IEnumerator iter = contacts.GetEnumerator();

                try
                {
                    while (iter.MoveNext())
                    {
                        contact = (Act.Framework.Contacts.Contact)iter.Current;

                        try
                        {
                            // Values that do not parse, and any exception while reading the field,
                            // are skipped so the scan moves on to the next contact.
                            if (int.TryParse(getField_String(contact, _FieldName, null, string.Empty), out c))
                            {
                                numID = c;
                                break;
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                finally
                {
                    // Disposes the enumerator when it supports IDisposable, as a foreach loop
                    // would do, even if the loop exits early or throws.
                    IDisposable disp = iter as IDisposable;
                    if (disp != null)
                        disp.Dispose();
                }
            }

            // Applied in both cases, after a value was found or when the default is kept.
            numID += 1;

            return numID.ToString().PadLeft(_PaddingCount, _PaddingCharacter);
        }








        /// <summary>
        /// Returns the activity's first contact in full-name order, or null when the activity has
        /// none. Which contact comes first depends only on that sort.
        /// </summary>
        public Act.Framework.Contacts.Contact GetContact(Act.Framework.Activities.Activity _Activity)
        {
            Act.Framework.Contacts.ContactList contacts;

            contacts = actfwk.Activities.ActivityContactsAsContactList(_Activity, this.SortBy_ContactName);

            if (contacts != null && contacts.Count > 0)
            {
                return (Act.Framework.Contacts.Contact)contacts[0];
            }
            else
            {
                return null;
            }
        }




        /// <summary>
        /// Returns null when the contact has an empty CompanyID. Any exception while reading the
        /// linked company, including an empty result array, is swallowed and also gives null.
        /// </summary>
        public Act.Framework.Companies.Company GetLinkedCompany(Act.Framework.Contacts.Contact c)
        {
            if (c.CompanyID != System.Guid.Empty)
            {
                try
                {
                    return (Act.Framework.Companies.Company)(c.GetLinkedCompany()[0]);
                }
                catch (Exception)
                {
                }
            }

            return null;
        }


        public Act.Framework.Contacts.ContactList GetContacts(Act.Framework.Contacts.ContactFieldDescriptor searchField, object searchValue, Act.Framework.Lookups.OperatorEnum searchOperation = Act.Framework.Lookups.OperatorEnum.Equals, Act.Shared.Collections.SortCriteria[] sortCriterias = null, bool includeUsers = true)
        {
            // A single criterion with LogicalOperator.None forms a complete expression. The sort
            // criteria array may be null, and is passed through as is.
            return (Act.Framework.Contacts.ContactList)(actfwk.Lookups.LookupContactsReplace(new Act.Framework.Lookups.Criteria[] { new Act.Framework.Lookups.Criteria(Act.Framework.Lookups.LogicalOperator.None, 0, 0, GetCriteriaColumn(searchField), searchOperation, searchValue) }, true, includeUsers).GetContacts(sortCriterias));
        }


        /// <summary>
        /// Builds one criterion per value on the same column, joined by Or, so a contact matches if
        /// any value matches. Example: values A, B, C give A Or, B Or, C None. An empty array
        /// returns null, and a null array throws NullReferenceException at Length.
        /// </summary>
        public Act.Framework.Contacts.ContactList GetContacts(Act.Framework.Contacts.ContactFieldDescriptor searchField, object[] searchValues, Act.Framework.Lookups.OperatorEnum searchOperation = Act.Framework.Lookups.OperatorEnum.Equals, Act.Shared.Collections.SortCriteria[] sortCriterias = null, bool includeUsers = true)
        {
            List<Act.Framework.Lookups.Criteria> criterias = default(List<Act.Framework.Lookups.Criteria>);
            Act.Framework.Lookups.CriteriaColumn cc;
            object[] values = null;
            int i;
            object value;

            criterias = new List<Act.Framework.Lookups.Criteria>();

            cc = GetCriteriaColumn(searchField);

            values = searchValues;
            for (i = 0; i <= values.Length - 1; i++)
            {
                value = values[i];
                criterias.Add(new Act.Framework.Lookups.Criteria(Act.Framework.Lookups.LogicalOperator.Or, 0, 0, cc, searchOperation, value));
            }

            if (criterias.Count > 0)
            {
                // The last criterion has to end the chain, so its operator is reset from Or to
                // None before the lookup runs.
                criterias[criterias.Count - 1].LogicalOperator = Act.Framework.Lookups.LogicalOperator.None;

                return (Act.Framework.Contacts.ContactList)(actfwk.Lookups.LookupContactsReplace(criterias.ToArray(), true, includeUsers).GetContacts(sortCriterias));
            }

            return null;
        }

        /// <summary>
        /// Returns null without querying when searchValue is null or a whitespace-only string.
        /// Otherwise it returns the first contact of the single-value lookup in the given sort
        /// order, or null when nothing matches.
        /// </summary>
        public Act.Framework.Contacts.Contact GetContact(Act.Framework.Contacts.ContactFieldDescriptor searchField, object searchValue, Act.Framework.Lookups.OperatorEnum searchOperation = Act.Framework.Lookups.OperatorEnum.Equals, Act.Shared.Collections.SortCriteria[] sortCriterias = null, bool includeUsers = true)
        {
            Act.Framework.Contacts.ContactList contacts;

            if (searchValue == null)
            {
                return null;
            }
            else if (searchValue is string && string.IsNullOrWhiteSpace((string)searchValue))
            {
                return null;
            }
            else
            {
                contacts = this.GetContacts(searchField, searchValue, searchOperation, sortCriterias, true);

                if (contacts != null && contacts.Count > 0)
                {
                    return (Act.Framework.Contacts.Contact)(contacts[0]);
                }
            }

            return null;
        }






        /// <summary>
        /// Asks the ContactManager for exactly one ID and returns the first result, or null if no
        /// contact has that ID.
        /// </summary>
        public Act.Framework.Contacts.Contact GetContactBy_Id(System.Guid contactId)
        {
            Act.Framework.Contacts.ContactList cs;

            cs = ((Act.Framework.Contacts.ContactManager)(actfwk.Contacts)).GetContactsByID(null, new Guid[] { contactId });

            if (cs != null && cs.Count > 0)
            {
                return (Act.Framework.Contacts.Contact)cs[0];
            }
            else
            {
                return null;
            }
        }

        public Act.Framework.Contacts.Contact GetContactBy_Id(string idStr)
        {
            // new Guid throws FormatException for a string that is not a valid GUID, and
            // ArgumentNullException for null.
            return this.GetContactBy_Id(new System.Guid(idStr));
        }




        public Act.Framework.Contacts.ContactList lookupContacts(string fieldName, object fieldValue, Act.Framework.Lookups.OperatorEnum operater = Act.Framework.Lookups.OperatorEnum.Equals, string sortByFieldName = null)
        {
            // An unknown field name gives a null descriptor, which the overload below turns into a
            // null result.
            return this.lookupContacts(this.GetContactFieldDescriptor(fieldName), fieldValue, operater, sortByFieldName);
        }

        /// <summary>
        /// Runs one criterion on the field with the given operator. Results are sorted ascending by
        /// sortByFieldName when one is given, and by full name otherwise. A null descriptor returns
        /// null.
        /// </summary>
        public Act.Framework.Contacts.ContactList lookupContacts(Act.Framework.Contacts.ContactFieldDescriptor fd, object fieldValue, Act.Framework.Lookups.OperatorEnum operater = Act.Framework.Lookups.OperatorEnum.Equals, string sortByFieldName = null)
        {
            Act.Framework.Lookups.Criteria[] criterias;
            Act.Shared.Collections.SortCriteria[] sortby;

            if (fd != null)
            {
                criterias = new Act.Framework.Lookups.Criteria[] { new Act.Framework.Lookups.Criteria(Act.Framework.Lookups.LogicalOperator.None, 0, 0, actfwk.Lookups.GetCriteriaColumn(fd), operater, fieldValue) };

                if (sortByFieldName == null)
                {
                    sortby = this.SortBy_ContactName;
                }
                else
                {
                    sortby = new Act.Shared.Collections.SortCriteria[] { new Act.Shared.Collections.SortCriteria(getFieldDescriptor(sortByFieldName), System.ComponentModel.ListSortDirection.Ascending) };
                }

                return actfwk.Lookups.LookupContactsReplace(criterias, true, true).GetContacts(sortby);
            }
            else
            {
                return null;
            }
        }




        public Act.Framework.Contacts.ContactList lookupContacts_DateRange(string fieldName, DateTime? fromDate, DateTime? toDate, string sortByFieldName = null)
        {
            return this.lookupContacts_DateRange(this.GetContactFieldDescriptor(fieldName), fromDate, toDate, sortByFieldName);
        }

        /// <summary>
        /// Turns an optional start and end into criteria on the field, using only the date part of
        /// each value. A start alone means on or after 00:00:00 of that day, and an end alone means
        /// on or before 23:59:59 of that day. Both on the same day become one Equals on the date
        /// string. Both on different days become two criteria joined by And. With neither value
        /// given, no lookup runs and null is returned.
        /// </summary>
        public Act.Framework.Contacts.ContactList lookupContacts_DateRange(Act.Framework.Contacts.ContactFieldDescriptor fd, DateTime? fromDate, DateTime? toDate, string sortByFieldName = null)
        {

            if (fd != null)
            {
                Act.Framework.Lookups.CriteriaColumn cc = actfwk.Lookups.GetCriteriaColumn(fd);

                Act.Framework.Lookups.Criteria[] _criterias = null;

                if (fromDate.HasValue && !toDate.HasValue)
                {

                    // The fixed "yyyy-MM-dd HH:mm:ss" text drops the input's time of day, so the
                    // whole start day is included.
                    _criterias = new Act.Framework.Lookups.Criteria[] { new Act.Framework.Lookups.Criteria(Act.Framework.Lookups.LogicalOperator.None, 0, 0, cc, Act.Framework.Lookups.OperatorEnum.GreaterThanOrEqual, fromDate.Value.ToString("yyyy-MM-dd 00:00:00")) };
                }
                else if (!fromDate.HasValue && toDate.HasValue)
                {

                    _criterias = new Act.Framework.Lookups.Criteria[] { new Act.Framework.Lookups.Criteria(Act.Framework.Lookups.LogicalOperator.None, 0, 0, cc, Act.Framework.Lookups.OperatorEnum.LessThanOrEqual, toDate.Value.ToString("yyyy-MM-dd 23:59:59")) };
                }
                else if (fromDate.HasValue && toDate.HasValue)
                {
                    if (fromDate.Value.Date == toDate.Value.Date)
                    {

                        _criterias = new Act.Framework.Lookups.Criteria[] { new Act.Framework.Lookups.Criteria(Act.Framework.Lookups.LogicalOperator.None, 0, 0, cc, Act.Framework.Lookups.OperatorEnum.Equals, fromDate.Value.ToString("yyyy-MM-dd")) };
                    }
                    else
                    {


                        // The first criterion carries And to link it to the second, and the second
                        // carries None to end the expression.
                        _criterias = new Act.Framework.Lookups.Criteria[] { new Act.Framework.Lookups.Criteria(Act.Framework.Lookups.LogicalOperator.And, 0, 0, cc, Act.Framework.Lookups.OperatorEnum.GreaterThanOrEqual, fromDate.Value.ToString("yyyy-MM-dd 00:00:00")), new Act.Framework.Lookups.Criteria(Act.Framework.Lookups.LogicalOperator.None, 0, 0, cc, Act.Framework.Lookups.OperatorEnum.LessThanOrEqual, toDate.Value.ToString("yyyy-MM-dd 23:59:59")) };
                    }
                }


                if (_criterias != null)
                {
                    Act.Shared.Collections.SortCriteria[] sortby = sortByFieldName != null ? new Act.Shared.Collections.SortCriteria[] { new Act.Shared.Collections.SortCriteria(getFieldDescriptor(sortByFieldName), System.ComponentModel.ListSortDirection.Ascending) } : this.SortBy_ContactName;

                    return actfwk.Lookups.LookupContactsReplace(_criterias, true, true).GetContacts(sortby);
                }
            }

            return null;
        }



        /// <summary>
        /// Matches contacts whose Company_Name and Name both equal the given strings exactly,
        /// joined by And. It returns null only if either field descriptor cannot be resolved.
        /// </summary>
        public Act.Framework.Contacts.ContactList lookupContactsBy_CompanyContact(string companyName, string contactName, string sortByFieldName = null)
        {

            Act.Framework.Contacts.ContactList contact;

            Act.Framework.Contacts.ContactFieldDescriptor fdName;
            Act.Framework.Contacts.ContactFieldDescriptor fdCompanyName;

            fdName = this.fdContactName;
            fdCompanyName = this.fdCompanyName;

            if (fdCompanyName != null && fdName != null)
            {
                Act.Framework.Lookups.Criteria[] criterias = new Act.Framework.Lookups.Criteria[] { new Act.Framework.Lookups.Criteria(Act.Framework.Lookups.LogicalOperator.And, 0, 0, this.actfwk.Lookups.GetCriteriaColumn(fdCompanyName), Act.Framework.Lookups.OperatorEnum.Equals, companyName), new Act.Framework.Lookups.Criteria(Act.Framework.Lookups.LogicalOperator.None, 0, 0, this.actfwk.Lookups.GetCriteriaColumn(fdName), Act.Framework.Lookups.OperatorEnum.Equals, contactName) };
                Act.Shared.Collections.SortCriteria[] sortby;
                if (sortByFieldName == null)
                {
                    sortby = this.SortBy_ContactName;
                }
                else
                {
                    sortby = new Act.Shared.Collections.SortCriteria[] { new Act.Shared.Collections.SortCriteria(getFieldDescriptor(sortByFieldName), System.ComponentModel.ListSortDirection.Ascending) };
                }


                contact = this.actfwk.Lookups.LookupContactsReplace(criterias, true, true).GetContacts(sortby);
                return contact;
            }
            else
            {
                return null;
            }
        }


        public Act.Framework.Contacts.ContactList lookupContacts_CreatedAfter(DateTime createDate)
        {
            // Passing no end date selects the open-ended branch, so this means created on or after
            // the start of createDate's day. Results are sorted by Create_Date ascending.
            return this.lookupContacts_DateRange("Create_Date", createDate, default(DateTime?), "Create_Date");
        }


        public Act.Framework.Contacts.ContactList lookupContacts_EditedAfter(DateTime editDate)
        {
            // Same as the created-after lookup, applied to Edit_Date.
            return this.lookupContacts_DateRange("Edit_Date", editDate, default(DateTime?), "Edit_Date");
        }
        #region "Sorting"
        /// <summary>
        /// Each sort property builds a new array on every read, so callers can change the result
        /// without affecting later reads.
        /// </summary>
        public Act.Shared.Collections.SortCriteria[] SortBy_ContactName
        {
            get
            {
                return new Act.Shared.Collections.SortCriteria[] { new Act.Shared.Collections.SortCriteria(this.actfwk.Contacts.GetContactFieldDescriptor("FullName", true), System.ComponentModel.ListSortDirection.Ascending) };
            }
        }


        public Act.Shared.Collections.SortCriteria[] SortBy_FirstNameSurname
        {
            get
            {
                // Sorts by given names first, then by last name, both ascending.
                return new Act.Shared.Collections.SortCriteria[] { new Act.Shared.Collections.SortCriteria(((Act.Framework.Contacts.ContactManager)(this.actfwk.Contacts)).GetContactFieldDescriptor("GivenNames", true), System.ComponentModel.ListSortDirection.Ascending), new Act.Shared.Collections.SortCriteria(this.actfwk.Contacts.GetContactFieldDescriptor("LastName", true), System.ComponentModel.ListSortDirection.Ascending) };
            }
        }



        public Act.Shared.Collections.SortCriteria[] SortBy_FirstName
        {
            get
            {
                return new Act.Shared.Collections.SortCriteria[] { new Act.Shared.Collections.SortCriteria(this.actfwk.Contacts.GetContactFieldDescriptor("GivenNames", true), System.ComponentModel.ListSortDirection.Ascending) };
            }
        }


        public Act.Shared.Collections.SortCriteria[] SortBy_Company
        {
            get
            {
                return new Act.Shared.Collections.SortCriteria[] { new Act.Shared.Collections.SortCriteria(this.actfwk.Contacts.GetContactFieldDescriptor("Company_Name", true), System.ComponentModel.ListSortDirection.Ascending) };
            }
        }



        public Act.Shared.Collections.SortCriteria[] SortBy_CreateDate
        {
            get
            {
                return new Act.Shared.Collections.SortCriteria[] { new Act.Shared.Collections.SortCriteria(getFieldDescriptor("Create_Date"), System.ComponentModel.ListSortDirection.Ascending) };
            }
        }


        public Act.Shared.Collections.SortCriteria[] SortBy_EditDate
        {
            get
            {
                return new Act.Shared.Collections.SortCriteria[] { new Act.Shared.Collections.SortCriteria(getFieldDescriptor("Edit_Date"), System.ComponentModel.ListSortDirection.Ascending) };
            }
        }

        public Act.Shared.Collections.SortCriteria[] SortBy_EditDate_Descending
        {
            get
            {
                return new Act.Shared.Collections.SortCriteria[] { new Act.Shared.Collections.SortCriteria(getFieldDescriptor("Edit_Date"), System.ComponentModel.ListSortDirection.Descending) };
            }
        }
        #endregion




        /// <summary>
        /// Creates a new contact and copies every writable contact field from _Source. It then
        /// links the same company and saves with Update, returning the new record. Read-only fields
        /// are skipped, so system-set values are not carried over.
        /// </summary>
        public Act.Framework.Contacts.Contact duplicateContact(Act.Framework.Contacts.Contact _Source)
        {
            Act.Framework.Contacts.Contact c;
            Act.Framework.Contacts.ContactFieldDescriptor[] fds;
            int i;
            Act.Framework.Contacts.ContactFieldDescriptor fd;
            Act.Framework.Phones.PhoneNumberFieldDescriptor pfd;

            c = actfwk.Contacts.CreateContact();

            fds = actfwk.Contacts.GetContactFieldDescriptors();
            for (i = 0; i <= fds.Length - 1; i++)
            {
                fd = fds[i];
                if (fd.IsReadOnly == false)
                {
                    // The Name field is copied through the FullName property instead of the
                    // descriptor's SetValue.
                    if (fd.Name.Equals("Name"))
                    {
                        c.FullName = (string)_Source.FullName;
                    }
                    else if (fd.ACTFieldType == Act.Framework.Database.FieldDataType.Phone)
                    {
                        // Phone fields are copied twice: once through the phone-number descriptor
                        // of the same name, and once through the plain field descriptor.
                        pfd = actfwk.PhoneManager.GetPhoneNumberFieldDescriptor(fd.Name);
                        pfd.SetValue(c, pfd.GetValue(_Source));
                        fd.SetValue(c, fd.GetValue(_Source));
                    }
                    else
                    {
                        fd.SetValue(c, fd.GetValue(_Source));

                    }
                }
            }


            // The company link is only copied when the source has one; an empty CompanyID leaves
            // the copy without a link.
            if (_Source.CompanyID != Guid.Empty)
            {
                c.SetCompanyLink(actfwk.Contacts.GetLinkedCompany(_Source));
            }


            // For a limited-access copy, the current user's accessors are read first. The contact
            // is made Public and saved, and only after that save are the accessors applied to it.
            if (c.IsLimitedAccess())
            {
                Guid[] userIDs = new Guid[] { (Guid)(actfwk.CurrentUser.ID) };
                Act.Framework.MutableEntities.Accessor[] accessors = default(Act.Framework.MutableEntities.Accessor[]);

                accessors = actfwk.Contacts.GetAccessors(userIDs);
                c.AccessType = Act.Framework.MutableEntities.AccessType.Public;
                c.Update();
                actfwk.Contacts.SetAccessors(c, accessors);
            }


            // Saves the copied fields and company link; before this call the new contact holds
            // only in-memory changes.
            c.Update();

            return(c);
        }










        /// <summary>
        /// Returns TRUE if user is linked to contact, and is therefore "mine"
        /// </summary>
        public bool IsUserMyRecord(Act.Framework.Contacts.Contact CONTACT)
        {
            // Loads the list of contacts linked to users on every call and checks whether it
            // contains the given contact. The result depends on how the DataList compares
            // contacts.
            Act.Shared.Collections.DataList contacts = ((Act.Framework.Contacts.ContactManager)(ac.actfwk.Contacts)).GetContactsUsers(null);

            return contacts.Contains(CONTACT);
        }

    }
}
