// Stand-in for the Act! .NET SDK (Act.Framework.dll): contacts, companies, groups, opportunities and products,
// their managers and lookups (Act.Framework.Contacts/.Companies/.Groups/.Opportunities/.Lookups, Act.Shared.Collections).
// Built-in properties are kept in the record's Fields under fixed names: CONTACT, FIRSTNAME, LASTNAME (contact),
// NAME (company, opportunity, product), GROUPNAME (group), CREATEDATE, EDITDATE, RECORDMANAGERID.
// Links between records are the record's "Links" (Company, Contact, Group, Opportunity, Parent).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Act.Framework.ComponentModel;
using Act.Framework.Contacts;
using Act.Framework.Companies;
using Act.Framework.Groups;
using Act.Framework.Opportunities;
using Act.Framework.MutableEntities;
using Act.Framework.Database;
using Act.Shared.Collections;

namespace Act.Framework
{
    /// <summary>What the entity managers share: fields of a table, records by ID, sorting.</summary>
    internal static class Ent
    {
        internal static T[] Fds<T>(ActFramework fw, string kind, Func<FieldRec, T> mk, FieldDataType[] types = null) where T : DBFieldDescriptor
            => fw.D.Fields.Where(f => f.RecordType == kind).Select(mk).Where(d => types == null || types.Contains(d.ACTFieldType)).ToArray();

        internal static T Fd<T>(ActFramework fw, string kind, string name, FieldNameType how, Func<FieldRec, T> mk) where T : DBFieldDescriptor
            => Fds(fw, kind, mk).FirstOrDefault(d => d.Named(name, how));

        internal static T[] Primary<T>(ActFramework fw, string kind, Func<FieldRec, T> mk) where T : DBFieldDescriptor
            => Fds(fw, kind, mk).Where(d => d.F.Primary).ToArray();

        internal static IEnumerable<T> All<T>(ActFramework fw, string kind, SortCriteria[] sort, Func<Rec, bool> where = null) where T : MutableEntity
            => Sorted(fw.D.Entities(kind).Where(where ?? (r => true)).Select(r => MutableEntity.Make<T>(fw, r, kind)), sort);

        internal static IEnumerable<T> ById<T>(ActFramework fw, string kind, SortCriteria[] sort, IEnumerable<Guid> ids) where T : MutableEntity
            => All<T>(fw, kind, sort, r => ids.Contains(r.ID));

        internal static IEnumerable<T> Sorted<T>(IEnumerable<T> items, SortCriteria[] sort)
            => Filter.Sort(items, sort?.Select(s => ((IFieldReader)s.F, s.D == ListSortDirection.Descending)));

        internal static T New<T>(ActFramework fw, string kind) where T : MutableEntity
        {
            var r = new Rec();
            foreach (var f in fw.D.Fields.Where(f => f.RecordType == kind && f.Default != null)) r.Fields[f.Name] = f.Default;
            r.Fields["RECORDMANAGERID"] = fw.Me.ID;
            return MutableEntity.Make<T>(fw, r, kind);
        }
    }
}

namespace Act.Shared.Collections
{
    public class SortCriteria
    {
        internal DBFieldDescriptor F; internal ListSortDirection D;
        public SortCriteria(MutableEntityFieldDescriptor field, ListSortDirection direction) { F = field; D = direction; }
    }

    public class DataList
    {
        internal List<Guid> Ids;
        internal DataList(IEnumerable<Guid> ids) { Ids = ids.ToList(); }
        public bool Contains(object item) => item is MutableEntity e && Ids.Contains(e.ID);
    }

    /// <summary>The read-only list of records a query returns (activities, histories, notes, custom entities).</summary>
    public class RecordList<T> : IEnumerable<T>
    {
        readonly List<T> items;
        internal RecordList(IEnumerable<T> items) { this.items = items.ToList(); }
        public int Count => items.Count;
        public T this[int index] => items[index];
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
}

namespace Act.Framework.Contacts
{
    public class Contact : MutableEntity
    {
        internal Contact(ActFramework fw, Rec r) : base(fw, "Contact", r) { }

