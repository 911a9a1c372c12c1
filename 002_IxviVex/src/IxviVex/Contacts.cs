namespace IxviVex
{
	using Act.Framework;
	using Act.Framework.Activities;
	using Act.Framework.Companies;
	using Act.Framework.MutableEntities;
	using Act.Framework.Contacts;
	using Act.Framework.Database;
	using Act.Framework.Lookups;
	using Act.Framework.Users;
	using Act.Shared;
	using Act.Shared.Collections;
	using Act.Shared.Extensions;
	using System.ComponentModel;
	using System;
	using System.Windows.Forms;
	using System.Collections.Generic;
	using System.Linq;
	using Act.Framework.Phones;

	public class Contacts : MutableEntities
	{
		public static string MenuURN = "Act.Menu:ContactsMenu";

		/// <summary>
		/// Create a new Contacts plugin instance
		/// </summary>
		/// <param name="actLibrary">The parent ACT! library instance</param>
		public Contacts(ActLibrary actLibrary) : base(actLibrary, RecordType.Contact) { }

		#region Field Hooks: you can use these fields in your code to get information about the ACT! fields
		/// <summary>
		/// Get the ContactFieldDescriptor object for the indicated field
		/// </summary>
		/// <param name="fieldName">The internal ACT! name of the field</param>
		public ContactFieldDescriptor GetContactFieldDescriptor(string fieldName)
		{
			return (ContactFieldDescriptor)getFieldDescriptor(fieldName);
		}

		public ContactFieldDescriptor fdContactName { get { return GetContactFieldDescriptor("CONTACT"); } }
		public ContactFieldDescriptor fdCompanyName { get { return GetContactFieldDescriptor("MASTERNAME"); } }
		public ContactFieldDescriptor fdEmail { get { return GetContactFieldDescriptor("EMAILADDRESS"); } }

		/// <summary>
		/// Get an entry in the SecondaryContactFieldDescriptors array based on the field's display name. 
		/// </summary>
		/// <param name="fieldName">The description of the field</param>
		/// <returns>A reference to the indicated secondary descriptor.</returns>
		/// <exception cref="Exception">Thrown when there is no matching secondary</exception>
		public ContactFieldDescriptor GetSecondaryContactFieldDescriptor(string fieldName)
		{
			ContactFieldDescriptor[] sfds = actfwk.Contacts.GetSecondaryContactFieldDescriptors();
			for (int i = 0; i < sfds.Length; i++)
			{
				ContactFieldDescriptor fd = sfds[i];
				if (fieldName.Equals(fd.DisplayName, StringComparison.InvariantCultureIgnoreCase))
					return fd;
			}
			throw new Exception(string.Format("Unable to find secondary contact field [{0}].", fieldName));
		}


		#endregion // field hooks

		#region General Helpers

		/// <summary>
		/// Get the contacts given name, which is the contact's full name
		/// minus the last name.
		/// </summary>
		/// <param name="c">The contact record</param>
		/// <returns>The first and middle name, or the whole contact name
		/// if the last name isn't included.</returns>
		public string Get_GivenNames(Contact c)
		{
			// Completely empty case
			if (String.IsNullOrWhiteSpace(c.FullName))
				return "";

			// No last name
			if (String.IsNullOrWhiteSpace(c.LastName))
				return c.FullName;

			// If the name is the same as the last name
			if (c.FullName == c.LastName)
				return "";

			return c.FullName.Substring(0,
				c.FullName.Length - c.LastName.Length).Trim();
		}

		/// <summary>
		/// Returns the middle name of a contact, when possible.
		/// </summary>
		/// <param name="c">The contact in question.</param>
		/// <returns>A string containing the middle name(s), or the empty-string
		/// when a middle name can't be determined (or doesn't exist).</returns>
		public string GetMiddleName(Contact c)
		{
			String middleName;

			// Without a full name there is nothing to work with.
			if (string.IsNullOrEmpty(c.FullName))
				return string.Empty;

			middleName = c.FullName;

			// 1. Remove the first name from the front of the full name.
			if (!string.IsNullOrEmpty(c.FirstName))
				middleName = middleName.Substring(c.FirstName.Length);

			// 2. Remove the last name from the end of what remains.
			if (!string.IsNullOrEmpty(c.LastName))
				middleName = middleName.Substring(0, middleName.Length - c.LastName.Length);

			// 3. Nothing left means there's no middle name.
			if (string.IsNullOrEmpty(middleName))
				return string.Empty;

			return middleName.Trim();
		}

		public string nextID(string _FieldName, int _Default, int _PaddingCount, char _PaddingCharacter)
		{
			ContactList z = (ContactList)actfwk.Contacts.GetContacts(new SortCriteria[] { new SortCriteria(getFieldDescriptor(_FieldName), ListSortDirection.Descending) });
			int n = _Default;
			if (z != null)
			{
				if (z.Count > 0)
				{
					foreach (Contact i in z)
					{
						try
						{
							int p;
							if (Int32.TryParse(getField_String(i, _FieldName, null, ""), out p))
							{
								n = p;
								break;
							}
						}
						catch { }
					}
				}
			}
			int ni = n + 1;
			return ni.ToString().PadLeft(_PaddingCount, _PaddingCharacter);
		}




		#endregion // general helpers

		#region Activity Contact Methods

		/// <summary>
		/// Get the most likely contact for an activity
		/// </summary>
		/// <param name="_Activity">The activity</param>
		/// <returns>The contact, or null if one cannot be determined</returns>
		public Contact GetContact(Activity _Activity)
		{
			ContactList x = (ContactList)actfwk.Activities.ActivityContactsAsContactList(_Activity, SortBy_ContactName);
			if (x != null)
				if (x.Count > 0)
					return x[0];
			return null;
		}

		/// <summary>
		/// Get the company associated with a contact.
		/// </summary>
		/// <param name="c">The contact in question</param>
		/// <returns>Null if the contact/company link isn't valid, otherwise the company.</returns>
		public Company GetLinkedCompany(Contact c)
		{
			if (c.CompanyID != Guid.Empty)
			{
				try
				{
					return c.GetLinkedCompany()[0];
				}
				catch
				{ }
			}
			return null;
		}

		#endregion // activity-related methods

		#region Lookup Helpers

		/// <summary>
		/// Get contacts based on a single criteria.
		/// </summary>
		/// <param name="searchField">The field to search on.</param>
		/// <param name="searchValue">The value to search for.</param>
		/// <param name="searchOperation">The operation to use when looking
		/// for value in the field. Defaults to Equal To.</param>
		/// <param name="sortCriterias">The order in which to sort the results, 
		/// if any.</param>
		/// <param name="includeUsers">Whether or not to include user contacts.</param>
		/// <returns>A sorted collection of contacts which match the criteria,
		/// possibly including contacts the caller does not have permission to edit
		/// and which may or may not include users.</returns>
		/// <example>
		///	GetContacts(fdEmail, "@example.com", OperatorEnum.Contains);
		///	</example>
		public ContactList GetContacts(ContactFieldDescriptor searchField, object searchValue, OperatorEnum searchOperation = OperatorEnum.Equal_To, SortCriteria[] sortCriterias = null, bool includeUsers = true)
		{

			Criteria[] z = new Criteria[]
									{
						new Criteria(LogicalOperator.Nothing, 0, 0, GetCriteriaColumn(searchField), searchOperation, searchValue)
					};

			ContactLookup x = this.actfwk.Lookups.LookupContactsReplace(z, true, includeUsers);
			return (ContactList)x.GetContacts(sortCriterias);

		}

		/// <summary>
		/// Get contacts, which have at least 1 match from the provided search
		/// values. (i.e., the OR of possible contacts is determined, not the 
		/// intersection of search values.
		/// </summary>
		/// <param name="searchField">Single field to compare all values against</param>
		/// <param name="searchValues">List of values to compare with the field.</param>
		/// <param name="searchOperation">The operator for determining a match.</param>
		/// <param name="sortCriterias">The order in which to sort the contact list.</param>
		/// <param name="includeUsers">Whether or not to include users in the results.</param>
		/// <returns>A list of zero+ contacts that match the criteria, or null if no values were given</returns>
		public ContactList GetContacts(ContactFieldDescriptor searchField, Object[] searchValues, OperatorEnum searchOperation = OperatorEnum.Equal_To, SortCriteria[] sortCriterias = null, bool includeUsers = true)
		{
			List<Criteria> criteria = new List<Criteria>();
			CriteriaColumn cc = GetCriteriaColumn(searchField);
			foreach (object searchValue in searchValues)
			{
				criteria.Add(new Criteria(LogicalOperator.Or, 0, 0, cc, searchOperation, searchValue));
			}
			if (criteria.Count > 0)
			{
				criteria[criteria.Count - 1].LogicalOperator = LogicalOperator.Nothing;
				ContactLookup x = this.actfwk.Lookups.LookupContactsReplace(criteria.ToArray(), true, includeUsers);
				return (ContactList)x.GetContacts(sortCriterias);
			}
			return null;

		}

		/// <summary>
		/// Wraps the ACT! object function of the same name.
		/// </summary>
		/// <param name="searchField"></param>
		/// <param name="searchValue"></param>
		/// <param name="searchOperation"></param>
		/// <param name="sortCriterias"></param>
		/// <param name="includeUsers"></param>
		/// <returns></returns>
		public Contact GetContact(ContactFieldDescriptor searchField, object searchValue, OperatorEnum searchOperation = OperatorEnum.Equal_To, SortCriteria[] sortCriterias = null, bool includeUsers = true)
		{
			if (searchValue == null)
				return null;
			ContactList c;
			if (searchValue is string && string.IsNullOrWhiteSpace((string)searchValue))
			{}
			else
			{
				c = GetContacts(searchField, searchValue, searchOperation, sortCriterias, includeUsers);
				if (c != null
				   && c.Count > 0)
					return c[0];
			}
			return null;
		}

		public Contact GetContactBy_Id(Guid contactId)
		{
			ContactList c = (ContactList)actfwk.Contacts.GetContactsByID(null, new Guid[] { contactId });
			if (c != null
				&& c.Count > 0)
				return c[0];
			return null;
		}

		public Contact GetContactBy_Id(String idStr)
		{
			Guid g = new Guid(idStr);
			return GetContactBy_Id(g);
		}

		/// <summary>
		/// Easy lookup by name Field
		/// </summary>
		/// <param name="fieldName">Field to search for the value on</param>
		/// <param name="fieldValue">Value to search for</param>
		/// <param name="operater">Operation to use when comparing a field
		/// to a value in the search; default is Equal</param>
		/// <returns>A list of contacts</returns>
		/// <example>lookupContacts("EMAIL", "someone@example.com");</example>
		public ContactList lookupContacts(String fieldName, Object fieldValue, 
								OperatorEnum operater = OperatorEnum.Equal_To,
								String sortByFieldName = null)
		{
			return lookupContacts(GetContactFieldDescriptor(fieldName), fieldValue, operater, sortByFieldName);
		}



		/// <summary>
		/// Easy lookup by field descriptor.
		/// </summary>
		/// <param name="fd">Field to search for the value on</param>
		/// <param name="fieldValue">Value to search for</param>
		/// <param name="operater">Operation to use when comparing a field
		/// to a value in the search; default is Equal</param>
		/// <returns>A list of contacts, or null when no field was given</returns>
		/// <example>lookupContacts(fdEmailName, "someone@example.com");</example>
		public ContactList lookupContacts(ContactFieldDescriptor fd, Object fieldValue,
								OperatorEnum operater = OperatorEnum.Equal_To,
								String sortByFieldName = null)
		{
			Criteria[] z;
			if (fd != null)
				z = new Criteria[]
					{
						new Criteria(LogicalOperator.Nothing, 0, 0, this.actfwk.Lookups.GetCriteriaColumn(fd), operater, fieldValue)
					};
			else
				return null;

			SortCriteria[] sc;
			if (sortByFieldName == null)
				sc = SortBy_ContactName;
			else
				sc = new SortCriteria[]
																																																																		{
						new SortCriteria(getFieldDescriptor(sortByFieldName),
						ListSortDirection.Ascending)
					};
			return (ContactList)actfwk.Lookups.LookupContactsReplace(z, true, true).GetContacts(sc);
		}

		/// <summary>
		/// Lookup contacts by Create Date
		/// </summary>
		/// <param name="fieldName">Date field to search on</param>
		/// <param name="fromDate">The date to start the search on (inclusive)</param>
		/// <param name="toDate">The date to end the search on (inclusive)</param>
		/// <returns></returns>
		public ContactList lookupContacts_DateRange(String fieldName,
			DateTime? fromDate, DateTime? toDate, String sortByFieldName = null)
		{
			return lookupContacts_DateRange(GetContactFieldDescriptor(fieldName),
				fromDate, toDate, sortByFieldName);
		}

		/// <summary>
		/// Lookup contacts by Create Date
		/// </summary>
		/// <param name="fd">The date field to search on</param>
		/// <param name="fromDate">The date to start the search on (inclusive)</param>
		/// <param name="toDate">The date to end the search on (inclusive)</param>
		/// <returns></returns>
		public ContactList lookupContacts_DateRange(ContactFieldDescriptor fd, DateTime? fromDate, 
			DateTime? toDate, String sortByFieldName = null)
		{
			if (fd != null)
			{
				CriteriaColumn cc = actfwk.Lookups.GetCriteriaColumn(fd);
				Criteria[] z = null;

				if (fromDate.HasValue &&
					!toDate.HasValue)
				{
					z = new Criteria[]
							{
						new Criteria(LogicalOperator.Nothing,0,0,cc,OperatorEnum.Greater_Than_or_Equal_To,
						fromDate.Value.ToString("d"))
					};
				}
				else if (!fromDate.HasValue && toDate.HasValue)
				{
					z = new Criteria[]
							{
						new Criteria(LogicalOperator.Nothing,0,0,cc,OperatorEnum.Less_Than_or_Equal_To,
						toDate.Value.ToString("d"))
					};
				}
				else if (fromDate.HasValue && toDate.HasValue)
				{
					if (fromDate.Value.Date == toDate.Value.Date)
					{
						z = new Criteria[]
							{
							new Criteria(LogicalOperator.Nothing,0,0,cc,OperatorEnum.Equal_To,
							fromDate.Value.ToString("d"))
						};
					}
					else
					{
						z = new Criteria[]
							{
							new Criteria(LogicalOperator.And,0,0,cc,OperatorEnum.Greater_Than_or_Equal_To,
							fromDate.Value.ToString("d")),
							new Criteria(LogicalOperator.Nothing,0,0,cc,OperatorEnum.Less_Than_or_Equal_To,
							toDate.Value.ToString("d"))
						};
					}
				}
				if (z != null)
				{
					SortCriteria[] sc;
					if (sortByFieldName != null)
						sc = new SortCriteria[]
																																																						{
							new SortCriteria(getFieldDescriptor(sortByFieldName),
							ListSortDirection.Ascending)
						};
					else
						sc = SortBy_ContactName;
					return actfwk.Lookups.LookupContactsReplace(z, true, true).GetContacts(sc);
				}
			}
			return null;
		}

		public ContactList lookupContactsBy_CompanyContact(String companyName, String contactName,
			String sortByFieldName = null)
		{
			ContactFieldDescriptor fdC = fdContactName;
			ContactFieldDescriptor fdM = fdCompanyName;
			if (fdM != null && fdC != null)
			{
				Criteria[] z = new Criteria[]
					{
					new Criteria(LogicalOperator.And, 0, 0,
						actfwk.Lookups.GetCriteriaColumn(fdM), OperatorEnum.Equal_To, companyName),
					new Criteria(LogicalOperator.Nothing, 0, 0,
						actfwk.Lookups.GetCriteriaColumn(fdC), OperatorEnum.Equal_To, contactName)
				};
				SortCriteria[] sc;
				if (sortByFieldName != null)
					sc = new SortCriteria[]
							{
						new SortCriteria(getFieldDescriptor(sortByFieldName), 
																																																										ListSortDirection.Ascending)
					};
				else
					sc = SortBy_ContactName;
				var cL = actfwk.Lookups.LookupContactsReplace(z, true, true).GetContacts(sc);
				int a = cL.Count;
				return cL;
			}
			return null;
		}

		/// <summary>
		/// Return all contacts which were created after the given date
		/// </summary>
		/// <param name="createDate">The date that must be exceeded in order 
		/// for a contact to be returned.</param>
		/// <returns>A list of contacts</returns>
		public ContactList lookupContacts_CreatedAfter(DateTime createDate)
		{
			return lookupContacts_DateRange("CREATEDATE", createDate, null, 
				"CONTACT");
		}

		/// <summary>
		/// Get all contacts which have been edited on/after the given date.
		/// </summary>
		/// <param name="editDate">The date on/after which a contact must have
		/// been edited to get returned.</param>
		/// <returns>A list of contacts</returns>
		public ContactList lookupContacts_EditedAfter(DateTime editDate)
		{
			return lookupContacts_DateRange("EDITDATE", editDate, null,
				"CONTACT");
		}

		#endregion // lookup helpers

		#region SortCriteria property hand-outs
		public SortCriteria[] SortBy_ContactName
		{
			get
			{
				return new SortCriteria[] {
					new SortCriteria(actfwk.Contacts.GetContactFieldDescriptor("CONTACT",true),
						ListSortDirection.Ascending)
				};
			}
		}
		public SortCriteria[] SortBy_FirstNameSurname
		{
			get
			{
				return new SortCriteria[] {
					new SortCriteria(actfwk.Contacts.GetContactFieldDescriptor("NAMELF",true),
						ListSortDirection.Ascending),
					new SortCriteria(actfwk.Contacts.GetContactFieldDescriptor("CONTACT",true),
						ListSortDirection.Ascending)
				};
			}
		}
		public SortCriteria[] SortBy_FirstName
		{
			get
			{
				return new SortCriteria[] {
					new SortCriteria(actfwk.Contacts.GetContactFieldDescriptor("NAMELF",true),
						ListSortDirection.Ascending)
				};
			}
		}
		public SortCriteria[] SortBy_Company
		{
			get
			{
				return new SortCriteria[] {
					new SortCriteria(actfwk.Contacts.GetContactFieldDescriptor("MASTERNAME",true),
						ListSortDirection.Ascending)
				};
			}
		}
		public SortCriteria[] SortBy_CreateDate
		{
			get
			{
				return new SortCriteria[] {
					new SortCriteria(getFieldDescriptor("CREATEDATE"),ListSortDirection.Ascending)
				};
			}
		}
		public SortCriteria[] SortBy_EditDate
		{
			get
			{
				return new SortCriteria[] {
					new SortCriteria(getFieldDescriptor("EDITDATE"),ListSortDirection.Ascending)
				};
			}
		}
		public SortCriteria[] SortBy_EditDate_Descending
		{
			get
			{
				return new SortCriteria[] {
					new SortCriteria(getFieldDescriptor("EDITDATE"),
						ListSortDirection.Descending)
				};
			}
		}
		#endregion

		#region Misc Methods
		/// <summary>
		/// Create a duplicate of a Contact and save it to the database.
		/// </summary>
		/// <param name="_Source">The Contact to be duplicated</param>
		/// <returns>The new Contact</returns>
		public Contact duplicateContact(Contact _Source)
		{
			Contact n = actfwk.Contacts.CreateContact();
			ContactFieldDescriptor[] iofds = actfwk.Contacts.GetContactFieldDescriptors();
			for (int i = 0; i < iofds.Length; i++)
			{
				ContactFieldDescriptor d = iofds[i];
				if (d.IsReadOnly == false)
				{
					if (d.Name == "CONTACT")
					{
						n.FullName = _Source.FullName;
						continue;
					}
					if (d.ACTFieldType == FieldDataType.Phone)
					{
						PhoneNumberFieldDescriptor pd = actfwk.PhoneManager.GetPhoneNumberFieldDescriptor(d.Name);
						pd.SetValue(n, pd.GetValue(_Source));
					}
					d.SetValue(n, d.GetValue(_Source));
				}
			}
			if (_Source.CompanyID != Guid.Empty)
				n.SetCompanyLink(actfwk.Contacts.GetLinkedCompany(_Source));
			if (n.IsLimitedAccess())
			{
				Guid[] guids1 = new Guid[] { actfwk.CurrentUser.ID };
				Accessor[] accessors1 = (Accessor[])actfwk.Contacts.GetAccessors(guids1);
				n.AccessType = AccessType.AllUsers;
				n.Update();
				actfwk.Contacts.SetAccessors(n, accessors1);
			}
			n.Update();
			return n;
		}

		public bool IsUserMyRecord(Contact CONTACT)
		{
			var contacts = ac.actfwk.Contacts.GetContactsUsers(null);
			return contacts.Contains(CONTACT);
		}

		#endregion // misc methods  
	}

}
