// Stand-in for the Act! .NET SDK (Act.Framework.dll): ActFramework (log on, the managers), record types,
// filter criteria. Called members only; the work is done on the database's JSON file (Store.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Act.Framework
{
    public enum RecordType { Contact, Company, Group, Opportunity, OpportunityProduct }

    public enum LogonTrack { PlugInOnly = 2 }

    public class NotLoggedOnException : Exception
    {
        public NotLoggedOnException() : base("No Act! database is logged on.") { }
    }

    /// <summary>The Act! framework: one logged-on database and its managers.</summary>
    public class ActFramework
    {
        private Db db;
        internal UserRec Me;
        internal Db D => db ?? throw new NotLoggedOnException();

        /// <summary>Opens the database file <paramref name="database"/> (a path, ".json" optional, or a name in the folder
        /// <paramref name="host"/>) as the user whose login name and password it lists.</summary>
        public void LogOn(string user, string password, string host, string database)
        {
            string path = new[] { database, database + ".json", Path.Combine(host ?? "", database), Path.Combine(host ?? "", database + ".json") }
                .FirstOrDefault(File.Exists) ?? throw new FileNotFoundException("Act! database not found: " + database, database);
            var d = Db.Open(path);
            Me = d.Users.FirstOrDefault(u => string.Equals(u.LoginName, user, StringComparison.OrdinalIgnoreCase) && (u.Password ?? "") == (password ?? ""))
                ?? throw new UnauthorizedAccessException("The user name or password is not valid for " + database);
            db = d;
            if (!d.Sessions.Any(s => s.UserId == Me.ID)) { d.Sessions.Add(new SessionRec { UserName = Me.LoginName, UserId = Me.ID }); d.Save(); }
        }

        // Reached by name (Reflection) with the version checks turned off, as the real SDK's hidden overload.
        internal void LogOn(string user, string password, string application, string host, string database, bool a, bool b, bool c, bool d, bool e, LogonTrack track)
            => LogOn(user, password, host, database);

        public void LogOff()
        {
            if (db == null) return;
            db.Sessions.RemoveAll(s => s.UserId == Me.ID); db.Save(); db = null; Me = null;
        }

        public bool IsLoggedOn => db != null;

        T M<T>(ref T m, Func<T> f) where T : class { var _ = D; return m ?? (m = f()); }
        Contacts.ContactManager contacts; Companies.CompanyManager companies; Groups.GroupManager groups;
        Opportunities.OpportunityManager opportunities; Opportunities.ProductManager products; Opportunities.StageManager stages;
        Lookups.LookupManager lookups; Database.FieldManager fields; PickLists.PickListManager pickLists;
        Histories.HistoryManager histories; Activities.ActivityManager activities; ActivitySeries.ActivitySeriesManager series;
        Users.UserManager users; Teams.TeamManager teams; Roles.RoleManager roles; Notes.NoteManager notes;
        Associations.AssociationsManager associations; CustomEntities.CustomEntityManager custom;
        ActDatabase.ActDatabaseManager actDatabase; Database.DatabaseManager database; Phones.PhoneManager phones;
        CalendarDelegates.CalendarDelegateManager delegates; SupplementalFiles.SupplementalFileManager files;

        public Contacts.ContactManager Contacts => M(ref contacts, () => new Contacts.ContactManager(this));
        public Companies.CompanyManager Companies => M(ref companies, () => new Companies.CompanyManager(this));
        public Groups.GroupManager Groups => M(ref groups, () => new Groups.GroupManager(this));
        public Opportunities.OpportunityManager Opportunities => M(ref opportunities, () => new Opportunities.OpportunityManager(this));
        public Opportunities.ProductManager Products => M(ref products, () => new Opportunities.ProductManager(this));
        public Opportunities.StageManager StageManager => M(ref stages, () => new Opportunities.StageManager(this));
        public Lookups.LookupManager Lookups => M(ref lookups, () => new Lookups.LookupManager(this));
        public Database.FieldManager Fields => M(ref fields, () => new Database.FieldManager(this));
        public PickLists.PickListManager PickLists => M(ref pickLists, () => new PickLists.PickListManager(this));
        public Histories.HistoryManager Histories => M(ref histories, () => new Histories.HistoryManager(this));
        public Activities.ActivityManager Activities => M(ref activities, () => new Activities.ActivityManager(this));
        public ActivitySeries.ActivitySeriesManager ActivitySeries => M(ref series, () => new ActivitySeries.ActivitySeriesManager(this));
        public Users.UserManager Users => M(ref users, () => new Users.UserManager(this));
        public Teams.TeamManager Teams => M(ref teams, () => new Teams.TeamManager(this));
        public Roles.RoleManager Roles => M(ref roles, () => new Roles.RoleManager());
        public Notes.NoteManager Notes => M(ref notes, () => new Notes.NoteManager(this));
        public Associations.AssociationsManager Associations => M(ref associations, () => new Associations.AssociationsManager(this));
        public CustomEntities.CustomEntityManager CustomEntities => M(ref custom, () => new CustomEntities.CustomEntityManager(this));
        public ActDatabase.ActDatabaseManager ActDatabase => M(ref actDatabase, () => new ActDatabase.ActDatabaseManager(this));
        public Database.DatabaseManager Database => M(ref database, () => new Database.DatabaseManager(this));
        public Phones.PhoneManager PhoneManager => M(ref phones, () => new Phones.PhoneManager(this));
        public CalendarDelegates.CalendarDelegateManager CalendarDelegates => M(ref delegates, () => new CalendarDelegates.CalendarDelegateManager(this));
        public SupplementalFiles.SupplementalFileManager SupplementalFileManager => M(ref files, () => new SupplementalFiles.SupplementalFileManager(this));

        public Users.User CurrentUser => new Users.User(this, D.Users.First(u => u.ID == Me.ID));
    }

    public interface IFilterCriteria { }

    public class InFilterCriteria : IFilterCriteria
    {
        internal IFieldReader F; internal object[] V;
        public InFilterCriteria(Histories.HistoryFieldDescriptor field, int[] values) { F = field; V = values.Cast<object>().ToArray(); }
    }

    public class FilterClause : IFilterCriteria
    {
        public enum LogicalConnector { And, Or }
        internal IFilterCriteria[] C; internal LogicalConnector Op;
        public FilterClause(IFilterCriteria[] criteria, LogicalConnector connector) { C = criteria; Op = connector; }
    }

    public class ComparisonFilterCriteria : IFilterCriteria
    {
        public enum Operation { Equals = 0, Equal = 0, StartsWith, IsNotBlank }
        internal IFieldReader F; internal Operation Op; internal object V;
        public ComparisonFilterCriteria(Histories.HistoryFieldDescriptor field, Operation op, object value) { F = field; Op = op; V = value; }
    }

    public class DateFilterCriteria : IFilterCriteria
    {
        internal IFieldReader F; internal DateTime From, To;
        public DateFilterCriteria(Histories.HistoryFieldDescriptor field, DateTime from, DateTime to) { F = field; From = from; To = to; }
    }

    internal interface IFieldReader { object Read(object record); }

    /// <summary>How the stand-in evaluates filters, lookups and sorts.</summary>
    internal static class Filter
    {
        internal static bool Match(object c, object rec)
        {
            switch (c)
            {
                case null: return true;
                case FilterClause f:
                    return f.Op == FilterClause.LogicalConnector.Or ? f.C.Any(x => Match(x, rec)) : f.C.All(x => Match(x, rec));
                case InFilterCriteria i: return i.V.Any(v => Same(i.F.Read(rec), v));
                case ComparisonFilterCriteria k: return Compare(k.F.Read(rec), k.Op, k.V);
                case DateFilterCriteria d: return InRange(d.F.Read(rec), d.From, d.To);
                case Activities.ActivityInFilterCriteria i: return i.V.Any(v => Same(i.F.Read(rec), v));
                case Activities.ActivityComparisonFilterCriteria k when k.V == Activities.ActivityType.ActivityDocumentation:
                    return (((Activities.Activity)rec).Attachment != null) == (k.Op == ComparisonFilterCriteria.Operation.IsNotBlank);
                case Activities.ActivityComparisonFilterCriteria k: return Compare(k.F.Read(rec), k.Op, k.V);
                case Activities.ActivityDateFilterCriteria d: return InRange(d.F.Read(rec), d.From, d.To);
            }
            throw new NotSupportedException(c.GetType().Name);
        }

        static bool InRange(object v, DateTime from, DateTime to) => v is DateTime t && t >= from && t <= to;

        static bool Compare(object v, ComparisonFilterCriteria.Operation op, object value)
        {
            switch (op)
            {
                case ComparisonFilterCriteria.Operation.IsNotBlank: return !Blank(v);
                case ComparisonFilterCriteria.Operation.StartsWith: return Text(v).StartsWith(Text(value), StringComparison.OrdinalIgnoreCase);
                default: return Same(v, value);
            }
        }

        internal static bool Blank(object v) => v == null || v is string s && string.IsNullOrWhiteSpace(s) || v is Guid g && g == Guid.Empty;

        internal static string Text(object v) => v == null ? "" : Convert.ToString(v, CultureInfo.CurrentCulture);

        internal static bool Same(object a, object b) => Order(a, b) == 0;

        /// <summary>Compares a stored value with a searched one: dates, numbers and booleans by value
        /// (a searched text is read as the stored value's type), texts without case.</summary>
        internal static int Order(object a, object b)
        {
            if (a == null || b == null) return Blank(a) && Blank(b) ? 0 : Blank(a) ? -1 : 1;
            try
            {
                if (a is DateTime x) return x.CompareTo(b is string s ? DateTime.Parse(s, CultureInfo.CurrentCulture) : Convert.ToDateTime(b));
                if (a is bool p) return p.CompareTo(Convert.ToBoolean(b));
                if (a is Enum || b is Enum) return Convert.ToInt64(a).CompareTo(Convert.ToInt64(b));
                if (a is IConvertible && IsNumber(a) && (IsNumber(b) || b is string)) return Convert.ToDecimal(a).CompareTo(Convert.ToDecimal(b, CultureInfo.CurrentCulture));
            }
            catch (FormatException) { }
            return string.Compare(Text(a), Text(b), StringComparison.OrdinalIgnoreCase);
        }

        static bool IsNumber(object o) => o is int || o is long || o is decimal || o is double || o is float || o is short;

        internal static IEnumerable<T> Sort<T>(IEnumerable<T> items, IEnumerable<(IFieldReader f, bool desc)> by)
        {
            var list = items.ToList();
            var keys = (by ?? Enumerable.Empty<(IFieldReader, bool)>()).Where(k => k.Item1 != null).ToList();
            if (keys.Count == 0) return list;
            list.Sort((x, y) =>
            {
                foreach (var (f, desc) in keys)
                {
                    int r = Order(f.Read(x), f.Read(y));
                    if (r != 0) return desc ? -r : r;
                }
                return 0;
            });
            return list;
        }
    }
}