        public string FullName
        {
            get => (string)Get("CONTACT");
            set
            {
                Set("CONTACT", value);
                var w = (value ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                Set("FIRSTNAME", w.FirstOrDefault()); Set("LASTNAME", w.Length > 1 ? w.Last() : null);
            }
        }
        public string FirstName => (string)Get("FIRSTNAME");
        public string LastName => (string)Get("LASTNAME");
        public Guid CompanyID => Links("Company").FirstOrDefault();
        public CompanyList GetLinkedCompany() => new CompanyList(Ent.ById<Company>(Fw, "Company", null, Links("Company")));
        public void SetCompanyLink(CompanyList companies) { Links("Company").Clear(); Links("Company").AddRange(companies.Select(c => c.ID)); }
        public AccessType AccessType { get => Get("ACCESSTYPE") is string s ? (AccessType)Enum.Parse(typeof(AccessType), s) : AccessType.Public; set => Set("ACCESSTYPE", value.ToString()); }
        public bool IsLimitedAccess() => AccessType != AccessType.Public && AccessType != AccessType.AllUsers;
    }

    public class ContactList : EntityList<Contact> { internal ContactList(IEnumerable<Contact> items) : base(items) { } }
    public class ContactFieldDescriptor : MutableEntityFieldDescriptor { internal ContactFieldDescriptor(FieldRec f) : base(f) { } }

    public class ContactLookup
    {
        readonly Func<IEnumerable<Contact>> found;
        internal ContactLookup(Func<IEnumerable<Contact>> found) { this.found = found; }
        public ContactList GetContacts(SortCriteria[] sort) => new ContactList(Ent.Sorted(found(), sort));
    }

    public class ContactManager
    {
        readonly ActFramework fw;
        internal ContactManager(ActFramework fw) { this.fw = fw; }
        static ContactFieldDescriptor Mk(FieldRec f) => new ContactFieldDescriptor(f);

        public ContactFieldDescriptor GetContactFieldDescriptor(string name, FieldNameType how) => Ent.Fd(fw, "Contact", name, how, Mk);
        public ContactFieldDescriptor GetContactFieldDescriptor(string name, bool mustExist)
            => Ent.Fd(fw, "Contact", name, FieldNameType.Name, Mk) ?? Ent.Fd(fw, "Contact", name, FieldNameType.DisplayName, Mk) ?? (mustExist ? throw new ArgumentException("No contact field " + name) : (ContactFieldDescriptor)null);
        public ContactFieldDescriptor[] GetContactFieldDescriptors() => Ent.Fds(fw, "Contact", Mk);
        public ContactFieldDescriptor[] GetContactFieldDescriptors(FieldDataType[] types) => Ent.Fds(fw, "Contact", Mk, types);
        public MutableEntityFieldDescriptor[] GetPrimaryFieldDescriptors() => Ent.Primary(fw, "Contact", Mk);
        public ContactFieldDescriptor[] GetSecondaryContactFieldDescriptors() => Ent.Fds(fw, "SecondaryContact", Mk);
        public ContactList GetContacts(SortCriteria[] sort) => new ContactList(Ent.All<Contact>(fw, "Contact", sort));
        public ContactList GetContactsByID(SortCriteria[] sort, Guid[] ids) => new ContactList(Ent.ById<Contact>(fw, "Contact", sort, ids));
        public ContactList GetContactAsContactList(Contact contact) => new ContactList(new[] { contact });
        public Contact CreateContact() => Ent.New<Contact>(fw, "Contact");
        public CompanyList GetLinkedCompany(Contact contact) => contact.GetLinkedCompany();
        public DataList GetContactsUsers(SortCriteria[] sort) => new DataList(fw.D.Users.Select(u => u.ContactID));

        public Accessor[] GetAccessors() => fw.D.Users.Select(u => new Accessor(u.ID, u.DisplayName, AccessorType.User))
            .Concat(fw.D.Teams.Select(t => new Accessor(t.ID, t.Name, AccessorType.Team))).ToArray();
        public Accessor[] GetAccessors(Guid[] ids) => GetAccessors().Where(a => ids.Contains(a.Id)).ToArray();

        public void SetAccessors(Contact contact, Accessor[] accessors)
        {
            contact.Links("Accessor").Clear(); contact.Links("Accessor").AddRange(accessors.Select(a => a.Id)); contact.Update();
        }
    }
}

namespace Act.Framework.Companies
{
    public class Company : MutableEntity
    {
        internal Company(ActFramework fw, Rec r) : base(fw, "Company", r) { }
        public string Name { get => (string)Get("NAME"); set => Set("NAME", value); }
        public ContactList GetContacts(SortCriteria[] sort) => new ContactList(Ent.All<Contact>(Fw, "Contact", sort, r => r.L("Company").Contains(ID)));
    }

