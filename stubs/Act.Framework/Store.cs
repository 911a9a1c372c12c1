// Stand-in for the Act! .NET SDK (Act.Framework.dll): the database itself.
// An Act! database here is one JSON file (README, "Stand-ins"): ActFramework.LogOn reads it,
// every Update()/Delete saves it back. Records are kept as plain lists; the SDK objects hold a copy
// of their record and write it back on Update().
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Act.Framework
{
    internal class Rec
    {
        public Guid ID = Guid.NewGuid();
        public Dictionary<string, object> Fields = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, List<Guid>> Links = new Dictionary<string, List<Guid>>();

        internal List<Guid> L(string kind) => Links.TryGetValue(kind, out var l) ? l : (Links[kind] = new List<Guid>());
        internal T Copy<T>() where T : class => JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(this, Db.Json), Db.Json);
    }

    internal class FieldRec
    {
        public string RecordType, Name, Alias, DisplayName, Type = "Character", PickList, Default, Mask, AddressTemplate, Access;
        public Dictionary<string, char> TeamAccess;
        public bool Primary, ReadOnly, AllowEmpty = true, LimitToList, MultiSelect;
        public int Length;
    }

    internal class AttachmentRec { public string FileName, DisplayName; public bool Shortcut; }

    internal class HistoryRec : Rec
    {
        public int HistoryTypeID;
        public DateTime StartTime, EndTime, CreateDate = DateTime.Now, EditDate = DateTime.Now;
        public string Regarding, Details;
        public bool IsPrivate;
        public Guid CreateUserID, ManageUserID, ActivityClearedId;
        public AttachmentRec Attachment;
    }

    internal class ActivityRec : Rec
    {
        public int ActivityTypeID, Priority;
        public DateTime StartTime, EndTime, CreateDate = DateTime.Now;
        public string Regarding, Details, Location, ExternalId, BannerColor;
        public bool IsTimeless, IsAlarmed, IsCleared, AlarmDismissed;
        public int LeadMinutes;
        public Guid ScheduledBy, ScheduledFor, SeriesID;
        public AttachmentRec Attachment;
    }

    internal class NoteRec : Rec
    {
        public int NoteType;
        public DateTime Date, CreateDate = DateTime.Now;
        public string NoteText;
        public bool IsPrivate;
        public Guid CreateUserID, ManageUserID;
    }

    internal class UserRec { public Guid ID = Guid.NewGuid(), ContactID; public string LoginName, DisplayName, Password, Role = "Standard"; }
    internal class TeamRec { public Guid ID = Guid.NewGuid(); public string Name; public List<Guid> UserIDs = new List<Guid>(); }
    internal class TypeRec { public int ID; public string Name, Description, Image, ActivityType; public bool IsDefault; public int ClearType; }
    internal class PickItemRec { public object Value; public string Description; }
    internal class PickListRec { public string Name, Description, Type = "PickList"; public bool LimitToList, MultiSelect; public List<PickItemRec> Items = new List<PickItemRec>(); }
    internal class AssociationRec { public Guid ContactOne, ContactTwo; public string Role; public bool AddToGroup; }
    internal class ProcessRec { public string Name; public List<string> Stages = new List<string>(); }
    internal class TableRec { public string Name, DisplayName, Parent; public List<Rec> Records = new List<Rec>(); }
    internal class SeriesRec { public Guid ID = Guid.NewGuid(); public string Name; public List<ActivityRec> Items = new List<ActivityRec>(); }
    internal class DelegateRec { public Guid UserID, GrantorID; public string Role = "Standard"; public int Level; internal DelegateRec Copy() => (DelegateRec)MemberwiseClone(); }
    internal class SessionRec { public string UserName; public Guid UserId; }

    /// <summary>The JSON file of one database (format in README, "Stand-ins").</summary>
    internal class Db
    {
        internal static readonly JsonSerializerSettings Json = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore, DateTimeZoneHandling = DateTimeZoneHandling.Unspecified };

        public bool IsSubscriber;
        public string Lock = "Unlocked";
        public List<SessionRec> Sessions = new List<SessionRec>();
        public List<UserRec> Users = new List<UserRec>();
        public List<TeamRec> Teams = new List<TeamRec>();
        public List<FieldRec> Fields = new List<FieldRec>();
        public List<Rec> Contacts = new List<Rec>(), Companies = new List<Rec>(), Groups = new List<Rec>(),
            Opportunities = new List<Rec>(), Products = new List<Rec>(), OpportunityProducts = new List<Rec>();
        public List<TypeRec> HistoryTypes = new List<TypeRec>(), ActivityTypes = new List<TypeRec>();
        public List<HistoryRec> Histories = new List<HistoryRec>();
        public List<ActivityRec> Activities = new List<ActivityRec>();
        public List<NoteRec> Notes = new List<NoteRec>();
        public List<PickListRec> PickLists = new List<PickListRec>();
        public List<AssociationRec> Associations = new List<AssociationRec>();
        public List<ProcessRec> Processes = new List<ProcessRec>();
        public List<TableRec> CustomTables = new List<TableRec>();
        public List<SeriesRec> ActivitySeries = new List<SeriesRec>();
        public List<DelegateRec> Delegates = new List<DelegateRec>();

        [JsonIgnore] internal string FilePath;
        [JsonIgnore] internal string Folder => Path.GetDirectoryName(Path.GetFullPath(FilePath));

        internal static Db Open(string path)
        {
            var db = JsonConvert.DeserializeObject<Db>(File.ReadAllText(path), Json) ?? new Db();
            db.FilePath = path;
            return db;
        }

        internal void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented, Json));

        internal List<Rec> Entities(string kind)
        {
            switch (kind)
            {
                case "Contact": return Contacts;
                case "Company": return Companies;
                case "Group": return Groups;
                case "Opportunity": return Opportunities;
                case "Product": return Products;
                case "OpportunityProduct": return OpportunityProducts;
            }
            var t = CustomTables.FirstOrDefault(x => x.Name == kind);
            if (t == null) throw new InvalidOperationException("No table " + kind);
            return t.Records;
        }

        /// <summary>Writes a record back (replacing the stored one with the same ID) and saves the file.</summary>
        internal void Put<T>(List<T> list, T rec) where T : Rec
        {
            int i = list.FindIndex(x => x.ID == rec.ID);
            var copy = rec.Copy<T>();
            if (i < 0) list.Add(copy); else list[i] = copy;
            Save();
        }

        internal void Remove<T>(List<T> list, Guid id) where T : Rec { list.RemoveAll(x => x.ID == id); Save(); }

        /// <summary>Converts a stored value to the .NET type of its field.</summary>
        internal static object Convert(object v, Database.FieldDataType t)
        {
            if (v is JToken j) v = j.ToObject<object>();
            var c = ClrType(t);
            if (v == null || v is string s && s.Length == 0 && c != typeof(string)) return null;
            if (c == typeof(DateTime?)) return System.Convert.ToDateTime(v);
            if (c == typeof(decimal?)) return System.Convert.ToDecimal(v);
            if (c == typeof(int?)) return System.Convert.ToInt32(v);
            if (c == typeof(bool))
                return v is string b ? b == "1" || b.Equals("true", StringComparison.OrdinalIgnoreCase) || b.Equals("yes", StringComparison.OrdinalIgnoreCase) : System.Convert.ToBoolean(v);
            return v is DateTime d ? d.ToString() : System.Convert.ToString(v);
        }

        internal static Type ClrType(Database.FieldDataType t)
        {
            switch (t.ToString())
            {
                case "Date": case "DateTime": case "AnnualEvent": case "Time": case "TimeOnly": return typeof(DateTime?);
                case "Currency": case "Money": case "Decimal": case "Number": return typeof(decimal?);
                case "Integer": return typeof(int?);
                case "Boolean": case "Bool": case "YesNo": case "Yes_No": return typeof(bool);
                default: return typeof(string);
            }
        }
    }
}
