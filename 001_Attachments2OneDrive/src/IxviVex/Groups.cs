using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Act.Aggregation;
using Act.Framework.Subscriptions;
using Act.Framework;
using Act.Framework.Contacts;
using Act.Framework.MutableEntities;
using IxviVex;
using Act.Framework.Actions;
using Act.Framework.Groups;
using Act.Framework.Lookups;
using Act.Shared.Collections;
using Group = Act.Framework.Groups.Group;

using criteria = Act.Framework.Lookups.Criteria;
using operatorEnum = Act.Framework.Lookups.OperatorEnum;
using criteriaColumn = Act.Framework.Lookups.CriteriaColumn;


using contact = Act.Framework.Contacts.Contact;
using contacts = IxviVex.Contacts;
using source =IxviVex.Sources.SourceCollection;
using sources = IxviVex.Sources;
using sequenceSource = IxviVex.Sources.Source_Sequence;

namespace IxviVex
{
    public class Groups : MutableEntities
    {
        

        #region constructors
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Groups(ActLibrary actLibrary) : base(actLibrary, RecordType.Groups) { }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GroupFieldDescriptor getGroupFieldDescriptor(string fieldName)
        {
            GroupFieldDescriptor fd = (GroupFieldDescriptor)getFieldDescriptor(fieldName);
            return fd;
        }