    public class CompanyList : EntityList<Company> { internal CompanyList(IEnumerable<Company> items) : base(items) { } }
    public class CompanyFieldDescriptor : MutableEntityFieldDescriptor { internal CompanyFieldDescriptor(FieldRec f) : base(f) { } }

    public class CompanyLookup
    {
        readonly Func<IEnumerable<Company>> found;
        internal CompanyLookup(Func<IEnumerable<Company>> found) { this.found = found; }
        public CompanyList GetCompanies(SortCriteria[] sort) => new CompanyList(Ent.Sorted(found(), sort));
    }

    public class CompanyManager
    {
        readonly ActFramework fw;
        internal CompanyManager(ActFramework fw) { this.fw = fw; }
        static CompanyFieldDescriptor Mk(FieldRec f) => new CompanyFieldDescriptor(f);

        public CompanyFieldDescriptor GetCompanyFieldDescriptor(string name, FieldNameType how) => Ent.Fd(fw, "Company", name, how, Mk);
        public CompanyFieldDescriptor[] GetCompanyFieldDescriptors() => Ent.Fds(fw, "Company", Mk);
        public CompanyFieldDescriptor[] GetCompanyFieldDescriptors(FieldDataType[] types) => Ent.Fds(fw, "Company", Mk, types);
        public MutableEntityFieldDescriptor[] GetPrimaryFieldDescriptors() => Ent.Primary(fw, "Company", Mk);
        public CompanyList GetCompanies(SortCriteria[] sort) => new CompanyList(Ent.All<Company>(fw, "Company", sort));
        public CompanyList GetCompaniesByID(SortCriteria[] sort, Guid[] ids) => new CompanyList(Ent.ById<Company>(fw, "Company", sort, ids));
        public CompanyList GetCompanyAsCompanyList(Company company) => new CompanyList(new[] { company });
        public Company CreateCompany() => Ent.New<Company>(fw, "Company");
    }
}

namespace Act.Framework.Groups
{
    public class Group : MutableEntity
    {
        internal Group(ActFramework fw, Rec r) : base(fw, "Group", r) { }
        public string Name { get => (string)Get("GROUPNAME"); set => Set("GROUPNAME", value); }
        public void SetParent(Group parent) { Links("Parent").Clear(); if (parent != null) Links("Parent").Add(parent.ID); }
        public bool HasSubGroups => Fw.D.Groups.Any(g => g.L("Parent").Contains(ID));
    }

    public class GroupList : EntityList<Group> { internal GroupList(IEnumerable<Group> items) : base(items) { } }
    public class GroupFieldDescriptor : MutableEntityFieldDescriptor { internal GroupFieldDescriptor(FieldRec f) : base(f) { } }

    public class GroupLookup
    {
        readonly Func<IEnumerable<Group>> found;
        internal GroupLookup(Func<IEnumerable<Group>> found) { this.found = found; }
        public GroupList GetGroups(SortCriteria[] sort) => new GroupList(Ent.Sorted(found(), sort));
    }

    public class GroupManager
    {
        readonly ActFramework fw;
        internal GroupManager(ActFramework fw) { this.fw = fw; }
        static GroupFieldDescriptor Mk(FieldRec f) => new GroupFieldDescriptor(f);

        public GroupFieldDescriptor GetGroupFieldDescriptor(string name, FieldNameType how) => Ent.Fd(fw, "Group", name, how, Mk);
        public GroupFieldDescriptor[] GetGroupFieldDescriptors() => Ent.Fds(fw, "Group", Mk);
        public GroupFieldDescriptor[] GetGroupFieldDescriptors(FieldDataType[] types) => Ent.Fds(fw, "Group", Mk, types);
        public MutableEntityFieldDescriptor[] GetPrimaryFieldDescriptors() => Ent.Primary(fw, "Group", Mk);
        public GroupList GetGroups(SortCriteria[] sort) => new GroupList(Ent.All<Group>(fw, "Group", sort));
        public GroupList GetGroupsByID(SortCriteria[] sort, Guid[] ids) => new GroupList(Ent.ById<Group>(fw, "Group", sort, ids));
        public GroupList GetGroupAsGroupList(Group group) => new GroupList(new[] { group });
        public Group CreateGroup() => Ent.New<Group>(fw, "Group");
        public GroupList GetGroupsByStaticContact(Contact contact, SortCriteria[] sort) => new GroupList(Ent.All<Group>(fw, "Group", sort, r => r.L("Contact").Contains(contact.ID)));
        public GroupList GetSubGroups(Group group, SortCriteria[] sort) => new GroupList(Ent.All<Group>(fw, "Group", sort, r => r.L("Parent").Contains(group.ID)));
    }
}

namespace Act.Framework.Opportunities
{
    public enum OpportunityStatus { Open, Won, Lost, Inactive }

