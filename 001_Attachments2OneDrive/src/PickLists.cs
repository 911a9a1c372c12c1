/*
 * Wraps the ACT framework's pick-list manager, reached through the ActLibrary given to the
 * constructor, to find pick lists by name, history type or activity type, optionally create them,
 * add items, and map between item values and descriptions. Name lookups all go through
 * actfwk.PickLists.GetPickList, and the paths that add items call UpdatePickList afterwards so the
 * change is stored. Description searches walk the Items collection in order and return the first
 * hit. The only state is the two framework references, set once by the constructor, which must run
 * before any other member is used.
 */
using Act.Framework.PickLists;
using Act.Framework;
using Act.Framework.ComponentModel;
using Act.Framework.Histories;
using Act.Framework.Activities;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

namespace IxviVex
{
    public class PickLists
    {
        private ActLibrary act;
        private ActFramework actfwk;

        public PickLists( ActLibrary _ActLibrary )
        {
            act = _ActLibrary;
            // The framework reference is read once here, so every later call works against the
            // framework object the library held at construction time.
            actfwk = act.actfwk;
        }

        public PickList new_PickList(string _Name)
        {
            // Creates a list with no description and, unlike the overload at 45, does not call
            // UpdatePickList afterwards.
            return actfwk.PickLists.CreatePickList(PickListType.Picklist, _Name);
        }

        public PickList getPickList(HistoryType historyType) {
            return actfwk.Histories.GetPicklistForHistoryType( historyType );
        }

        public PickList getPickList(ActivityType activityType) {
            return actfwk.Activities.GetRegardingPicklist( activityType );
        }
        public PickList getPickList(string _PickListName, bool _Create)
        {
            // Passes an empty description, so a missing list is created through the three-argument
            // overload, which adds no items and does not call UpdatePickList.
            return getPickList( _PickListName, _Create, string.Empty );
        }
        public PickList getPickList(string _PickListName, bool _Create, string _PickListDescription, List<PickListItem> _NewPickListItems)
        {
            // Fixes the type of any newly created list to PickListType.Picklist.
            return getPickList( _PickListName, _Create, _PickListDescription, _NewPickListItems, PickListType.Picklist );
        }
        public PickList getPickList(string _PickListName, bool _Create, string _PickListDescription, List<PickListItem> _NewPickListItems, PickListType _PickListType)
        {
            PickList pickList = actfwk.PickLists.GetPickList( _PickListName );
            // Items are added only when the list is being created; an existing list is returned
            // unchanged even if _NewPickListItems holds entries.
            if (pickList == null & _Create == true)
            {
                pickList = actfwk.PickLists.CreatePickList( _PickListType, _PickListName, _PickListDescription );
                if (pickList != null && _NewPickListItems != null && _NewPickListItems.Count > 0)
                {
                    foreach (PickListItem _NewPickListItem in _NewPickListItems)
                    {
                        pickList.Items.Add( _NewPickListItem );
                    }
                }
                // Stores the new list together with the items just added to it.
                actfwk.PickLists.UpdatePickList( pickList );
            }
            return pickList;
        }

		/// <summary>
		/// This function returns the pick list.
		/// </summary>
		/// <param name="_PickListName"></param>
		/// <param name="_Create"></param>
		/// <param name="_PickListDescription"></param>
		/// <returns></returns>
		public PickList getPickList( string _PickListName, bool _Create, string _PickListDescription)
		{
			PickList pickList = actfwk.PickLists.GetPickList( _PickListName );
			// Unlike the five-argument overload, the created list is returned without an
			// UpdatePickList call.
			if (pickList == null & _Create == true)
			{
				pickList = actfwk.PickLists.CreatePickList( PickListType.Picklist, _PickListName, _PickListDescription );
			}
			return pickList;
		}


        /// <summary>
        /// This function adds an item.
        /// </summary>
        /// <param name="_PickListName"></param>
        /// <param name="_Value"></param>
        /// <param name="_Description"></param>
        public void addItem(string _PickListName, object _Value, string _Description)
        {
            try
            {
                // Passing false means a name with no matching list is skipped without creating
                // anything, and any exception from lookup or add is swallowed.
                PickList _PickList = getPickList( _PickListName, false );

                if (_PickList != null)
                {
                    addItem( ref _PickList, _Value, _Description );
                }


            }
            catch
            {
            }
        }

