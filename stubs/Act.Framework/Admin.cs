// Stand-in for the Act! .NET SDK (Act.Framework.dll): users, teams, roles, pick lists, notes, relationships,
// custom tables, phone numbers and database/session information.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.Shared.Collections;

namespace Act.Framework.Users
{
    public class User
    {
        internal ActFramework Fw; internal UserRec U;
        internal User(ActFramework fw, UserRec u) { Fw = fw; U = u; }
        public Guid ID => U.ID;
        public string LoginName => U.LoginName;
        public string DisplayName => U.DisplayName;
        public Contact Contact => Ent.ById<Contact>(Fw, "Contact", null, new[] { U.ContactID }).FirstOrDefault();
        public Roles.Role Role => Roles.RoleManager.Of(U.Role);
    }

    public class UserManager
    {
        readonly ActFramework fw;
        internal UserManager(ActFramework fw) { this.fw = fw; }
        public User GetUser(string loginName) => Users.FirstOrDefault(u => string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase));
        public User GetUser(Guid id) => Users.FirstOrDefault(u => u.ID == id);
        public IEnumerable<User> Users => fw.D.Users.Select(u => new User(fw, u)).ToList();
    }
}

namespace Act.Framework.Roles
{
    public class Role
    {
        internal Role(string name, Guid id) { Name = name; RoleID = id; }
        public string Name { get; }
        public Guid RoleID { get; }
    }

    public class RoleManager
    {
        static readonly Role[] roles = { new Role("Standard", new Guid("00000000-0000-0000-0000-000000000001")), new Role("Manager", new Guid("00000000-0000-0000-0000-000000000002")),
            new Role("Administrator", new Guid("00000000-0000-0000-0000-000000000003")), new Role("Restricted", new Guid("00000000-0000-0000-0000-000000000004")) };
        internal static Role Of(string name) => roles.FirstOrDefault(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase)) ?? roles[0];
        public Role Role_Standard => roles[0];
        public Role Role_Manager => roles[1];
        public Role Role_Administrator => roles[2];
    }
}

namespace Act.Framework.Teams
{
    public class Team
    {
        internal TeamRec T;
        internal Team(TeamRec t) { T = t; }
        public Guid ID => T.ID;
        public string Name => T.Name;
        public bool ContainsUser(Users.User user) => user != null && T.UserIDs.Contains(user.ID);
    }

    public class TeamManager
    {
        readonly ActFramework fw;
        internal TeamManager(ActFramework fw) { this.fw = fw; }
        public IEnumerable<Team> Teams => fw.D.Teams.Select(t => new Team(t)).ToList();
        public Team[] GetUsersTeams(Users.User user) => Teams.Where(t => t.ContainsUser(user)).ToArray();
        public Team GetTeam(string name) => Teams.FirstOrDefault(t => t.Name == name);
    }
}

namespace Act.Framework.PickLists
{
    public enum PickListType { Picklist, ControlsRenderedAsListItems, Tasktype }

    public class PickListItem
    {
        public PickListItem(object value, string description) { Value = value; Description = description; }
        public object Value { get; }
        public string Description { get; }
        public override string ToString() => Convert.ToString(Value);
        public override bool Equals(object obj) => obj is PickListItem p && Filter.Same(Value, p.Value) && string.Equals(Description ?? "", p.Description ?? "");
        public override int GetHashCode() => ToString().ToLowerInvariant().GetHashCode();
    }

    public class PickListItemCollection : IEnumerable<PickListItem>
    {
        internal List<PickListItem> L = new List<PickListItem>();
        public int Count => L.Count;
        public void Add(PickListItem item) => L.Add(item);
        public bool Contains(PickListItem item) => L.Contains(item);
        public PickListItem FindByStringValue(string value, bool ignoreCase)
            => L.FirstOrDefault(i => string.Equals(i.ToString(), value, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal));
        public IEnumerator<PickListItem> GetEnumerator() => L.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => L.GetEnumerator();
    }

    public class PickList
    {
        internal PickListRec P;
        internal PickList(PickListRec p) { P = p; foreach (var i in p.Items) Items.Add(new PickListItem(i.Value, i.Description)); }
        public string Name => P.Name;
        public PickListType Type => (PickListType)Enum.Parse(typeof(PickListType), P.Type, true);
        public PickListItemCollection Items { get; } = new PickListItemCollection();
    }

