/*
 * Holds one activity record as a plain bag of values: private backing fields, each exposed through
 * a public get/set property with no checks, conversion or side effects. Every value-type member is
 * nullable and no field is initialized, so a new instance reports null for each property until a
 * caller assigns it. The same attachment type and four linked-record lists also appear in Note, so
 * code handling either record can treat those members alike.
 */
using System;
using System.Collections.Generic;

namespace IxviVex.WebApi
{
    public class Activity
    {
        /// <summary>
        /// Backing fields are Pascal-cased with a leading underscore, while their properties below
        /// use lower camel case; a few pairs differ by more than casing.
        /// </summary>
        private string _ID;
        private bool? _IsCleared;
        private bool? _IsAlarmCleared;
        private bool? _IsAlarmed;
        private int? _LeadMinutes;
        private string _AlarmDue;
        private string _SeriesID;
        /// <summary>
        /// Times are nullable DateTime, but the alarm due value is a string, so no date parsing or
        /// validation happens here.
        /// </summary>
        private DateTime? _StartTime;
        private DateTime? _EndTime;
        private string _ExternalID;
        private string _AssigneeID;
        private string _Location;
        private bool? _IsTimeless;
        private bool? _IsPrivate;
        private int? _ActivityPriorityID;
        private string _ActivityPriorityName;
        private int? _ActivityTypeID;
        private string _ActivityTypeName;
        private Attachment _Attachment;
        private string _Details;
        private string _Subject;
        private DateTime? _Created;
        private DateTime? _Edited;
        private string _ScheduledByID;
        private string _ScheduledBy;
        private string _ScheduledForID;
        private string _ScheduledFor;
        /// <summary>
        /// These lists start null, not empty, so callers must check for null before iterating or
        /// adding.
        /// </summary>
        private List<LinkedRecord> _Companies;
        private List<LinkedRecord> _Contacts;
        private List<LinkedRecord> _Groups;
        private List<LinkedRecord> _Opportunities;


        /// <summary>
        /// Each accessor reads or writes its field directly, so a set value comes back unchanged
        /// and setting null clears it.
        /// </summary>
        public string id { get => _ID; set => _ID = value; }
        public bool? isCleared { get => _IsCleared; set => _IsCleared = value; }
        public bool? isAlarmCleared { get => _IsAlarmCleared; set => _IsAlarmCleared = value; }
        public bool? isAlarmed { get => _IsAlarmed; set => _IsAlarmed = value; }
        public int? leadMinutes { get => _LeadMinutes; set => _LeadMinutes = value; }
        public string alarmDue { get => _AlarmDue; set => _AlarmDue = value; }
        public string seriesID { get => _SeriesID; set => _SeriesID = value; }
        public DateTime? startTime { get => _StartTime; set => _StartTime = value; }
        public DateTime? endTime { get => _EndTime; set => _EndTime = value; }
        public string externalId { get => _ExternalID; set => _ExternalID = value; }
        /// <summary>
        /// The property name accessorId does not match its backing field _AssigneeID, so searching
        /// by either name alone finds only half of the pair.
        /// </summary>
        public string accessorId { get => _AssigneeID; set => _AssigneeID = value; }
        public string location { get => _Location; set => _Location = value; }
        public bool? isTimeless { get => _IsTimeless; set => _IsTimeless = value; }
        public bool? isPrivate { get => _IsPrivate; set => _IsPrivate = value; }
        public int? activityPriorityId { get => _ActivityPriorityID; set => _ActivityPriorityID = value; }
        public string activityPriorityName { get => _ActivityPriorityName; set => _ActivityPriorityName = value; }
        public int? activityTypeId { get => _ActivityTypeID; set => _ActivityTypeID = value; }
        public string activityTypeName { get => _ActivityTypeName; set => _ActivityTypeName = value; }
        public Attachment attachment { get => _Attachment; set => _Attachment = value; }
        public string details { get => _Details; set => _Details = value; }
        public string subject { get => _Subject; set => _Subject = value; }
        public DateTime? created { get => _Created; set => _Created = value; }
        public DateTime? edited { get => _Edited; set => _Edited = value; }
        public string scheduledById { get => _ScheduledByID; set => _ScheduledByID = value; }
        public string scheduledBy { get => _ScheduledBy; set => _ScheduledBy = value; }
        public string scheduledForId { get => _ScheduledForID; set => _ScheduledForID = value; }
        public string scheduledFor { get => _ScheduledFor; set => _ScheduledFor = value; }
        public List<LinkedRecord> companies { get => _Companies; set => _Companies = value; }
        public List<LinkedRecord> contacts { get => _Contacts; set => _Contacts = value; }
        public List<LinkedRecord> groups { get => _Groups; set => _Groups = value; }
        public List<LinkedRecord> opportunities { get => _Opportunities; set => _Opportunities = value; }


        /// <summary>
        /// Leaves every member null; nothing is defaulted or allocated.
        /// </summary>
        public Activity()
        {
        }
    }
}