        /// <summary>
        /// This function adds an item.
        /// </summary>
        /// <param name="_PickList"></param>
        /// <param name="_Value"></param>
        /// <param name="_Description"></param>
        public void addItem(ref PickList _PickList, object _Value, string _Description)
        {
            PickListItem _NewPickListItem;

            if (_PickList != null)
            {
                _NewPickListItem = new PickListItem( _Value, _Description );
                // The duplicate test relies on PickListItem equality; when the item is already
                // present nothing is added and no update is written.
                if (_PickList.Items.Contains( _NewPickListItem ) == false)
                {
                    _PickList.Items.Add( _NewPickListItem );
                    // Updating only after a real addition avoids a store call for repeated values.
                    actfwk.PickLists.UpdatePickList( _PickList );
                }
            }

        }

        /// <summary>
        /// This function returns the value based on passed in  a description.
        /// </summary>
        /// <param name="_PickList"></param>
        /// <param name="_Description"></param>
        /// <returns></returns>
        public string findValue(PickList _PickList, string _Description)
        {
            // Returns an empty string when the list is null, empty or has no match; matching
            // lowercases both sides, so "open" finds an item described "OPEN".
            string _Value = string.Empty;
            if (_PickList != null && _PickList.Items.Count > 0)
            {
                foreach (PickListItem foundItem in _PickList.Items)
                {
                    if (foundItem.Description.ToLower() == _Description.ToLower())
                    {
                        _Value = foundItem.Value.ToString();
                        break;
                    }
                }
            }
            return _Value;
        }

        /// <summary>
        /// This function returns the description based on passed in a value
        /// </summary>
        /// <param name="_PickList"></param>
        /// <param name="_Value"></param>
        /// <returns></returns>
        public string findDescription(PickList _PickList, string _Value)
        {
            // A null or empty value yields null, while a missing list, an empty list or no match
            // yields an empty string, so callers can tell bad input from a miss.
            if (string.IsNullOrEmpty(_Value)) return null;
            if (_PickList == null || _PickList.Items.Count == 0) return string.Empty;
            PickListItem item = _PickList.Items.FindByStringValue(_Value, true);
            if (item == null) return string.Empty;
            return (string)item.Description;
        }

        /// <summary>
        /// This function returns the pickList item matching a description.
        /// </summary>
        /// <param name="pickList"></param>
        /// <param name="description"></param>
        public PickListItem getItem_ByDescription(PickList pickList, string description)
        {
            if (pickList != null)
            {
                // Returns the first item whose description matches case-insensitively, or null
                // when nothing matches or the list is null.
                foreach (PickListItem item in pickList.Items)
                {
                    if (item.Description.ToLower() == description.ToLower())
                    {
                        return item;
                    }

                }
            }
            return null;
        }

        public PickListItem getItem_ByValue(PickList pickList, string value)
        {
            // Every failure case, including bad input, an empty list and no match, returns null.
            if (string.IsNullOrEmpty(value)) return null;
            if (pickList == null) return null;
            if (pickList.Items.Count <= 0) return null;
            var item = pickList.Items.FindByStringValue(value, true);
            if (item != null) return item;
            return null;
        }


        public List<string> getPickListNames(PickListType _FilterType)
        {
            List<string> _PickListNames = new List<string>();
            foreach (PickList _PickList in actfwk.PickLists.GetPickLists())
            {
                // Only lists whose type equals the filter exactly are named, in the order
                // GetPickLists returns them.
                if (_PickList.Type == _FilterType)
                {
                    _PickListNames.Add( _PickList.Name );
                }
            }
            return _PickListNames;
        }

        /// <summary>
        /// This function sorts a picklist by description.
        /// </summary>
        /// <param name="_PickList"></param>
        /// <returns></returns>
        public List<PickListItem> sortByDescription(PickList _PickList)
        {
            // Copies the items into a new list, so sorting leaves the pick list's own item order
            // untouched.
            List<PickListItem> template = new List<PickListItem>();
            foreach (PickListItem _PickListItem in _PickList.Items)
            {
                template.Add( _PickListItem );
            }
            template.Sort( new PickListSort() );
            return template;
        }

