// Stand-in for the Act! .NET SDK (Act.Framework.dll): activities (calendar items), activity types and series,
// calendar delegates (Act.Framework.Activities, .ActivityAccessors, .ActivitySeries, .CalendarDelegates).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.Opportunities;
using Act.Framework.SupplementalFiles;
using Act.Shared.Collections;

namespace Act.Framework.Activities
{
    public enum StandardActivityType { Call = 1, Meeting = 2, ToDo = 3 }
    public enum FirstInstanceRestriction { Anyone = 0, DoNotRestrictToFirstInstance = 1, EffectiveScheduledContact = 2 }
    public enum ActivityField { AlarmDismissedFlag = 27, EndTime = 48, ScheduledTime = 49, StartTimeInt = 50, WhatText = 65, ActivityID = 74, ActivityTypeID = 76, ActivityTypeId = 77 }

    public class ActivityType
    {
        /// <summary>The value that asks for activities of any type that carry a document.</summary>
        public static readonly ActivityType ActivityDocumentation = new ActivityType(new TypeRec { ID = -1, Name = "Documentation" });
        internal TypeRec T;
        internal ActivityType(TypeRec t) { T = t; }
        public string Name => T.Name;
        public int ActivityTypeId => T.ID;
        public string Image => T.Image;
    }

    public class BareCustomHistoryType
    {
        internal TypeRec T;
        public BareCustomHistoryType(string name, string description, Histories.HistoryClearType clearType, bool isDefault)
        { T = new TypeRec { Name = name, Description = description, ClearType = (int)clearType, IsDefault = isDefault }; }
    }

    public class ActivityPriority
    {
        internal ActivityPriority(int level) { Level = level; }
        internal int Level;
        public string Name => new[] { "Low", "Medium", "High" }[Math.Max(0, Math.Min(2, Level))];
    }

    public class ActivityContact
    {
        internal Contact C;
        internal ActivityContact(Contact c) { C = c; }
        public string FirstName => C.FirstName;
        public string LastName => C.LastName;
    }

    /// <summary>The contacts an activity is scheduled with.</summary>
    public class ActivityContactCollection : IEnumerable
    {
        readonly ActFramework fw; readonly Rec r;
        internal ActivityContactCollection(ActFramework fw, Rec r) { this.fw = fw; this.r = r; }
        public void Add(Contact contact) { if (!r.L("Contact").Contains(contact.ID)) r.L("Contact").Add(contact.ID); }
        public void Clear() => r.L("Contact").Clear();
        public int Count => r.L("Contact").Count;
        public IEnumerator GetEnumerator() => Ent.ById<Contact>(fw, "Contact", null, r.L("Contact")).Select(c => new ActivityContact(c)).GetEnumerator();
    }

    public interface IActivity
    {
        ActivityType Type { get; }
        string Details { get; }
        string Duration { get; }
        DateTime OccurTime { get; }
        DateTime OccurEndTime { get; }
        string Location { get; }
        ActivityPriority Priority { get; }
        string Regarding { get; }
        string ScheduledBy { get; }
        string ScheduledFor { get; }
        string ScheduledWith { get; }
        string ScheduledWithPhone { get; }
        string ScheduledWithCompany { get; }
        string TimeAndDurationString { get; }
        ActivityContactCollection ActivityContacts { get; }
        Guid OrganizeUserId { get; }
    }

    /// <summary>What an activity and a new activity (template) share; Update() writes it to the database file.</summary>
    public class ActivityBase : IActivity
    {
        internal ActFramework Fw; internal ActivityRec R;
        internal ActivityBase(ActFramework fw, ActivityRec r) { Fw = fw; R = r; }
        string User(Guid id) => Fw.D.Users.FirstOrDefault(u => u.ID == id)?.DisplayName;
        Contact First => Ent.ById<Contact>(Fw, "Contact", null, R.L("Contact")).FirstOrDefault();