    public class Opportunity : MutableEntity
    {
        internal Opportunity(ActFramework fw, Rec r) : base(fw, "Opportunity", r) { }
        public Stage Stage { get => Get("STAGE") is string s ? new Stage(s, 0) : null; set => Set("STAGE", value?.Name); }
        public OpportunityStatus Status { get => Get("STATUS") is object s ? (OpportunityStatus)Enum.Parse(typeof(OpportunityStatus), s.ToString()) : OpportunityStatus.Open; set => Set("STATUS", value.ToString()); }
        public object User1 { get => Get("USER1"); set => Set("USER1", value); }
        public object User2 { get => Get("USER2"); set => Set("USER2", value); }
        public object User3 { get => Get("USER3"); set => Set("USER3", value); }
        public object User4 { get => Get("USER4"); set => Set("USER4", value); }
        public object User5 { get => Get("USER5"); set => Set("USER5", value); }
        public object User6 { get => Get("USER6"); set => Set("USER6", value); }
        public object User7 { get => Get("USER7"); set => Set("USER7", value); }
        public object User8 { get => Get("USER8"); set => Set("USER8", value); }
        public CustomEntities.CustomEntityList<OpportunityProduct> GetProducts() => new CustomEntities.CustomEntityList<OpportunityProduct>(Ent.All<OpportunityProduct>(Fw, "OpportunityProduct", null, r => r.L("Opportunity").Contains(ID)));
        public ContactList GetContacts(SortCriteria[] sort) => new ContactList(Ent.ById<Contact>(Fw, "Contact", sort, Links("Contact")));
        public CompanyList GetCompanies(SortCriteria[] sort) => new CompanyList(Ent.ById<Company>(Fw, "Company", sort, Links("Company")));
        public GroupList GetGroups(SortCriteria[] sort) => new GroupList(Ent.ById<Group>(Fw, "Group", sort, Links("Group")));
    }

    public class OpportunityList : EntityList<Opportunity> { internal OpportunityList(IEnumerable<Opportunity> items) : base(items) { } }
    public class OpportunityFieldDescriptor : MutableEntityFieldDescriptor { internal OpportunityFieldDescriptor(FieldRec f) : base(f) { } }

    public class OpportunityProduct : CustomEntities.CustomSubEntity
    {
        internal OpportunityProduct(ActFramework fw, Rec r) : base(fw, "OpportunityProduct", r) { }
        decimal D(string k) => Get(k) is object v ? Convert.ToDecimal(v) : 0m;
        public string Name { get => (string)Get("NAME"); set => Set("NAME", value); }
        public string ItemNumber { get => (string)Get("ITEMNUMBER"); set => Set("ITEMNUMBER", value); }
        public decimal Price { get => D("PRICE"); set => Set("PRICE", value); }
        public decimal Quantity { get => D("QUANTITY"); set => Set("QUANTITY", value); }
        public decimal Cost { get => D("COST"); set => Set("COST", value); }
        public decimal Discount { get => D("DISCOUNT"); set => Set("DISCOUNT", value); }
        public decimal DiscountPrice => Price * (1 - Discount / 100m);
    }

    public class Product : MutableEntity
    {
        internal Product(ActFramework fw, Rec r) : base(fw, "Product", r) { }
        public string Name => (string)Get("NAME");
        public string ItemNumber => (string)Get("ITEMNUMBER");
    }

    public class OpportunityLookup
    {
        readonly Func<IEnumerable<Opportunity>> found;
        internal OpportunityLookup(Func<IEnumerable<Opportunity>> found) { this.found = found; }
        public OpportunityList GetOpportunities(SortCriteria[] sort) => new OpportunityList(Ent.Sorted(found(), sort));
    }

