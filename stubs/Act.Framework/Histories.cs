// Stand-in for the Act! .NET SDK (Act.Framework.dll): histories and their attachments
// (Act.Framework.Histories, Act.Framework.SupplementalFiles). A history's attachment is a real file:
// its FileName is the file's path (relative paths are read from the database file's folder).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.Opportunities;
using Act.Framework.SupplementalFiles;

namespace Act.Framework.Histories
{
    public enum HistoryField { StartTime, StartDate, HistoryTypeID, HistoryTypeId, Regarding, Details, AttachmentFileName, EndTime, CreateDate, EditDate }
    public enum HistoryClearType { NoActivity = 0, UserPlaced = 1, Unavailable = 2, Completed, NotCompleted }

    public class HistoryType
    {
        internal TypeRec T;
        internal HistoryType(TypeRec t) { T = t; }
        public int HistoryTypeId => T.ID;
        public string Name => T.Name;
        public bool IsDefault => T.IsDefault;
        public HistoryClearType ClearType => (HistoryClearType)T.ClearType;
        public string ActivityTypeName => T.ActivityType;
    }

    public class History
    {
        internal ActFramework Fw; internal HistoryRec R;
        internal History(ActFramework fw, HistoryRec r) { Fw = fw; R = r; }

        public Guid ID => R.ID;
        public int HistoryTypeID => R.HistoryTypeID;
        public HistoryType HistoryType => Fw.Histories.Type(R.HistoryTypeID);
        public string Regarding { get => R.Regarding; set => R.Regarding = value; }
        public string Details { get => R.Details; set => R.Details = value; }
        public DateTime StartTime { get => R.StartTime; set => R.StartTime = value; }
        public DateTime EndTime { get => R.EndTime; set => R.EndTime = value; }
        public DateTime CreateDate => R.CreateDate;
        public DateTime EditDate => R.EditDate;
        public string Duration => (R.EndTime - R.StartTime).ToString(@"h\:mm");
        public string ManageUserName => Fw.D.Users.FirstOrDefault(u => u.ID == R.ManageUserID)?.DisplayName;
        public Guid ActivityClearedId => R.ActivityClearedId;
        public OpportunityList OpportunityList => new OpportunityList(Ent.ById<Opportunity>(Fw, "Opportunity", null, R.L("Opportunity")));

        public Attachment Attachment => R.Attachment == null ? null : new Attachment(Fw, R.Attachment, R.ID);
        public bool HasAttachment => R.Attachment != null;
        public string AttachmentFileName => Attachment?.FileName;
        public string AttachmentDisplayName => R.Attachment?.DisplayName;
        public string AttachmentFileExtension => Attachment?.FileExtension;

        /// <summary>Writes the history to the database file (adds it when new).</summary>
        public void Update() { R.EditDate = DateTime.Now; Fw.D.Put(Fw.D.Histories, R); }
    }

    public class HistoryList : Act.Shared.Collections.RecordList<History> { internal HistoryList(IEnumerable<History> items) : base(items) { } }

    public class HistoryFieldDescriptor : IFieldReader
    {
        internal HistoryField F;
        public HistoryFieldDescriptor(HistoryField field) { F = field; }

        object IFieldReader.Read(object record)
        {
            var h = (History)record;
            switch (F)
            {
                case HistoryField.StartTime: case HistoryField.StartDate: return h.StartTime;
                case HistoryField.EndTime: return h.EndTime;
                case HistoryField.CreateDate: return h.CreateDate;
                case HistoryField.EditDate: return h.EditDate;
                case HistoryField.HistoryTypeID: case HistoryField.HistoryTypeId: return h.HistoryTypeID;
                case HistoryField.Regarding: return h.Regarding;
                case HistoryField.Details: return h.Details;
                default: return h.AttachmentFileName;
            }
        }
    }

    public class HistorySortCriteria
    {
        internal HistoryFieldDescriptor F; internal bool Desc;
        public HistorySortCriteria(HistoryFieldDescriptor field, ListSortDirection direction) { F = field; Desc = direction == ListSortDirection.Descending; }
    }

