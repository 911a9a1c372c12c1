/*
 * Manages user-defined sub-entity tables and their fields in an Act framework database, using the
 * framework session held by the ActLibrary passed in. Entity creation first looks the table up by
 * its space-stripped name and returns any existing descriptor, so repeated calls do not create
 * duplicates. Every add-field method except addFieldToCustomEntity first calls getFieldDescriptor,
 * which throws when the name is absent. That exception is the cue to build a FieldDescriptor, set
 * its type-specific attributes and save it through actfwk.Fields. Other members read and write
 * record values with type coercion, set picklists, precision, length and team security on existing
 * fields, and delete fields and records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework;
using Act.Framework.Database;
using Act.Framework.PickLists;
using Act.Shared.Collections;
using CustomEntities = Act.Framework.CustomEntities;
using Framework = Act.Framework;

namespace IxviVex
{
    /// <summary>
    /// Keeps no state of its own besides the ActLibrary; every descriptor, manager or record it
    /// works on is passed in by the caller.
    /// </summary>
    class CreateCustomTables
    {
        /// <summary>
        /// Every framework call in this class goes through actfwk on this object; the picklist-name
        /// overload of addFieldToCustomEntity_Character also uses its PickLists helper.
        /// </summary>
        ActLibrary actLib;

        /// <summary>
        /// Stores the reference without checking it, so a null here only shows up as a failure on
        /// the first framework call.
        /// </summary>
        public CreateCustomTables(ActLibrary actLibrary)
        {
            actLib = actLibrary;
        }


        #region CreateCustomEntityTable

        /// <summary>
        /// Shortest form: the name also serves as display name and description, the entity hangs
        /// under contacts, companies and groups, and it is shown in define fields.
        /// </summary>
        public CustomEntities.CustomEntityDescriptor createCustomEntity(string entityName)
        {
            return createCustomEntity(entityName, entityName);
        }
        /// <summary>
        /// Fills in the display name from the entity name and attaches the entity to Contact,
        /// Company and Group together as one flag combination.
        /// </summary>
        public CustomEntities.CustomEntityDescriptor createCustomEntity(string entityName, string description)
        {
            return createCustomEntity(entityName, entityName, CustomEntities.ParentEntity.Contact | CustomEntities.ParentEntity.Company | CustomEntities.ParentEntity.Group, description);
        }
        /// <summary>
        /// Display name defaults to the entity name with its spaces intact, since stripping happens
        /// only in the full overload.
        /// </summary>
        public CustomEntities.CustomEntityDescriptor createCustomEntity(string entityName, CustomEntities.ParentEntity parents, string description)
        {
            return createCustomEntity(entityName, entityName, parents, true, description);
        }
        /// <summary>
        /// Same as the full overload with displayInDefineFields set to true.
        /// </summary>
        public CustomEntities.CustomEntityDescriptor createCustomEntity(string entityName, string displayName, CustomEntities.ParentEntity parents, string description)
        {
            return createCustomEntity(entityName, displayName, parents, true, description);
        }
        /// <summary>
        /// Returns the existing descriptor when one is found, otherwise creates the sub-entity;
        /// display name and description are used exactly as given.
        /// </summary>
        public CustomEntities.CustomEntityDescriptor createCustomEntity(string entityName, string displayName, CustomEntities.ParentEntity parents, bool displayInDefineFields, string description)
        {
            //See if the custom entity name already exists to prevent duplicate tables.
            try
            {
                // The lookup uses the stripped name so that "Job Notes" and "JobNotes" resolve to
                // the same table; any exception from the lookup is treated as not found and
                // creation proceeds.
                CustomEntities.CustomEntityDescriptor _ed = getCustomEntity(entityName.Replace(" ", ""));
                if (_ed != null)
                {
                    return _ed;
                }
            }
            catch { /*Ignore error exists for new entities*/ }

            // Only the internal entity name is stripped; displayName keeps its spaces. For
            // example, createCustomEntity("Job Notes") checks for "JobNotes" and, if it is absent,
            // creates entity "JobNotes" with display name and description "Job Notes".
            entityName = entityName.Replace(" ", "");


            // The descriptor from CreateCustomSubEntity is returned directly; failures here are
            // not caught and reach the caller.
            return actLib.actfwk.CustomEntities.CreateCustomSubEntity(entityName, displayName, parents, displayInDefineFields, description);
        }
        #endregion
        #region getCustomEntity
        /// <summary>
        /// Casts the framework result to CustomEntityDescriptor. The name is passed as given, so
        /// callers that want the space-free form strip it themselves, as createCustomEntity and
        /// exists_Entity do.
        /// </summary>
        public CustomEntities.CustomEntityDescriptor getCustomEntity(string entityName)
        {
            return (CustomEntities.CustomEntityDescriptor)actLib.actfwk.CustomEntities.GetCustomEntityDescriptor(entityName);
        }
        #endregion
        #region CustomEntityExists
        /// <summary>
        /// Strips spaces before the lookup. Unlike createCustomEntity, it does not catch exceptions
        /// from the lookup, so any error there reaches the caller instead of becoming false.
        /// </summary>
        public bool exists_Entity(string _EntityName)
        {
            return (getCustomEntity(_EntityName.Replace(" ", "")) != null);
        }
        #endregion
        #region getAllCustomEntities
        /// <summary>
        /// Casts the framework's sub-entity list to a descriptor array for callers that enumerate
        /// existing tables.
        /// </summary>
        public CustomEntities.CustomEntityDescriptor[] getAllCustomSubEntities()
        {
            return (CustomEntities.CustomEntityDescriptor[])actLib.actfwk.CustomEntities.GetCustomSubEntities();
        }
        #endregion
        #region addColumn

        /// <summary>
        /// Saves a new field with no existence check and no return value, so calling it twice for
        /// the same name reaches Fields.Save twice, and any framework error propagates.
        /// </summary>
        public void addFieldToCustomEntity(CustomEntities.CustomEntityDescriptor ed, string fieldname, Act.Framework.Database.FieldDataType type, bool allowEmpty, bool isPrimary, bool genHistory)
        {
            // Wraps the name in square brackets, so "Due Date" becomes "[Due Date]" as the second
            // constructor argument; the other add methods pass a space-stripped name there
            // instead.
            string newFieldName = string.Format("[{0}]", fieldname);
            Act.Framework.Database.FieldDescriptor fd;
            fd = new Act.Framework.Database.FieldDescriptor(fieldname, newFieldName, ed, type);
            fd.AllowEmpty = allowEmpty;
            fd.IsPrimary = isPrimary;
            fd.IsTracked = genHistory;

            actLib.actfwk.Fields.Save(fd);
        }
        /// <summary>
        /// Date field with empty values allowed, not primary and without history; returns false
        /// when the name already exists.
        /// </summary>
        public bool addFieldToCustomEntity_Date(CustomEntities.CustomEntityDescriptor ed, string fieldname)
        {
            return addFieldToCustomEntity_Date(ed, fieldname, Framework.Database.FieldDataType.Date, true, false, false);
        }
        /// <summary>
        /// Same path as the date overload; only the data type differs.
        /// </summary>
        public bool addFieldToCustomEntity_DateTime(CustomEntities.CustomEntityDescriptor ed, string fieldname)
        {
            return addFieldToCustomEntity_Date(ed, fieldname, Framework.Database.FieldDataType.DateTime, true, false, false);
        }
        /// <summary>
        /// Returns false if getFieldDescriptor finds the name and true after a save. No
        /// type-specific attributes are set, and a save failure is not caught here, unlike in the
        /// character and number methods.
        /// </summary>
        public bool addFieldToCustomEntity_Date(CustomEntities.CustomEntityDescriptor ed, string fieldname, Act.Framework.Database.FieldDataType type, bool allowEmpty, bool isPrimary, bool genHistory)
        {
            try
            {
                getFieldDescriptor(fieldname, ed);
                //If passed then field exists else error will occur and we add the new field.
                return false; //Field exists
            }
            catch
            {
                // Removes spaces for the second constructor argument while the first keeps the
                // name as given; for example, "Start Date" yields "StartDate".
                string newFieldName = fieldname.Replace(" ", "").Replace(" ", "");

                Act.Framework.Database.FieldDescriptor fd = new Act.Framework.Database.FieldDescriptor(fieldname, newFieldName, ed, type);
                fd.AllowEmpty = allowEmpty;
                fd.IsPrimary = isPrimary;
                fd.IsTracked = genHistory;
                actLib.actfwk.Fields.Save(fd);
                return true;
            }
        }
        /// <summary>
        /// Add a Text field to the Custom Entity table
        /// </summary>
        /// <param name="ed">CustomEntityDescriptor</param>
        /// <param name="fieldname">Field Name</param>
        public bool addFieldToCustomEntity_Character(CustomEntities.CustomEntityDescriptor ed, string fieldname, int length = 50)
        {
            // Default text field: variable-length, 50 characters unless a length is given, empty
            // values allowed, and no default value, mask or picklist.
            return addFieldToCustomEntity_Character(ed, fieldname, Framework.Database.FieldDataType.CharacterVariable, true, false, false, "", "", length, null);
        }
        /// <summary>
        /// A null or empty picklist name leaves the field without a dropdown. Otherwise the
        /// picklist is requested from the library's picklist helper with the given description, and
        /// a null result also means no dropdown.
        /// </summary>
        public bool addFieldToCustomEntity_Character(CustomEntities.CustomEntityDescriptor ed, string fieldname, int length, string _PickListName, string _PickListDescription)
        {
            Framework.Database.PickListAttribute dropdown = null;
            if (_PickListName != null)
            {
                if (_PickListName != string.Empty)
                {
                    PickList pl = actLib.PickLists.getPickList(_PickListName, true, _PickListDescription);
                    if (pl != null)
                    {
                        // Flags follow the PickListAttribute argument order used in
                        // AssignPicklist: not limited to the list, single select, type-ahead on,
                        // descriptions hidden.
                        dropdown = new Framework.Database.PickListAttribute(pl, false, false, true, false);
                    }
                }
            }
            return addFieldToCustomEntity_Character(ed, fieldname, Framework.Database.FieldDataType.CharacterVariable, true, false, false, "", "", length, dropdown);
        }
        public bool addFieldToCustomEntity_Character(CustomEntities.CustomEntityDescriptor ed, string fieldname, int length, PickList _PickList, bool _LimitToList, bool _MultiSelect)
        {
            // The caller chooses limit-to-list and multi-select; type-ahead is on and descriptions
            // are hidden, as in the other character overloads.
            Framework.Database.PickListAttribute dropdown = _PickList == null ? null : new Framework.Database.PickListAttribute(_PickList, _LimitToList, _MultiSelect, true, false);
            return addFieldToCustomEntity_Character(ed, fieldname, Framework.Database.FieldDataType.CharacterVariable, true, false, false, "", "", length, dropdown);
        }
        public bool addFieldToCustomEntity_Character(CustomEntities.CustomEntityDescriptor ed, string fieldname, int length, PickList _PickList)
        {
            // Fixed flags are free entry, single select, type-ahead on and descriptions hidden; a
            // null picklist gives a plain text field.
            Framework.Database.PickListAttribute dropdown = _PickList == null ? null : new Framework.Database.PickListAttribute(_PickList, false, false, true, false);
            return addFieldToCustomEntity_Character(ed, fieldname, Framework.Database.FieldDataType.CharacterVariable, true, false, false, "", "", length, dropdown);
        }
        /// <summary>
        /// Core text-field creator. It returns false if the field exists, true once saved, and
        /// false again if the save throws, after logging the error text. Callers reach it with
        /// CharacterMemo as well as CharacterVariable.
        /// </summary>
        public bool addFieldToCustomEntity_Character(CustomEntities.CustomEntityDescriptor ed, string fieldname, Act.Framework.Database.FieldDataType type, bool allowEmpty, bool isPrimary, bool genHistory, string defaultvalue, string mask, int length, Act.Framework.Database.PickListAttribute dropdown)
        {

            try
            {
                // A found field ends the method here; any exception from getFieldDescriptor,
                // including its not-found one, leads into the creation branch below.
                getFieldDescriptor(fieldname, ed);
                //If passed then field exists else error will occur and we add the new field.
                return false; //Field exists
            }
            catch
            {
                string newFieldName = fieldname.Replace(" ", "").Replace(" ", "");

                Act.Framework.Database.FieldDescriptor fd = new Act.Framework.Database.FieldDescriptor(fieldname, newFieldName, ed, type);
                fd.AllowEmpty = allowEmpty;
                fd.IsPrimary = isPrimary;
                fd.IsTracked = genHistory;
                // Relies on enum order: attributes are applied only from CharacterVariable up to
                // but not including CharacterMemo. A memo field from addFieldToCustomEntity_Memo
                // therefore gets no length, default, mask or picklist, and its length argument has
                // no effect.
                if (type >= Framework.Database.FieldDataType.CharacterVariable && type < Framework.Database.FieldDataType.CharacterMemo)
                {
                    // Within that range, length, default and mask are always set; the picklist
                    // attribute is set only when one was built.
                    fd.Attributes[Act.Framework.Database.FieldProperty.Length] = new Act.Framework.Database.LengthAttribute(length);
                    fd.Attributes[Framework.Database.FieldProperty.DefaultValue] = new Act.Framework.Database.DefaultValueAttribute(defaultvalue);
                    fd.Attributes[Act.Framework.Database.FieldProperty.Mask] = new Act.Framework.Database.MaskAttribute(mask);
                    if (dropdown != null) { fd.Attributes[Act.Framework.Database.FieldProperty.PickList] = dropdown; }
                }
                try
                {
                    // The save is wrapped so that a failure is logged and reported as false rather
                    // than thrown to the caller.
                    actLib.actfwk.Fields.Save(fd);
                    Logging.WriteLine("Field Added: " + fieldname, null, true, false, false, null);
                    return true;
                }
                catch (Exception e)
                {
                    // The log entry carries the field name, a carriage return, two tabs and the
                    // exception message.
                    Logging.WriteLine(string.Concat("An error occurred while processing Field: ", fieldname, "\r", "\t\tError: ", e.Message), null, true, false, false, null);
                    return false;
                }

            }
        }
        /// <summary>
        ///  Add a Text field to the Custom Entity table as a Memo
        /// </summary>
        /// <param name="_Ed">CustomEntityDescriptor</param>
        /// <param name="_FieldName">Field Name</param>
        public bool addFieldToCustomEntity_Memo(CustomEntities.CustomEntityDescriptor _Ed, string _FieldName)
        {
            // Passes 455 as the length, which the core method does not apply to CharacterMemo;
            // empty values are allowed and history is off.
            return addFieldToCustomEntity_Character(_Ed, _FieldName, FieldDataType.CharacterMemo, true, false, false, "", "", 455, null);
        }

        /// <summary>
        /// Plain integer field with no default and no picklist; returns the core method's result.
        /// </summary>
        public bool addFieldToCustomEntity_Number(CustomEntities.CustomEntityDescriptor ed, string fieldname)
        {
            return this.addFieldToCustomEntity_Number(ed, fieldname, FieldDataType.Integer, true, false, false, null, null);
        }


        /// <summary>
        /// Mirrors the text-field core: false if the field is present, true on save, and false with
        /// a log line if the save throws.
        /// </summary>
        public bool addFieldToCustomEntity_Number(CustomEntities.CustomEntityDescriptor ed, string fieldname, Act.Framework.Database.FieldDataType type, bool allowEmpty, bool isPrimary, bool genHistory, object defaultvalue, Act.Framework.Database.PickListAttribute dropdown)
        {
            try
            {
                getFieldDescriptor(fieldname, ed);
                //If passed then field exists else error will occur and we add the new field.
                return false; //Field exists
            }
            catch
            {
                string newFieldName = fieldname.Replace(" ", "").Replace(" ", "");

                Act.Framework.Database.FieldDescriptor fd = new Act.Framework.Database.FieldDescriptor(fieldname, newFieldName, ed, type);
                fd.AllowEmpty = allowEmpty;
                fd.IsPrimary = isPrimary;
                fd.IsTracked = genHistory;
                // The default and picklist are applied only for Integer; any other type given to
                // this method is saved with just the flags.
                if (type == Act.Framework.Database.FieldDataType.Integer)
                {
                    if (defaultvalue != null)
                    {
                        // Unboxes defaultvalue, so it must hold an int. A boxed long or string
                        // throws InvalidCastException inside the catch block, so the exception
                        // reaches the caller rather than returning false.
                        fd.Attributes[Framework.Database.FieldProperty.DefaultValue] = new Act.Framework.Database.DefaultValueAttribute((int)defaultvalue);
                    }
                    if (dropdown != null) { fd.Attributes[Act.Framework.Database.FieldProperty.PickList] = dropdown; }

                }
                try
                {
                    actLib.actfwk.Fields.Save(fd);
                    Logging.WriteLine("Field Added: " + fieldname, null, true, false, false, null);
                    return true;
                }
                catch (Exception e)
                {
                    Logging.WriteLine("An error occurred while processing Field: " + fieldname + "\r" + "\t\tError: " + e.Message, null, true, false, false, null);
                    return false;
                }

            }
        }


        /// <summary>
        /// Currency field created through the decimal method; the precision block there runs only
        /// for Decimal, so this field is saved with its type and flags alone.
        /// </summary>
        public void addFieldToCustomEntity_Currency(CustomEntities.CustomEntityDescriptor ed, string fieldname)
        {
            this.addFieldToCustomEntity_Decimal(ed, fieldname, Act.Framework.Database.FieldDataType.Currency, true, false, false, default(decimal), 16, 2, null);
        }

        /// <summary>
        /// Precision set by the caller; for example, 10 and 2 become DecimalPrecisionAttribute(10,
        /// 2).
        /// </summary>
        public void addFieldToCustomEntity_Decimal(CustomEntities.CustomEntityDescriptor ed, string fieldname, int leftDigits, int rightDigits)
        {
            this.addFieldToCustomEntity_Decimal(ed, fieldname, Act.Framework.Database.FieldDataType.Decimal, true, false, false, default(decimal), leftDigits, rightDigits, null);
        }

        /// <summary>
        /// Default precision of 16 left and 9 right digits.
        /// </summary>
        public void addFieldToCustomEntity_Decimal(CustomEntities.CustomEntityDescriptor ed, string fieldname)
        {
            this.addFieldToCustomEntity_Decimal(ed, fieldname, Act.Framework.Database.FieldDataType.Decimal, true, false, false, default(decimal), 16, 9, null);
        }

        /// <summary>
        /// Unlike the text and number cores, this returns nothing: an existing field is kept
        /// without notice and a failed save is only logged, so callers cannot tell the outcomes
        /// apart.
        /// </summary>
        public void addFieldToCustomEntity_Decimal(CustomEntities.CustomEntityDescriptor ed, string fieldname, Act.Framework.Database.FieldDataType type, bool allowEmpty, bool isPrimary, bool genHistory, decimal? defaultvalue, int left, int right, Act.Framework.Database.PickListAttribute dropdown)
        {
            try
            {
                getFieldDescriptor(fieldname, ed);
            }
            catch
            {
                string newFieldName = fieldname.Replace(" ", "").Replace(" ", "");
                Act.Framework.Database.FieldDescriptor fd = new Act.Framework.Database.FieldDescriptor(fieldname, newFieldName, ed, type);
                fd.AllowEmpty = allowEmpty;
                fd.IsPrimary = isPrimary;
                fd.IsTracked = genHistory;
                // Precision, default and picklist apply only to Decimal.
                if (type == Act.Framework.Database.FieldDataType.Decimal)
                {
                    fd.Attributes[Act.Framework.Database.FieldProperty.Precision] = new Act.Framework.Database.DecimalPrecisionAttribute(left, right);
                    // The wrappers pass default(decimal), which is 0 and not null, so fields they
                    // create get an explicit default of 0.
                    if (defaultvalue != null)
                    {
                        fd.Attributes[Framework.Database.FieldProperty.DefaultValue] = new Act.Framework.Database.DefaultValueAttribute((decimal)defaultvalue);
                    }
                    if (dropdown != null) { fd.Attributes[Act.Framework.Database.FieldProperty.PickList] = dropdown; }
                }
                try
                {
                    actLib.actfwk.Fields.Save(fd);
                    Logging.WriteLine("Field Added: " + fieldname, null, true, false, false, null);
                }
                catch (Exception e)
                {
                    Logging.WriteLine("An error occurred while processing Field: " + fieldname + "\r" + "\t\tError: " + e.Message, null, true, false, false, null);
                }

            }
        }

        /// <summary>
        /// Boolean field whose default is false unless given. There is no return value and no
        /// logging, and a failed Save propagates to the caller.
        /// </summary>
        public void addFieldToCustomEntity_Bool(CustomEntities.CustomEntityDescriptor ed, string fieldname, bool allowEmpty = true, bool isPrimary = false, bool genHistory = false, bool defaultvalue = false)
        {
            try
            {
                getFieldDescriptor(fieldname, ed);
                //If passed then field exists else error will occur and we add the new field.
            }
            catch
            {
                string newfieldname = fieldname.Replace(" ", "").Replace(" ", "");

                Act.Framework.Database.FieldDescriptor fd = new Act.Framework.Database.FieldDescriptor(fieldname, newfieldname, ed, Framework.Database.FieldDataType.Bool);
                fd.AllowEmpty = allowEmpty;
                fd.IsPrimary = isPrimary;
                fd.IsTracked = genHistory;
                // The default is always written, so a new boolean field defaults to false unless
                // defaultvalue is true.
                fd.Attributes[Framework.Database.FieldProperty.DefaultValue]= new Act.Framework.Database.DefaultValueAttribute(defaultvalue);
                actLib.actfwk.Fields.Save(fd);
            }
        }
        #endregion

        #region setFieldSecurity_ByTeam
        /// <summary>
        /// Sets the field's default access first, then builds an access entry for each named team
        /// that exists and applies them together.
        /// </summary>
        public void setFieldSecurity_ByTeam(Act.Framework.Database.FieldDescriptor fd, List<string> readwriteTeams, List<string> readonlyTeams, Act.Framework.Database.FieldSecurityAccessEnum defaultAccess)
        {
            // Default access is set even when no team entry is saved later.
            actLib.actfwk.Fields.SecuritySetDefaultAccess(fd, defaultAccess);

            List<Act.Framework.Database.FieldSecurityAccessListItem> fsa = new List<Framework.Database.FieldSecurityAccessListItem>();

            // A null list is replaced. A supplied list is modified in place, so the caller's list
            // gains the two entries below on every call.
            if (readwriteTeams == null) { readwriteTeams = new List<string>(); }
            // Two fixed identifiers are always appended and looked up like any other team name.
            readwriteTeams.Add("TeamID-4");  //Administration
            readwriteTeams.Add("WorkMagic");

            if (readwriteTeams != null)
            {
                if (readwriteTeams.Count > 0)
                {
                    foreach (string _team in readwriteTeams)
                    {
                        // Each name goes through Teams.GetTeam; names that return null are skipped
                        // without error.
                        Act.Framework.Teams.Team tm = actLib.actfwk.Teams.GetTeam(_team);
                        if (tm != null)
                        {
                            // The item is built through the Reflection helper with an explicit
                            // signature of field descriptor, two strings, a char and an int. It
                            // receives the team's ID text and name, with 'D' and 2 passed as they
                            // stand.
                            fsa.Add((Act.Framework.Database.FieldSecurityAccessListItem)Reflection.invokeConstructor(typeof(Act.Framework.Database.FieldSecurityAccessListItem), new Type[] { fd.GetType(), typeof(string), typeof(string), typeof(char), typeof(int) }, new object[] { fd, tm.ID.ToString(), tm.Name, 'D', 2 }));
                        }
                    }
                }
            }

            // Teams are set and the field saved only when at least one lookup succeeded; with
            // none, only the default-access call above has run.
            if (fsa.Count > 0)
            {
                actLib.actfwk.Fields.SecuritySetTeams(fd, fsa.ToArray());
                actLib.actfwk.Fields.Save(fd);
            }


        }
        #endregion
        #region deleteFieldFromCustomEntity
        /// <summary>
        /// Resolves the framework descriptor by the custom field's DisplayName, matched against
        /// Name in getFieldDescriptor. If no field matches, that method's exception propagates and
        /// nothing is deleted.
        /// </summary>
        public void deleteFieldFromCustomEntity(CustomEntities.CustomEntityFieldDescriptor FD, CustomEntities.CustomEntityDescriptor ed)
        {
            Act.Framework.Database.FieldDescriptor fd = getFieldDescriptor(FD.DisplayName, ed);
            actLib.actfwk.Fields.Delete(fd);
        }
        #endregion
        #region getCustomEntityMgr
        /// <summary>
        /// Returns the typed manager for records of one entity; the lookup helpers below take it as
        /// their first argument.
        /// </summary>
        public CustomEntities.CustomSubEntityManager<CustomEntities.CustomSubEntity> getCustomEntityManager(CustomEntities.CustomEntityDescriptor ed)
        {
            return actLib.actfwk.CustomEntities.GetSubEntityManager<CustomEntities.CustomSubEntity>(ed);
        }
        #endregion
        #region getFieldDescriptors
        public CustomEntities.CustomEntityFieldDescriptor[] getFieldDescriptors(CustomEntities.CustomSubEntityManager<CustomEntities.CustomSubEntity> mgr)
        {
            return mgr.GetCustomEntityFieldDescriptors();
        }
        /// <summary>
        /// Looks up by Name and turns any exception into null, so callers test for null rather than
        /// catching.
        /// </summary>
        public CustomEntities.CustomEntityFieldDescriptor getFieldDescriptor_FromAlias(CustomEntities.CustomSubEntityManager<CustomEntities.CustomSubEntity> mgr, string alias)
        {
            CustomEntities.CustomEntityFieldDescriptor ret = null;
            try
            {
                ret = (CustomEntities.CustomEntityFieldDescriptor)mgr.GetCustomEntityFieldDescriptor(alias, Framework.MutableEntities.FieldNameType.Name);
            }
            catch
            {
                ret = null;
            }
            return ret;
        }
        /// <summary>
        /// Same as the alias lookup, except that the caller picks the name type.
        /// </summary>
        public CustomEntities.CustomEntityFieldDescriptor getFieldDescriptor(CustomEntities.CustomSubEntityManager<CustomEntities.CustomSubEntity> mgr, string alias, Framework.MutableEntities.FieldNameType nametype)
        {
            CustomEntities.CustomEntityFieldDescriptor ret = null;
            try
            {
                ret = (CustomEntities.CustomEntityFieldDescriptor)mgr.GetCustomEntityFieldDescriptor(alias, nametype);
            }
            catch
            {
                ret = null;
            }
            return ret;
        }
        /// <summary>
        /// Coerces value to the field's storage type before SetValue: text fields get ToString,
        /// Integer uses Convert.ToInt32 and Decimal uses Convert.ToDecimal, while other types pass
        /// through unchanged. Convert rounds to the nearest even number, so for an Integer field
        /// 3.6 becomes 4, 2.5 becomes 2 and "42" becomes 42.
        /// </summary>
        public void setFieldValue(CustomEntities.CustomEntityFieldDescriptor fd, CustomEntities.CustomSubEntity record, object value)
        {
            object thisValue = value;
            //First Check if value can be converted
            FieldDataType type = fd.ACTFieldType;
            // For these three types value.GetType() is called first, so a null value throws
            // NullReferenceException; for other types, null is handed to SetValue.
            if (type == FieldDataType.CharacterVariable)
            {
                if (value.GetType() != typeof(string))
                {
                    thisValue = value.ToString();
                }
            }
            else if (type == FieldDataType.Integer)
            {
                if (value.GetType() != typeof(Int32))
                    thisValue = Convert.ToInt32(value);
            }
            else if (type == FieldDataType.Decimal)
            {
                if (value.GetType() != typeof(decimal))
                    thisValue = Convert.ToDecimal(value);
            }
            fd.SetValue(record, thisValue);
        } //Assigns a value to a custom entity using field descriptor
        /// <summary>
        /// Returns an empty string when the descriptor, the record or the stored value is null, so
        /// callers never receive null.
        /// </summary>
        public string getFieldValue_String(CustomEntities.CustomEntityFieldDescriptor fd, CustomEntities.CustomSubEntity record)
        {
            if (fd != null && record != null)
            {
                object ret = fd.GetValue(record);
                if (ret != null)
                    return ret.ToString();
                else
                    return string.Empty;
            }
            else
                return string.Empty;
        }
        /// <summary>
        /// Reads by field name; a null value or any exception, such as one from an unknown name,
        /// yields an empty string.
        /// </summary>
        public string getFieldValue_String(string fieldname, CustomEntities.CustomSubEntity record)
        {
            try
            {
                object value = record.Fields[fieldname, Framework.MutableEntities.FieldNameType.Name];
                if (value == null)
                {
                    return string.Empty;
                }
                else
                {
                    return value.ToString();
                }
            }
            catch
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// DateTime.MinValue stands for both a missing value and a failed read; a stored value that
        /// is not a boxed DateTime fails the cast and also yields MinValue.
        /// </summary>
        public DateTime getFieldValue_Date(string fieldname, CustomEntities.CustomSubEntity record)
        {
            try
            {
                object value = record.Fields[fieldname, Framework.MutableEntities.FieldNameType.Name];
                if (value == null)
                {
                    return DateTime.MinValue;
                }
                else
                {
                    return (DateTime)value;
                }
            }
            catch
            {
                return DateTime.MinValue;
            }
        }
        /// <summary>
        /// Returns 0 for null or failure. The cast is an unbox, so a stored int such as 5 throws
        /// and returns 0 rather than 5.
        /// </summary>
        public decimal getFieldValue_Decimal(string fieldname, CustomEntities.CustomSubEntity record)
        {
            try
            {
                object value = record.Fields[fieldname, Framework.MutableEntities.FieldNameType.Name];
                if (value == null)
                {
                    return 0;
                }
                else
                {
                    return (decimal)value;
                }
            }
            catch
            {
                return 0;
            }
        }
        /// <summary>
        /// Runs the delete under the en-US culture and then restores the thread's previous culture;
        /// other code on the same thread sees en-US during the call.
        /// </summary>
        public void deleteCustomSubEntity(CustomEntities.CustomSubEntity ent, CustomEntities.CustomSubEntityManager<CustomEntities.CustomSubEntity> mgr)
        {
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
            mgr.DeleteCustomEntity(ent);
            System.Threading.Thread.CurrentThread.CurrentCulture = culture;
        }
        #endregion
        #region Field Add/Edits
        /// <summary>
        /// A named picklist that is found is set only when the field can bind to
        /// PickListType.Tasktype. The field is saved only when SaveChanges is true.
        /// </summary>
        public void AssignPicklist(Act.Framework.Database.FieldDescriptor Field, string PickList, bool isLimitToList, bool isMultiSelect, bool isTypeAhead, bool ShowDescription, bool SaveChanges)
        {
            Act.Framework.PickLists.PickList pl;
            if (!string.IsNullOrWhiteSpace(PickList))
                pl = actLib.actfwk.PickLists.GetPickList(PickList);
            else
                pl = null;

            if (pl != null)
            {
                if (Field != null && Field.CanBindTo(PickListType.Tasktype))
                {
                    Field.Attributes[Act.Framework.Database.FieldProperty.PickList] = new Framework.Database.PickListAttribute(pl, isLimitToList, isMultiSelect, isTypeAhead, ShowDescription);
                                      
                }
            }
            else
            {
                // Reached both for a blank or whitespace name and for a name with no matching
                // picklist, and clears the binding with PickListAttribute.None.
                Field.Attributes[Framework.Database.FieldProperty.PickList] = Act.Framework.Database.PickListAttribute.None;                
            }
            if (SaveChanges)
                actLib.actfwk.Fields.Save(Field);
        }

        /// <summary>
        /// Always saves when FD is set; a null FD does nothing.
        /// </summary>
        public void SetDecimalPlaces(Framework.Database.FieldDescriptor FD, Framework.CustomEntities.CustomEntityDescriptor ED, int left, int right)
        {
            if (FD != null)
            {
                FD.Attributes[Framework.Database.FieldProperty.Precision] = new Framework.Database.DecimalPrecisionAttribute(left, right);
                actLib.actfwk.Fields.Save(FD);
            }
        }
        /// <summary>
        /// Length is set in memory and written only when SAVE_CHANGES is true, so several attribute
        /// changes can share one later save.
        /// </summary>
        public void SetLength(Framework.Database.FieldDescriptor FD, int LENGTH, bool SAVE_CHANGES)
        {
            if (FD != null)
            {
                FD.Attributes[Framework.Database.FieldProperty.Length] = new Framework.Database.LengthAttribute(LENGTH);
                if (SAVE_CHANGES)
                {
                    actLib.actfwk.Fields.Save(FD);
                }
            }
        }
        /// <summary>
        /// Maps a type keyword to a FieldDataType by exact, case-sensitive match: "CH" or
        /// "CHARACTER" give CharacterVariable and "INT (11 DIGIT)" gives Decimal. Anything else,
        /// including lowercase "character" or null, falls through to CharacterMemo.
        /// </summary>
        public Act.Framework.Database.FieldDataType GetFieldDataType(string TYPE_STR)
        {
            switch (TYPE_STR)
            {
                case "CH":
                case "CHARACTER":
                    return Act.Framework.Database.FieldDataType.CharacterVariable;
                case "NUMBER":
                    return Act.Framework.Database.FieldDataType.Integer;
                case "BOOL":
                    return Act.Framework.Database.FieldDataType.Bool;
                case "INT (11 DIGIT)":
                    return Act.Framework.Database.FieldDataType.Decimal;
                case "CURRENCY":
                    return Act.Framework.Database.FieldDataType.Currency;
            }
            return Act.Framework.Database.FieldDataType.CharacterMemo;
        }

        /// <summary>
        /// Delegates to the descriptor's own CanConvertTo; Field must not be null.
        /// </summary>
        public bool CanConvert(Act.Framework.Database.FieldDescriptor Field, Act.Framework.Database.FieldDataType NewFieldType)
        {
            return Field.CanConvertTo(NewFieldType);
        }

        #endregion

        #region getFieldDescriptor
        /// <summary>
        /// Scans every field of the entity, compares Name with ordinal, case-sensitive string
        /// equality and stops at the first match. When nothing matches it throws a plain Exception,
        /// which the add-field methods use as their not-found test.
        /// </summary>
        public Act.Framework.Database.FieldDescriptor getFieldDescriptor(string fieldname, CustomEntities.CustomEntityDescriptor ed)
        {
            Act.Framework.Database.FieldDescriptor thisField = null;
            foreach (Act.Framework.Database.FieldDescriptor fd in actLib.actfwk.Fields.GetFields(ed))
            {
                if ((string)fd.Name == fieldname)
                {
                    thisField = fd;
                    break;
                }
            }
            if (thisField != null)
            {
                return thisField;
            }
            else
            {
                throw new Exception(string.Format("Field {0} was not found in the Database", fieldname));
            }
        }
        #endregion
    }
}