        /// <summary>
        /// Orders items by description, numerically when both descriptions convert to Int16 and by
        /// culture-aware text otherwise.
        /// </summary>
        private class PickListSort : IComparer<PickListItem>
        {
            public int Compare(PickListItem x, PickListItem y)
            {
                int num2;
                try
                {
                    int num = Convert.ToInt16(x.Description);
                    // Numeric ordering puts "2" before "10", where a plain text comparison would
                    // put "10" first.
                    num2 = num.CompareTo(Convert.ToInt16(y.Description));
                }
                catch
                {
                    // Reached when either description is not a whole number in the Int16 range
                    // (-32768 to 32767), for example "High" or "40000"; both descriptions are then
                    // compared as text.
                    num2 = string.Compare(x.Description, y.Description, StringComparison.CurrentCulture);
                }
                return num2;
            }
        }


        public PickListFieldBindingInfo getBindingInfo(DBFieldDescriptor _FieldDescriptor)
        {
            // The pick-list manager is cast to IPickListControlSupport to get the binding info for
            // the given field.
            return ((IPickListControlSupport)actfwk.PickLists).GetPickListBindingInfo( _FieldDescriptor );
        }

        public bool IsMultiSelect(DBFieldDescriptor _FieldDescriptor)
        {
            PickListFieldBindingInfo _PickListFieldBindingInfo = getBindingInfo( _FieldDescriptor );

            // Reports whether the field's pick list allows several selections, as given by its
            // binding info.
            return _PickListFieldBindingInfo.IsMultiSelect;
        }

        /// <summary>
        /// Get pick list values given a pick list name
        /// </summary>
        /// <param name="PICKLISTNAME">the pick list name</param>
        /// <returns>pick list items in a list</returns>
        public List<string> getPickListValues(String PICKLISTNAME, bool ADD_BLANK, String matchingDescription=null)
        {
				// The list is never created here; a missing list gives null, which the overload
				// below turns into an empty result.
				PickList pickList = getPickList( PICKLISTNAME, false );

				// This path never sets matchContains, so a given matchingDescription is always
				// matched exactly and case-sensitively.
				return getPickListValues( pickList, ADD_BLANK, matchingDescription );
        }

        /// <summary>
        /// Get pick list values given a pick list
        /// </summary>
        /// <param name="PICKLIST">the pick list</param>
        /// <returns>pick list items in a list</returns>
        public List<string> getPickListValues(PickList PICKLIST, bool ADD_BLANK, string matchingDescription = null, bool matchContains = false)
        {
            List<string> result = new List<string>();

            if (PICKLIST != null && PICKLIST.Items.Count > 0)
            {
                // The blank entry is added only when the list has items, so a missing or empty
                // list gives an empty result even with ADD_BLANK set.
                if (ADD_BLANK == true)
                {
                    result.Add( "" );
                }

                String value;
                foreach (PickListItem pickListItem in PICKLIST.Items)
                {
                    // Errors are caught per item, so one failing item is left out while the rest
                    // are still collected.
                    try
                    {
                        if (matchingDescription != null)
                        {
                            // Contains mode lowercases both sides, so "ca" selects an item
                            // described "California", while exact mode below would reject it.
                            if (matchContains)
                            {
                                if (!string.IsNullOrWhiteSpace(pickListItem.Description) && pickListItem.Description.ToLower().Contains(matchingDescription.ToLower()))
                                    result.Add(pickListItem.ToString());
                            } else
                            {
                                // Matched entries are added as the item's ToString text, not its
                                // Value.
                                if (matchingDescription.Equals(pickListItem.Description))
                                    result.Add(pickListItem.ToString());
                            }
                        } else
                        {
                            // With no matchingDescription, every item's ToString text is added in
                            // list order.
                            value = pickListItem.ToString();
                            result.Add( value );
                        }
                    }
                    catch
                    {
                    }
                }

            }

            return result;
        }
	}
}
