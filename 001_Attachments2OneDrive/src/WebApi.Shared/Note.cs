/*
 * Holds one note record in the same shape as Activity: private fields behind public get/set
 * properties with no logic, nullable value types, and unallocated companies, contacts, groups and
 * opportunities lists plus one attachment.
 */
using System;
using System.Collections.Generic;

namespace IxviVex.WebApi
{
    public class Note
    {
        private string _ID;
        private string _ManageUserID;
        private string _RecordManager;
        private string _ManagerID;
        private string _CreateUserID;
        private bool? _IsPrivate;
        private string _NotesText;
        private int? _NoteTypeID;
        private DateTime? _DisplayDate;
        private DateTime? _Created;
        private DateTime? _Edited;
        /// <summary>
        /// As in Activity, these lists stay null until assigned, so check for null before use.
        /// </summary>
        private List<LinkedRecord> _Companies;
        private List<LinkedRecord> _Contacts;
        private List<LinkedRecord> _Groups;
        private List<LinkedRecord> _Opportunities;
        private Attachment _Attachment;

        public string id { get => _ID; set => _ID = value; }
        public string manageUserID { get => _ManageUserID; set => _ManageUserID = value; }
        public string recordManager { get => _RecordManager; set => _RecordManager = value; }
        /// <summary>
        /// Exposed as recordManagerID but stored in _ManagerID, beside a separate recordManager
        /// string.
        /// </summary>
        public string recordManagerID { get => _ManagerID; set => _ManagerID = value; }
        public string createUserID { get => _CreateUserID; set => _CreateUserID = value; }
        /// <summary>
        /// A null isPrivate means unset, which is distinct from false.
        /// </summary>
        public bool? isPrivate { get => _IsPrivate; set => _IsPrivate = value; }
        /// <summary>
        /// The property noteText is backed by _NotesText; the two names differ by one letter.
        /// </summary>
        public string noteText { get => _NotesText; set => _NotesText = value; }
        public int? noteTypeID { get => _NoteTypeID; set => _NoteTypeID = value; }
        public DateTime? displayDate { get => _DisplayDate; set => _DisplayDate = value; }
        public DateTime? created { get => _Created; set => _Created = value; }
        public DateTime? edited { get => _Edited; set => _Edited = value; }
        public List<LinkedRecord> companies { get => _Companies; set => _Companies = value; }
        public List<LinkedRecord> contacts { get => _Contacts; set => _Contacts = value; }
        public List<LinkedRecord> groups { get => _Groups; set => _Groups = value; }
        public List<LinkedRecord> opportunities { get => _Opportunities; set => _Opportunities = value; }
        public Attachment attachment { get => _Attachment; set => _Attachment = value; }

        /// <summary>
        /// Leaves every member null.
        /// </summary>
        public Note()
        {
        }
    }
}
