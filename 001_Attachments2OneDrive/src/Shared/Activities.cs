/*
 * Wraps the Act framework's activity API for the rest of the program: finding and creating
 * activity types, reading activity fields as display strings, querying activities by scheduled or
 * end date, and scheduling, series-scheduling and deleting activities. Lookups by name go through
 * GetActivityType(string), which newCustomActivityType also uses to pick a reference type for the
 * icon and to return the type it has just inserted. Most schedule_Activity overloads follow one
 * pattern: CreateActivity from a start time plus a duration for the scheduling user, attach
 * contacts, companies, groups or opportunities, set regarding, details, timeless and alarm flags,
 * then Update to save. Series scheduling and series cleanup are linked through the Regarding text:
 * the overload taking a series ID stamps item subjects with it, and clear_ActivitySeriesActivities
 * deletes open activities by that prefix. The methods that reach the framework need the actfwk and
 * ac fields to be set before they are called.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

using Act.Framework;
using Act.Framework.Activities;
using Act.Framework.ActivityAccessors;
using Act.Framework.ActivitySeries;
using Act.Framework.CalendarDelegates;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.Opportunities;
using Act.Framework.Users;
using Act.Shared.Collections;

namespace IxviVex
{
    /// <summary>
    /// Holds no state beyond the two framework references below; the methods read and write the Act
    /// database through them and keep no cache of their own.
    /// </summary>
    public class Activities
    {
        /// <summary>
        /// Library wrapper whose actfwk is used by newCustomActivityType's last fallback, the
        /// find-or-create schedule_Activity, schedule_Activity_NoDuplicate, and the company and
        /// opportunity overloads; it must be non-null when those run.
        /// </summary>
        private ActLibrary ac;
        /// <summary>
        /// Framework instance used by most methods for activity, calendar delegate, series, group
        /// and opportunity calls; it must be set before any of them is called.
        /// </summary>
        private Act.Framework.ActFramework actfwk;
        /// <summary>
        /// Tries the framework's direct name lookup first. A null result or any exception from it
        /// falls through to a linear scan of GetActivityTypes(true), which compares Name using
        /// case-sensitive ordinal equality. Returns null when neither finds a match, so callers
        /// must check for null.
        /// </summary>
        public ActivityType GetActivityType(string activityTypeName) //	Get Activity Type 
        {
            // The empty catch means a failing lookup never reaches the caller; it only leads to
            // the scan below.
            try
            {
                ActivityType activityTpe = actfwk.Activities.GetActivityType(activityTypeName);
                if (activityTpe != null)
                {
                    return activityTpe;
                };
            }
            catch
            {
            };
            // The first type whose Name equals activityTypeName exactly wins, so if two types
            // share a name, only the first listed is ever returned.
            ActivityType[] activityTypes = actfwk.Activities.GetActivityTypes(true);
            for (var i = 0; i < activityTypes.Length; i++)
            {
                ActivityType testType = activityTypes[i];
                if ( testType.Name == activityTypeName)
                {
                    return testType;
                }
            }
            return null;
        }

        /// <summary>
        /// Builds one custom history type per entry in _ActivityResults, inserts a new activity
        /// type named _ActivityName that borrows its image from an existing type, and returns the
        /// inserted type by looking it up by name. Order in _ActivityResults matters, because the
        /// first and last entries get different settings from the middle ones.
        /// </summary>
        public ActivityType newCustomActivityType(string _ActivityName, string[] _ActivityResults)
        {
            // The array is sized to the result count, so an empty results array inserts a type
            // with no history types.
            Act.Framework.Activities.BareCustomHistoryType[] historyTypes = new Act.Framework.Activities.BareCustomHistoryType[_ActivityResults.Length];
            ActivityType refType = null;
            for (int i = 0; i < _ActivityResults.Length; i++)
            {
                // Example with three results A, B, C: A gets clear type 1 and flag true, B gets 0
                // and false, C gets 2 and false. With a single result only this first branch runs;
                // with two, index 0 takes this branch and index 1 the last one.
                if (i == 0)
                {
                    historyTypes[i] = new Act.Framework.Activities.BareCustomHistoryType(_ActivityResults[i], "", (Act.Framework.Histories.HistoryClearType)1, true);
                }
                else if (i < _ActivityResults.Length - 1)
                {
                    historyTypes[i] = new Act.Framework.Activities.BareCustomHistoryType(_ActivityResults[i], "", (Act.Framework.Histories.HistoryClearType)0, false);
                }
                else 
                {
                    historyTypes[i] = new Act.Framework.Activities.BareCustomHistoryType(_ActivityResults[i], "", (Act.Framework.Histories.HistoryClearType)2, false);
                };
            };

            // The reference type only supplies the image. The preference order is ACCEPT_NAME,
            // then FALLBACK_ACTIVITYTYPE_NAME, then the first type the framework lists.
            refType = GetActivityType(LibConstants.ACCEPT_NAME);
            if (refType == null)
            {
                refType = GetActivityType(LibConstants.FALLBACK_ACTIVITYTYPE_NAME);
            };
            if (refType == null)
            {
                // Last resort: the first entry of the framework's type list, which requires that
                // list to be non-empty.
                refType = ((ActivityType[])ac.actfwk.Activities.GetActivityTypes())[0];
            };

            // refType?.Image passes null as the image only when no reference type was found at
            // all.
            actfwk.Activities.InsertCustomActivityType(_ActivityName, "", refType?.Image, true, historyTypes);
            // Re-reads the type by name so the caller gets the framework's stored instance; this
            // yields null if the lookup cannot find it.
            return GetActivityType(_ActivityName);
        }

        //  Gets the activity type based on the enum STandardActivityType
        public ActivityType GetActivityType(StandardActivityType standardActivityType)
        {
            // Direct framework lookup by enum value, without the fallback scan used by the string
            // overload.
            return actfwk.Activities.GetActivityType(standardActivityType);
        } // end GetActivityType

        //  Gets the activity field names available.
        public List<String> GetActivityFieldnames()
        {
            // currently we use a static list
            List<string> activityFields = new List<string>
            {
                "Activity_ScheduledTime",
                "Activity_RegardingObjectName",
                "Activity_ScheduledWithPhone",
                "Activity_ScheduledToSystemCategoryType",
                "Activity_ScheduledForUser",
                "Activity_ScheduledDuration",
                "Activity_Regarding",
                "Activity_OrganizerContactName",
                "Activity_OrganizerCompanyName",
                "Activity_OrganizationDate",
                "Activity_OccurExpectedCompletionTime",
                "Activity_Details",
                "Activity_ClosedType",
                "Contact_CompanyName",
                "Activity_CompanyName",
                "Company_Website",
                "Company_FinanceCo",
                "Company_EmployeeCount1Date",
                "Contact_WebAddress",
                "Activity_ActivityGroupNumber",
                "Activity_OccurEndTime",
                "Contact_EmployeeCount1Date"
            };
            // A new list is built on every call, so a caller may add or remove entries without
            // affecting later calls.
            return activityFields;
        }

        //  Gets the string value from an activity according to the fieldname.
        public string GetField_String(Act.Framework.Activities.IActivity activity, string fieldName, TimeZoneInfo myTimezone = null)
        {
            // Stays empty for a null fieldName or for any name that none of the branches below
            // matches.
            string retVal = string.Empty;
            DateTime localTime;

            if (fieldName != null)
            {
                // Each branch compares fieldName with a LibConstants value by exact string
                // equality, and only the first matching branch runs.
                if (fieldName == LibConstants.ACTIVITY_TYPE)
                {
                    retVal = activity.Type.Name;
                }
                else if (fieldName == LibConstants.ACTIVITY_DETAILS)
                {
                    // Details are passed through Converters.ToPlainText rather than returned as
                    // stored.
                    retVal = Converters.ToPlainText(activity.Details);
                }
                else if (fieldName == LibConstants.ACTIVITY_DURATION)
                {
                    retVal = activity.Duration;
                }
                else if (fieldName == LibConstants.ACTIVITY_ENDDATE)
                {
                    // The date and time branches convert the stored time through
                    // Converters.ChangeTimezone with the caller's myTimezone, then format it with
                    // the current culture's short date or short time pattern.
                    localTime = Converters.ChangeTimezone(activity.OccurEndTime, myTimezone);
                    retVal = localTime.ToShortDateString();
                }
                else if (fieldName == LibConstants.ACTIVITY_ENDTIME)
                {
                    localTime = Converters.ChangeTimezone(activity.OccurEndTime, myTimezone);
                    retVal = localTime.ToShortTimeString();
                }
                else if (fieldName == LibConstants.ACTIVITY_LOCATION)
                {
                    retVal = activity.Location;
                }
                else if (fieldName == LibConstants.ACTIVITY_PRIORITY)
                {
                    retVal = activity.Priority.Name;
                }
                else if (fieldName == LibConstants.ACTIVITY_TIMEZONESTARTABBR)
                {
                    // A null myTimezone is replaced with the machine's local zone. Daylight saving
                    // is judged at the activity's start time, so an activity in summer gives the
                    // initials of the daylight name even when queried in winter.
                    if (myTimezone == null) myTimezone = TimeZoneInfo.Local;
                    if (myTimezone.IsDaylightSavingTime(activity.OccurTime))
                    {
                        retVal = Converters.ToInitials(myTimezone.DaylightName);
                    } else
                    {
                        retVal = Converters.ToInitials(myTimezone.StandardName);
                    }
                }
                else if (fieldName == LibConstants.ACTIVITY_REGARDING)
                {
                    retVal = activity.Regarding;
                }
                else if (fieldName == LibConstants.ACTIVITY_DATESCHEDULED)
                {
                    // Scheduled date and time use OccurTime, whereas the end-date and end-time
                    // branches above use OccurEndTime.
                    localTime = Converters.ChangeTimezone(activity.OccurTime, myTimezone);
                    retVal = localTime.ToShortDateString();
                }
                else if (fieldName == LibConstants.ACTIVITY_TIMESCHEDULED)
                {
                    localTime = Converters.ChangeTimezone(activity.OccurTime, myTimezone);
                    retVal = localTime.ToShortTimeString();
                }
                else if (fieldName == LibConstants.ACTIVITY_DATESCHEDULEDFORLOCALTIMEZONE)
                {
                    if (myTimezone == null) myTimezone = TimeZoneInfo.Local;
                    // The offset is taken at the activity's start time, so it reflects daylight
                    // saving on that date. Example: +2 hours gives totalHours 2 and the prefix "
                    // +"; -5 gives an empty prefix and the number carries its own minus sign; zero
                    // also gets an empty prefix.
                    TimeSpan utcOffset = myTimezone.GetUtcOffset(activity.OccurTime);
                    double totalHours = utcOffset.TotalHours;
                    retVal = string.Format(LibConstants.X01, totalHours > 0 ? " +" : "", totalHours);
                }
                else if (fieldName == LibConstants.ACTIVITY_SCHEDULEDTOLONGLABEL)
                {
                    retVal = activity.ScheduledBy;
                }
                else if (fieldName == LibConstants.ACTIVITY_SCHEDULEDFORNAME)
                {
                    retVal = activity.ScheduledFor;
                }
                else if (fieldName == LibConstants.ACTIVIY_SCHEDULEDWITH)
                {
                    retVal = activity.ScheduledWith;
                }
                else if (fieldName == LibConstants.ACTIVITY_TIMEZONESTART)
                {
                    // Returns the full zone name, daylight or standard, chosen the same way as in
                    // the abbreviation branch above.
                    if (myTimezone == null) myTimezone = TimeZoneInfo.Local;
                    if (myTimezone.IsDaylightSavingTime(activity.OccurTime))
                    {
                        retVal = myTimezone.DaylightName;
                    }
                    else
                    {
                        retVal = myTimezone.StandardName;
                    };
                }
                else if (fieldName == LibConstants.ACTIVITY_SCHEDULEDWITHPHONE)
                {
                    retVal = activity.ScheduledWithPhone;
                }
                else if (fieldName == LibConstants.ACTIVITY_COMPANYNAME)
                {
                    // The company name is read from ScheduledWithCompany.
                    retVal = activity.ScheduledWithCompany;
                }
                else if (fieldName == LibConstants.ACTIVITY_TIMEANDDURATION)
                {
                    retVal = activity.TimeAndDurationString;
                };
            };
            return retVal;
        } // end GetField_String


        //  Gets a subset of activities based on the provided constraints
        public Act.Framework.Activities.ActivityList GetActivities(DateTime? scheduledFrom, DateTime? scheduledTo, List<ActivityType> activityTypes)
        {
            // A null or empty activityTypes leaves this list empty, which drops the type filter
            // entirely rather than matching nothing.
            List<int> activityTypeIds = new List<int>();
            if (activityTypes != null && activityTypes.Count > 0)
            {
                foreach (ActivityType activityType in activityTypes)
                {
                    activityTypeIds.Add(activityType.ActivityTypeId);
                };
            };


            // Without a start date, scheduledTo is ignored, and the query covers the window from
            // now to MAX_SMALL_DATE_TIME, filtered by type only when types were given.
            if (!scheduledFrom.HasValue)
            {
                // The type filter matches field descriptor 76 against the collected IDs; with no
                // IDs the criteria array is empty.
                Act.Framework.Activities.IActivityFilterCriteria[] activityFilterCriteria2 = activityTypeIds.Count > 0 ?
                    new Act.Framework.Activities.IActivityFilterCriteria[] {
                        new Act.Framework.Activities.ActivityInFilterCriteria(
                            new Act.Framework.Activities.ActivityFieldDescriptor((Act.Framework.Activities.ActivityField)76),
                            activityTypeIds.ToArray()
                            )
                } :
                new Act.Framework.Activities.IActivityFilterCriteria[0];

                // Results are sorted ascending on descriptor 49, the same descriptor the other
                // branch uses for its date filter.
                return actfwk.Activities.GetActivityList(
                    new Act.Framework.Activities.ActivitySortCriteria(
                        new Act.Framework.Activities.ActivityFieldDescriptor((Act.Framework.Activities.ActivityField)49),
                        System.ComponentModel.ListSortDirection.Ascending),
                     activityFilterCriteria2,
                    DateTime.Now,
                    actfwk.Activities.MAX_SMALL_DATE_TIME);
            }
            else
            {
                if (!scheduledTo.HasValue)
                {
                    // An open-ended range is closed at the framework's MAX_SMALL_DATE_TIME.
                    scheduledTo = actfwk.Activities.MAX_SMALL_DATE_TIME;
                };

               
                // The date filter on descriptor 49 is always present in this branch; the type
                // filter is placed in front of it only when IDs were collected.
                Act.Framework.Activities.IActivityFilterCriteria[] activityFilterCriteria3 = activityTypeIds.Count > 0 ?
                new Act.Framework.Activities.IActivityFilterCriteria[] {
                        new Act.Framework.Activities.ActivityInFilterCriteria(
                            new Act.Framework.Activities.ActivityFieldDescriptor((Act.Framework.Activities.ActivityField)76),
                            activityTypeIds.ToArray()
                            ),
                        new Act.Framework.Activities.ActivityDateFilterCriteria(
                        new Act.Framework.Activities.ActivityFieldDescriptor((Act.Framework.Activities.ActivityField)49),
                        (DateTime)scheduledFrom,
                        (DateTime)scheduledTo)
                } :
                new Act.Framework.Activities.IActivityFilterCriteria[] {
                        new Act.Framework.Activities.ActivityDateFilterCriteria(
                            new Act.Framework.Activities.ActivityFieldDescriptor((Act.Framework.Activities.ActivityField)49),
                            (DateTime)scheduledFrom,
                            (DateTime)scheduledTo)
                };
               
                // The window passed here runs from scheduledFrom to MAX_SMALL_DATE_TIME; the
                // tighter upper bound comes only from the scheduledTo filter criterion.
                return actfwk.Activities.GetActivityList(
                    new Act.Framework.Activities.ActivitySortCriteria(
                        new Act.Framework.Activities.ActivityFieldDescriptor((Act.Framework.Activities.ActivityField)49),
                            System.ComponentModel.ListSortDirection.Ascending),
                    activityFilterCriteria3,
                    (DateTime)scheduledFrom,
                    actfwk.Activities.MAX_SMALL_DATE_TIME);


            }

            
        } //end GetActivities


        //  Gets a subset of activities that end during a certain time, based on the provided constraints
        public Act.Framework.Activities.Activity[] GetActivitiesEnding(DateTime endDateStart, DateTime endDateEnd, List<ActivityType> activityTypes, Act.Framework.ActivityAccessors.ActivityAccessor[] activityAccessors)
        {

            // Type IDs are collected the same way as in GetActivities: no types means no type
            // filter.
            List<int> activityTypeIds = new List<int>();
            if (activityTypes != null && activityTypes.Count > 0)
            {
                foreach (ActivityType activityType in activityTypes)
                {
                    activityTypeIds.Add(activityType.ActivityTypeId);
                };
            };

            // The date criterion uses descriptor 48 with the exact endDateStart and endDateEnd
            // instants, where GetActivities uses 49.
            Act.Framework.Activities.IActivityFilterCriteria[] activityFilterCriteria =  activityTypeIds.Count > 0 ? 
                new Act.Framework.Activities.IActivityFilterCriteria[] { 
                        new Act.Framework.Activities.ActivityInFilterCriteria(
                            new Act.Framework.Activities.ActivityFieldDescriptor((Act.Framework.Activities.ActivityField)76),
                            activityTypeIds.ToArray()
                            ),
                        new Act.Framework.Activities.ActivityDateFilterCriteria(
                            new Act.Framework.Activities.ActivityFieldDescriptor((Act.Framework.Activities.ActivityField)48),
                            endDateStart,
                            endDateEnd)
                    } :
                    new Act.Framework.Activities.IActivityFilterCriteria[] {
                        new Act.Framework.Activities.ActivityDateFilterCriteria(
                            new Act.Framework.Activities.ActivityFieldDescriptor((Act.Framework.Activities.ActivityField)48),
                            endDateStart,
                            endDateEnd)
                    };



 
            // The calendar window is widened to whole days, from midnight of endDateStart's date
            // to midnight after endDateEnd's date. Example: 09:00 and 17:00 on the same day give a
            // window from that day's 00:00 to the next day's 00:00, while the criterion above
            // still carries the 09:00 and 17:00 bounds.
            return actfwk.Activities.GetActivitiesForCalendar(activityFilterCriteria, activityAccessors, false, endDateStart.Date, endDateEnd.Date.AddHours(24));
        }


        //  Take the Act History and return the activity it cleared
        public Act.Framework.Activities.Activity GetActivity(Act.Framework.Histories.History history)
        {
            // A history that cleared no activity has an empty ActivityClearedId, and null is
            // returned without any query.
            if (history.ActivityClearedId != System.Guid.Empty)
            {
                List<Guid> activityIds = new List<Guid>();
                activityIds.Add(history.ActivityClearedId);
                // Instances are fetched by activity ID; only the first is returned, or null if the
                // list is null or empty.
                Act.Framework.Activities.ActivityList activityList = actfwk.Activities.GetActivityInstancesByActivityId(activityIds.ToArray());
                return activityList != null && activityList.Count > 0 ? activityList[0] : null;
            };
            return null;
        } // end GetActivity

        //  Get the first Contact from the Activity
        public Act.Framework.Contacts.Contact GetFirstAcivityContact(Act.Framework.Activities.IActivity a)
        {
            // Casts the framework's activity manager to the concrete ActivityManager to reach
            // ActivityContactsAsContactList; the cast throws InvalidCastException if the manager
            // is of another type. Returns null for a null or empty contact list.
            Act.Framework.Contacts.ContactList contactsForActivity = ((Act.Framework.Activities.ActivityManager)(actfwk.Activities)).ActivityContactsAsContactList(a, null);
            if (contactsForActivity != null && contactsForActivity.Count > 0)
            {
                return contactsForActivity[0];
            };
            return null;
        }

        //  Get all the Contact from the Activity
        public Act.Framework.Contacts.ContactList GetAcivityContact(Act.Framework.Activities.IActivity a)
        {

            // Same cast and call as GetFirstAcivityContact, but the whole list is returned as the
            // framework gives it, with no null check.
            return ((Act.Framework.Activities.ActivityManager)(actfwk.Activities)).ActivityContactsAsContactList(a, null);
        }

        /// <summary>
        /// Joins each activity contact as "First Last" with "; " between them, e.g. two contacts
        /// give "First1 Last1; First2 Last2". An activity with no contacts yields an empty string.
        /// </summary>
        public string GetContactNames(Act.Framework.Activities.IActivity activity)
        {
            StringBuilder names = new StringBuilder();
            foreach (ActivityContact ac in activity.ActivityContacts)
            {
                // The separator goes before every name except the first, so there is no trailing
                // "; ".
                if (names.Length > 0)
                {
                    names.Append("; ");
                }
                names.Append( ac.FirstName + " " + ac.LastName);
            }

            return names.ToString();
        }

        // Schedule a meeting with a contact
        public ActivityTemplate schedule_Meeting(Contact _C, DateTime _StartDateTime, int _DurationMinutes, String _Regarding, String _Details, User _ScheduleFor)
        {

            // Resolves the standard Meeting type and delegates to the single-contact overload,
            // which saves an activity with no alarm that is not timeless.
            ActivityType meetingType = actfwk.Activities.GetActivityType(Act.Framework.Activities.StandardActivityType.Meeting);
            return schedule_Activity(_C, meetingType, _StartDateTime, _DurationMinutes, _Regarding, _Details, _ScheduleFor);
        }

        // Schedule an activity of the given Activity Type. Typically, people use Call, Appointment, or Meeting.
        // You can use any valid Activity Type defined in your system.
        public ActivityTemplate schedule_Activity(Act.Framework.Contacts.ContactList _C, Act.Framework.Opportunities.Opportunity opportunity, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, String _Regarding, String _Details, User _ScheduleFor, System.Drawing.Color? colour = null,string location = null )
        {
            // The end time is the start plus _DurationMinutes, and the activity is created for
            // _ScheduleFor's ID; a zero duration makes start and end equal.
            ActivityTemplate a = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

            foreach (Act.Framework.Contacts.Contact c in _C)
            {
                a.ActivityContacts.Add(c);
            };

            a.Regarding = _Regarding;
            a.Details = _Details;
            // Timeless is derived from the duration: 0 minutes gives a timeless activity, any
            // other value a timed one. The alarm is always off in this overload.
            a.IsTimeless = (_DurationMinutes == 0);
            a.IsAlarmed = false;
            // Colour and location are applied only when supplied; otherwise the framework's
            // defaults stay.
            if (colour != null)
            {
                a.BannerColor = colour.Value;
            };
            if (location != null)
            {
                a.Location = location;
            };

            // Saved before the opportunity is linked, because the link is applied to the stored
            // instance fetched by the new ActivityId.
            a.Update();


            if (opportunity != null)
            {
                // Any exception while linking the opportunity is swallowed, so the activity stays
                // saved without the link and the caller is not told.
                try
                {
                    List<Guid> activityGuids = new List<Guid>();
                    activityGuids.Add(a.ActivityId);
                    Act.Framework.Activities.ActivityList activityList = actfwk.Activities.GetActivityInstancesByActivityId(activityGuids.ToArray());
                    if (activityList != null && activityList.Count > 0)
                    {
                        // The opportunity is wrapped in a one-item list, set on the first stored
                        // instance, and that instance is saved again.
                        activityList[0].SetOpportunities(actfwk.Opportunities.GetOpportunityAsOpportunityList(opportunity));
                        activityList[0].Update();
                    };
                }
                catch (Exception)
                {
                };
            };



            return a;
        }

        public ActivityTemplate schedule_Activity(Act.Framework.Contacts.ContactList _C, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, String _Regarding, String _Details, User _ScheduleFor)
        {
            // Convenience overload: not timeless, no alarm, zero lead minutes.
            return schedule_Activity(_C, _Type, _StartDateTime, _DurationMinutes, _Regarding, _Details, _ScheduleFor, false, false, 0);
        }
        public ActivityTemplate schedule_Activity(Act.Framework.Contacts.ContactList _C, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, String _Regarding, String _Details, User _ScheduleFor, bool _isTimeless, bool _hasAlarm, int _AlarmLeadMinutes)
        {
            // Every contact in _C is added, so an empty list creates an activity with no contacts.
            ActivityTemplate a = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);
            foreach (Act.Framework.Contacts.Contact c in _C)
            {
                a.ActivityContacts.Add(c);
            }
            a.Regarding = _Regarding;
            a.Details = _Details;
            a.IsTimeless = _isTimeless;
            a.IsAlarmed = _hasAlarm;
            // LeadMinutes is set only when the alarm is on; otherwise the template keeps its
            // default lead time.
            if (_hasAlarm) a.LeadMinutes = _AlarmLeadMinutes;
            a.Update();

            return a;
        }

        public IActivity schedule_Activity(Contact _C, ActivityType _Type, DateTime _StartDateTime, DateTime _EndDateTime, String _Regarding, String _Details, User _ScheduleFor, bool _isTimeless, bool _hasAlarm, int _AlarmLeadMinutes, string _ExternalId)
        {
            // Find-or-create keyed on contact, type and start: the contact's activities are
            // filtered on descriptor 74 equal to _StartDateTime, descriptor 27 equal to 0 and
            // descriptor 76 equal to the type ID, with instance restriction 2 and no sort
            // criteria.
            ActivityList activityList = (ActivityList)ac.actfwk.Activities.GetActivitiesForContact(
                null,
                new Act.Framework.Activities.IActivityFilterCriteria[] {
                    new Act.Framework.Activities.ActivityComparisonFilterCriteria(new Act.Framework.Activities.ActivityFieldDescriptor((Act.Framework.Activities.ActivityField)74), (Act.Framework.ComparisonFilterCriteria.Operation)0, _StartDateTime),
                    new Act.Framework.Activities.ActivityComparisonFilterCriteria(new Act.Framework.Activities.ActivityFieldDescriptor((Act.Framework.Activities.ActivityField)27), (Act.Framework.ComparisonFilterCriteria.Operation)0, 0),
                    new Act.Framework.Activities.ActivityComparisonFilterCriteria(new Act.Framework.Activities.ActivityFieldDescriptor((Act.Framework.Activities.ActivityField)76), (Act.Framework.ComparisonFilterCriteria.Operation)0,_Type.ActivityTypeId)
                },
                _C,
                (Act.Framework.Activities.FirstInstanceRestriction)2);

            // When a match exists, only its ExternalId is set before it is returned; the other
            // arguments are not applied, and Update is not called here.
            if (activityList != null && activityList.Count > 0)
            {
                activityList[0].ExternalId = _ExternalId;
                return activityList[0];
            };
            // Otherwise a new template is built from the explicit _EndDateTime rather than a
            // duration, and it is returned without Update, so saving it is left to the caller.
            ActivityTemplate newActivity = (ActivityTemplate)actfwk.Activities.CreateActivity(_Type, _StartDateTime, _EndDateTime, _ScheduleFor.ID);

            newActivity.ActivityContacts.Add(_C);
            newActivity.Regarding = _Regarding;
            newActivity.Details = _Details;
            newActivity.IsTimeless = _isTimeless;
            newActivity.IsAlarmed = _hasAlarm;
            if (_hasAlarm) newActivity.LeadMinutes = _AlarmLeadMinutes;
            return newActivity;
        }

        public void schedule_Activity_NoDuplicate(Contact _C, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, String _Regarding, String _Details, User _ScheduleFor)
        {
            // Holds this contact's activities that match descriptor 27 equal to 0, descriptor 65
            // equal to _Regarding and descriptor 76 equal to the type ID.
            ActivityList activityList;

            // rather than a method which eliminates dupes, use a method which checks for an existing duplicate
            activityList = (ActivityList)ac.actfwk.Activities.GetActivitiesForContact(
                null,
                new Act.Framework.Activities.IActivityFilterCriteria[] {
                    new Act.Framework.Activities.ActivityComparisonFilterCriteria(new Act.Framework.Activities.ActivityFieldDescriptor((Act.Framework.Activities.ActivityField)27), (Act.Framework.ComparisonFilterCriteria.Operation)0, 0),
                    new Act.Framework.Activities.ActivityComparisonFilterCriteria(new Act.Framework.Activities.ActivityFieldDescriptor((Act.Framework.Activities.ActivityField)65), (Act.Framework.ComparisonFilterCriteria.Operation)0, _Regarding),
                    new Act.Framework.Activities.ActivityComparisonFilterCriteria(new Act.Framework.Activities.ActivityFieldDescriptor((Act.Framework.Activities.ActivityField)76), (Act.Framework.ComparisonFilterCriteria.Operation)0,_Type.ActivityTypeId)
                },
                _C,
                (Act.Framework.Activities.FirstInstanceRestriction)2);

            // Every match, not just the first, has its StartTime moved to _StartDateTime and is
            // saved; duration, details and scheduler are left as they were.
            if (activityList != null && activityList.Count > 0)
            {   // found an existing one, use it
                foreach(Activity existingActivity in activityList)
                {
                    existingActivity.StartTime = _StartDateTime;
                    existingActivity.Update();
                };
            }
            else
            {
                // otherwise need to create a new one

                schedule_Activity(_C, _Type, _StartDateTime, _DurationMinutes, _Regarding, _Details, _ScheduleFor, false, false, 0);
            };
        }

        /// <summary>
        /// Delegates to the overload below with no alarm and not timeless.
        /// </summary>
        public ActivityTemplate schedule_Activity(Contact _C, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, String _Regarding, String _Details, User _ScheduleFor)
        {
            return schedule_Activity(_C, _Type, _StartDateTime, _DurationMinutes, _Regarding, _Details, _ScheduleFor, false, false, 0);
        }
        public ActivityTemplate schedule_Activity(Contact _C, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, String _Regarding, String _Details, User _ScheduleFor, bool _isTimeless, bool _hasAlarm, int _AlarmLeadMinutes)
        {
            // Creates the activity for one contact; lead minutes are set only when the alarm is
            // on, and the activity is saved before it is returned.
            ActivityTemplate a = (ActivityTemplate)actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);
            a.IsTimeless = _isTimeless;
            a.Details = _Details;
            a.ActivityContacts.Add(_C);
            a.Regarding = _Regarding;
            a.IsAlarmed = _hasAlarm;
            if (_hasAlarm) a.LeadMinutes = _AlarmLeadMinutes;
            a.Update();

            return a;
        }
      
        /// <summary>
        /// Company variant: links _C through a one-item company list obtained from ac.actfwk
        /// instead of adding contacts directly.
        /// </summary>
        public ActivityTemplate schedule_Activity(Company _C, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, String _Regarding, String _Details, User _ScheduleFor, bool _isTimeless, bool _hasAlarm, int _AlarmLeadMinutes)
        {

            ActivityTemplate a = (ActivityTemplate)actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);
            a.SetCompanies(ac.actfwk.Companies.GetCompanyAsCompanyList(_C));
            a.IsTimeless = _isTimeless;
            a.Details = _Details;
            if (_hasAlarm) a.LeadMinutes = _AlarmLeadMinutes;
            a.IsAlarmed = _hasAlarm;
            a.Regarding = _Regarding;
            a.Update();

            return a;
        }

        /// <summary>
        /// Opportunity variant: links _O, and when _LinkToContacts is true also adds each contact
        /// from _O.GetContacts(null); a null or empty list adds none.
        /// </summary>
        public ActivityTemplate schedule_Activity(Opportunity _O, bool _LinkToContacts, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, String _Regarding, String _Details, User _ScheduleFor, bool _isTimeless, bool _hasAlarm, int _AlarmLeadMinutes)
        {
            ActivityTemplate a = (ActivityTemplate)actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);
            a.SetOpportunities((ac.actfwk.Opportunities.GetOpportunityAsOpportunityList(_O)));
            a.IsTimeless = _isTimeless;
            if (_LinkToContacts)
            {
                Act.Framework.Contacts.ContactList cl = _O.GetContacts(null);
                if (cl != null && cl.Count > 0)
                {
                    foreach (Act.Framework.Contacts.Contact c in cl)
                    {
                        a.ActivityContacts.Add(c);
                    };
                };
            };
            a.Regarding = _Regarding;
            a.Details = _Details;
            a.IsAlarmed = _hasAlarm;
            if (_hasAlarm) a.LeadMinutes = _AlarmLeadMinutes;
            a.Update();

            return a;
        }

        /// <summary>
        /// Same as the single-contact overload plus Location, which is assigned even when _Location
        /// is null.
        /// </summary>
        public ActivityTemplate schedule_Activity(Contact _C, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, String _Regarding, String _Details, User _ScheduleFor, bool _isTimeless, bool _hasAlarm, int _AlarmLeadMinutes, string _Location)
        {
            ActivityTemplate a = (ActivityTemplate)actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);
            a.ActivityContacts.Add(_C);
            a.Regarding = _Regarding;
            a.Details = _Details;
            a.IsTimeless = _isTimeless;
            a.IsAlarmed = _hasAlarm;
            if (_hasAlarm) a.LeadMinutes = _AlarmLeadMinutes;
            a.Location = _Location;
            a.Update();

            return a;
        }

        /// <summary>
        /// Single-contact overload that also sets Priority; BannerColor is set only when colour has
        /// a value.
        /// </summary>
        public ActivityTemplate schedule_Activity(Contact _C, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, String _Regarding, String _Details, User _ScheduleFor, bool _isTimeless, bool _hasAlarm, int _AlarmLeadMinutes, ActivityPriority _Priority, System.Drawing.Color? colour)
        {
            ActivityTemplate a = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);
            a.ActivityContacts.Add(_C);
            a.Regarding = _Regarding;
            a.Details = _Details;
            a.IsTimeless = _isTimeless;
            a.IsAlarmed = _hasAlarm;
            if (_hasAlarm) a.LeadMinutes = _AlarmLeadMinutes;
            a.Priority = _Priority;
            if (colour != null)
            {
                a.BannerColor = colour.Value;
            };
            a.Update();

            return a;
        }

        /// <summary>
        /// The opportunity list is attached only when it is non-null.
        /// </summary>
        public ActivityTemplate schedule_Activity(Contact _C, OpportunityList _Opportunities, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, String _Regarding, String _Details, User _ScheduleFor, bool _isTimeless, bool _hasAlarm, int _AlarmLeadMinutes)
        {
            ActivityTemplate a = (ActivityTemplate)actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);
            a.ActivityContacts.Add(_C);
            if (_Opportunities != null) a.SetOpportunities(_Opportunities);
            a.Regarding = _Regarding;
            a.Details = _Details;
            a.IsTimeless = _isTimeless;
            a.IsAlarmed = _hasAlarm;
            if (_hasAlarm) a.LeadMinutes = _AlarmLeadMinutes;

            a.Update();

            return a;
        }

        /// <summary>
        /// Group variant: links _G as a one-item group list. If _Contacts is null, the scheduling
        /// user's own Contact is added instead; an empty non-null list adds no contacts.
        /// </summary>
        public ActivityTemplate schedule_Activity(Act.Framework.Groups.Group _G, Act.Framework.Contacts.ContactList _Contacts, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, String _Regarding, String _Details, User _ScheduleFor, bool _isTimeless, bool _hasAlarm, int _AlarmLeadMinutes)
        {
            ActivityTemplate a = null;
            
            a = (ActivityTemplate)actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

            if (_Contacts != null)
            {
                foreach (Act.Framework.Contacts.Contact C in _Contacts)
                {
                    a.ActivityContacts.Add(C);
                };
            }
            else
            {
                a.ActivityContacts.Add(_ScheduleFor.Contact);
            };
            a.IsTimeless = _isTimeless;

           
            a.IsAlarmed = _hasAlarm;
            if (_hasAlarm) a.LeadMinutes = _AlarmLeadMinutes;
            
            a.SetGroups(actfwk.Groups.GetGroupAsGroupList(_G));
            a.Regarding = _Regarding;
            a.Details = _Details;
            a.Update();
        
            return a;
        }

        /// <summary>
        /// Scans the series templates and returns the first whose Name equals _SeriesName exactly
        /// (case-sensitive), or null if none does.
        /// </summary>
        public Act.Framework.ActivitySeries.ActivitySeries get_ActivitySeries(String _SeriesName)
        {
            foreach (Act.Framework.ActivitySeries.ActivitySeries item in actfwk.ActivitySeries.GetActivitySeriesTemplates())
            {
                if (item.Name == _SeriesName)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Schedules a named series for the given contacts, relative to _AnchorDate. Returns
        /// without doing anything when the name is unknown or no template matches it.
        /// </summary>
        public void schedule_ActivitySeries(User _RecordManager, string _SeriesName, Act.Framework.Contacts.ContactList _Contacts, DateTime _AnchorDate)
        {
            if (!actfwk.ActivitySeries.ActivitySeriesNameExists(_SeriesName))
            {
                return;
            }
            Act.Framework.ActivitySeries.ActivitySeries templ = get_ActivitySeries(_SeriesName);
            if (templ == null)
            {
                return;
            }
            // Each template item is prepared before scheduling: an item with no organizer gets the
            // record manager's calendar delegate grantor, and its contacts are replaced by
            // _Contacts.
            for (int i = 0; i < templ.Items.Count; i++)
            {
                if (templ.Items[i].Organizer == null)
                {
                    templ.Items[i].Organizer = actfwk.CalendarDelegates.GetCalendarDelegateGrantorByAccessorId(_RecordManager.ID);
                }

                // Clearing first keeps contacts stored on the template from being scheduled
                // alongside _Contacts.
                templ.Items[i].ActivityContacts.Clear();

                foreach (Act.Framework.Contacts.Contact c in _Contacts)
                {
                    templ.Items[i].ActivityContacts.Add(c);
                }
            }
            // The framework schedules the modified template relative to _AnchorDate.
            actfwk.ActivitySeries.ScheduleActivitySeries(templ, _AnchorDate);
        }


        /// <summary>
        /// Like the overload above, but when _SeriesID is non-empty each item's Regarding is first
        /// rewritten to carry the ID, which clear_ActivitySeriesActivities later matches.
        /// </summary>
        public void schedule_ActivitySeries(User _RecordManager, string _SeriesName, string _SeriesID, Act.Framework.Contacts.ContactList _Contacts, DateTime _AnchorDate)
        {
            Act.Framework.ActivitySeries.ActivitySeries templ;

            // An unknown series name skips the whole body here instead of returning early; either
            // way nothing is scheduled.
            if (actfwk.ActivitySeries.ActivitySeriesNameExists(_SeriesName))
            {
                templ = get_ActivitySeries(_SeriesName);
                if (templ == null)
                {
                    return;
                }

                for (int i = 0; i < templ.Items.Count; i++)
                {
                    // Example with _SeriesID "S1": an item regarding "*Call" becomes "S1: Call",
                    // while "Call" becomes "*S1: Call".
                    if (!string.IsNullOrEmpty(_SeriesID))
                    {
                        if (templ.Items[i].Regarding.StartsWith("*")) //process those before injecting with _SeriesID
                        {
                            templ.Items[i].Regarding = string.Format("{0}: {1}", _SeriesID, templ.Items[i].Regarding.Substring(1));
                        }
                        else
                        {
                            //Modify regarding line for easy interpretation - mark all entries
                            templ.Items[i].Regarding = string.Format("*{0}: {1}", _SeriesID, templ.Items[i].Regarding);
                        }
                    }

                    if (templ.Items[i].Organizer == null)
                    {
                        templ.Items[i].Organizer = actfwk.CalendarDelegates.GetCalendarDelegateGrantorByAccessorId(_RecordManager.ID);
                    }

                    templ.Items[i].ActivityContacts.Clear();

                    foreach (Act.Framework.Contacts.Contact c in _Contacts)
                    {
                        templ.Items[i].ActivityContacts.Add(c);
                    };
                }

                actfwk.ActivitySeries.ScheduleActivitySeries(templ, _AnchorDate);
            }
        }

        /// <summary>
        /// Deletes an open activity, using the current user as delegation grantor; a cleared
        /// activity is left untouched. The managers are cast to the concrete
        /// CalendarDelegateManager and ActivityManager types, which throws if the framework
        /// supplies others.
        /// </summary>
        public void delete_Activity(Activity ACTIVITY)
        {
            ActivityAccessor aa = ((Act.Framework.CalendarDelegates.CalendarDelegateManager)(actfwk.CalendarDelegates)).UserAsDelegationGrantor();
            if (!ACTIVITY.IsCleared)
            {
                ((Act.Framework.Activities.ActivityManager)(actfwk.Activities)).DeleteActivity(ACTIVITY, aa, true);
            };
        }

        //  Delete the open activities belonging to this series for a list of contacts
        public void delete_ActivitySeries_OpenActivities(Act.Framework.Contacts.ContactList _Contacts, Guid _SeriesKey)
        {

            // Accessor for the current user, reused for every deletion in the loop.
            var activityAccessor = actfwk.CalendarDelegates.UserAsDelegationGrantor();

            ActivitySortCriteria sortCriteria = new Act.Framework.Activities.ActivitySortCriteria(new Act.Framework.Activities.ActivityFieldDescriptor((Act.Framework.Activities.ActivityField)74), System.ComponentModel.ListSortDirection.Ascending);

            // The per-contact query is sorted ascending on descriptor 74 and restricted to
            // descriptor 27 in {false}, with instance restriction 0.
            IActivityFilterCriteria[] faCrit = new IActivityFilterCriteria[] {
                        new ActivityInFilterCriteria(new ActivityFieldDescriptor((ActivityField)27),new bool[] { false})
                    };
            foreach (Act.Framework.Contacts.Contact contact in _Contacts)
            {
                ActivityList instances = actfwk.Activities.GetActivitiesForContact(sortCriteria, faCrit, contact, (FirstInstanceRestriction)0) ;
                
                foreach (Activity a in instances)
                {
                    // Cleared activities are skipped even when the query returns them.
                    if(a.IsCleared )
                    {
                        continue;
                    }

                    // Only activities whose applied series ID equals _SeriesKey are deleted; open
                    // activities from another series, or from none, stay.
                    if (a.ActivitySeriesAppliedId == _SeriesKey) 
                    { 
                        actfwk.Activities.DeleteActivity(a, activityAccessor, true);
                    }
                };
            };
        }

        //  Delete the open activities of this series for a list of contacts
        public void clear_ActivitySeriesActivities(Act.Framework.Contacts.ContactList _Contacts, string _SeriesID)
        {
            // Uses the same accessor, sort, filter and per-contact query as
            // delete_ActivitySeries_OpenActivities, but selects activities by Regarding text
            // instead of series key.
            var activityAccessor = actfwk.CalendarDelegates.UserAsDelegationGrantor();

            ActivitySortCriteria sortCriteria = new Act.Framework.Activities.ActivitySortCriteria(new Act.Framework.Activities.ActivityFieldDescriptor((Act.Framework.Activities.ActivityField)74), System.ComponentModel.ListSortDirection.Ascending);

            IActivityFilterCriteria[] faCrit = new IActivityFilterCriteria[] {
                        new ActivityInFilterCriteria(new ActivityFieldDescriptor((ActivityField)27),new bool[] { false})
                    };
            foreach (Act.Framework.Contacts.Contact contact in _Contacts)
            {
                ActivityList instances = actfwk.Activities.GetActivitiesForContact(sortCriteria, faCrit, contact, (FirstInstanceRestriction)0);
                
                foreach (Activity a in instances)
                {
                    if (a.IsCleared == true )
                    {
                        continue;
                    }

                    // The first rule deletes any open activity whose Regarding starts with the
                    // literal "Activitê " and not with "*", whatever _SeriesID is; continue
                    // prevents a second delete attempt on it.
                    if (!a.Regarding.StartsWith("*") && a.Regarding.StartsWith("Activitê "))
                    {
                        actfwk.Activities.DeleteActivity(a, activityAccessor, true);
                        continue;
                    }

                    // The second rule deletes activities whose Regarding starts with _SeriesID and
                    // a colon, e.g. "S1: Call" for ID "S1"; the starred form "*S1: Call" does not
                    // match this prefix. StartsWith here is culture-sensitive and case-sensitive.
                    if (a.Regarding.StartsWith(_SeriesID + ":"))
                    {
                        actfwk.Activities.DeleteActivity(a, activityAccessor, true);
                    };
                };
            };
        }
        
    } // end Activities
} // end IxviVex