    /// <summary>The histories of the database (ActFramework.Histories).</summary>
    public class HistoryManager
    {
        readonly ActFramework fw;
        internal HistoryManager(ActFramework fw) { this.fw = fw; }
        internal HistoryType Type(int id) => fw.D.HistoryTypes.Where(t => t.ID == id).Select(t => new HistoryType(t)).FirstOrDefault();

        public HistoryType GetHistoryType(string name) => fw.D.HistoryTypes.Where(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)).Select(t => new HistoryType(t)).FirstOrDefault();

        public HistoryType[] GetHistoryTypes(Activities.ActivityType activityType, bool includeSystem, bool includeHidden) => GetHistoryTypes(activityType, includeSystem);

        public HistoryType[] GetHistoryTypes(Activities.ActivityType activityType, bool includeSystem)
            => fw.D.HistoryTypes.Where(t => string.Equals(t.ActivityType, activityType?.Name, StringComparison.OrdinalIgnoreCase)).Select(t => new HistoryType(t)).ToArray();

        public PickLists.PickList GetPicklistForHistoryType(HistoryType type) => fw.PickLists.GetPickList(type.Name);

        public History CreateHistory(ContactList contacts, GroupList groups, CompanyList companies, OpportunityList opportunities, Guid activityId,
            HistoryType type, bool isPrivate, DateTime start, DateTime end, string regarding, string details, Attachment attachment, Guid createUserId, Guid managerId)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            var r = new HistoryRec
            {
                HistoryTypeID = type.HistoryTypeId, IsPrivate = isPrivate, StartTime = start, EndTime = end, Regarding = regarding, Details = details,
                ActivityClearedId = activityId, CreateUserID = createUserId, ManageUserID = managerId, Attachment = attachment?.A,
            };
            void Link(string kind, System.Collections.IEnumerable list) { if (list != null) foreach (MutableEntities.MutableEntity e in list) r.L(kind).Add(e.ID); }
            Link("Contact", contacts); Link("Group", groups); Link("Company", companies); Link("Opportunity", opportunities);
            return new History(fw, r);
        }

        public History CreateHistory(Contact contact, Guid activityId, HistoryType type, bool isPrivate, DateTime start, DateTime end, string regarding, string details)
            => CreateHistory(fw.Contacts.GetContactAsContactList(contact), null, null, null, activityId, type, isPrivate, start, end, regarding, details, null, fw.Me.ID, fw.Me.ID);

        HistoryList Find(HistorySortCriteria[] sort, IFilterCriteria[] filters, Func<HistoryRec, bool> of)
            => new HistoryList(Filter.Sort(fw.D.Histories.Where(of).Select(r => new History(fw, r.Copy<HistoryRec>()))
                .Where(h => (filters ?? new IFilterCriteria[0]).All(c => Filter.Match(c, h))), sort?.Select(s => ((IFieldReader)s.F, s.Desc))));

        bool Of(HistoryRec r, string kind, Guid id) => r.L(kind).Contains(id);

        IEnumerable<Guid> ContactsOf(string kind, Guid id)
            => kind == "Company" ? fw.D.Contacts.Where(c => c.L("Company").Contains(id)).Select(c => c.ID) : fw.D.Groups.Where(g => g.ID == id).SelectMany(g => g.L("Contact"));

        public HistoryList GetHistories(Activities.Activity activity) => Find(null, null, r => r.ActivityClearedId == activity.ID);
        public HistoryList GetHistories(HistorySortCriteria[] sort, IFilterCriteria[] filters) => Find(sort, filters, r => true);
        public HistoryList GetHistories(HistorySortCriteria[] sort, Contact contact, IFilterCriteria[] filters) => Find(sort, filters, r => Of(r, "Contact", contact.ID));
        public HistoryList GetHistories(HistorySortCriteria[] sort, Contact contact, IFilterCriteria[] filters, bool includePrivate) => GetHistories(sort, contact, filters);
        public HistoryList GetHistories(HistorySortCriteria[] sort, Opportunity opportunity, IFilterCriteria[] filters, bool includePrivate) => Find(sort, filters, r => Of(r, "Opportunity", opportunity.ID));

        /// <summary>A company's or group's histories; with PrimaryAndSecondary also those of its contacts.</summary>
        public HistoryList GetHistories(HistorySortCriteria[] sort, Company company, ComponentModel.AggregationType how, IFilterCriteria[] filters, bool includePrivate) => Aggregate(sort, "Company", company.ID, how, filters);
        public HistoryList GetHistories(HistorySortCriteria[] sort, Group group, ComponentModel.AggregationType how, IFilterCriteria[] filters, bool includePrivate) => Aggregate(sort, "Group", group.ID, how, filters);

        HistoryList Aggregate(HistorySortCriteria[] sort, string kind, Guid id, ComponentModel.AggregationType how, IFilterCriteria[] filters)
        {
            var contacts = how == ComponentModel.AggregationType.PrimaryAndSecondary ? ContactsOf(kind, id).ToList() : new List<Guid>();
            return Find(sort, filters, r => Of(r, kind, id) || r.L("Contact").Any(contacts.Contains));
        }

        // Reached by name (Reflection), as the real SDK's hidden member.
        internal History GetHistoryByID(Guid id) => fw.D.Histories.Where(r => r.ID == id).Select(r => new History(fw, r.Copy<HistoryRec>())).FirstOrDefault();
    }
}

