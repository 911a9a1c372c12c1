namespace IxviVex {
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Act.Framework;
using Act.Framework.Lookups;
using Act.Shared.Collections;

/// <summary>A typed representation of the <see cref="MutableEntities">MutableEntities</see> class that can gives access to: <see cref="Act.Framework.Groups.Group" />.</summary>
public class Groups : MutableEntities {

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public Groups(ActLibrary actLibrary) : base(actLibrary, RecordType.Group) {
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public Act.Framework.Groups.GroupFieldDescriptor getGroupFieldDescriptor(string fieldName) {
		return ((Act.Framework.Groups.GroupFieldDescriptor)(this.getFieldDescriptor(fieldName)));
	}

	/// <summary>Gets GroupFieldDescriptor for Group.GroupName.</summary>
	public Act.Framework.Groups.GroupFieldDescriptor fdGroupName {
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		get {
			return this.getGroupFieldDescriptor("GroupName");
		}
	}

	/// <summary>Returns the next available Id.</summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public string nextId(Act.Framework.Groups.GroupFieldDescriptor fd, string prefix, char padChar, int valueLength, int initialNumber) {
		string result = initialNumber.ToString().PadLeft(valueLength, padChar);
		SortCriteria[] sc = null;

		if((fd != null)) {
			sc = new SortCriteria[] {
					new SortCriteria(fd, System.ComponentModel.ListSortDirection.Descending)};
		}
		else {
			throw new Exception("Could not get next available Id no lookup field found (" +
					fd.DisplayName + ".Get_IdField)");
		}

		Act.Framework.Groups.GroupList gl;
		if((prefix == string.Empty)) {
			gl = this.actfwk.Lookups.LookupGroupsReplace(ValueEnum.NonEmpty, OperatorEnum.NonEmpty, fd).GetGroups(sc);
		}
		else {
			gl = this.actfwk.Lookups.LookupGroupsReplace(prefix, OperatorEnum.BeginsWith, fd).GetGroups(sc);
		}

		if((gl.Count > 0)) {
			int numVal;
			var enu = gl.GetEnumerator();
			try {
				while(enu.MoveNext()) {
					Act.Framework.Groups.Group group = ((Act.Framework.Groups.Group)(enu.Current));
					string currVal = this.getField_String(group, fd, null, "");
					if((prefix != string.Empty)) {
						currVal = currVal.Substring(prefix.Length);
					}

					if(int.TryParse(currVal, out numVal)) {
						if(numVal >= initialNumber) {
							result = (numVal + 1).ToString().PadLeft(valueLength, padChar);
						}
						break;
					}
				}
			}
			finally {
				IDisposable dispEnumerator = (enu as IDisposable);
				if((dispEnumerator != null)) {
					dispEnumerator.Dispose();
				}
			}
		}

		return (prefix + result);
	}

	/// <summary>Returns the next available Id.</summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public string nextId(string fieldName, int defaultValue, int paddingCount, char paddingCharacter) {
		Act.Framework.Groups.GroupList gl = this.actfwk.Groups.GetGroups(new SortCriteria[] {
				new SortCriteria(this.getFieldDescriptor(fieldName), System.ComponentModel.ListSortDirection.Descending)});
		int numVal = defaultValue;

		if(((gl != null) && (gl.Count > 0))) {
			foreach(Act.Framework.Groups.Group group in gl) {
				try {
					int parsedVal;
					if(int.TryParse(this.getField_String(group, fieldName, null, ""), out parsedVal)) {
						numVal = parsedVal;
						break;
					}
				}
				catch {
				}
			}
		}

		return (numVal + 1).ToString().PadLeft(paddingCount, paddingCharacter);
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public Act.Framework.Groups.Group getGroupBy_Id(Guid groupId) {
		Act.Framework.Groups.GroupList gl = this.actfwk.Groups.GetGroupsByID(null, new Guid[] { groupId });
		if(((gl != null) && (gl.Count > 0))) {
			return gl[0];
		}
		return null;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public Act.Framework.Groups.Group getGroupBy_Id(string idStr) {
		return getGroupBy_Id(new Guid(idStr));
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public Act.Framework.Groups.Group getGroup(string groupName) {
		return getGroup(fdGroupName, groupName, OperatorEnum.EqualTo);
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public Act.Framework.Groups.Group getGroup(Act.Framework.Groups.GroupFieldDescriptor fd, string fieldValue, OperatorEnum operater = OperatorEnum.EqualTo) {
		Act.Framework.Groups.GroupList a = this.actfwk.Lookups.LookupGroupsReplace(fieldValue, operater, fd).GetGroups(null);

		if((a != null)) {
			if((a.Count > 0)) {
				return a[0];
			}
		}

		return null;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public Act.Framework.Groups.Group getGroup(String groupName, bool create = false, Act.Framework.Groups.Group parentGroup = null) {
		Act.Framework.Groups.Group group = this.getGroup(this.fdGroupName, groupName, OperatorEnum.EqualTo);

		if(((group == null) & create)) {
			group = this.actfwk.Groups.CreateGroup();
			group.Name = groupName;

			if((parentGroup != null)) {
				group.SetParent(parentGroup);
			}

			((Act.Framework.MutableEntities.MutableEntity)(group)).Update();
		}

		return group;
	}

	/// <summary>
	/// Performs a lookup of the Groups matching the specified criteria
	/// </summary>
	/// <param name="fieldName">Name of the Field to lookup by</param>
	/// <param name="fieldValue">Value of the Field to lookup by.  For Date field Types, you may specify the value in any valid .Net Date?Time format.</param>
	/// <param name="operater">The Operator to lookup by.</param>
	/// <param name="sortByFieldName">Name of the Field to sort results by.  Leave null to sort by Primary Key</param>
	/// <returns>All Groups records meeting the specified lookup criteria</returns>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public Act.Framework.Groups.GroupList lookupGroups(string fieldName, object fieldValue, OperatorEnum operater = OperatorEnum.EqualTo,
			string sortByFieldName = null) {
		return this.lookupGroups(((Act.Framework.Groups.GroupFieldDescriptor)(this.getFieldDescriptor(fieldName))), fieldValue, operater, sortByFieldName);
	}

	/// <summary>
	/// Performs a lookup of the Groups matching the specified criteria
	/// </summary>
	/// <param name="fd">Field Descriptor of the Field to lookup by</param>
	/// <param name="fieldValue">Value of the Field to lookup by.  For Date field Types, you may specify the value in any valid .Net Date?Time format.</param>
	/// <param name="operater">The Operator to lookup by.</param>
	/// <param name="sortByFieldName">Name of the Field to sort results by.  Leave null to sort by Primary Key</param>
	/// <returns>All Groups records meeting the specified lookup criteria</returns>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public Act.Framework.Groups.GroupList lookupGroups(Act.Framework.Groups.GroupFieldDescriptor fd, object fieldValue, OperatorEnum operater = OperatorEnum.EqualTo,
			string sortByFieldName = null) {
		if((fd != null)) {
			Act.Framework.Lookups.Criteria[] a = new Criteria[] {
					new Criteria(LogicalOperator.End, 0, 0,
					this.actfwk.Lookups.GetCriteriaColumn(fd), operater, fieldValue)};
			SortCriteria[] c;
			if((sortByFieldName == null)) {
				c = this.SortBy_Name;
			}
			else {
				c = new SortCriteria[] {
						new SortCriteria(this.getFieldDescriptor(sortByFieldName), System.ComponentModel.ListSortDirection.Ascending)};
			}

			return this.actfwk.Lookups.LookupGroupsReplace(a).GetGroups(c);
		}

		return null;
	}

	/// <summary>
	/// Performs a lookup of the Groups create within the specified range
	/// </summary>
	/// <param name="fieldName">Name of the Field to lookup by</param>
	/// <param name="fromDate">The starting date to begin the lookup</param>
	/// <param name="toDate">The ending date to end the lookup</param>
	/// <param name="sortByFieldName">Name of the Field to sort results by.  Leave null to sort by Primary Key</param>
	/// <returns>All Groups records meeting the specified lookup criteria</returns>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public Act.Framework.Groups.GroupList
			lookupGroups_DateRange(string fieldName, DateTime? fromDate, DateTime? toDate, string sortByFieldName = null) {
		return this.lookupGroups_DateRange(this.getGroupFieldDescriptor(fieldName), fromDate, toDate, sortByFieldName);
	}

	/// <summary>
	/// Performs a lookup of the Groups create within the specified range
	/// </summary>
	/// <param name="fd">Field Descriptor of the Field to lookup by</param>
	/// <param name="fromDate">The starting date to begin the lookup</param>
	/// <param name="toDate">The ending date to end the lookup</param>
	/// <param name="sortByFieldName">Name of the Field to sort results by.  Leave null to sort by Primary Key</param>
	/// <returns>All Groups records meeting the specified lookup criteria</returns>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public Act.Framework.Groups.GroupList lookupGroups_DateRange(Act.Framework.Groups.GroupFieldDescriptor fd, DateTime? fromDate, DateTime? toDate,
			string sortByFieldName = null) {
		if((fd != null)) {
			Act.Framework.Lookups.CriteriaColumn c = this.actfwk.Lookups.GetCriteriaColumn(fd);
			Act.Framework.Lookups.Criteria[] a = null;
			if((fromDate.HasValue & !toDate.HasValue)) {
				a = new Criteria[] {
						new Criteria(LogicalOperator.End, 0, 0, c, OperatorEnum.GreaterOrEqualThan,
						fromDate.Value.ToString("d"))};
			}
			else if((!fromDate.HasValue & toDate.HasValue)) {
				a = new Criteria[] {
						new Criteria(LogicalOperator.End, 0, 0, c, OperatorEnum.LesserOrEqualThan,
						toDate.Value.ToString("d"))};
			}
			else if((fromDate.HasValue & toDate.HasValue)) {
				if((fromDate.Value.Date == toDate.Value.Date)) {
					a = new Criteria[] {
							new Criteria(LogicalOperator.End, 0, 0, c, OperatorEnum.EqualTo,
							fromDate.Value.ToString("d"))};
				}
				else {
					a = new Criteria[] {
							new Criteria(LogicalOperator.And, 0, 0, c, OperatorEnum.GreaterOrEqualThan,
							fromDate.Value.ToString("d")),
							new Criteria(LogicalOperator.End, 0, 0, c, OperatorEnum.LesserOrEqualThan,
							toDate.Value.ToString("d"))};
				}
			}

			if((a != null)) {
				SortCriteria[] b;
				if((sortByFieldName != null)) {
					b = new SortCriteria[] {
							new SortCriteria(this.getFieldDescriptor(sortByFieldName), System.ComponentModel.ListSortDirection.Ascending)};
				}
				else {
					b = this.SortBy_Name;
				}

				return this.actfwk.Lookups.LookupGroupsReplace(a).GetGroups(b);
			}
		}

		return null;
	}

	/// <summary>
	/// Performs a lookup of the Groups create after the specified date
	/// </summary>
	/// <param name="createDate">The date to begin the lookup</param>
	/// <returns>All Groups records meeting the specified lookup criteria</returns>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public Act.Framework.Groups.GroupList lookupGroups_CreatedAfter(DateTime createDate) {
		return this.lookupGroups_DateRange("CreateDate", createDate, default(DateTime?), "CreateDate");
	}

	/// <summary>
	/// Performs a lookup of the Groups edit after the specified date
	/// </summary>
	/// <param name="editDate">The date to begin the lookup</param>
	/// <returns>All Groups records meeting the specified lookup criteria</returns>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public Act.Framework.Groups.GroupList lookupGroups_EditedAfter(DateTime editDate) {
		return this.lookupGroups_DateRange("EditDate", editDate, default(DateTime?), "EditDate");
	}

	/**************************************************************************/

	/// <summary>
	/// Performs a lookup of the Groups the Contact belongs to
	/// </summary>
	/// <param name="c">The Contact to lookup the groups by</param>
	/// <returns>All Groups records meeting the specified criteria</returns>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public Act.Framework.Groups.GroupList getContactsGroups(Act.Framework.Contacts.Contact c) {
		return this.actfwk.Groups.GetGroupsByStaticContact(c, this.SortBy_Name);
	}

	/**************************************************************************/

	/// <summary>
	/// Creates a new Group for the specified group name
	/// </summary>
	/// <param name="groupName">The group name</param>
	/// <returns>The new Group created.</returns>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public Act.Framework.Groups.Group new_Group(string groupName) {
		Act.Framework.Groups.Group group = this.actfwk.Groups.CreateGroup();
		group.Name = groupName;
		group.Update();
		return group;
	}

	/// <summary>
	/// Returns a SortCriteria for sorting Groups by their GroupName field
	/// </summary>
	public Act.Shared.Collections.SortCriteria[] SortBy_Name {
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		get {
			return new SortCriteria[] {
					new SortCriteria(this.getFieldDescriptor("GroupName"), System.ComponentModel.ListSortDirection.Ascending)};
		}
	}

	/// <summary>
	/// Returns a SortCriteria for sorting Groups by their CreateDate field
	/// </summary>
	public Act.Shared.Collections.SortCriteria[] SortBy_CreateDate {
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		get {
			return new SortCriteria[] {
					new SortCriteria(this.getFieldDescriptor("CreateDate"), System.ComponentModel.ListSortDirection.Ascending)};
		}
	}

	/// <summary>
	/// Returns a SortCriteria for sorting Groups by the specified Field name
	/// </summary>
	/// <param name="_FieldName">Name of the Field to sort by</param>
	/// <returns>SortCriteria object to sort by the specified field</returns>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public Act.Shared.Collections.SortCriteria[] SortGroups_ByField(string _FieldName) {
		return new SortCriteria[] {
				new SortCriteria(this.getFieldDescriptor(_FieldName), System.ComponentModel.ListSortDirection.Ascending)};
	}

	/**************************************************************************/
	/// <summary>
	/// Get a list of all the child groups of the provided parent
	/// </summary>
	/// <param name="Parent">The parent group to get sub groups for</param>
	/// <returns>A list of all sub groups owned by this parent (including the parent)</returns>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public List<Act.Framework.Groups.Group> GetAllSubGroups(Act.Framework.Groups.Group Parent) {
		List<Act.Framework.Groups.Group> allGroups = new List<Act.Framework.Groups.Group>();
		allGroups.Add(Parent);
		if(Parent.HasSubGroups) {
			foreach(Act.Framework.Groups.Group subGroup in this.actfwk.Groups.GetSubGroups(Parent, this.SortBy_Name)) {
				allGroups.AddRange(GetAllSubGroups(subGroup));
			}
		}

		return allGroups;
	}
}

}