        /// <summary>
        /// shorthand for group name field descriptor
        /// </summary>
        public GroupFieldDescriptor fdGroupName { [MethodImpl(MethodImplOptions.NoInlining)] get { return getGroupFieldDescriptor(ActLabels.Name); } }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public string nextId(GroupFieldDescriptor fd, string prefix, char padChar, int valueLength, int initialNumber)
        {
            string nextId;
            if (fd == null)
            {
                throw new Exception("Group Field Descriptor is null. Cannot get next id for null field descriptor; check your field mapping.");
            }

            SortCriteria[] sortById = new SortCriteria[] { new SortCriteria(fd, ListSortDirection.Descending) };
            GroupList candidates = prefix == string.Empty ?
                actfwk.Lookups.LookupGroupsReplace(ValueEnum.NoValue, OperatorEnum.NoOperator, fd).GetGroups(sortById) :
                actfwk.Lookups.LookupGroupsReplace(prefix, OperatorEnum.StartsWith, fd).GetGroups(sortById);
            nextId = initialNumber.ToString().PadLeft(valueLength, padChar);
            int currentHistoricalMax;
            if (candidates.Count > 0)
            {
                string currentMax = string.Empty;
                foreach (Group g in candidates)
                {
                    currentMax = getField_String(g, fd, null);
                    //The string will always have a prefix at the beginning; so, we need to remove the (prefix).Length of characters from the front of the string.
                    if (prefix != string.Empty) currentMax = currentMax.Substring(prefix.Length);
                    if (currentMax == string.Empty) continue; //Just in case this sequence has been cleared between the last and current usage.
                    if (int.TryParse(currentMax, out currentHistoricalMax))
                    {
                        if (currentHistoricalMax >= initialNumber)
                        {
                            nextId = (currentHistoricalMax + 1).ToString().PadLeft(valueLength, padChar);
                        }
                        break;
                    }
                    else continue;
                }
            }

            return prefix + nextId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string nextId(string fieldName, int defaultValue, int paddingCount, char paddingCharacter)
        {
            GroupList maxFoundGroups = actfwk.Groups.GetGroups(new SortCriteria[] { new SortCriteria(getFieldDescriptor(fieldName), ListSortDirection.Descending) });
            int maxFoundGroupsId = defaultValue;
            if (maxFoundGroups != null)
            {
                foreach (Group g in maxFoundGroups)
                {
                    try
                    {
                        int parsedGroupsId;
                        if (int.TryParse(getField_String(g, fieldName), out parsedGroupsId))
                        {
                            maxFoundGroupsId = parsedGroupsId;
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        continue;
                    }
                }
            }
            int nextFoundId = maxFoundGroupsId + 1;
            return nextFoundId.ToString().PadLeft(paddingCount, paddingCharacter);
        }

        #region selecting single groups

        /// <summary>
        /// looks for group given id, return null if not found
        /// </summary>
        /// <param name="groupId"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Group getGroupBy_Id(Guid groupId)
        {
            Act.Framework.Groups.GroupList groups = actfwk.Groups.GetGroupsByID(null, new Guid[] { groupId });
            if (groups != null && groups.Count > 0) return groups[0];
            return null;
        }

        /// <summary>
        /// looks for group given id string, return null if not found
        /// </summary>
        /// <param name="idStr"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Group getGroupBy_Id(string idStr)
        {
            return getGroupBy_Id(new Guid(idStr));
        }

        /// <summary>
        /// search against Name field of group. returns null if nothing found
        /// </summary>
        /// <param name="groupName">Name field value to search for groups with</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Group getGroup(string groupName)
        {
            return getGroup(fdGroupName, groupName, OperatorEnum.Equal);
        }

        /// <summary>
        /// search against a Field of group. returns null if nothing found
        /// </summary>
        /// <param name="fd">Field to compare "fieldValue" against</param>
        /// <param name="fieldValue">value to compare against a Field of group</param>
        /// <param name="operater">Defaults to OperatorEnum.Equal</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Group getGroup(GroupFieldDescriptor fd, string fieldValue, Act.Framework.Lookups.OperatorEnum operater = OperatorEnum.Equal)
        {
            GroupList gl = actfwk.Lookups.LookupGroupsReplace(fieldValue, operater, fd).GetGroups(null);
            if (gl != null && gl.Count > 0) return gl[0];
            return null;
        }

        /// <summary>
        /// looks for groups using name, 
        /// </summary>
        /// <param name="groupName">string value of "Name" to search for within a Group. String compare is == 'equal to'</param>
        /// <param name="create">If true and no group is found, group is created then saved</param>
        /// <param name="parentGroup">This is used to establish the groups hierarchy.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Group getGroup(string groupName, bool create = false, Group parentGroup = null)
        {
            Group g = getGroup(fdGroupName, groupName, OperatorEnum.Equal);
            if (g == null && create)
            {
                g = actfwk.Groups.CreateGroup();
                g.Name = groupName;
                if (parentGroup != null)
                {
                    g.SetParent(parentGroup);
                }
                g.Update();
            }
            return g;
        }

        #endregion selecting single groups

        #region selecting multiple groups

        /// <summary>
        /// looks up all groups given a fieldName and value,
        /// same as calling <paramref name="fieldName">fieldName</paramref> and <paramref name="fieldValue">fieldValue</paramref> w/ <paramref name="operater">operater</paramref>
        /// </summary>
        /// <param name="fieldName">desired field name, by caption</param>
        /// <param name="fieldValue">the value to look for in a given field by caption</param>
        /// <param name="operater">An Enum that specifies how to compare object values.</param>
        /// <param name="sortByFieldName">Field to sort by</param>
        /// <returns>collection of Groups containing field name/value</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GroupList lookupGroups(string fieldName, object fieldValue, OperatorEnum operater = OperatorEnum.Equal, string sortByFieldName = null)
        {
            return lookupGroups(getGroupFieldDescriptor(fieldName), fieldValue, operater, sortByFieldName);
        }

        /// <summary>
        /// looks up all groups given a field descriptor and value,
        /// same as calling <paramref name="GroupFieldDescriptor">FieldDescriptor</paramref> and <paramref name="fieldValue">fieldValue</paramref> w/ <paramref name="operater">operater</paramref>, sorted by <paramref name="sortByFieldName">sortByFieldName</paramref>
        /// </summary>
        /// <param name="fd">Group field descriptor object</param>
        /// <param name="fieldValue">the value to look for in a given field by caption</param>
        /// <param name="operater">An Enum that specifies how to compare object values.</param>
        /// <param name="sortByFieldName">Field to sort by</param>
        /// <returns>collection of Groups meeting lookup requirements, or null if the field descriptor is null.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GroupList lookupGroups(GroupFieldDescriptor fd, object fieldValue, OperatorEnum operater = OperatorEnum.Equal, string sortByFieldName = null)
        {
            if (fd != null)
            {
                Criteria[] criteria;
                criteria = new Criteria[] {
                                            new Criteria(LogicalOperator.NoOperator,0,0,
                                            actfwk.Lookups.GetCriteriaColumn(fd),
                                            operater,
                                            fieldValue)
                                        };
                
                SortCriteria[] sortCriteria = sortByFieldName != null ? new SortCriteria[] {
                                          new SortCriteria( getFieldDescriptor(sortByFieldName),
                                       ListSortDirection.Ascending)
                                    }: (SortCriteria[])SortBy_Name;
                return actfwk.Lookups.LookupGroupsReplace(criteria).GetGroups(sortCriteria);
            }
            return null;
        }

        /// <summary>
        /// lookup groups given a -fieldName- and a -fromDate- and a -toDate- will return empty collection if no matches found
        /// </summary>
        /// <param name="fieldName">string value of fieldName to look for.</param>
        /// <param name="fromDate">The lower bound date for lookup. Optional to specify</param>
        /// <param name="toDate">The upper bound date for lookup. Optional to specify</param>
        /// <param name="sortByFieldName">Field to sort by</param>
        /// <returns>GroupList collection, or null if the field is not found or no date is given</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GroupList lookupGroups_DateRange(string fieldName, System.Nullable<DateTime> fromDate, System.Nullable<DateTime> toDate, string sortByFieldName = null)
        {
            return lookupGroups_DateRange(getGroupFieldDescriptor(fieldName), fromDate, toDate, sortByFieldName);
        }

        /// <summary>
        /// lookup a given Date Range, @param fromDate &lt; @param toDate, will return empty collection if no matches found
        /// </summary>
        /// <param name="fd">field descriptor of a date field, such as Created, Orig, Origination, Last, Edited, Member Since etc.</param>
        /// <param name="fromDate">The lower bound date for lookup. Optional to specify</param>
        /// <param name="toDate">The upper bound date for lookup. Optional to specify</param>
        /// <param name="sortByFieldName">Field to sort by</param>
        /// <returns>GroupList collection, or null if the field descriptor is null or no date is given</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GroupList lookupGroups_DateRange(GroupFieldDescriptor fd, System.Nullable<DateTime> fromDate, System.Nullable<DateTime> toDate, string sortByFieldName = null)
        {
            if (fd != null)
            {
                CriteriaColumn cc = actfwk.Lookups.GetCriteriaColumn(fd);
                criteria[] criteria = null;
                if (fromDate != null && toDate == null) criteria = new criteria[] { new criteria(LogicalOperator.NoOperator, 0, 0, cc, operatorEnum.FirstDateEnteredMinusOneSec, fromDate.Value.ToString("g")) };
                else if (fromDate == null && toDate != null) criteria = new criteria[] { new criteria(LogicalOperator.NoOperator, 0, 0, cc, operatorEnum.LastDateEnteredRoundByMinute, toDate.Value.ToString("g")) };
                else if (fromDate != null && toDate != null)
                {
                    if (fromDate.Value.Date == toDate.Value.Date)
                    {
                        criteria = new criteria[] { new criteria(LogicalOperator.NoOperator, 0, 0, cc, operatorEnum.Equal, fromDate.Value.ToString("d")) };
                    }
                    else
                    {
                        criteria = new criteria[] { new criteria(LogicalOperator.And, 0, 0, cc, operatorEnum.FirstDateEnteredMinusOneSec, fromDate.Value.ToString("g")),
                        new criteria(LogicalOperator.NoOperator, 0, 0, cc, operatorEnum.LastDateEnteredRoundByMinute, toDate.Value.ToString("g"))};
                    }
                }

                if (criteria != null)
                {
                    SortCriteria[] sc = sortByFieldName != null ? new SortCriteria[] { new SortCriteria(getFieldDescriptor(sortByFieldName), ListSortDirection.Ascending) } : SortBy_Name;
                    return actfwk.Lookups.LookupGroupsReplace(criteria).GetGroups(sc);

                }
            }
            return null;
        }

        /// <summary>
        /// lookup a given Date Range, all Groups created after @param createDate
        /// </summary>
        /// <param name="createDate">creation date for specified range of Groups to be found.</param>
        /// <returns>Groups List collection</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GroupList lookupGroups_CreatedAfter(DateTime createDate)
        {
            return lookupGroups_DateRange(ActLabels.DateCreated, createDate, null, ActLabels.DateCreated);
        }

        /// <summary>
        /// lookup a given Date Range, all Groups edited after @param editDate
        /// </summary>
        /// <param name="editDate">last edit date for specified range of Groups to be found.</param>
        /// <returns>Groups List collection</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GroupList lookupGroups_EditedAfter(DateTime editDate)
        {
            return lookupGroups_DateRange(ActLabels.LastEdited, editDate, null, ActLabels.LastEdited);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GroupList getContactsGroups(Contact c)
        {
            return (GroupList)(actfwk.Groups.GetGroupsByStaticContact(c, SortBy_Name));
        }

        #endregion selecting multiple groups

        #region create new groups

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Group new_Group(string groupName)
        {
            Group g = (Group)actfwk.Groups.CreateGroup();
            g.Name = groupName;
            g.Update();
            return g;
        }

        #endregion create new groups

        #region sorting lists of groups

        public SortCriteria[] SortBy_Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return new SortCriteria[] {
                                new SortCriteria(getFieldDescriptor(ActLabels.Name),
                                   ListSortDirection.Ascending)
                                 };
            }
        }

        public SortCriteria[] SortBy_CreateDate
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return new SortCriteria[] {
                                new SortCriteria(getFieldDescriptor(ActLabels.DateCreated),
                                   ListSortDirection.Ascending)
                                 };
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SortCriteria[] SortGroups_ByField(string _FieldName)
        {
            return new SortCriteria[] {
                                new SortCriteria(getFieldDescriptor(_FieldName),
                                   ListSortDirection.Ascending)
                            };
        }

        #endregion sorting lists of groups

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<Group> GetAllSubGroups(Group Parent)
        {
            List<Group> groups = new List<Group>();
            groups.Add(Parent);
            if (Parent.HasSubGroups == true)
            {
                foreach (Group group in actfwk.Groups.GetSubGroups(Parent, SortBy_Name))
                {
                    groups.AddRange(GetAllSubGroups(group));
                }
            }
            return groups;
        }
    }//----------------------------------- End of Class -----------------------------------
}//----------------------------------- End of Namespace -----------------------------------