        public ActivityType Type => Fw.Activities.Type(R.ActivityTypeID);
        public string Details { get => R.Details; set => R.Details = value; }
        public string Regarding { get => R.Regarding; set => R.Regarding = value; }
        public string Location { get => R.Location; set => R.Location = value; }
        public DateTime StartTime { get => R.StartTime; set { R.EndTime += value - R.StartTime; R.StartTime = value; } }
        public DateTime OccurTime => R.StartTime;
        public DateTime OccurEndTime => R.EndTime;
        public string Duration => Histories.HistoryManagerText.Duration(R.EndTime - R.StartTime);
        public ActivityPriority Priority { get => new ActivityPriority(R.Priority); set => R.Priority = value.Level; }
        public string ScheduledBy => User(R.ScheduledBy);
        public string ScheduledFor => User(R.ScheduledFor);
        public string ScheduledWith => string.Join("; ", Ent.ById<Contact>(Fw, "Contact", null, R.L("Contact")).Select(c => c.FullName));
        public string ScheduledWithPhone => First?.Get("PHONE") as string;
        public string ScheduledWithCompany => First?.GetLinkedCompany().FirstOrDefault()?.Name;
        public string TimeAndDurationString => R.IsTimeless ? "Timeless" : R.StartTime.ToShortTimeString() + " (" + Duration + ")";
        public ActivityContactCollection ActivityContacts => new ActivityContactCollection(Fw, R);
        public Guid OrganizeUserId => R.ScheduledFor;
        public bool IsTimeless { get => R.IsTimeless; set => R.IsTimeless = value; }
        public bool IsAlarmed { get => R.IsAlarmed; set => R.IsAlarmed = value; }
        public int LeadMinutes { get => R.LeadMinutes; set => R.LeadMinutes = value; }
        public System.Drawing.Color BannerColor { get => System.Drawing.Color.FromName(R.BannerColor ?? "Empty"); set => R.BannerColor = value.Name; }
        public DateTime CreateDate => R.CreateDate;

        void Link(string kind, IEnumerable list) { R.L(kind).Clear(); foreach (MutableEntities.MutableEntity e in list) R.L(kind).Add(e.ID); }
        public void SetCompanies(CompanyList companies) => Link("Company", companies);
        public void SetGroups(GroupList groups) => Link("Group", groups);
        public void SetOpportunities(OpportunityList opportunities) => Link("Opportunity", opportunities);

        public void Update() => Fw.D.Put(Fw.D.Activities, R);
    }

    public class ActivityTemplate : ActivityBase
    {
        internal ActivityTemplate(ActFramework fw, ActivityRec r) : base(fw, r) { }
        public Guid ActivityId => R.ID;
    }

    public class Activity : ActivityBase
    {
        internal Activity(ActFramework fw, ActivityRec r) : base(fw, r) { }
        public Guid ID => R.ID;
        public string ExternalId { get => R.ExternalId; set => R.ExternalId = value; }
        public bool IsCleared => R.IsCleared;
        public Guid ActivitySeriesAppliedId => R.SeriesID;
        public Attachment Attachment => R.Attachment == null ? null : new Attachment(Fw, R.Attachment, R.ID);
    }

    public class ActivityList : RecordList<Activity> { internal ActivityList(IEnumerable<Activity> items) : base(items) { } }

    public class ActivityFieldDescriptor : IFieldReader
    {
        internal ActivityField F;
        public ActivityFieldDescriptor(ActivityField field) { F = field; }

        object IFieldReader.Read(object record)
        {
            var a = ((Activity)record).R;
            switch (F)
            {
                case ActivityField.AlarmDismissedFlag: return a.AlarmDismissed;
                case ActivityField.EndTime: return a.EndTime;
                case ActivityField.WhatText: return a.Regarding;
                case ActivityField.ActivityID: return a.ID;
                case ActivityField.ActivityTypeID: case ActivityField.ActivityTypeId: return a.ActivityTypeID;
                default: return a.StartTime;
            }
        }
    }

    public class ActivitySortCriteria
    {
        internal ActivityFieldDescriptor F; internal bool Desc;
        public ActivitySortCriteria(ActivityFieldDescriptor field, ListSortDirection direction) { F = field; Desc = direction == ListSortDirection.Descending; }
    }

    public interface IActivityFilterCriteria { }

    public class ActivityInFilterCriteria : IActivityFilterCriteria
    {
        internal IFieldReader F; internal object[] V;
        public ActivityInFilterCriteria(ActivityFieldDescriptor field, int[] values) { F = field; V = values.Cast<object>().ToArray(); }
        public ActivityInFilterCriteria(ActivityFieldDescriptor field, bool[] values) { F = field; V = values.Cast<object>().ToArray(); }
    }

    public class ActivityDateFilterCriteria : IActivityFilterCriteria
    {
        internal IFieldReader F; internal DateTime From, To;
        public ActivityDateFilterCriteria(ActivityFieldDescriptor field, DateTime from, DateTime to) { F = field; From = from; To = to; }
    }

    /// <summary>Compares a field with a value; IsNotBlank with ActivityType.ActivityDocumentation asks for activities with a document.</summary>
    public class ActivityComparisonFilterCriteria : IActivityFilterCriteria
    {
        internal IFieldReader F; internal ComparisonFilterCriteria.Operation Op; internal object V;
        public ActivityComparisonFilterCriteria(ActivityFieldDescriptor field, ComparisonFilterCriteria.Operation op, object value) { F = field; Op = op; V = value; }
    }

    public static class ActivityDateTimeUtilities
    {
        public static TimeSpan ParseDurationString(string duration) => TimeSpan.TryParse(duration, out var t) ? t : TimeSpan.Zero;
        public static string DurationString(TimeSpan duration, bool abbreviate) => Histories.HistoryManagerText.Duration(duration);
    }