    public class PickListFieldBindingInfo
    {
        internal PickListFieldBindingInfo(FieldRec f) { IsLimitToList = f.LimitToList; IsMultiSelect = f.MultiSelect; }
        public bool IsLimitToList { get; }
        public bool IsMultiSelect { get; }
    }

    public interface IPickListControlSupport
    {
        PickListFieldBindingInfo GetPickListBindingInfo(ComponentModel.DBFieldDescriptor field);
    }

    /// <summary>The database's drop-down lists (ActFramework.PickLists).</summary>
    public class PickListManager : IPickListControlSupport
    {
        readonly ActFramework fw;
        internal PickListManager(ActFramework fw) { this.fw = fw; }

        public PickList CreatePickList(PickListType type, string name) => CreatePickList(type, name, "");
        public PickList CreatePickList(PickListType type, string name, string description)
        {
            if (GetPickList(name) != null) throw new ArgumentException("Pick list " + name + " exists");
            var list = new PickList(new PickListRec { Name = name, Description = description, Type = type.ToString() });
            UpdatePickList(list);
            return list;
        }

        public PickList GetPickList(string name) => fw.D.PickLists.Where(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)).Select(p => new PickList(p)).FirstOrDefault();
        public PickList GetPickList(MutableEntityFieldDescriptor field) => field?.F.PickList == null ? null : GetPickList(field.F.PickList);
        public IEnumerable<PickList> GetPickLists() => fw.D.PickLists.Select(p => new PickList(p)).ToList();
        public PickListFieldBindingInfo GetPickListBindingInfo(ComponentModel.DBFieldDescriptor field) => new PickListFieldBindingInfo(field.F);

        /// <summary>Writes the pick list and its items to the database file.</summary>
        public void UpdatePickList(PickList list)
        {
            list.P.Items = list.Items.Select(i => new PickItemRec { Value = i.Value, Description = i.Description }).ToList();
            fw.D.PickLists.RemoveAll(p => string.Equals(p.Name, list.Name, StringComparison.OrdinalIgnoreCase));
            fw.D.PickLists.Add(list.P);
            fw.D.Save();
        }
    }
}

namespace Act.Framework.Database
{
    public class PickListAttribute
    {
        public static readonly PickListAttribute None = new PickListAttribute(null, false, false, false, false);
        internal string Name; internal bool LimitToList, MultiSelect;
        public PickListAttribute(PickLists.PickList list, bool limitToList, bool multiSelect, bool typeAhead, bool showDescription)
        { Name = list?.Name; LimitToList = limitToList; MultiSelect = multiSelect; }
    }
}

namespace Act.Framework.Notes
{
    public enum NoteField { CreateDate, Date }
    public enum SystemNoteType { Note = 0, OpportunityBook = 1 }
    public class NoteType { internal int T; public NoteType(SystemNoteType type) { T = (int)type; } }
    public class NoteFieldDescriptor : IFieldReader
    {
        internal NoteField F;
        public NoteFieldDescriptor(NoteField field) { F = field; }
        object IFieldReader.Read(object note) => F == NoteField.Date ? ((Note)note).R.Date : ((Note)note).R.CreateDate;
    }
    public class NoteSortCriteria
    {
        internal NoteFieldDescriptor F; internal bool Desc;
        public NoteSortCriteria(NoteFieldDescriptor field, ListSortDirection direction) { F = field; Desc = direction == ListSortDirection.Descending; }
    }

    public class Note
    {
        internal ActFramework Fw; internal NoteRec R;
        internal Note(ActFramework fw, NoteRec r) { Fw = fw; R = r; }
        public string NoteText { get => R.NoteText; set => R.NoteText = value; }
        public void Update() => Fw.D.Put(Fw.D.Notes, R);
    }

    public class NoteList : RecordList<Note> { internal NoteList(IEnumerable<Note> items) : base(items) { } }

    public class NoteManager
    {
        readonly ActFramework fw;
        internal NoteManager(ActFramework fw) { this.fw = fw; }

        public NoteList GetNotes(NoteSortCriteria[] sort, Opportunity opportunity, IFilterCriteria[] filters, bool includePrivate)
            => new NoteList(Filter.Sort(fw.D.Notes.Where(n => n.L("Opportunity").Contains(opportunity.ID)).Select(n => new Note(fw, n.Copy<NoteRec>())),
                sort?.Select(s => ((IFieldReader)s.F, s.Desc))));