    public class OpportunityManager
    {
        readonly ActFramework fw;
        internal OpportunityManager(ActFramework fw) { this.fw = fw; }
        static OpportunityFieldDescriptor Mk(FieldRec f) => new OpportunityFieldDescriptor(f);

        public OpportunityFieldDescriptor GetOpportunityFieldDescriptor(string name, FieldNameType how) => Ent.Fd(fw, "Opportunity", name, how, Mk);
        public MutableEntityFieldDescriptor[] GetMutableEntityFieldDescriptors() => Ent.Fds(fw, "Opportunity", Mk);
        public OpportunityFieldDescriptor[] GetOpportunityFieldDescriptors(FieldDataType[] types) => Ent.Fds(fw, "Opportunity", Mk, types);
        public MutableEntityFieldDescriptor[] GetPrimaryFieldDescriptors() => Ent.Primary(fw, "Opportunity", Mk);
        public OpportunityList GetOpportunitiesByID(SortCriteria[] sort, Guid[] ids) => new OpportunityList(Ent.ById<Opportunity>(fw, "Opportunity", sort, ids));
        public OpportunityList GetOpportunityAsOpportunityList(Opportunity o) => new OpportunityList(new[] { o });
    }

    public class ProductManager
    {
        readonly ActFramework fw;
        internal ProductManager(ActFramework fw) { this.fw = fw; OpportunityProductManager = new OpportunityProductManager(fw); }
        Product By(string key, string v) => Ent.All<Product>(fw, "Product", null, r => Filter.Same(r.Fields.TryGetValue(key, out var x) ? x : null, v)).FirstOrDefault();
        public Product GetProductByName(string name) => By("NAME", name);
        public Product GetProductByItemNumber(string itemNumber) => By("ITEMNUMBER", itemNumber);
        public DBFieldDescriptor[] GetFieldDescriptors() => Ent.Fds(fw, "Product", f => new DBFieldDescriptor(f));
        public OpportunityProductManager OpportunityProductManager { get; }
    }

    public class OpportunityProductManager : CustomEntities.CustomSubEntityManager<OpportunityProduct>
    {
        internal OpportunityProductManager(ActFramework fw) : base(fw, new CustomEntities.CustomEntityDescriptor("OpportunityProduct", "Opportunity Product")) { }
        public DBFieldDescriptor[] GetFieldDescriptors() => GetCustomEntityFieldDescriptors();
        public CustomEntities.CustomEntityFieldDescriptor[] GetCustomEntityFieldDescriptors(FieldDataType[] types) => Ent.Fds(Fw, "OpportunityProduct", f => new CustomEntities.CustomEntityFieldDescriptor(f), types);
        public MutableEntityFieldDescriptor[] GetPrimaryFieldDescriptors() => Ent.Primary(Fw, "OpportunityProduct", f => new CustomEntities.CustomEntityFieldDescriptor(f));
    }

    public class Stage
    {
        internal Stage(string name, int number) { Name = name; Number = number; }
        public string Name { get; }
        public int Number { get; }
    }

    public class Process
    {
        internal Process(ProcessRec p) { Name = p.Name; Stages = p.Stages.Select((s, i) => new Stage(s, i + 1)).ToArray(); }
        public string Name { get; }
        public Stage[] Stages { get; }
    }

    public class StageManager
    {
        readonly ActFramework fw;
        internal StageManager(ActFramework fw) { this.fw = fw; }
        public Process[] ActiveProcesses => fw.D.Processes.Select(p => new Process(p)).ToArray();
    }
}

namespace Act.Framework.Lookups
{
    public enum LogicalOperator { None, And, Or, Nothing, NA, End }
    public enum ValueEnum { NoValue, NonEmpty }
    public enum OperatorEnum
    {
        Equal, EqualTo, Equal_To, equals, Contains, BeginsWith, NonEmpty, GreaterThan, greater_than, GreaterThanEqual, Greater_Than_or_Equal_To,
        GreaterOrEqualThan, LessThan, LessThanEqual, Less_Than_or_Equal_To, LesserOrEqualThan
    }

    public class CriteriaColumn { internal DBFieldDescriptor F; internal CriteriaColumn(DBFieldDescriptor f) { F = f; } }

