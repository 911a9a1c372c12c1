// Stand-in for the Act! .NET SDK (Act.Framework.dll): entities, entity lists and field descriptors
// (Act.Framework.MutableEntities, .ComponentModel, .Database). Field values live in the record's "Fields" map,
// keyed by the field's Name; a descriptor converts them to the field's type.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Act.Framework.ComponentModel;
using Act.Framework.Database;

namespace Act.Framework.MutableEntities
{
    public enum FieldNameType { Database, Alias, ColumnName, DisplayName, Metadata, Name }
    public enum AccessorType { User, Team }
    public enum AccessType { Public, AllUsers, Private, Limited }

    /// <summary>A record of the database (contact, company, group, opportunity, product, custom table row).</summary>
    public class MutableEntity
    {
        internal ActFramework Fw; internal Rec R; internal string Kind;
        internal MutableEntity(ActFramework fw, string kind, Rec r) { Fw = fw; Kind = kind; R = r; }

        public Guid ID => R.ID;
        public Guid RecordManagerID => R.Fields.TryGetValue("RecordManagerID", out var v) && v != null ? new Guid(v.ToString()) : Guid.Empty;
        public DateTime CreateDate => Get("CreateDate") is object d ? Convert.ToDateTime(d) : DateTime.MinValue;
        public void SetRecordManager(Users.User user) => R.Fields["RecordManagerID"] = user.ID;

        internal object Get(string key) => R.Fields.TryGetValue(key, out var v) ? (v is Newtonsoft.Json.Linq.JToken j ? j.ToObject<object>() : v) : null;
        internal void Set(string key, object v) => R.Fields[key] = v;

        /// <summary>Writes the record to the database file (adds it when new).</summary>
        public void Update()
        {
            if (!R.Fields.ContainsKey("CreateDate")) R.Fields["CreateDate"] = DateTime.Now;
            R.Fields["EditDate"] = DateTime.Now;
            Fw.D.Put(Fw.D.Entities(Kind), R);
        }

        /// <summary>A new SDK object over a copy of the record (custom table rows also take the table's name).</summary>
        internal static T Make<T>(ActFramework fw, Rec r, string kind = null) where T : MutableEntity
        {
            const System.Reflection.BindingFlags nonPublic = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            var row = typeof(T).GetConstructor(nonPublic, null, new[] { typeof(ActFramework), typeof(string), typeof(Rec) }, null);
            return (T)(row != null ? row.Invoke(new object[] { fw, kind, r.Copy<Rec>() }) : Activator.CreateInstance(typeof(T), nonPublic, null, new object[] { fw, r.Copy<Rec>() }, null));
        }

        internal List<Guid> Links(string kind) => R.L(kind);
    }

    public class MutableEntityList : IEnumerable
    {
        internal List<MutableEntity> Items;
        internal MutableEntityList(IEnumerable<MutableEntity> items) { Items = items.ToList(); }
        public int Count => Items.Count;
        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    /// <summary>A typed list of entities (ContactList, CompanyList, ...).</summary>
    public class EntityList<T> : MutableEntityList, IEnumerable<T> where T : MutableEntity
    {
        internal EntityList(IEnumerable<T> items) : base(items) { }
        public T this[int index] => (T)Items[index];
        public new IEnumerator<T> GetEnumerator() => Items.Cast<T>().GetEnumerator();
    }

    public class MutableEntityFieldDescriptor : DBFieldDescriptor
    {
        internal MutableEntityFieldDescriptor(FieldRec f) : base(f) { }
    }

    public class Accessor
    {
        public static readonly Accessor Empty = new Accessor(Guid.Empty, "", AccessorType.User);
        internal Guid Id;
        internal Accessor(Guid id, string name, AccessorType type) { Id = id; Name = name; AccessorType = type; }
        public string Name { get; }
        public AccessorType AccessorType { get; }
    }

    public class AllowEmptyFieldAttribute : Attribute { public AllowEmptyFieldAttribute(bool allow) { AllowEmpty = allow; } public bool AllowEmpty { get; } }
    public class DefaultFieldValueAttribute : Attribute { public DefaultFieldValueAttribute(object value) { DefaultValue = value; } public object DefaultValue { get; } }
    public class StringSizeAttribute : Attribute { public StringSizeAttribute(int size) { Size = size; } public int Size { get; } }
}

namespace Act.Framework.ComponentModel
{
    public enum AggregationType { Me, PrimaryOnly, PrimaryAndSecondary }