        public Note CreateNote(NoteType type, string text, DateTime date, bool isPrivate, ContactList contacts, CompanyList companies, GroupList groups,
            OpportunityList opportunities, SupplementalFiles.Attachment attachment, Guid createUserId, Guid managerId)
        {
            var r = new NoteRec { NoteType = type.T, NoteText = text, Date = date, IsPrivate = isPrivate, CreateUserID = createUserId, ManageUserID = managerId };
            void Link(string kind, IEnumerable list) { if (list != null) foreach (MutableEntity e in list) r.L(kind).Add(e.ID); }
            Link("Contact", contacts); Link("Company", companies); Link("Group", groups); Link("Opportunity", opportunities);
            return new Note(fw, r);
        }
    }
}

namespace Act.Framework.Associations
{
    public enum StandardField { Role, ReciprocalRole, ContactRelationshipAddGroup }

    /// <summary>A relationship between two contacts: Fields[Role] is how the second relates to the first.</summary>
    public class Association
    {
        internal AssociationRec A; internal Contact Two;
        internal Association(AssociationRec a, Contact two) { A = a; Two = two; }
        public AssociationFields Fields => new AssociationFields(A);
        public MutableEntity EntityTwo => Two;
    }

    public class AssociationFields
    {
        readonly AssociationRec a;
        internal AssociationFields(AssociationRec a) { this.a = a; }
        public object this[StandardField field] => field == StandardField.Role ? a.Role : field == StandardField.ContactRelationshipAddGroup ? (object)a.AddToGroup : null;
    }

    public class ContactAssociationManager
    {
        readonly ActFramework fw;
        internal ContactAssociationManager(ActFramework fw) { this.fw = fw; }
        public Association[] GetAssociations(Contact contact)
            => fw.D.Associations.Where(a => a.ContactOne == contact.ID)
                .Select(a => new Association(a, Ent.ById<Contact>(fw, "Contact", null, new[] { a.ContactTwo }).FirstOrDefault())).ToArray();
    }

    public class AssociationsManager
    {
        readonly ActFramework fw;
        internal AssociationsManager(ActFramework fw) { this.fw = fw; }
        public ContactAssociationManager GetAssociationManager(Contact one, Contact two) => new ContactAssociationManager(fw);
    }
}

namespace Act.Framework.CustomEntities
{
    using Act.Framework.Database;
    using Act.Framework.ComponentModel;

    [Flags] public enum ParentEntity { Contact = 1, Company = 2, Group = 4 }

    public class CustomEntityDescriptor
    {
        internal CustomEntityDescriptor(string name, string displayName) { Name = name; DisplayName = displayName; }
        public string Name { get; }
        public string DisplayName { get; }
    }

    public class CustomEntityFieldDescriptor : MutableEntityFieldDescriptor { internal CustomEntityFieldDescriptor(FieldRec f) : base(f) { } }

    /// <summary>A row of a custom table, linked to contacts, companies, groups and opportunities.</summary>
    public class CustomSubEntity : MutableEntity
    {
        internal CustomSubEntity(ActFramework fw, string table, Rec r) : base(fw, table, r) { }
        void Set<T>(string kind, IEnumerable<T> list) where T : MutableEntity { Links(kind).Clear(); Links(kind).AddRange(list.Select(e => e.ID)); }
        public CompanyList GetCompanies() => new CompanyList(Ent.ById<Company>(Fw, "Company", null, Links("Company")));
        public ContactList GetContacts() => new ContactList(Ent.ById<Contact>(Fw, "Contact", null, Links("Contact")));
        public void SetContacts(ContactList contacts) => Set("Contact", contacts);
        public void ClearContacts() => Links("Contact").Clear();
        public void SetCompanies(CompanyList companies) => Set("Company", companies);
        public void SetOpportunities(OpportunityList opportunities) => Set("Opportunity", opportunities);
        public CustomFields Fields => new CustomFields(this);
    }

    public class CustomFields
    {
        readonly CustomSubEntity e;
        internal CustomFields(CustomSubEntity e) { this.e = e; }
        DBFieldDescriptor Fd(string name, FieldNameType how) => Ent.Fd(e.Fw, e.Kind, name, how, f => new CustomEntityFieldDescriptor(f)) ?? throw new ArgumentException("No field " + name);
        public object this[string name, FieldNameType how] { get => Fd(name, how).GetValue(e); set => Fd(name, how).SetValue(e, value); }
    }