    public class Criteria
    {
        internal CriteriaColumn Column; internal OperatorEnum Op; internal object Value;
        public Criteria(LogicalOperator logicalOperator, int openParens, int closeParens, CriteriaColumn column, OperatorEnum op, object value)
        { LogicalOperator = logicalOperator; Column = column; Op = op; Value = value; }
        public LogicalOperator LogicalOperator { get; set; }

        internal bool Test(MutableEntity e) => Test(Column.F.GetValue(e), Op, Value);

        internal static bool Test(object v, OperatorEnum op, object value)
        {
            switch (op)
            {
                case OperatorEnum.NonEmpty: return !Filter.Blank(v);
                case OperatorEnum.Contains: return Filter.Text(v).IndexOf(Filter.Text(value), StringComparison.OrdinalIgnoreCase) >= 0;
                case OperatorEnum.BeginsWith: return Filter.Text(v).StartsWith(Filter.Text(value), StringComparison.OrdinalIgnoreCase);
                case OperatorEnum.GreaterThan: case OperatorEnum.greater_than: return !Filter.Blank(v) && Filter.Order(v, value) > 0;
                case OperatorEnum.GreaterThanEqual: case OperatorEnum.Greater_Than_or_Equal_To: case OperatorEnum.GreaterOrEqualThan: return !Filter.Blank(v) && Filter.Order(v, value) >= 0;
                case OperatorEnum.LessThan: return !Filter.Blank(v) && Filter.Order(v, value) < 0;
                case OperatorEnum.LessThanEqual: case OperatorEnum.Less_Than_or_Equal_To: case OperatorEnum.LesserOrEqualThan: return !Filter.Blank(v) && Filter.Order(v, value) <= 0;
                default: return Filter.Same(v, value);
            }
        }

        /// <summary>Each row joins the next one with its LogicalOperator (Or, else And).</summary>
        internal static bool Match(Criteria[] rows, MutableEntity e)
        {
            bool r = rows[0].Test(e);
            for (int i = 1; i < rows.Length; i++)
                r = rows[i - 1].LogicalOperator == LogicalOperator.Or ? r || rows[i].Test(e) : r && rows[i].Test(e);
            return r;
        }
    }

    /// <summary>Lookups (ActFramework.Lookups): the records whose fields match criteria.</summary>
    public class LookupManager
    {
        readonly ActFramework fw;
        internal LookupManager(ActFramework fw) { this.fw = fw; }
        IEnumerable<T> Find<T>(string kind, Criteria[] rows) where T : MutableEntity => Ent.All<T>(fw, kind, null).Where(e => Criteria.Match(rows, e));
        Criteria[] One(object value, OperatorEnum op, DBFieldDescriptor fd) => new[] { new Criteria(LogicalOperator.None, 0, 0, new CriteriaColumn(fd), op, value) };

        public CriteriaColumn GetCriteriaColumn(MutableEntityFieldDescriptor field) => new CriteriaColumn(field);

        public ContactLookup LookupContactsReplace(Criteria[] criteria, bool includePrivate, bool includeUsers)
            => new ContactLookup(() => Find<Contact>("Contact", criteria).Where(c => includeUsers || !fw.D.Users.Any(u => u.ContactID == c.ID)));
        public CompanyLookup LookupCompaniesReplace(Criteria[] criteria) => new CompanyLookup(() => Find<Company>("Company", criteria));
        public CompanyLookup LookupCompaniesReplace(string value, OperatorEnum op, CompanyFieldDescriptor field) => LookupCompaniesReplace(One(value, op, field));
        public GroupLookup LookupGroupsReplace(Criteria[] criteria) => new GroupLookup(() => Find<Group>("Group", criteria));
        public GroupLookup LookupGroupsReplace(object value, OperatorEnum op, GroupFieldDescriptor field) => LookupGroupsReplace(One(value, op, field));
        public GroupLookup LookupGroupsReplace(ValueEnum value, OperatorEnum op, GroupFieldDescriptor field)
            => new GroupLookup(() => Ent.All<Group>(fw, "Group", null).Where(g => Filter.Blank(field.GetValue(g)) == (value == ValueEnum.NoValue)));
        public OpportunityLookup LookupOpportunitiesReplace(Criteria[] criteria) => new OpportunityLookup(() => Find<Opportunity>("Opportunity", criteria));
    }
}