    /// <summary>The activities of the database (ActFramework.Activities).</summary>
    public class ActivityManager
    {
        readonly ActFramework fw;
        internal ActivityManager(ActFramework fw) { this.fw = fw; }
        internal ActivityType Type(int id) => fw.D.ActivityTypes.Where(t => t.ID == id).Select(t => new ActivityType(t)).FirstOrDefault();

        public DateTime MAX_SMALL_DATE_TIME => new DateTime(2079, 6, 6);
        public ActivityType GetActivityType(string name) => fw.D.ActivityTypes.Where(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)).Select(t => new ActivityType(t)).FirstOrDefault();
        public ActivityType GetActivityType(StandardActivityType type) => Type((int)type);
        public ActivityType[] GetActivityTypes() => fw.D.ActivityTypes.Select(t => new ActivityType(t)).ToArray();
        public ActivityType[] GetActivityTypes(bool includeCustom) => GetActivityTypes();

        /// <summary>Adds an activity type and, for each result, its history type.</summary>
        public void InsertCustomActivityType(string name, string description, string image, bool isCustom, BareCustomHistoryType[] results)
        {
            if (GetActivityType(name) != null) throw new ArgumentException("Activity type " + name + " exists");
            fw.D.ActivityTypes.Add(new TypeRec { ID = fw.D.ActivityTypes.Select(t => t.ID).DefaultIfEmpty(0).Max() + 1, Name = name, Description = description, Image = image });
            foreach (var r in results ?? new BareCustomHistoryType[0])
            {
                r.T.ID = fw.D.HistoryTypes.Select(t => t.ID).DefaultIfEmpty(0).Max() + 1; r.T.ActivityType = name;
                fw.D.HistoryTypes.Add(r.T);
            }
            fw.D.Save();
        }

        public ActivityTemplate CreateActivity(ActivityType type, DateTime start, DateTime end, Guid userId)
            => new ActivityTemplate(fw, new ActivityRec { ActivityTypeID = type.ActivityTypeId, StartTime = start, EndTime = end, ScheduledFor = userId, ScheduledBy = fw.Me.ID });

        ActivityList Find(ActivitySortCriteria sort, IActivityFilterCriteria[] filters, Func<ActivityRec, bool> of)
            => new ActivityList(Filter.Sort(fw.D.Activities.Where(of).Select(r => new Activity(fw, r.Copy<ActivityRec>()))
                .Where(a => (filters ?? new IActivityFilterCriteria[0]).All(c => Filter.Match(c, a))), sort == null ? null : new[] { ((IFieldReader)sort.F, sort.Desc) }));

        public ActivityList GetActivityList(ActivitySortCriteria sort, IActivityFilterCriteria[] filters, DateTime from, DateTime to)
            => Find(sort, filters, r => r.StartTime >= from && r.StartTime <= to);
        public ActivityList GetActivitiesForContact(ActivitySortCriteria sort, IActivityFilterCriteria[] filters, Contact contact, FirstInstanceRestriction restriction)
            => Find(sort, filters, r => r.L("Contact").Contains(contact.ID));
        public ActivityList GetActivitiesForContact(ActivitySortCriteria sort, IActivityFilterCriteria[] filters, Contact contact, DateTime from, DateTime to, FirstInstanceRestriction restriction)
            => Find(sort, filters, r => r.L("Contact").Contains(contact.ID) && r.StartTime >= from && r.StartTime <= to);
        public Activity[] GetActivitiesForCalendar(IActivityFilterCriteria[] filters, ActivityAccessors.ActivityAccessor[] accessors, bool includePrivate, DateTime from, DateTime to)
            => Find(null, filters, r => r.StartTime < to && r.EndTime >= from && (accessors == null || accessors.Any(x => x.UserId == r.ScheduledFor))).ToArray();
        public ActivityList GetActivityInstancesByActivityId(Guid[] ids) => Find(null, null, r => ids.Contains(r.ID));
        public ContactList ActivityContactsAsContactList(IActivity activity, SortCriteria[] sort) => new ContactList(Ent.ById<Contact>(fw, "Contact", sort, ((ActivityBase)activity).R.L("Contact")));
        public PickLists.PickList GetRegardingPicklist(ActivityType type) => fw.PickLists.GetPickList(type.Name);

        public void DeleteActivity(Activity activity, ActivityAccessors.ActivityAccessor accessor, bool deleteSeries)
        {
            if (accessor != null && accessor.UserId != activity.R.ScheduledFor && accessor.UserId != fw.Me.ID)
                throw new UnauthorizedAccessException("No calendar access to delete this activity");
            fw.D.Remove(fw.D.Activities, activity.ID);
        }
    }
}