    public class CustomEntityList<T> : RecordList<T> { internal CustomEntityList(IEnumerable<T> items) : base(items) { } }

    /// <summary>The rows and fields of one custom table.</summary>
    public class CustomSubEntityManager<T> where T : CustomSubEntity
    {
        internal ActFramework Fw; internal CustomEntityDescriptor E;
        internal CustomSubEntityManager(ActFramework fw, CustomEntityDescriptor e) { Fw = fw; E = e; }
        static CustomEntityFieldDescriptor Mk(FieldRec f) => new CustomEntityFieldDescriptor(f);
        CustomEntityList<T> Find(SortCriteria[] sort, IFilterCriteria[] filters, Func<Rec, bool> where = null)
            => new CustomEntityList<T>(Ent.All<T>(Fw, E.Name, sort, where).Where(x => (filters ?? new IFilterCriteria[0]).All(c => Filter.Match(c, x))));

        public CustomEntityList<T> GetCustomEntities() => Find(null, null);
        public CustomEntityList<T> GetCustomEntities(SortCriteria[] sort) => Find(sort, null);
        public CustomEntityList<T> GetCustomEntities(SortCriteria[] sort, IFilterCriteria[] filters) => Find(sort, filters);
        public CustomEntityList<T> GetCustomSubEntities(MutableEntity parent, SortCriteria[] sort, IFilterCriteria[] filters) => Find(sort, filters, r => r.Links.Values.Any(l => l.Contains(parent.ID)));
        public CustomEntityList<T> GetCustomEntitiesByID(SortCriteria[] sort, Guid id) => Find(sort, null, r => r.ID == id);
        public CustomEntityFieldDescriptor GetCustomEntityFieldDescriptor(string name, FieldNameType how) => Ent.Fd(Fw, E.Name, name, how, Mk);
        public CustomEntityFieldDescriptor[] GetCustomEntityFieldDescriptors() => Ent.Fds(Fw, E.Name, Mk);
        public MutableEntityFieldDescriptor[] GetMutableEntityFieldDescriptors() => GetCustomEntityFieldDescriptors();
        public T CreateCustomEntity() => MutableEntity.Make<T>(Fw, new Rec { Fields = { ["RECORDMANAGERID"] = Fw.Me.ID } }, E.Name);
        public void DeleteCustomEntity(T entity) => Fw.D.Remove(Fw.D.Entities(E.Name), entity.ID);
    }

    /// <summary>The database's custom tables (ActFramework.CustomEntities).</summary>
    public class CustomEntityManager
    {
        readonly ActFramework fw;
        internal CustomEntityManager(ActFramework fw) { this.fw = fw; }
        public CustomEntityDescriptor GetEntityDescriptor(string name) => GetCustomSubEntities().FirstOrDefault(e => string.Equals(e.Name, name, StringComparison.OrdinalIgnoreCase));
        public CustomEntityDescriptor GetCustomEntityDescriptor(string name) => GetEntityDescriptor(name);
        public CustomEntityDescriptor[] GetCustomSubEntities() => fw.D.CustomTables.Select(t => new CustomEntityDescriptor(t.Name, t.DisplayName ?? t.Name)).ToArray();
        public CustomSubEntityManager<T> GetSubEntityManager<T>(CustomEntityDescriptor table) where T : CustomSubEntity => new CustomSubEntityManager<T>(fw, table);

        public CustomEntityDescriptor CreateCustomSubEntity(string name, string displayName, ParentEntity parents, bool displayInDefineFields, string description)
        {
            if (GetEntityDescriptor(name) != null) throw new ArgumentException("Table " + name + " exists");
            fw.D.CustomTables.Add(new TableRec { Name = name, DisplayName = displayName, Parent = parents.ToString() });
            fw.D.Save();
            return GetEntityDescriptor(name);
        }

        public void DeleteCustomEntity(CustomEntityDescriptor table)
        {
            fw.D.CustomTables.RemoveAll(t => t.Name == table.Name);
            fw.D.Fields.RemoveAll(f => f.RecordType == table.Name);
            fw.D.Save();
        }
    }
}

namespace Act.Framework.Phones
{
    public class Mask { internal Mask(string format) { Format = format; } public string Format { get; } }

    public class PhoneNumber
    {
        public PhoneNumber(string display, string raw, Mask mask, int countryCode) { Display = display; Raw = raw; Mask = mask; CountryCode = countryCode; }
        public string Display { get; }
        public string Raw { get; }
        public Mask Mask { get; }
        public int CountryCode { get; }
        public override string ToString() => Display;
    }