    /// <summary>A field of a table: reads and writes the value in an entity's record.</summary>
    public class DBFieldDescriptor : PropertyDescriptor, IFieldReader
    {
        internal FieldRec F;
        internal DBFieldDescriptor(FieldRec f) : base(f.Name, Attrs(f)) { F = f; }

        static Attribute[] Attrs(FieldRec f)
        {
            var a = new List<Attribute> { new MutableEntities.AllowEmptyFieldAttribute(f.AllowEmpty) };
            if (f.Default != null) a.Add(new MutableEntities.DefaultFieldValueAttribute(f.Default));
            if (Db.ClrType((FieldDataType)Enum.Parse(typeof(FieldDataType), f.Type, true)) == typeof(string)) a.Add(new MutableEntities.StringSizeAttribute(f.Length > 0 ? f.Length : int.MaxValue));
            return a.ToArray();
        }

        public override string DisplayName => F.DisplayName ?? F.Name;
        public string TableName => "TBL_" + F.RecordType.ToUpperInvariant();
        public string ColumnName => F.Name;
        public FieldDataType ACTFieldType => (FieldDataType)Enum.Parse(typeof(FieldDataType), F.Type, true);
        public override bool IsReadOnly => F.ReadOnly;
        public override Type ComponentType => typeof(MutableEntities.MutableEntity);
        public override Type PropertyType => Db.ClrType(ACTFieldType);
        public override bool CanResetValue(object component) => false;
        public override void ResetValue(object component) { }
        public override bool ShouldSerializeValue(object component) => false;

        public override object GetValue(object component)
            => ((MutableEntities.MutableEntity)component).R.Fields.TryGetValue(F.Name, out var v) ? Db.Convert(v, ACTFieldType) : null;

        public override void SetValue(object component, object value)
        {
            if (IsReadOnly) throw new InvalidOperationException("Field " + DisplayName + " is read-only");
            if (value is string s && F.Length > 0 && s.Length > F.Length) throw new ArgumentException("Value is longer than field " + DisplayName + " allows");
            ((MutableEntities.MutableEntity)component).R.Fields[F.Name] = value == null ? null : Db.Convert(value, ACTFieldType);
        }

        object IFieldReader.Read(object record) => GetValue(record);

