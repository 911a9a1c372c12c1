/*
 * Wraps the Act framework's pick-list manager, taken from the ActLibrary given to the constructor,
 * to look up, create, fill, search and sort pick lists. Name lookups go through the manager's
 * GetPickList, and the create-on-miss overloads create a list only when none exists and the caller
 * asks for it. Description matching lowercases both sides, while value matching uses the
 * framework's FindByStringValue. Adding items writes the list back through UpdatePickList. Sorting
 * orders a copy of the items numerically or by culture-sensitive text.
 */
using System;
using System.Collections.Generic;
using Act.Framework;
using Act.Framework.ComponentModel;
using Act.Framework.PickLists;
using Act.Framework.Histories;
using Act.Framework.Activities;

namespace IxviVex
{
    public class PickLists
    {
        private ActLibrary act;
        private ActFramework actfwk;

        /// <summary>
        /// The framework reference is read from the library once here, so a later change to the
        /// library's actfwk is not seen by this instance.
        /// </summary>
        public PickLists(ActLibrary _ActLibrary)
        {
            this.act = _ActLibrary;
            this.actfwk = this.act.actfwk;
        }

        public PickList new_PickList(string _Name)
        {
            PickList pl = this.actfwk.PickLists.CreatePickList(PickListType.PickList, _Name);
            return pl;
        }

        public PickList getPickList(HistoryType historyType)
        {
            return this.actfwk.Histories.GetPicklistForHistoryType(historyType);
        }

        public PickList getPickList(ActivityType activityType)
        {
            return this.actfwk.Activities.GetRegardingPicklist(activityType);
        }


        /// <summary>
        /// With _Create false this is a pure lookup that returns null when no list has that name.
        /// </summary>
        public PickList getPickList(string _PickListName, bool _Create)
        {
            return this.getPickList(_PickListName, _Create, String.Empty);
        }


        public PickList getPickList(string _PickListName, bool _Create, string _PickListDescription, List<PickListItem> _NewPickListItems)
        {
            return this.getPickList(_PickListName, _Create, _PickListDescription, _NewPickListItems, PickListType.PickList);
        }

        /// <summary>
        /// Only a missing list with _Create true is created and filled. An existing list is
        /// returned unchanged and the supplied items are ignored.
        /// </summary>
        public PickList getPickList(string _PickListName, bool _Create, string _PickListDescription, List<PickListItem> _NewPickListItems, PickListType _PickListType)
        {
            PickList pl = this.actfwk.PickLists.GetPickList(_PickListName);

            if (pl == null && _Create == true)
            {
                pl = this.actfwk.PickLists.CreatePickList(_PickListType, _PickListName, _PickListDescription);
                if (pl != null && (_NewPickListItems != null && _NewPickListItems.Count > 0))
                {
                    foreach (PickListItem pli in _NewPickListItems)
                    {
                        pl.Items.Add(pli);
                    }
                }
                // The new list is saved here even when no items were supplied.
                this.actfwk.PickLists.UpdatePickList(pl);
            }

            return pl;
        }

        /// <summary>
        /// Unlike the five-argument overload, the created list is returned without an
        /// UpdatePickList call.
        /// </summary>
        public PickList getPickList(string _PickListName, bool _Create, string _PickListDescription)
        {
            PickList pl = this.actfwk.PickLists.GetPickList(_PickListName);

            if (pl == null && _Create == true)
            {
                return this.actfwk.PickLists.CreatePickList(PickListType.PickList, _PickListName, _PickListDescription);
            }

            return pl;
        }

        /// <summary>
        /// Looks up without creating, so an unknown name does nothing, and any exception from the
        /// lookup or the add is swallowed.
        /// </summary>
        public void addItem(string _PickListName, object _Value, string _Description)
        {
            try
            {
                PickList pl = this.getPickList(_PickListName, false);
                if (pl != null)
                {
                    this.addItem(ref pl, _Value, _Description);
                }
            }
            catch
            {
            }

        }

        public void addItem(ref PickList _PickList, object _Value, string _Description)
        {
            PickListItem pli;

            if (_PickList != null)
            {
                // The duplicate test builds a fresh item, so whether an equal pair is found
                // depends on PickListItem's equality. On a match nothing is added or saved.
                if (!_PickList.Items.Contains(new PickListItem(_Value, _Description)))
                {
                    pli = new PickListItem(_Value, _Description);

                    _PickList.Items.Add(pli);
                    this.actfwk.PickLists.UpdatePickList(_PickList);
                }
            }
        }

        /// <summary>
        /// Returns the value of the first item whose description matches ignoring case, for example
        /// "red" matching an item "Red" with value 3 gives "3". It returns an empty string for a
        /// null or empty list or no match, and a null _Description throws.
        /// </summary>
        public string findValue(PickList _PickList, string _Description)
        {
            string value;

            value = string.Empty;

            if (_PickList != null)
            {
                if (_PickList.Items.Count > 0)
                {
                    foreach (PickListItem pli in _PickList.Items)
                    {
                        if (pli.Description.ToLower() == _Description.ToLower())
                        {
                            value = pli.Value.ToString();
                            break;
                        }
                    }
                }
            }

            return value;
        }