    /// <summary>A phone field: its value is a PhoneNumber in the entity's country.</summary>
    public class PhoneNumberFieldDescriptor
    {
        readonly ActFramework fw; readonly FieldRec f;
        internal PhoneNumberFieldDescriptor(ActFramework fw, FieldRec f) { this.fw = fw; this.f = f; }
        public object GetValue(object entity)
        {
            var e = (MutableEntity)entity;
            if (!(e.Get(f.Name) is object v)) return null;
            string country = fw.PhoneManager.CountryNameFromEntity(e);
            return new PhoneNumber(v.ToString(), v.ToString(), fw.PhoneManager.GetDefaultMask(country, true), fw.PhoneManager.GetCountryCodeFromCountry(country));
        }
        public void SetValue(object entity, object value) => ((MutableEntity)entity).Set(f.Name, value?.ToString());
    }

    public class PhoneManager
    {
        static readonly (string country, int code, string mask)[] countries =
        {
            ("United States", 1, "(###) ###-####"), ("Canada", 1, "(###) ###-####"), ("United Kingdom", 44, "#### ### ####"), ("Australia", 61, "(##) #### ####"),
            ("New Zealand", 64, "(##) ###-####"), ("Ireland", 353, "(##) ### ####"), ("Germany", 49, "#### #######"), ("France", 33, "## ## ## ## ##"),
            ("Netherlands", 31, "## ### ####"), ("Norway", 47, "### ## ###"), ("South Africa", 27, "(###) ###-####"),
        };
        readonly ActFramework fw;
        internal PhoneManager(ActFramework fw) { this.fw = fw; }
        static int Find(Func<(string country, int code, string mask), bool> p) => Array.FindIndex(countries, x => p(x));

        public int GetCountryCodeFromCountry(string country) { int i = Find(c => string.Equals(c.country, country, StringComparison.OrdinalIgnoreCase)); return i < 0 ? 0 : countries[i].code; }
        public string GetCountryFromCountryCode(int code) { int i = Find(c => c.code == code); return i < 0 ? null : countries[i].country; }
        public Mask GetDefaultMask(string country, bool forDisplay) { int i = Find(c => string.Equals(c.country, country, StringComparison.OrdinalIgnoreCase)); return new Mask(i < 0 ? "" : countries[i].mask); }
        public string CountryNameFromEntity(MutableEntity entity) => entity.Get("COUNTRY") as string ?? "United States";

        /// <summary>The phone field named "Name", "Table.Name", "Table_Name" or "Table.NameAreaCode".</summary>
        public PhoneNumberFieldDescriptor GetPhoneNumberFieldDescriptor(string name)
        {
            var f = fw.D.Fields.FirstOrDefault(x => new[] { x.Name, "TBL_" + x.RecordType.ToUpperInvariant() + "." + x.Name, "TBL_" + x.RecordType.ToUpperInvariant() + "_" + x.Name }
                .Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase) || string.Equals(n + "AreaCode", name, StringComparison.OrdinalIgnoreCase)));
            return f == null ? null : new PhoneNumberFieldDescriptor(fw, f);
        }
    }
}

namespace Act.Framework.ActDatabase
{
    public enum DatabaseLockType { Unlocked, Locked, Pending }
    public class SessionUser { internal SessionUser(SessionRec s) { UserName = s.UserName; UserId = s.UserId; } public string UserName { get; } public Guid UserId { get; } }
    public class DatabaseLockInformation { internal DatabaseLockInformation(DatabaseLockType t) { LockType = t; } public DatabaseLockType LockType { get; } }

    /// <summary>Who is logged on, and the database's lock (ActFramework.ActDatabase).</summary>
    public class ActDatabaseManager
    {
        readonly ActFramework fw;
        internal ActDatabaseManager(ActFramework fw) { this.fw = fw; }
        public bool IsSubscriber => fw.D.IsSubscriber;
        public int GetActiveUsersCount() => fw.D.Sessions.Count;
        public object[] GetSessionUsers() => fw.D.Sessions.Select(s => new SessionUser(s)).ToArray();
        public DatabaseLockInformation RetrieveDatabaseLockInfo() => new DatabaseLockInformation((DatabaseLockType)Enum.Parse(typeof(DatabaseLockType), fw.D.Lock, true));
    }
}