        internal bool Named(string name, MutableEntities.FieldNameType how)
        {
            switch (how)
            {
                case MutableEntities.FieldNameType.Alias: // "Table.Name" unless the file gives one; the table part may be left out
                    string alias = F.Alias ?? F.RecordType + "." + F.Name;
                    return string.Equals(name, alias, StringComparison.OrdinalIgnoreCase) || string.Equals(F.RecordType + "." + name, alias, StringComparison.OrdinalIgnoreCase);
                case MutableEntities.FieldNameType.DisplayName: return string.Equals(name, DisplayName, StringComparison.OrdinalIgnoreCase);
                default: return string.Equals(name, F.Name, StringComparison.OrdinalIgnoreCase) || string.Equals(name, TableName + "." + F.Name, StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}

namespace Act.Framework.Database
{
    // Text types sit between CharacterVariable and CharacterMemo (callers compare with < and >=).
    public enum FieldDataType
    {
        Boolean, Bool, YesNo, Yes_No, Date, DateTime, AnnualEvent, Time, TimeOnly, Integer, Currency, Money, Decimal, Number, Picture,
        CharacterVariable, Character, AnsiString, String, Text, Masked, InitialCaps, Lowercase, Uppercase, Email, URL, HyperLink, Phone, PhoneNumber,
        CharacterMemo, Memo, ImportantNote
    }

    public enum FieldProperty { Length, DefaultValue, Mask, PickList, DecimalPrecision, Precision }

    public class LengthAttribute { public LengthAttribute(int length) { Length = length; } internal int Length; }
    public class DefaultValueAttribute { public DefaultValueAttribute(object value) { Value = value; } internal object Value; }
    public class MaskAttribute { public MaskAttribute(string mask) { Mask = mask; } internal string Mask; }
    public class DecimalPrecisionAttribute { public DecimalPrecisionAttribute(int left, int right) { Right = right; } internal int Right; }
    public enum FieldSecurityAccessEnum { None, ReadOnly, Full }

    public class FieldSecurityAccessListItem
    {
        internal string Team; internal char Access;
        internal FieldSecurityAccessListItem(FieldDescriptor field, string teamId, string teamName, char access, int order) { Team = teamName; Access = access; }
    }

    /// <summary>A field definition, to add a field to a table (Fields.Save).</summary>
    public class FieldDescriptor
    {
        internal FieldRec F;
        internal FieldDescriptor(FieldRec f) { F = f; }
        public FieldDescriptor(string name, string alias, RecordType table, FieldDataType type) : this(new FieldRec { RecordType = table.ToString(), Name = name, Alias = alias, DisplayName = name, Type = type.ToString() }) { }
        public FieldDescriptor(string name, string alias, CustomEntities.CustomEntityDescriptor table, FieldDataType type) : this(new FieldRec { RecordType = table.Name, Name = name, Alias = alias, DisplayName = name, Type = type.ToString() }) { }
        public string Name => F.Name;
        public string ColumnName => F.Name;
        public string VirtualTypeID => F.AddressTemplate;
        public bool AllowEmpty { get => F.AllowEmpty; set => F.AllowEmpty = value; }
        public bool IsPrimary { get => F.Primary; set => F.Primary = value; }
        public bool IsTracked { get; set; }
        public FieldAttributes Attributes => new FieldAttributes(F);
        public bool CanBindTo(PickLists.PickListType type) => Db.ClrType((FieldDataType)Enum.Parse(typeof(FieldDataType), F.Type)) == typeof(string);
        public bool CanConvertTo(FieldDataType type) => Db.ClrType(type) == typeof(string) || Db.ClrType(type) == Db.ClrType((FieldDataType)Enum.Parse(typeof(FieldDataType), F.Type));
    }

    public class FieldAttributes
    {
        readonly FieldRec f;
        internal FieldAttributes(FieldRec f) { this.f = f; }
        public object this[FieldProperty p]
        {
            get
            {
                switch (p)
                {
                    case FieldProperty.Length: return new LengthAttribute(f.Length);
                    case FieldProperty.DefaultValue: return new DefaultValueAttribute(f.Default);
                    case FieldProperty.Mask: return new MaskAttribute(f.Mask);
                    default: return null;
                }
            }
            set
            {
                switch (value)
                {
                    case LengthAttribute l: f.Length = l.Length; break;
                    case DefaultValueAttribute d: f.Default = d.Value?.ToString(); break;
                    case MaskAttribute m: f.Mask = m.Mask; break;
                    case PickListAttribute a: f.PickList = a.Name; f.LimitToList = a.LimitToList; f.MultiSelect = a.MultiSelect; break;
                }
            }
        }
    }

    /// <summary>The database's field definitions (ActFramework.Fields).</summary>
    public class FieldManager
    {
        readonly ActFramework fw;
        internal FieldManager(ActFramework fw) { this.fw = fw; }
        public FieldDescriptor[] GetFields(RecordType table) => fw.D.Fields.Where(f => f.RecordType == table.ToString()).Select(f => new FieldDescriptor(f)).ToArray();
        public FieldDescriptor[] GetFields(CustomEntities.CustomEntityDescriptor table) => fw.D.Fields.Where(f => f.RecordType == table.Name).Select(f => new FieldDescriptor(f)).ToArray();

        public void Save(FieldDescriptor field)
        {
            if (fw.D.Fields.Any(f => f != field.F && f.RecordType == field.F.RecordType && string.Equals(f.Name, field.F.Name, StringComparison.OrdinalIgnoreCase)))
                throw new ArgumentException("Field " + field.Name + " already exists");
            if (!fw.D.Fields.Contains(field.F)) fw.D.Fields.Add(field.F);
            fw.D.Save();
        }

        public void Delete(FieldDescriptor field)
        {
            fw.D.Fields.RemoveAll(f => f.RecordType == field.F.RecordType && f.Name == field.F.Name);
            fw.D.Save();
        }

        public void SecuritySetDefaultAccess(FieldDescriptor field, FieldSecurityAccessEnum access) { field.F.Access = access.ToString(); fw.D.Save(); }
        public void SecuritySetTeams(FieldDescriptor field, FieldSecurityAccessListItem[] teams) { field.F.TeamAccess = teams.ToDictionary(t => t.Team, t => t.Access); fw.D.Save(); }
    }

    public class AddressTemplate { public string ID { get; } }

    /// <summary>Locking of the database (ActFramework.Database).</summary>
    public class DatabaseManager
    {
        readonly ActFramework fw;
        internal DatabaseManager(ActFramework fw) { this.fw = fw; }
        public bool CanILockImmediately() => fw.D.Sessions.All(s => s.UserId == fw.Me.ID);
    }
}