namespace Act.Framework.SupplementalFiles
{
    public enum AttachmentMate { History, Activity, Note }

    public class Workgroup
    {
        internal Workgroup(string path) { Path = path; }
        public string Path { get; }
    }

    /// <summary>A file attached to a history or activity.</summary>
    public class Attachment
    {
        internal ActFramework Fw; internal AttachmentRec A; internal Guid Owner;
        internal Attachment(ActFramework fw, AttachmentRec a, Guid owner) { Fw = fw; A = a; Owner = owner; }
        public string FileName => A.FileName == null || Path.IsPathRooted(A.FileName) ? A.FileName : Path.Combine(Fw.D.Folder, A.FileName);
        public string DisplayName => A.DisplayName ?? Path.GetFileName(A.FileName);
        public string FileExtension => Path.GetExtension(A.FileName);
    }

    /// <summary>The database's files (ActFramework.SupplementalFileManager): its folder and the attachments.</summary>
    public class SupplementalFileManager
    {
        readonly ActFramework fw;
        internal SupplementalFileManager(ActFramework fw) { this.fw = fw; }

        public Workgroup Workgroup => new Workgroup(fw.D.Folder);

        /// <summary>Copies the file into the database's Attachments folder.</summary>
        public Attachment CreateAttachment(AttachmentMate mate, string path, string displayName)
        {
            string folder = Path.Combine(fw.D.Folder, "Attachments"), target = Path.Combine(folder, Path.GetFileName(path));
            Directory.CreateDirectory(folder);
            for (int i = 1; File.Exists(target); i++) target = Path.Combine(folder, Path.GetFileNameWithoutExtension(path) + "_" + i + Path.GetExtension(path));
            File.Copy(path, target);
            return new Attachment(fw, new AttachmentRec { FileName = Path.Combine("Attachments", Path.GetFileName(target)), DisplayName = displayName }, Guid.Empty);
        }

        /// <summary>Refers to the file where it is, without a copy.</summary>
        public Attachment CreateShortcutAttachment(AttachmentMate mate, string path, string displayName)
            => new Attachment(fw, new AttachmentRec { FileName = Path.GetFullPath(path), DisplayName = displayName, Shortcut = true }, Guid.Empty);

        /// <summary>Removes the attachment from its history or activity (saved at once) and deletes its file,
        /// unless the attachment only refers to it.</summary>
        public void DeleteAttachment(Attachment attachment)
        {
            if (attachment == null) throw new ArgumentNullException(nameof(attachment));
            foreach (var h in fw.D.Histories.Where(r => r.ID == attachment.Owner)) h.Attachment = null;
            foreach (var a in fw.D.Activities.Where(r => r.ID == attachment.Owner)) a.Attachment = null;
            fw.D.Save();
            if (!attachment.A.Shortcut && File.Exists(attachment.FileName)) File.Delete(attachment.FileName);
        }
    }
}