namespace Act.Framework.Histories
{
    internal static class HistoryManagerText
    {
        internal static string Duration(TimeSpan t) => t.TotalMinutes < 60 ? (int)t.TotalMinutes + " minutes" : t.ToString(@"h\:mm");
    }
}

namespace Act.Framework.ActivityAccessors
{
    /// <summary>A user whose calendar is acted on.</summary>
    public class ActivityAccessor
    {
        internal Guid UserId;
        internal ActivityAccessor(Guid userId) { UserId = userId; }
    }
}

namespace Act.Framework.ActivitySeries
{
    using Act.Framework.Activities;

    public class ActivitySeriesItem
    {
        internal ActFramework Fw; internal ActivityRec R;
        internal ActivitySeriesItem(ActFramework fw, ActivityRec r) { Fw = fw; R = r; }
        public ActivityAccessors.ActivityAccessor Organizer
        {
            get => R.ScheduledFor == Guid.Empty ? null : new ActivityAccessors.ActivityAccessor(R.ScheduledFor);
            set => R.ScheduledFor = value?.UserId ?? Guid.Empty;
        }
        public ActivityContactCollection ActivityContacts => new ActivityContactCollection(Fw, R);
        public string Regarding { get => R.Regarding; set => R.Regarding = value; }
    }

    /// <summary>A series template: its items' start times count from 0001-01-01 (day offsets from the anchor date).</summary>
    public class ActivitySeries
    {
        internal SeriesRec S;
        internal ActivitySeries(ActFramework fw, SeriesRec s) { S = s; Items = s.Items.Select(i => new ActivitySeriesItem(fw, i.Copy<ActivityRec>())).ToList(); }
        public string Name => S.Name;
        public List<ActivitySeriesItem> Items { get; }
    }

    public class ActivitySeriesManager
    {
        readonly ActFramework fw;
        internal ActivitySeriesManager(ActFramework fw) { this.fw = fw; }
        public IEnumerable<ActivitySeries> GetActivitySeriesTemplates() => fw.D.ActivitySeries.Select(s => new ActivitySeries(fw, s)).ToList();
        public bool ActivitySeriesNameExists(string name) => fw.D.ActivitySeries.Any(s => s.Name == name);

        /// <summary>Schedules each item of the series at the anchor date plus its offset.</summary>
        public void ScheduleActivitySeries(ActivitySeries series, DateTime anchor)
        {
            foreach (var item in series.Items)
            {
                var r = item.R.Copy<ActivityRec>();
                r.ID = Guid.NewGuid(); r.SeriesID = series.S.ID; r.ScheduledBy = fw.Me.ID; r.CreateDate = DateTime.Now;
                r.StartTime = anchor + (item.R.StartTime - DateTime.MinValue); r.EndTime = anchor + (item.R.EndTime - DateTime.MinValue);
                fw.D.Activities.Add(r);
            }
            fw.D.Save();
        }
    }
}

namespace Act.Framework.CalendarDelegates
{
    using Act.Framework.ActivityAccessors;

    public enum CalendarAccessLevel { None, Availability, Details, Full }

    public class UserCalendarDelegate
    {
        internal DelegateRec D;
        internal UserCalendarDelegate(DelegateRec d) { D = d; }
        public Guid RoleID => Roles.RoleManager.Of(D.Role).RoleID;
        public CalendarAccessLevel CalendarAccessLevel { get => (CalendarAccessLevel)D.Level; set => D.Level = (int)value; }
    }

    /// <summary>Who may see and schedule on whose calendar (ActFramework.CalendarDelegates).</summary>
    public class CalendarDelegateManager
    {
        readonly ActFramework fw;
        internal CalendarDelegateManager(ActFramework fw) { this.fw = fw; }

        public UserCalendarDelegate[] UserDelegateList()
            => fw.D.Users.Where(u => u.ID != fw.Me.ID).Select(u => new UserCalendarDelegate(fw.D.Delegates.FirstOrDefault(d => d.GrantorID == fw.Me.ID && d.UserID == u.ID)
                ?.Copy() ?? new DelegateRec { UserID = u.ID, GrantorID = fw.Me.ID, Role = u.Role })).ToArray();

        public void UpdateDelegateAccess(Guid userId, UserCalendarDelegate[] delegates)
        {
            fw.D.Delegates.RemoveAll(d => d.GrantorID == userId);
            fw.D.Delegates.AddRange(delegates.Select(d => { var c = d.D.Copy(); c.GrantorID = userId; return c; }));
            fw.D.Save();
        }

        public ActivityAccessor GetCalendarDelegateGrantorByAccessorId(Guid userId) => new ActivityAccessor(userId);
        public ActivityAccessor UserAsDelegationGrantor() => new ActivityAccessor(fw.Me.ID);
    }
}
