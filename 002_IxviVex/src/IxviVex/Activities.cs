/*
 * Wraps the Act! framework's activity API in one helper built from an ActLibrary. Lookups find
 * activity types by name or by standard kind, turn activity fields into display strings, and query
 * activities by a scheduled-time or end-time window. A family of schedule_Activity overloads
 * builds an ActivityTemplate from CreateActivity, attaches contacts, companies, groups or
 * opportunities, sets the text, timeless and alarm flags, and most of them call Update to save it.
 * The series methods copy a named series template's items onto a contact list and schedule them
 * from an anchor date. Later they find that series' open activities again, by Regarding prefix or
 * by applied series id, and delete them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Act.Framework;
using Act.Framework.Activities;
using Act.Framework.Companies;
using Act.Framework.ActivityAccessors;
using Act.Framework.Users;
using Act.Framework.Contacts;
using Act.Framework.ActivitySeries;
using Act.Framework.Groups;
using Act.Shared;
using System.Drawing;
using Act.Framework.Histories;
using Act.Framework.Opportunities;
using System.Web;
using System.Collections;
using Act.Framework.Service;
using Microsoft.Win32;

namespace IxviVex
{
    /// <summary>
    /// Activities
    /// </summary>
    public class Activities
    {
        /// <summary>
        /// The owning library; a few methods reach the framework through ac.actfwk rather than the
        /// cached actfwk field.
        /// </summary>
        private ActLibrary ac;
        /// <summary>
        /// Copy of ac.actfwk taken once in the constructor; if the library's framework reference is
        /// replaced later, this field keeps the old one.
        /// </summary>
        ActFramework actfwk;

        /// <summary>
        /// The library must already hold a usable actfwk here, because it is read immediately and
        /// never refreshed.
        /// </summary>
        public Activities(ActLibrary actLibrary)
        {
            ac = actLibrary;

            //shortcut to the ActFramework
            actfwk = ac.actfwk;
        }
        #region Activity Methods

        //Method to find an Activity Type by name
        public ActivityType GetActivityType(string activityTypeName)
        {
            // First asks the framework for the type directly; any exception from that lookup is
            // swallowed so the fallback scan below still runs.
            try
            {
                var activityType = actfwk.Activities.GetActivityType(activityTypeName);

                // A null result is not final: it falls through to the manual scan.
                if (activityType != null) return activityType;
            }
            catch { }

            // The fallback lists the activity types (the framework call is given true) and
            // compares names exactly, so the match is case-sensitive; "call" will not match
            // "Call".
            var ActTypes = this.actfwk.Activities.GetActivityTypes(true);

            foreach (ActivityType t in ActTypes)
            {
                if (t.Name == activityTypeName) return t;
            }

            // Neither the direct lookup nor the scan found the name; callers such as
            // newCustomActivityType test for this null.
            return null;
        }

        /// <summary>
        /// Creates a custom activity type whose result choices come from _ActivityResults, then
        /// reads the saved type back by name.
        /// </summary>
        public Act.Framework.Activities.ActivityType newCustomActivityType(string _ActivityName, string[] _ActivityResults)
        {
            //String = ActivityName
            //String[] = list of Results

            BareCustomHistoryType[] _results = new BareCustomHistoryType[_ActivityResults.Length];

            // Each result gets a clear type from its position. With {"A","B","C"}, "A" is
            // UserPlaced and flagged true, "B" is NoActivity and "C" is Unavailable. With one
            // entry only the first branch runs, so it is UserPlaced. An empty array gives no
            // results at all.
            for (int i = 0; i < _ActivityResults.Length; i++)
            {
                if (i == 0) _results[i] = new BareCustomHistoryType(_ActivityResults[i], "", HistoryClearType.UserPlaced, true);
                else if (i == _ActivityResults.Length - 1) _results[i] = new BareCustomHistoryType(_ActivityResults[i], "", HistoryClearType.Unavailable, false);
                else _results[i] = new BareCustomHistoryType(_ActivityResults[i], "", HistoryClearType.NoActivity, false);
            }

            // A base type is needed only for its Image, which the new type reuses as its icon.
            ActivityType _BaseType = GetActivityType("call");

            // The retry with a capital C is needed because the name scan in GetActivityType is
            // case-sensitive.
            if (_BaseType == null)
            {
                _BaseType = GetActivityType("Call");
            }

            // If neither spelling matches, the first type the framework returns becomes the base.
            if (_BaseType == null)
            {
                _BaseType = ac.actfwk.Activities.GetActivityTypes()[0];
            }

            // Inserts the custom type with an empty second string, the borrowed image (or null)
            // and the true flag, plus the results built above.
            actfwk.Activities.InsertCustomActivityType(_ActivityName, "", _BaseType == null? null: _BaseType.Image, true, _results);

            // Reads the new type back by name, so the return value goes through the same lookup
            // rules and can be null if that lookup fails.
            return GetActivityType(_ActivityName);
        }
        /// <summary>
        /// Direct pass-through to the framework for built-in kinds such as Meeting.
        /// </summary>
        public ActivityType GetActivityType(StandardActivityType standardActivityType)
        {
            return actfwk.Activities.GetActivityType(standardActivityType);
        }
        /// <summary>
        /// Returns a fixed list of field names. GetField_String has cases for only part of this
        /// list, and any name without a case comes back from it as an empty string.
        /// </summary>
        public List<string> GetActivityFieldnames()
        {
            return new List<string>() {
            "ActivityID",
            "ActivityType" ,
            "TIME",
            "StartTimeZoneName",
            "DURATION" ,
            "DATE" ,
            "SCHEDULE_TO" ,
            "SCHEDULE_BY" ,
            "SCHEDULE_BY_INITIALS",
            "NOTES" ,
            "WHAT" ,
            "RESULT_DESC" ,
            "SCHEDULE_TYPE" ,
            "CONTACT1" ,
            "COMPANY" ,
            "SCHEDULED_BY" ,
            "SCHEDULED_TO" ,
            "MILES" ,
            "DUE_BY" ,
            "LOCATION" ,
            "PRIORITY" ,
            "BANNER_COLOR" ,
            "SCHEDULED_WITH_PHONE",
            "SCHEDULED_WITH",
            "SCHEDULED_WITH_COMPANY",
            "SCHEDULED_BY_INITIALS"};
        }
        /// <summary>
        /// Maps a field name to a display string for one activity. Names with no case here,
        /// including several from GetActivityFieldnames, return string.Empty. myTimezone is
        /// optional: the date and time cases hand it unchanged to Converters.ChangeTimezone, while
        /// the zone-name and offset cases replace null with the local zone.
        /// </summary>
        public string GetField_String(IActivity activity, string fieldName, TimeZoneInfo myTimezone = null)
        {
            string returnVal = string.Empty;
            // Shared by the four date and time cases, each of which assigns it before use.
            DateTime tempTime;

            switch (fieldName)
            {
                case "SCHEDULED_TO":
                    returnVal = activity.ScheduledFor;
                    break;
                case "SCHEDULED_WITH":
                    returnVal = activity.ScheduledWith;
                    break;
                // The details are passed through Converters.ToPlainText before being returned.
                case "NOTES":
                    returnVal = Converters.ToPlainText(activity.Details);
                    break;
                case "DURATION":
                    returnVal = activity.Duration;
                    break;
                // END_DATE and END_TIME both convert OccurEndTime; one keeps only the short date
                // and the other only the short time.
                case "END_DATE":
                    tempTime = Converters.ChangeTimezone(activity.OccurEndTime, myTimezone);
                    returnVal = tempTime.ToShortDateString();
                    break;
                case "END_TIME":
                    tempTime = Converters.ChangeTimezone(activity.OccurEndTime, myTimezone);
                    returnVal = tempTime.ToShortTimeString();
                    break;
                case "LOCATION":
                    returnVal = activity.Location;
                    break;
                case "PRIORITY":
                    returnVal = activity.Priority.Name;
                    break;
                // Despite the key, this case returns initials of the time zone's name. The
                // daylight or standard name is chosen by whether OccurTime falls in daylight
                // saving in that zone.
                case "SCHEDULED_TO_INITIALS":
                    if (myTimezone == null) myTimezone = TimeZoneInfo.Local;
                    if (myTimezone.IsDaylightSavingTime(activity.OccurTime))
                    {
                        returnVal = Converters.ToInitials(myTimezone.DaylightName);
                    }
                    else
                    {
                        returnVal = Converters.ToInitials(myTimezone.StandardName);
                    }
                    break;
                case "WHAT":
                    returnVal = activity.Regarding;
                    break;
                case "SCHEDULED_BY":
                    returnVal = activity.ScheduledBy;
                    break;
                // Uses the framework's prebuilt time-and-duration text rather than formatting
                // OccurTime here.
                case "TIME":
                    returnVal = activity.TimeAndDurationString;
                    break;
                case "SCHEDULE_TYPE":
                    returnVal = activity.Type.Name;
                    break;
                // DATE and START_TIME both convert OccurTime and split it into the short date and
                // short time parts.
                case "DATE":
                    tempTime = Converters.ChangeTimezone(activity.OccurTime, myTimezone);
                    returnVal = tempTime.ToShortDateString();
                    break;
                case "START_TIME":
                    tempTime = Converters.ChangeTimezone(activity.OccurTime, myTimezone);
                    returnVal = tempTime.ToShortTimeString();
                    break;
                // The offset is taken at OccurTime, so daylight saving is reflected. Positive
                // offsets get a "*" prefix: +5.5 hours gives "*5.5", -5 gives "-5" and zero gives
                // "0".
                case "UTC_OFFSET":
                    if (myTimezone == null) myTimezone = TimeZoneInfo.Local;
                    TimeSpan UTCAdjust = myTimezone.GetUtcOffset(activity.OccurTime);
                    returnVal = string.Format("{0}{1}", UTCAdjust.TotalHours > 0 ? "*" : "", UTCAdjust.TotalHours);
                    break;
                // Same daylight or standard choice as SCHEDULED_TO_INITIALS, but returns the full
                // zone name.
                case "StartTimeZoneName":
                    if (myTimezone == null) myTimezone = TimeZoneInfo.Local;
                    if (myTimezone.IsDaylightSavingTime(activity.OccurTime))
                    {
                        returnVal = myTimezone.DaylightName;
                    }
                    else
                    {
                        returnVal = myTimezone.StandardName;
                    }
                    break;
                case "SCHEDULED_WITH_COMPANY":
                    returnVal = activity.ScheduledWithCompany;
                    break;
                case "SCHEDULED_WITH_PHONE":
                    returnVal = activity.ScheduledWithPhone;
                    break;
            }

            return returnVal;
        }
        /// <summary>
        /// Lists activities sorted by scheduled time, ascending, optionally limited to the given
        /// activity types. A null or empty activityTypes list means no type filter.
        /// </summary>
        public ActivityList GetActivities(
            System.Nullable<DateTime> scheduledFrom,
            System.Nullable<DateTime> scheduledTo,
             List<ActivityType> activityTypes)
        {
            List<int> activeActivityTypes = new List<int>();

            // The type filter is built from ActivityTypeId values and uses an "in" criterion on
            // the ActivityTypeID field.
            if (activityTypes != null && activityTypes.Count > 0)
            {
                foreach (Act.Framework.Activities.ActivityType t in activityTypes)
                {
                    activeActivityTypes.Add(t.ActivityTypeId);
                }
            }


            // Without a start date, the query runs from the current moment to the framework's
            // maximum date, and scheduledTo is ignored.
            if (scheduledFrom == null)
            {

                // Only the optional type filter applies here; with no types the criteria array is
                // empty.
                var z1 = activeActivityTypes.Count > 0 ? new IActivityFilterCriteria[]
                        {
                                    new ActivityInFilterCriteria(
                                        new ActivityFieldDescriptor(ActivityField.ActivityTypeID),activeActivityTypes.ToArray()),

                        } : new IActivityFilterCriteria[] { };

                return actfwk.Activities.GetActivityList(
                    new ActivitySortCriteria(new ActivityFieldDescriptor(ActivityField.ScheduledTime), System.ComponentModel.ListSortDirection.Ascending),
                        z1, DateTime.Now, actfwk.Activities.MAX_SMALL_DATE_TIME);
            }


            // An open end date becomes the framework's maximum date, so the window then runs from
            // scheduledFrom onward.
            if (scheduledTo == null) { scheduledTo = actfwk.Activities.MAX_SMALL_DATE_TIME; }



            // The scheduled-time range filter is always present; the type filter is added in front
            // of it only when types were given.
            var z = activeActivityTypes.Count > 0 ? new IActivityFilterCriteria[]
                                    {
                                        new ActivityInFilterCriteria(
                                            new ActivityFieldDescriptor(ActivityField.ActivityTypeID),activeActivityTypes.ToArray()),

                                        new ActivityDateFilterCriteria(
                                            new ActivityFieldDescriptor(ActivityField.ScheduledTime), scheduledFrom.Value, scheduledTo.Value)

                                    } :

                                    new IActivityFilterCriteria[]
                                {

                                        new ActivityDateFilterCriteria(
                                        new ActivityFieldDescriptor(ActivityField.ScheduledTime), scheduledFrom.Value, scheduledTo.Value)
                                 };

            // The outer range passed to GetActivityList starts at scheduledFrom and always runs to
            // the maximum date; the upper bound from scheduledTo comes only from the date
            // criterion above.
            return actfwk.Activities.GetActivityList(
                    new ActivitySortCriteria(new ActivityFieldDescriptor(ActivityField.ScheduledTime), System.ComponentModel.ListSortDirection.Ascending),
                        z, scheduledFrom.Value, actfwk.Activities.MAX_SMALL_DATE_TIME);
        }
        /// <summary>
        /// Finds calendar activities whose end time falls between the two dates, seen through the
        /// given accessors, with the same optional type filter as GetActivities.
        /// </summary>
        public Activity[] GetActivitiesEnding(
            System.DateTime endDateStart,
            System.DateTime endDateEnd,
            List<ActivityType> activityTypes,
            ActivityAccessor[] activityAccessors)
        {
            List<int> activeActivityTypes = new List<int>();

            if (activityTypes != null && activityTypes.Count > 0)
            {
                foreach (Act.Framework.Activities.ActivityType t in activityTypes)
                {
                    activeActivityTypes.Add(t.ActivityTypeId);
                }
            }

            // The date criterion here is on EndTime, not ScheduledTime, and is always present; the
            // type "in" criterion is added only when types were given.
            var z = activeActivityTypes.Count > 0 ? new IActivityFilterCriteria[]
            {
                        new ActivityInFilterCriteria(          new ActivityFieldDescriptor(ActivityField.ActivityTypeID),activeActivityTypes.ToArray()),
                                        new ActivityDateFilterCriteria(
                                            new ActivityFieldDescriptor(ActivityField.EndTime), endDateStart, endDateEnd)

                                    } :

                                    new IActivityFilterCriteria[]
                                {

                                        new ActivityDateFilterCriteria(
                                        new ActivityFieldDescriptor(ActivityField.EndTime), endDateStart, endDateEnd)
                                 };



            // The calendar window is widened to whole days: from midnight of endDateStart to the
            // midnight after endDateEnd's day. For example, an end bound of 15:30 on some day
            // becomes midnight at the start of the next day. Passing false here is what the
            // framework receives for its boolean argument.
            return actfwk.Activities.GetActivitiesForCalendar(
                 z,
                         activityAccessors,
                         false,
                         endDateStart.Date,
                         endDateEnd.Date.AddHours(24));

        }
        /// <summary>
        /// Returns the activity a history entry cleared, or null when the history holds no
        /// cleared-activity id or the lookup finds no instance.
        /// </summary>
        public Activity GetActivity(Act.Framework.Histories.History history)
        {
            if (history.ActivityClearedId != Guid.Empty)
            {
                // Looks up instances by activity id and takes the first one, so a recurring
                // activity resolves to whichever instance the framework lists first.
                ActivityList instances = actfwk.Activities.GetActivityInstancesByActivityId(new Guid[] { history.ActivityClearedId });
                return instances != null && instances.Count > 0 ? instances[0] : null;
            }
            return null;
        }

        //Takes an activity with multiple contacts and returns the first contact
        public Contact GetFirstAcivityContact(IActivity a)
        {
            // Asks the framework for the activity's contacts as a ContactList, passing null as the
            // second argument.
            var contacts = actfwk.Activities.ActivityContactsAsContactList(a, null);

            // Returns null both when the framework returns no list and when the list is empty.
            if (contacts != null) if (contacts.Count > 0) return contacts[0];
            return null;

        }
        /// <summary>
        /// Same framework call as GetFirstAcivityContact, but returns the whole list, which may be
        /// null.
        /// </summary>
        public ContactList GetAcivityContact(IActivity a)
        {
            var contacts = actfwk.Activities.ActivityContactsAsContactList(a, null);

            return contacts;

        }

        /// <summary>
        /// Builds a comma-separated list of "FirstName LastName" pairs from the activity's own
        /// contact entries. Two contacts give "A B, C D", and no contacts give an empty string.
        /// </summary>
        public string GetContactNames(IActivity activity)
        {
            StringBuilder retval = new StringBuilder();

            var enumerator = activity.ActivityContacts.GetEnumerator();

            while (enumerator.MoveNext())
            {
                var contact = (Act.Framework.Activities.ActivityContact)enumerator.Current;

                // A separator is added before every name except the first, so there is no trailing
                // comma.
                if (retval.Length > 0)
                {
                    retval.Append(", ");
                }

                // Names are joined with a single space, so a missing first or last name leaves a
                // stray space.
                retval.Append(contact.FirstName + " " + contact.LastName);
            }

            return retval.ToString();
        }

        /// <summary>
        /// Schedule a meeting for an existing contact
        /// </summary>
        public ActivityTemplate schedule_Meeting(Contact _C,
                                DateTime _StartDateTime,
                                int _DurationMinutes,
                                string _Regarding,
                                string _Details, User _ScheduleFor)
        {
            // Looks up the built-in Meeting type, then uses the single-contact overload, which
            // adds no alarm and marks the activity timed.
            ActivityType _Type = this.actfwk.Activities.GetActivityType(Act.Framework.Activities.StandardActivityType.Meeting);

            return schedule_Activity(_C,
                                     _Type,
                                     _StartDateTime,
                                     _DurationMinutes,
                                     _Regarding,
                                     _Details, _ScheduleFor);
        }

        /// <summary>
        /// Schedules for a list of contacts with optional opportunity, colour and location. A zero
        /// duration makes the activity timeless, and the alarm is always off.
        /// </summary>
        public ActivityTemplate schedule_Activity(ContactList _C,
                                                   Opportunity opportunity,
                                                   ActivityType _Type,
                                        DateTime _StartDateTime,
                                        int _DurationMinutes,
                                        string _Regarding,
                                        string _Details,
                                        User _ScheduleFor,
                                        System.Nullable<System.Drawing.Color> colour = null,
                                        string location = null)
        {

            // The end time is the start plus _DurationMinutes, so 30 minutes from 09:00 ends at
            // 09:30. _ScheduleFor must not be null because its ID is read.
            ActivityTemplate rtnVal = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

            foreach (Contact contact in _C)
            {
                rtnVal.ActivityContacts.Add(contact); 
            }

            rtnVal.Regarding = _Regarding;

            rtnVal.Details = _Details;

            // Timeless is derived from the duration rather than passed in: 0 minutes makes it
            // timeless and anything else keeps it timed.
            rtnVal.IsTimeless = _DurationMinutes == 0;

            rtnVal.IsAlarmed = false;

            // Colour and location are applied only when given, so the framework defaults are left
            // alone otherwise.
            if(colour != null)
            {
                rtnVal.BannerColor = colour.Value;
            }


            if (location != null)
            {
                rtnVal.Location = location;
            }

            // Must save before the opportunity step, because that step looks the activity up by
            // ActivityId in the store.
            rtnVal.Update();

            if (opportunity != null)
            {

                // The opportunity is linked on the saved instance, not on the template. Any
                // failure here is swallowed, so the activity stays scheduled without the link and
                // the template is still returned.
                try
                {
                    ActivityList x = actfwk.Activities.GetActivityInstancesByActivityId(new Guid[] { rtnVal.ActivityId });

                    // Only the first instance returned gets the opportunity, and it is saved again
                    // with a second Update.
                    if (x != null)
                        if (x.Count > 0)
                        {
                            x[0].SetOpportunities(actfwk.Opportunities.GetOpportunityAsOpportunityList(opportunity));
                            x[0].Update();
                        }
                }
                catch (Exception)
                {
                }
            }

            return rtnVal;

        }

        /// <summary>
        /// Schedule an activity WITH NO ALARM for a list of contacts
        /// </summary>
        public ActivityTemplate schedule_Activity(ContactList _C,
                                        ActivityType _Type,
                                        DateTime _StartDateTime,
                                        int _DurationMinutes,
                                        string _Regarding,
                                        string _Details,
                                        User _ScheduleFor)
        {
            // Convenience form: timed, no alarm, lead minutes 0, passed to the ten-argument list
            // overload.
            return schedule_Activity(_C, _Type, _StartDateTime, _DurationMinutes, _Regarding, _Details, _ScheduleFor, false, false, 0);
        }

        /// <summary>
        /// Core list overload: adds every contact in _C, sets text and flags, and saves. Lead
        /// minutes are applied only when the alarm is on.
        /// </summary>
        public ActivityTemplate schedule_Activity(ContactList _C,
                                        ActivityType _Type,
                                        DateTime _StartDateTime,
                                        int _DurationMinutes,
                                        string _Regarding,
                                        string _Details,
                                        User _ScheduleFor,
                                        bool _isTimeless,
                                        bool _hasAlarm,
                                        int _AlarmLeadMinutes)
        {
            ActivityTemplate rtnVal = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

            foreach (Contact contact in _C)
            { rtnVal.ActivityContacts.Add(contact); }

            rtnVal.Regarding = _Regarding;

            rtnVal.Details = _Details;

            rtnVal.IsTimeless = _isTimeless;

            rtnVal.IsAlarmed = _hasAlarm;

            if (_hasAlarm)
            {
                rtnVal.LeadMinutes = _AlarmLeadMinutes;
            }

            rtnVal.Update();

            return rtnVal;
        }

        /// <summary>
        /// Looks for an existing match before creating anything. A match is an activity for this
        /// contact with the exact start time, a zero alarm-dismissed flag and the same type.
        /// </summary>
        public IActivity schedule_Activity(Contact _C,
                                        ActivityType _Type,
                                        DateTime _StartDateTime,
                                        DateTime _EndDateTime,
                                        string _Regarding,
                                        string _Details,
                                        User _ScheduleFor,
                                        bool _isTimeless,
                                        bool _hasAlarm,
                                        int _AlarmLeadMinutes,
                                        string _ExternalId)
        {
            ActivityList check =
                        ac.actfwk.Activities.GetActivitiesForContact((ActivitySortCriteria)null, new IActivityFilterCriteria[]
                        {
                                    new ActivityComparisonFilterCriteria(
                                   new ActivityFieldDescriptor(ActivityField.ScheduledTime)
                                   , Act.Framework.ComparisonFilterCriteria.Operation.Equals
                                   , _StartDateTime)

                        ,
                                    new ActivityComparisonFilterCriteria(
                                   new ActivityFieldDescriptor(ActivityField.AlarmDismissedFlag)
                                   , Act.Framework.ComparisonFilterCriteria.Operation.Equals
                                   , 0)
                        ,
                                                   new ActivityComparisonFilterCriteria(
                                   new ActivityFieldDescriptor(ActivityField.ActivityTypeID)
                                   , Act.Framework.ComparisonFilterCriteria.Operation.Equals
                                   , _Type.ActivityTypeId)
                        }
                        , _C,
                        Act.Framework.Activities.FirstInstanceRestriction.EffectiveScheduledContact);

            // On a match, the first hit gets _ExternalId and is returned in place of a new
            // activity; no further change is made to it here.
            if (check != null && check.Count > 0)
            {
                check[0].ExternalId = _ExternalId;

                return check[0];
            }

            // The new activity gets an explicit end time rather than a duration in minutes.
            ActivityTemplate rtnVal = ac.actfwk.Activities.CreateActivity(_Type, _StartDateTime, _EndDateTime, _ScheduleFor.ID);

            rtnVal.ActivityContacts.Add(_C);

            rtnVal.Regarding = _Regarding;

            rtnVal.Details = _Details;

            rtnVal.IsTimeless = _isTimeless;

            rtnVal.IsAlarmed = _hasAlarm;

            if (_hasAlarm)
            {
                rtnVal.LeadMinutes = _AlarmLeadMinutes;
            }

            // Unlike the other overloads, this one does not call Update on the new template before
            // returning it.
            return rtnVal;
        }

        /// <summary>
        /// Searches by Regarding text, type and a zero alarm-dismissed flag, not by start time. It
        /// creates one activity when there is no match and otherwise moves every match.
        /// </summary>
        public void schedule_Activity_NoDuplicate(Contact _C,
                                        ActivityType _Type,
                                        DateTime _StartDateTime,
                                        int _DurationMinutes,
                                        string _Regarding,
                                        string _Details,
                                        User _ScheduleFor)
        {

            //1st search for a similar activity

            ActivityList contactsActivitesForRegarding = ac.actfwk.Activities.GetActivitiesForContact((ActivitySortCriteria)null,
                                                    new IActivityFilterCriteria[] {
                                           new ActivityComparisonFilterCriteria(
                                 new ActivityFieldDescriptor(ActivityField.AlarmDismissedFlag)
                                 , Act.Framework.ComparisonFilterCriteria.Operation.Equals
                                 , 0),

                                 new ActivityComparisonFilterCriteria(
                                 new ActivityFieldDescriptor(ActivityField.WhatText)
                                 , Act.Framework.ComparisonFilterCriteria.Operation.Equals
                                 , _Regarding),
                                 new ActivityComparisonFilterCriteria(
                                 new ActivityFieldDescriptor(ActivityField.ActivityTypeID)
                                 , Act.Framework.ComparisonFilterCriteria.Operation.Equals
                                 , _Type.ActivityTypeId)
                        },
                                                   _C, Act.Framework.Activities.FirstInstanceRestriction.EffectiveScheduledContact);

            // With no match, a new timed activity without an alarm is created and saved through
            // the ten-argument single-contact overload.
            if (contactsActivitesForRegarding == null || contactsActivitesForRegarding.Count <= 0)
            {
                schedule_Activity(_C, _Type, _StartDateTime, _DurationMinutes, _Regarding, _Details, _ScheduleFor, false, false, 0);
                return;
            }

            // Every matching activity gets the new start time and is saved one by one; duration,
            // details and the scheduled-for user are left as they were.
            IEnumerator x = contactsActivitesForRegarding.GetEnumerator();

            while (x.MoveNext())
            {
                var y = (Activity)x.Current;

                y.StartTime = _StartDateTime;

                ((ActivityBase)y).Update();

            }

            return;
        }




        /// <summary>
        /// Convenience form for one contact: timed, no alarm, lead minutes 0.
        /// </summary>
        public ActivityTemplate schedule_Activity(Contact _C, ActivityType _Type, DateTime _StartDateTime, int _DurationMinutes, string _Regarding, string _Details, User _ScheduleFor)
        {
            return schedule_Activity(_C,
                                    _Type,
                                    _StartDateTime,
                                    _DurationMinutes,
                                    _Regarding,
                                    _Details,
                                    _ScheduleFor,
                                    false,
                                    false,
                                    0
                                  );
        }

            /// <summary>
            /// Core single-contact overload; the other single-contact convenience forms end up
            /// here.
            /// </summary>
            public ActivityTemplate schedule_Activity(Contact _C,
                                        ActivityType _Type,
                                        DateTime _StartDateTime,
                                        int _DurationMinutes,
                                        string _Regarding,
                                        string _Details,
                                        User _ScheduleFor,
                                        bool _isTimeless,
                                        bool _hasAlarm,
                                        int _AlarmLeadMinutes)

        {
            ActivityTemplate rtnVal = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

            rtnVal.ActivityContacts.Add(_C);

            rtnVal.Regarding = _Regarding;

            rtnVal.Details = _Details;

            rtnVal.IsTimeless = _isTimeless;

            rtnVal.IsAlarmed = _hasAlarm;

            // LeadMinutes is set only when the alarm is on, so _AlarmLeadMinutes is ignored
            // otherwise.
            if (_hasAlarm)
            {
                rtnVal.LeadMinutes = _AlarmLeadMinutes;
            }

            rtnVal.Update();

            return rtnVal;
        }

        /// <summary>
        /// Same as the core single-contact overload, but also sets Location, and does so
        /// unconditionally, so a null _Location is assigned as given.
        /// </summary>
        public ActivityTemplate schedule_Activity(Contact _C,
                                        ActivityType _Type,
                                        DateTime _StartDateTime,
                                        int _DurationMinutes,
                                        string _Regarding,
                                        string _Details,
                                        User _ScheduleFor,
                                        bool _isTimeless,
                                        bool _hasAlarm,
                                        int _AlarmLeadMinutes,
                                        string _Location)
        {
            ActivityTemplate rtnVal = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

            rtnVal.ActivityContacts.Add(_C);

            rtnVal.Regarding = _Regarding;

            rtnVal.Details = _Details;

            rtnVal.IsTimeless = _isTimeless;

            rtnVal.IsAlarmed = _hasAlarm;

            if (_hasAlarm)
            {
                rtnVal.LeadMinutes = _AlarmLeadMinutes;
            }

            rtnVal.Location = _Location;

            rtnVal.Update();

            return rtnVal;
        }

        /// <summary>
        /// Adds a priority, which is always set, and an optional banner colour, which is applied
        /// only when it has a value.
        /// </summary>
        public ActivityTemplate schedule_Activity(Contact _C,
                                        ActivityType _Type,
                                        DateTime _StartDateTime,
                                        int _DurationMinutes,
                                        string _Regarding,
                                        string _Details,
                                        User _ScheduleFor,
                                        bool _isTimeless,
                                        bool _hasAlarm,
                                        int _AlarmLeadMinutes,
                                        ActivityPriority _Priority,
                                        System.Nullable<System.Drawing.Color> colour)
        {
            ActivityTemplate rtnVal = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

            rtnVal.ActivityContacts.Add(_C);

            rtnVal.Regarding = _Regarding;

            rtnVal.Details = _Details;

            rtnVal.IsTimeless = _isTimeless;

            rtnVal.IsAlarmed = _hasAlarm;

            if (_hasAlarm)
            {
                rtnVal.LeadMinutes = _AlarmLeadMinutes;
            }

            rtnVal.Priority = _Priority;

            if (colour != null)
            {
                rtnVal.BannerColor = colour.Value;
            }

            rtnVal.Update();

            return rtnVal;
        }

        /// <summary>
        /// Links the opportunities on the template before the single save, unlike the list
        /// overload, which links after saving. A null list skips the link.
        /// </summary>
        public ActivityTemplate schedule_Activity(Contact _C,
                                        OpportunityList _Opportunities,
                                        ActivityType _Type,
                                        DateTime _StartDateTime,
                                        int _DurationMinutes,
                                        string _Regarding,
                                        string _Details,
                                        User _ScheduleFor,
                                        bool _isTimeless,
                                        bool _hasAlarm,
                                        int _AlarmLeadMinutes)
        {
            ActivityTemplate rtnVal = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

            rtnVal.ActivityContacts.Add(_C);

            if (_Opportunities != null)
            {
                rtnVal.SetOpportunities(_Opportunities);
            }

            rtnVal.Regarding = _Regarding;

            rtnVal.Details = _Details;

            rtnVal.IsTimeless = _isTimeless;

            rtnVal.IsAlarmed = _hasAlarm;

            if (_hasAlarm)
            {
                rtnVal.LeadMinutes = _AlarmLeadMinutes;
            }

            rtnVal.Update();

            return rtnVal;
        }

        /// <summary>
        /// Links the activity to a company instead of contacts; no contact is added here.
        /// </summary>
        public ActivityTemplate schedule_Activity(Company _C, ActivityType _Type,
                                                     DateTime _StartDateTime,
                                                     int _DurationMinutes,
                                                             string _Regarding,
                                                             string _Details,
                                                             User _ScheduleFor,
                                                             bool _isTimeless,
                                                             bool _hasAlarm,
                                                             int _AlarmLeadMinutes)
        {
            ActivityTemplate meeting = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

            // The single company is wrapped in a CompanyList because SetCompanies takes a list.
            meeting.SetCompanies(ac.actfwk.Companies.GetCompanyAsCompanyList(_C));

            meeting.Regarding = _Regarding;

            meeting.Details = _Details;

            meeting.IsTimeless = _isTimeless;

            meeting.IsAlarmed = _hasAlarm;

            if (_hasAlarm)
            {
                meeting.LeadMinutes = _AlarmLeadMinutes;
            }

            meeting.Update();

            return meeting;
        }

        /// <summary>
        /// Schedule an activity for an opportunity
        /// </summary>
        public ActivityTemplate schedule_Activity(Opportunity _O, bool _LinkToContacts,
                                                    ActivityType _Type,
                                                     DateTime _StartDateTime,
                                                     int _DurationMinutes,
                                                             string _Regarding,
                                                             string _Details,
                                                             User _ScheduleFor,
                                                             bool _isTimeless,
                                                             bool _hasAlarm,
                                                             int _AlarmLeadMinutes)
        {
            ActivityTemplate rtnVal = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

            rtnVal.SetOpportunities(ac.actfwk.Opportunities.GetOpportunityAsOpportunityList(_O));

            if (_LinkToContacts)
            {
                // A null or empty contact list leaves the activity with only the opportunity link.
                ContactList c = _O.GetContacts(null);

                if (c != null && c.Count > 0)
                {
                    foreach (Contact contact in c)
                    {
                        rtnVal.ActivityContacts.Add(contact);
                    }
                }
            }

            rtnVal.Regarding = _Regarding;

            rtnVal.Details = _Details;

            rtnVal.IsTimeless = _isTimeless;

            rtnVal.IsAlarmed = _hasAlarm;

            if (_hasAlarm)
            {
                rtnVal.LeadMinutes = _AlarmLeadMinutes;
            }

            rtnVal.Update();

            return rtnVal;
        }

        /// <summary>
        /// Schedule an activity for a group
        /// </summary>
        /// <param name="_Type"></param>
        public ActivityTemplate schedule_Activity(Group _G, ContactList _Contacts, ActivityType _Type,
                                                     DateTime _StartDateTime,
                                                     int _DurationMinutes, string _Regarding, string _Details, User _ScheduleFor,
                                                   bool _isTimeless,
                                                   bool _hasAlarm,
                                                   int _AlarmLeadMinutes)
        {
            ActivityTemplate rtnVal = actfwk.Activities.CreateActivity(_Type, _StartDateTime, _StartDateTime.AddMinutes(_DurationMinutes), _ScheduleFor.ID);

            rtnVal.SetGroups(actfwk.Groups.GetGroupAsGroupList(_G));

            rtnVal.Regarding = _Regarding;

            rtnVal.Details = _Details;

            rtnVal.IsTimeless = _isTimeless;

            rtnVal.IsAlarmed = _hasAlarm;

            if (_hasAlarm)
            {
                rtnVal.LeadMinutes = _AlarmLeadMinutes;
            }

            // An empty but non-null list adds nothing and does not trigger the fallback.
            if (_Contacts != null)
            {
                foreach (Contact contact in _Contacts)
                {
                    rtnVal.ActivityContacts.Add(contact);
                }
            }
            else
            {
                rtnVal.ActivityContacts.Add(_ScheduleFor.Contact);
            }

            rtnVal.Update();

            return rtnVal;
        }

        #region Activity Series Methods

        /// <summary>
        /// Scans the series templates for an exact, case-sensitive name and returns the first hit,
        /// or null.
        /// </summary>
        public ActivitySeries get_ActivitySeries(string _SeriesName)
        {
            foreach (ActivitySeries series in this.actfwk.ActivitySeries.GetActivitySeriesTemplates())
            {
                if (series.Name == _SeriesName)
                    return series;
            }

            return null;
        }
        /// <summary>
        /// Schedules a named series for the given contacts from _AnchorDate. It quietly returns
        /// when the name does not exist or the template cannot be fetched.
        /// </summary>
        public void schedule_ActivitySeries(User _RecordManager, string _SeriesName, ContactList _Contacts, DateTime _AnchorDate)
        {
            if (!this.actfwk.ActivitySeries.ActivitySeriesNameExists(_SeriesName)) return;

            ActivitySeries _Series = get_ActivitySeries(_SeriesName);

            if (_Series == null) return;

            // Each item of the fetched template is changed in place before scheduling: a missing
            // organizer becomes the record manager's delegation grantor, and the item's contacts
            // are replaced by _Contacts.
            for (int c = 0; c < _Series.Items.Count; c++)
            {
                if (_Series.Items[c].Organizer == null)
                {
                    _Series.Items[c].Organizer = actfwk.CalendarDelegates.GetCalendarDelegateGrantorByAccessorId(_RecordManager.ID);
                }

                // Clearing first means each item ends up with exactly _Contacts and none of the
                // contacts it held before.
                _Series.Items[c].ActivityContacts.Clear();

                foreach (Contact contact in _Contacts)
                {
                    _Series.Items[c].ActivityContacts.Add(contact);
                }
            }

            // The anchor date is passed with the prepared template; the item timings come from the
            // template.
            this.actfwk.ActivitySeries.ScheduleActivitySeries(_Series, _AnchorDate);
        }
        /// <summary>
        /// Same as the other overload, but when _SeriesID is given each item's Regarding is tagged
        /// so that clear_ActivitySeriesActivities can find it later.
        /// </summary>
        public void schedule_ActivitySeries(
                                            User _RecordManager,
                                            string _SeriesName,

                                            string _SeriesID,

                                            ContactList _Contacts,
                                            DateTime _AnchorDate)
        {
            if (!this.actfwk.ActivitySeries.ActivitySeriesNameExists(_SeriesName)) return;

            ActivitySeries _Series = this.get_ActivitySeries(_SeriesName);

            if (_Series == null) return;

            for (int c = 0; c < _Series.Items.Count; c++)
            {
                if (!string.IsNullOrEmpty(_SeriesID))
                {
                    // Regarding that starts with "****" loses its first character before the tag.
                    // With ID "12", "****Call" becomes "***12***Call", which matches the "***12**"
                    // prefix used when clearing. Plain "Call" becomes "***12Call".
                    if (_Series.Items[c].Regarding.StartsWith("****"))
                    {
                        _Series.Items[c].Regarding = string.Format("***{0}{1}", _SeriesID, _Series.Items[c].Regarding.Substring(1));
                    }
                    else
                    {
                        _Series.Items[c].Regarding = string.Format("***{0}{1}", _SeriesID, _Series.Items[c].Regarding);
                    }
                }

                // Organizer and contact handling are the same as in the overload without a series
                // id.
                if (_Series.Items[c].Organizer == null)
                {
                    _Series.Items[c].Organizer = this.actfwk.CalendarDelegates.GetCalendarDelegateGrantorByAccessorId(_RecordManager.ID);
                }

                _Series.Items[c].ActivityContacts.Clear();

                foreach (Contact contact in _Contacts)
                {
                    _Series.Items[c].ActivityContacts.Add(contact);
                }
            }

            this.actfwk.ActivitySeries.ScheduleActivitySeries(_Series, _AnchorDate);
        }
        /// <summary>
        /// Deletes one activity through the current user's delegation grantor; cleared activities
        /// are left untouched.
        /// </summary>
        public void delete_Activity(Activity ACTIVITY)
        {
            ActivityAccessor activityAccessor = actfwk.CalendarDelegates.UserAsDelegationGrantor();

            if (ACTIVITY.IsCleared)
            {
                return;
            }

            actfwk.Activities.DeleteActivity(ACTIVITY, activityAccessor, true);
        }
        /// <summary>
        /// For each contact, deletes the uncleared activities whose applied series id equals
        /// _SeriesKey.
        /// </summary>
        public void delete_ActivitySeries_OpenActivities(ContactList _Contacts, Guid _SeriesKey)
        {
            ActivityAccessor grantor = this.actfwk.CalendarDelegates.UserAsDelegationGrantor();

            // new bool[1] holds a single false, so the filter keeps only activities whose alarm
            // has not been dismissed.
            Act.Framework.Activities.IActivityFilterCriteria[] filterCriteria = new Act.Framework.Activities.IActivityFilterCriteria[]
                     {
                           new ActivityInFilterCriteria(
                new ActivityFieldDescriptor(ActivityField.AlarmDismissedFlag),
                new System.Boolean[1])
                         };

            ActivitySortCriteria sortCriteria = new ActivitySortCriteria(new ActivityFieldDescriptor(ActivityField.ActivityID), System.ComponentModel.ListSortDirection.Ascending);

            // Activities are queried per contact with FirstInstanceRestriction.Anyone, so a shared
            // activity can come up once for each of its contacts.
            foreach (Contact contact in _Contacts)
            {
                ActivityList activityList = ac.actfwk.Activities.GetActivitiesForContact(sortCriteria, filterCriteria, contact, FirstInstanceRestriction.Anyone);

                foreach (Activity activity in activityList)
                {
                    if (activity.IsCleared) { continue; }

                    // Only activities created from the given series are deleted; every other open
                    // activity of the contact is skipped.
                    if (!activity.ActivitySeriesAppliedId.Equals(_SeriesKey)) { continue; }

                    ac.actfwk.Activities.DeleteActivity(activity, grantor, true);
                }
            }
        }
        /// <summary>
        /// Deletes a contact's open series activities found by Regarding prefix rather than by
        /// series id, so it relies on the tagging done by schedule_ActivitySeries.
        /// </summary>
        public void clear_ActivitySeriesActivities(ContactList _Contacts, string _SeriesID)
        {
            ActivityAccessor grantor = this.actfwk.CalendarDelegates.UserAsDelegationGrantor();

            // Same filter as the series-key delete: a single false in the array keeps only
            // activities whose alarm has not been dismissed.
            Act.Framework.Activities.IActivityFilterCriteria[] filterCriteria = new Act.Framework.Activities.IActivityFilterCriteria[]
                     {
                           new ActivityInFilterCriteria(
                new ActivityFieldDescriptor(ActivityField.AlarmDismissedFlag),
                new System.Boolean[1])
                         };

            ActivitySortCriteria sortCriteria = new ActivitySortCriteria(new ActivityFieldDescriptor(ActivityField.ActivityID), System.ComponentModel.ListSortDirection.Ascending);

            foreach (Contact contact in _Contacts)
            {
                ActivityList activityList = this.actfwk.Activities.GetActivitiesForContact(sortCriteria, filterCriteria, contact, Act.Framework.Activities.FirstInstanceRestriction.Anyone);

                foreach (Activity _Activity in activityList)
                {
                    if (_Activity.IsCleared) { continue; }

                    // Two prefixes mark an activity for deletion: any "[SERIES]" Regarding,
                    // whatever its series, or "***" + _SeriesID + "**". The second matches, for
                    // example, "***12***Call" for ID "12", but not "***12Call".
                    if (!_Activity.Regarding.StartsWith("****") && _Activity.Regarding.StartsWith("[SERIES]"))
                    {
                        this.actfwk.Activities.DeleteActivity(_Activity, grantor, true);
                    }
                    else if (_Activity.Regarding.StartsWith("***" + _SeriesID + "**"))
                    {
                        this.actfwk.Activities.DeleteActivity(_Activity, grantor, true);
                    }
                }
            }
        }
        #endregion
        #endregion
    }
}