        public string findDescription(PickList _PickList, string _Value)
        {
            string description = string.Empty;

            // Three outcomes follow: null for a null or empty value, an empty string for a null or
            // empty list or no match, otherwise the matching description.
            if (String.IsNullOrEmpty(_Value))
            {
                return null;
            }

            if (_PickList != null)
            {
                if (_PickList.Items.Count > 0)
                {
                    PickListItem _i = _PickList.Items.FindByStringValue(_Value, true);
                    if (_i != null)
                    {
                        description = _i.Description;
                    }
                }
                else
                {
                    description = string.Empty;
                }
            }

            return description;
        }

        /// <summary>
        /// Same first-match, case-insensitive rule as findValue, but returns the item itself, or
        /// null when nothing matches.
        /// </summary>
        public Act.Framework.PickLists.PickListItem getItem_ByDescription(Act.Framework.PickLists.PickList pickList, string description)
        {
            if (pickList != null && pickList.Items.Count > 0)
            {
                foreach (Act.Framework.PickLists.PickListItem i in pickList.Items)
                {
                    if (i.Description.ToLower() == description.ToLower())
                    {
                        return i;
                    }
                }
            }

            return null;
        }
        public PickListItem getItem_ByValue(PickList pickList, string value)
        {
            PickListItem pli = null;

            // Every miss returns null: an empty value, a null or empty list, or no item found by
            // FindByStringValue.
            if (String.IsNullOrEmpty(value))
            {
                return null;
            }
            if (pickList != null && pickList.Items.Count > 0)
            {
                pli = pickList.Items.FindByStringValue(value, true);
                if (pli != null)
                {
                    return pli;
                }
            }
            return null;
        }
        /// <summary>
        /// Keeps only lists whose type equals the filter exactly, and returns an empty list when
        /// none do.
        /// </summary>
        public List<string> getPickListNames(PickListType _FilterType)
        {
            List<string> names = new List<string>();

            foreach (PickList pl in this.actfwk.PickLists.GetPickLists())
            {
                if (pl.Type == _FilterType)
                {
                    names.Add(pl.Name);
                }
            }

            return names;
        }

        /// <summary>
        /// Sorting a copy leaves the pick list's own item order untouched. A null _PickList throws.
        /// </summary>
        public List<PickListItem> sortByDescription(PickList _PickList)
        {
            List<PickListItem> items = new List<PickListItem>();

            foreach (var i in _PickList.Items)
            {
                items.Add(i);
            }

            items.Sort(new PickListSort());

            return items;
        }

        class PickListSort : IComparer<PickListItem>
        {
            /// <summary>
            /// Both descriptions are tried as 16-bit integers. If either conversion throws (text,
            /// or outside -32768..32767), the pair is compared as current-culture strings instead.
            /// For example, "10" against "9" compares 10 with 9, so "9" sorts first, while "10"
            /// against "abc" falls back to text order.
            /// </summary>
            public int Compare(PickListItem x, PickListItem y)
            {
                int returnVal;
                try
                {
                    var _v = Convert.ToInt16(x.Description);
                    var _i = Convert.ToInt16(y.Description);

                    returnVal = _v.CompareTo(_i);
                }
                catch
                {
                    returnVal = string.Compare(x.Description, y.Description, StringComparison.CurrentCulture);
                }

                return returnVal;
            }
        }



        public PickListFieldBindingInfo getBindingInfo(DBFieldDescriptor _FieldDescriptor)
        {
            // The cast throws if the pick-list manager does not implement IPickListControlSupport.
            return ((IPickListControlSupport)this.actfwk.PickLists).GetPickListBindingInfo(_FieldDescriptor);
        }

        public bool IsMultiSelect(DBFieldDescriptor _FieldDescriptor)
        {
            return this.getBindingInfo(_FieldDescriptor).IsMultiSelect;
        }

        /// <summary>
        /// Looks the list up without creating it, so an unknown name yields an empty result even
        /// when ADD_BLANK is true.
        /// </summary>
        public List<string> getPickListValues(String PICKLISTNAME, Boolean ADD_BLANK, String matchingDescription = null)
        {
            List<String> retval = new List<String>();

            //	get the picklist
            PickList plist = this.getPickList(PICKLISTNAME, false);

            return getPickListValues(plist, ADD_BLANK, matchingDescription);
        }
        /// <summary>
        /// The blank entry is added first, and only when the list has items. A null
        /// matchingDescription returns every item. With matchContains, the match is a
        /// case-insensitive substring test that skips blank descriptions, so "ab" keeps "Cab" and
        /// "AB". Otherwise Equals needs an exact, case-sensitive match, so only "ab" is kept.
        /// </summary>
        public List<String> getPickListValues(PickList PICKLIST, Boolean ADD_BLANK, String matchingDescription = null, Boolean matchContains = false)
        {
            List<String> retval = new List<String>();

            if (PICKLIST != null && PICKLIST.Items.Count > 0)
            {
                if (ADD_BLANK) { retval.Add(""); }

                foreach (PickListItem pli in PICKLIST.Items)
                {

                    try
                    {
                        if (matchingDescription != null)
                        {
                            if (matchContains)
                            {
                                if (!string.IsNullOrWhiteSpace(pli.Description) && pli.Description.ToLower().Contains(matchingDescription.ToLower()))
                                {
                                    retval.Add(pli.ToString());
                                }
                            }
                            else if (matchingDescription.Equals(pli.Description))
                            {
                                retval.Add(pli.ToString());

                            }
                        }
                        else
                        {
                            retval.Add(pli.ToString());
                        }
                    }
                    catch { }
                }
            }

            return retval;
        }

    }
}
