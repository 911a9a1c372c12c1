/*
 * Wraps the Act framework's history manager to create history records, query them for contacts,
 * companies, groups and opportunities, find library-document attachments and read history fields
 * as text. Creation funnels through NewHistory; the daily-limit and library-document methods call
 * it after counting existing records or turning single entities into one-item lists. The contact,
 * company, group and opportunity queries each build the same criteria: a newest-first sort on
 * start time, an OR clause of history types, a Regarding prefix and a start-time range. The
 * library-document lookups fetch histories of the type named "Library Document" and scan them in
 * that newest-first order for a matching attachment name. Every framework call goes through the
 * shared actfwk field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Act.Framework;
using Act.Framework.Activities;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Histories;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.Framework.SupplementalFiles;
using Act.Framework.Groups;

namespace IxviVex
{
    public class Histories
    {
        /// <summary>
        /// Backing store for the act property, which can only be assigned from inside this class.
        /// </summary>
        private ActLibrary et;
        /// <summary>
        /// Framework connection used by every creation and query method here; getHistory_ByID
        /// reaches its manager through act instead.
        /// </summary>
        private ActFramework actfwk;

        public ActLibrary act
        {
            get { return et; }
            private set { et = value; }
        }
        #region Regular

        /// <summary>
        /// Creates and saves one history record, optionally with a file attachment, linked to
        /// whichever of the four lists are non-null. The end time is the start plus
        /// _DurationMinutes, so a 10:00 start with 90 minutes ends at 11:30, and the default
        /// duration of 0 gives a zero-length record.
        /// </summary>
        public History NewHistory(HistoryType _HistoryType, DateTime? _StartTime = null, double _DurationMinutes = 0, string _Regarding = "", string _Details = "", bool _IsPrivate = false, string _AttachmentFilename = null, bool _AttachAsShortcut = false, ContactList _Contacts = null, CompanyList _Companies = null, GroupList _Groups = null, OpportunityList _Opportunities = null, Guid? _RecordManagerID = null)
        {
            // The file is checked before anything is created, so a missing attachment throws
            // FileNotFoundException and leaves no partial history behind.
            if (!string.IsNullOrEmpty(_AttachmentFilename) && !File.Exists(_AttachmentFilename))
                throw new FileNotFoundException(_AttachmentFilename);
            // A missing start time falls back to the local current time, which also becomes the
            // base for the end time below.
            if (_StartTime == null)
                _StartTime = DateTime.Now;
            Attachment att = null;
            if (!string.IsNullOrEmpty(_AttachmentFilename))
            {
                // FileInfo is used only for its Name, so "C:\docs\report.pdf" is shown as
                // "report.pdf" on the attachment.
                FileInfo fi = new FileInfo(_AttachmentFilename);


                // A shortcut attachment points at the file in place, while CreateAttachment brings
                // the file into the framework's supplemental files; NewLibraryDocument relies on
                // this when deciding whether the source file may be deleted.
                if (_AttachAsShortcut)
                    att = actfwk.SupplementalFileManager.CreateShortcutAttachment(AttachmentMate.History, _AttachmentFilename, fi.Name, false);
                else
                    att = actfwk.SupplementalFileManager.CreateAttachment(AttachmentMate.History, _AttachmentFilename, fi.Name, false);
            }
            // The record is owned by the current user, and its record manager is also the current
            // user unless _RecordManagerID is given.
            History his = actfwk.Histories.CreateHistory(_Contacts, _Groups, _Companies, _Opportunities, Guid.Empty, _HistoryType, _IsPrivate, _StartTime.Value, _StartTime.Value.AddMinutes(_DurationMinutes), _Regarding, _Details, att, actfwk.CurrentUser.ID, _RecordManagerID == null ? actfwk.CurrentUser.ID : _RecordManagerID.Value);
            // Update saves the new record; without it the returned History would not be stored.
            his.Update();

            return his;
        }

        /// <summary>
        /// Creates a history for one contact unless that contact already has _DailyLimit or more
        /// histories of the same type, whose Regarding starts with _Regarding, dated on the same
        /// calendar day as _StartTime. With a limit of 3 and three matches already that day it
        /// returns null and creates nothing; a limit of 0 or less returns null whenever a list
        /// comes back.
        /// </summary>
        public History NewHistory_DailyLimit(int _DailyLimit, HistoryType _HistoryType, DateTime _StartTime, double _DurationMinutes = 0, string _Regarding = "", string _Details = "", bool _IsPrivate = false, string _AttachmentFilename = null, bool _AttachAsShortcut = false, Contact _Contact = null, Guid? _RecordManagerID = null)
        {

            // The window runs from midnight of the start date to midnight of the next day, so a
            // 15:40 start counts every matching history that day regardless of time.
            HistoryList hl = GetContactHistories(_Contact, new List<HistoryType>() { _HistoryType }, _Regarding, _StartTime.Date, _StartTime.Date.AddDays(1));

            if (hl != null && hl.Count >= _DailyLimit)
                return null;
            else
                return NewHistory(_HistoryType, _StartTime, _DurationMinutes, _Regarding, _Details, _IsPrivate, _AttachmentFilename, _AttachAsShortcut, actfwk.Contacts.GetContactAsContactList(_Contact), null, null, null, _RecordManagerID);
        }


        /// <summary>
        /// Returns the histories the framework associates with the given activity.
        /// </summary>
        public HistoryList GetHistory(Activity _Activity)
        {
            return actfwk.Histories.GetHistories(_Activity);
        }


        /// <summary>
        /// Lists a contact's histories newest first by start time, narrowed by any of the optional
        /// filters. Each filter is added only when its argument is supplied, so with every argument
        /// left at its default only the sort applies.
        /// </summary>
        public HistoryList GetContactHistories(Contact _Contact, List<HistoryType> _Historytypes = null, string _Regarding = null, DateTime? _FromDate = null, DateTime? _ToDate = null)

        {
            // Descending start time puts the most recent history first; the GetLibraryDocument
            // lookups stop at their first match and so return the newest matching record.
            HistorySortCriteria[] sort = new HistorySortCriteria[] { new HistorySortCriteria(new HistoryFieldDescriptor(HistoryField.StartTime), System.ComponentModel.ListSortDirection.Descending) };
            List<IFilterCriteria> filtercrit = new List<IFilterCriteria>();
            List<IFilterCriteria> typecrit = new List<IFilterCriteria>();


            if (_Historytypes != null && _Historytypes.Count > 0)
            {
                foreach (var htype in _Historytypes)
                {
                    // Each type gets its own single-value IN criterion, so the list [A, B] becomes
                    // (type in {A}) OR (type in {B}) once wrapped in the clause below.
                    typecrit.Add(new InFilterCriteria(new HistoryFieldDescriptor(HistoryField.HistoryTypeID), new int[] { htype.HistoryTypeId }));
                }
            }

            // The OR clause is added only when at least one type was given, so a null or empty
            // list leaves types unfiltered.
            if (typecrit.Count > 0)
                filtercrit.Add(new FilterClause(typecrit.ToArray(), FilterClause.LogicalConnector.Or));



            // Only null skips this filter; any non-null string, including an empty one, adds a
            // StartsWith criterion on Regarding.
            if (_Regarding != null)
            {
                filtercrit.Add(new ComparisonFilterCriteria(new HistoryFieldDescriptor(HistoryField.Regarding), ComparisonFilterCriteria.Operation.StartsWith, _Regarding));
            }

            // The date range needs both bounds; a single bound on its own is ignored and no date
            // filtering happens.
            if (_FromDate != null && _ToDate != null)
                filtercrit.Add(new DateFilterCriteria(new HistoryFieldDescriptor(HistoryField.StartTime), _FromDate.Value, _ToDate.Value));




            return actfwk.Histories.GetHistories(sort, _Contact, filtercrit.ToArray(), false);
        }

        /// <summary>
        /// Same filtering and sorting as GetContactHistories, applied to a company with the
        /// caller's aggregation type passed to the framework.
        /// </summary>
        public HistoryList GetCompanyHistories(Company _Company, Act.Framework.ComponentModel.AggregationType _AggregationsType, List<HistoryType> _Historytypes = null, string _Regarding = null, DateTime? _FromDate = null, DateTime? _ToDate = null)

        {
            HistorySortCriteria[] sort = new HistorySortCriteria[] { new HistorySortCriteria(new HistoryFieldDescriptor(HistoryField.StartTime), System.ComponentModel.ListSortDirection.Descending) };


            List<IFilterCriteria> filtercrit = new List<IFilterCriteria>();
            if (_Historytypes != null && _Historytypes.Count > 0)
            {
                List<IFilterCriteria> typecrit = new List<IFilterCriteria>();

                foreach (var htype in _Historytypes)
                {
                    typecrit.Add(new InFilterCriteria(new HistoryFieldDescriptor(HistoryField.HistoryTypeID), new int[] { htype.HistoryTypeId }));
                }


                if (typecrit.Count > 0)
                    filtercrit.Add(new FilterClause(typecrit.ToArray(), FilterClause.LogicalConnector.Or));
            }



            if (_Regarding != null)
            {
                filtercrit.Add(new ComparisonFilterCriteria(new HistoryFieldDescriptor(HistoryField.Regarding), ComparisonFilterCriteria.Operation.StartsWith, _Regarding));
            }

            if (_FromDate != null && _ToDate != null)
                filtercrit.Add(new DateFilterCriteria(new HistoryFieldDescriptor(HistoryField.StartTime), _FromDate.Value, _ToDate.Value));

            return actfwk.Histories.GetHistories(sort, _Company, _AggregationsType, filtercrit.ToArray(), false);


        }

        /// <summary>
        /// Same filtering and sorting as GetContactHistories, applied to a group with the caller's
        /// aggregation type passed to the framework.
        /// </summary>
        public HistoryList GetGroupHistories(Group _Group, Act.Framework.ComponentModel.AggregationType _AggregationsType, List<HistoryType> _Historytypes = null, string _Regarding = null, DateTime? _FromDate = null, DateTime? _ToDate = null)

        {
            HistorySortCriteria[] sort = new HistorySortCriteria[] { new HistorySortCriteria(new HistoryFieldDescriptor(HistoryField.StartTime), System.ComponentModel.ListSortDirection.Descending) };

            List<IFilterCriteria> filtercrit = new List<IFilterCriteria>();
            if (_Historytypes != null && _Historytypes.Count > 0)
            {
                List<IFilterCriteria> typecrit = new List<IFilterCriteria>();
                foreach (var htype in _Historytypes)
                {
                    typecrit.Add(new InFilterCriteria(new HistoryFieldDescriptor(HistoryField.HistoryTypeID), new int[] { htype.HistoryTypeId }));


                }
                if (typecrit.Count > 0)
                    filtercrit.Add(new FilterClause(typecrit.ToArray(), FilterClause.LogicalConnector.Or));
            }
            if (_Regarding != null)
            {
                filtercrit.Add(new ComparisonFilterCriteria(new HistoryFieldDescriptor(HistoryField.Regarding), ComparisonFilterCriteria.Operation.StartsWith, _Regarding));
            }

            if (_FromDate != null && _ToDate != null)
                filtercrit.Add(new DateFilterCriteria(new HistoryFieldDescriptor(HistoryField.StartTime), _FromDate.Value, _ToDate.Value));

            return actfwk.Histories.GetHistories(sort, _Group, _AggregationsType, filtercrit.ToArray(), false);


        }

        /// <summary>
        /// Same filtering and sorting as GetContactHistories, applied to an opportunity.
        /// </summary>
        public HistoryList GetOpportunityHistories(Opportunity _Opportunity, Act.Framework.ComponentModel.AggregationType _AggregationsType, List<HistoryType> _Historytypes = null, string _Regarding = null, DateTime? _FromDate = null, DateTime? _ToDate = null)

        {
            HistorySortCriteria[] sort = new HistorySortCriteria[] { new HistorySortCriteria(new HistoryFieldDescriptor(HistoryField.StartTime), System.ComponentModel.ListSortDirection.Descending) };

            List<IFilterCriteria> filtercrit = new List<IFilterCriteria>();

            if (_Historytypes != null && _Historytypes.Count > 0)
            {
                List<IFilterCriteria> typecrit = new List<IFilterCriteria>();

                foreach (var htype in _Historytypes)
                {
                    typecrit.Add(new InFilterCriteria(new HistoryFieldDescriptor(HistoryField.HistoryTypeID), new int[] { htype.HistoryTypeId }));
                }


                if (typecrit.Count > 0)
                    filtercrit.Add(new FilterClause(typecrit.ToArray(), FilterClause.LogicalConnector.Or));


            }
            if (_Regarding != null)
            {
                filtercrit.Add(new ComparisonFilterCriteria(new HistoryFieldDescriptor(HistoryField.Regarding), ComparisonFilterCriteria.Operation.StartsWith, _Regarding));
            }

            if (_FromDate != null && _ToDate != null)
                filtercrit.Add(new DateFilterCriteria(new HistoryFieldDescriptor(HistoryField.StartTime), _FromDate.Value, _ToDate.Value));


            return actfwk.Histories.GetHistories(sort, _Opportunity, filtercrit.ToArray(), false);
        }
        /// <summary>
        /// Looks a history up by ID by invoking the manager's HistoryByID member through the
        /// project's Reflection helper; the as cast yields null when the result is not a History.
        /// </summary>
        public History getHistory_ByID(Guid _HistoryID)
        {
            return Reflection.invokeMethod(act.actfwk.Histories, "HistoryByID", new object[] { _HistoryID }) as History;
        }

        #endregion
        #region Library Documents

        /// <summary>
        /// Resolved by name on every read, so each access queries the framework again.
        /// </summary>
        public HistoryType libraryDocumentHistoryType
        {
            get { return GetHistoryType("Library Document"); }
        }

        /// <summary>
        /// True when any of the three opportunity checks below matches, so a record with type ID 59
        /// or 61 qualifies, as does type ID 3 with at least one linked opportunity.
        /// </summary>
        public bool isStandardOpportunityHistory(History history)
        {
            return (isOpportunityStatusChange(history) || isOpportunityStageChangeOrNewOpportunity(history) || isOpportunityFieldChange(history));
        }

        public bool isOpportunityFieldChange(History _History)
        {
            // Unlike the other checks, this one also needs a non-null, non-empty opportunity list,
            // so a type-3 history with no linked opportunity returns false.
            return _History.OpportunityList != null && _History.OpportunityList.Count > 0 && _History.HistoryTypeID == 3;
        }

        public bool isOpportunityStageChangeOrNewOpportunity(History _History)
        {
            return _History.HistoryTypeID == 61 || _History.HistoryTypeID == 59;
        }

        public bool isOpportunityStageChange(History _History)
        {
            return _History.HistoryTypeID == 61;
        }

        public bool isOpportunityStatusChange(History _History)
        {
            return _History.HistoryTypeID == 58 || _History.HistoryTypeID == 57 || _History.HistoryTypeID == 66 || _History.HistoryTypeID == 60;
        }

        public bool isOpportunityStatusChangeOrNewOpportunity(History _History)
        {
            // Covers exactly the IDs of isOpportunityStatusChange together with the single ID
            // tested by isNewOpportunity.
            return _History.HistoryTypeID == 58 || _History.HistoryTypeID == 57 || _History.HistoryTypeID == 59 || _History.HistoryTypeID == 60 || _History.HistoryTypeID == 66;
        }

        public bool isNewOpportunity(History _History)
        {
            return _History.HistoryTypeID == 59;
        }

        public bool isAccessChanged(History _History)
        {
            return _History.HistoryTypeID == 18;
        }

        /// <summary>
        /// Looks a history type up by name; the manager is cast to HistoryManager to reach this
        /// name-based overload.
        /// </summary>
        public HistoryType GetHistoryType(string _HistoryResult)
        {
            return ((HistoryManager)actfwk.Histories).GetHistoryType(_HistoryResult);
        }

        /// <summary>
        /// Returns the first history type for the activity type whose name matches _Result ignoring
        /// case, or null when none matches.
        /// </summary>
        public HistoryType GetHistoryType(ActivityType _ActivityType, string _Result)
        {
            HistoryType[] types = actfwk.Histories.GetHistoryTypes(_ActivityType, true, false);
            for (int i = 0, loopTo = types.Length - 1; i <= loopTo; i++)
            {
                var ht = types[i];
                if (ht.Name.ToLower() == _Result.ToLower()) return ht;
            }
            return null;
        }

        /// <summary>
        /// Converts the standard activity type to the framework's ActivityType and defers to the
        /// overload below.
        /// </summary>
        public HistoryType GetDefaultHistoryType(StandardActivityType _StandardType)
        {
            return GetDefaultHistoryType(actfwk.Activities.GetActivityType(_StandardType));
        }

        /// <summary>
        /// Returns the first history type flagged IsDefault for the activity type, or null for a
        /// null activity type or when none is flagged.
        /// </summary>
        public HistoryType GetDefaultHistoryType(ActivityType _ActivityType)
        {
            if (_ActivityType == null) return null;

            var _HistoryTypes = actfwk.Histories.GetHistoryTypes(_ActivityType, true);

            for (int c = 0, loopTo = _HistoryTypes.Length - 1; c <= loopTo; c++)
            {
                var h = _HistoryTypes[c];
                if (h.IsDefault) return h;
            }
            return null;
        }

        /// <summary>
        /// Returns the first history type whose clear type is FullyComplete, or null; the order of
        /// the framework's array decides which one wins if several match.
        /// </summary>
        public HistoryType GetCompletedHistoryType(ActivityType _ActivityType)
        {
            if (_ActivityType == null) return null;

            var _HistoryTypes = actfwk.Histories.GetHistoryTypes(_ActivityType, true);

            for (int c = 0, loopTo = _HistoryTypes.Length - 1; c <= loopTo; c++)
            {
                var h = _HistoryTypes[c];
                if (h.ClearType == Act.Framework.Histories.HistoryClearType.FullyComplete)
                    return h;
            }
            return null;
        }

        /// <summary>
        /// Same scan as GetCompletedHistoryType but looking for the Uncompleted clear type.
        /// </summary>
        public HistoryType GetNotCompletedHistoryType(ActivityType _ActivityType)
        {
            if (_ActivityType == null) return null;

            var _HistoryTypes = actfwk.Histories.GetHistoryTypes(_ActivityType, true);

            for (int c = 0, loopTo = _HistoryTypes.Length - 1; c <= loopTo; c++)
            {
                var h = _HistoryTypes[c];
                if (h.ClearType == Act.Framework.Histories.HistoryClearType.Uncompleted)
                    return h;
            }
            return null;
        }


        /// <summary>
        /// Finds the newest library document on the contact whose attachment file name matches
        /// _Filename, or null. Directories are ignored and the extension must match ignoring case;
        /// the base name is then compared by containment, suffix or whole-name equality depending
        /// on the flags.
        /// </summary>
        public History GetLibraryDocument(Contact _Contact, string _Filename, bool endsWith = false, bool contains = false)
        {
            History curReturn = default;
            HistoryList o = GetContactHistories(_Contact, new List<HistoryType>() { GetHistoryType("Library Document") });

            if (o != null && o.Count > 0)
            {
                string fileToFind = Path.GetFileNameWithoutExtension(_Filename);
                string ext = Path.GetExtension(_Filename);
                foreach (History h in o)
                {
                    // Histories with no attachment or a blank stored file name are skipped, which
                    // also keeps Path calls below away from empty names.
                    if (!h.HasAttachment || string.IsNullOrWhiteSpace(h.AttachmentFileName))
                        continue;

                    string actualFile = Path.GetFileNameWithoutExtension(h.AttachmentFileName);
                    string testFileExt = Path.GetExtension(h.AttachmentFileName);

                    // Extensions must agree before any name test, so "quote.docx" never matches a
                    // search for "quote.pdf".
                    if (!testFileExt.Equals(ext, StringComparison.OrdinalIgnoreCase))
                        continue;

                    // Containment ignores case, so searching "quote.pdf" matches
                    // "Final_QUOTE.PDF"; when it fails, the loop still falls through to the suffix
                    // or equality test.
                    if (contains && actualFile.ToUpper().Contains(fileToFind.ToUpper()))
                    {
                        curReturn = h;
                        break;
                    }

                    // The suffix test is case-sensitive, whereas whole-name equality ignores case:
                    // with endsWith set, "Old_Quote" matches "Quote" but "Old_quote" does not.
                    if (endsWith ? actualFile.EndsWith(fileToFind) : actualFile.Equals(fileToFind, StringComparison.OrdinalIgnoreCase))
                    {
                        curReturn = h;
                        break;
                    }
                }
            }

            return curReturn;
        }

        /// <summary>
        /// Group counterpart of the contact lookup, but it compares against each attachment's
        /// display name including its extension and always searches with AggregationType.Me.
        /// </summary>
        public History GetLibraryDocument(Group _Group, string _Filename, bool endsWith = false, bool contains = false)
        {
            History curReturn = default;
            HistoryList o = GetGroupHistories(_Group, Act.Framework.ComponentModel.AggregationType.Me, new List<HistoryType>() { GetHistoryType("Library Document") });

            if (o != null && o.Count > 0)
            {
                // Only the directory is removed here, so the suffix and equality tests below
                // compare full names with extension.
                string fileToFind = Path.GetFileName(_Filename);
                foreach (History h in o)
                {
                    if (!h.HasAttachment || string.IsNullOrWhiteSpace(h.AttachmentDisplayName))
                        continue;

                    if (contains)
                    {
                        // Containment lowercases both sides and needs the display name to end with
                        // the searched extension: "report.pdf" matches "Annual Report.PDF".
                        string nameToFind = Path.GetFileNameWithoutExtension(_Filename).ToLower();
                        string testFileExt = Path.GetExtension(_Filename).ToLower();
                        string testFile = h.AttachmentDisplayName.ToLower();

                        if (testFile.Contains(nameToFind) && testFile.EndsWith(testFileExt))
                        {
                            curReturn = h;
                            break;
                        }
                    }

                    // Both tests here are case-sensitive, so "Report.pdf" does not equal
                    // "report.pdf".
                    if (endsWith ? h.AttachmentDisplayName.EndsWith(fileToFind) : h.AttachmentDisplayName == fileToFind)
                    {
                        curReturn = h;
                        break;
                    }
                }
            }

            return curReturn;
        }

        /// <summary>
        /// Returns the newest library document whose stored attachment file name equals _Filename
        /// exactly and case-sensitively, with no path or extension handling.
        /// </summary>
        public History GetLibraryDocument(Opportunity _Opportunity, string _Filename, Act.Framework.ComponentModel.AggregationType _AggregationType = Act.Framework.ComponentModel.AggregationType.Me)
        {
            History curReturn = default;

            HistoryList o = GetOpportunityHistories(_Opportunity, _AggregationType, new List<HistoryType>() { GetHistoryType("Library Document") });

            if (o != null && o.Count > 0)
            {
                foreach (History h in o)
                {
                    if (h.HasAttachment && h.AttachmentFileName == _Filename)
                    {
                        curReturn = h;
                        break;
                    }
                }
            }

            return curReturn;
        }

        /// <summary>
        /// The four GetLibraryDocuments overloads return all "Library Document" histories for the
        /// entity, newest first, with no name matching.
        /// </summary>
        public HistoryList GetLibraryDocuments(Contact _Contact)
        {
            return GetContactHistories(_Contact, new List<HistoryType>() { GetHistoryType("Library Document") });
        }

        public HistoryList GetLibraryDocuments(Company _Group, Act.Framework.ComponentModel.AggregationType _AggregationType = Act.Framework.ComponentModel.AggregationType.Me)
        {
            return GetCompanyHistories(_Group, _AggregationType, new List<HistoryType>() { GetHistoryType("Library Document") });
        }

        public HistoryList GetLibraryDocuments(Group _Group, Act.Framework.ComponentModel.AggregationType _AggregationType = Act.Framework.ComponentModel.AggregationType.Me)
        {
            return GetGroupHistories(_Group, _AggregationType, new List<HistoryType>() { GetHistoryType("Library Document") });
        }

        public HistoryList GetLibraryDocuments(Opportunity _Opportunity, Act.Framework.ComponentModel.AggregationType _AggregationType = Act.Framework.ComponentModel.AggregationType.Me)
        {
            return GetOpportunityHistories(_Opportunity, _AggregationType, new List<HistoryType>() { GetHistoryType("Library Document") });
        }

        /// <summary>
        /// Creates a library document linked to every non-null entity given, each wrapped in a
        /// one-item list, with the current time, zero duration and empty details.
        /// </summary>
        public History NewLibraryDocument(Contact _Contact, Company _Company, Group _Group, Opportunity _Opportunity, string _AttachmentFilename, bool _AttachAsShortcut, bool _DeleteFileAfterwards = false, string regarding = "")
        {
            History actReturn = NewHistory(GetHistoryType("Library Document"), DateTime.Now, 0, regarding, string.Empty, false, _AttachmentFilename, _AttachAsShortcut, _Contact == null ? null : actfwk.Contacts.GetContactAsContactList(_Contact), _Company == null ? null : actfwk.Companies.GetCompanyAsCompanyList(_Company), _Group == null ? null : actfwk.Groups.GetGroupAsGroupList(_Group), _Opportunity == null ? null : actfwk.Opportunities.GetOpportunityAsOpportunityList(_Opportunity));

            // Deleting is only done for copied attachments, since a shortcut still points at the
            // original file; deletion runs after the history is saved, and any error is swallowed
            // so the created record is still returned.
            if (!_AttachAsShortcut && _DeleteFileAfterwards)
            {
                try
                {
                    File.Delete(_AttachmentFilename);
                }
                catch
                {
                }
            }

            return actReturn;
        }

        /// <summary>
        /// Creates a library document for a single entity, choosing the list slot by its runtime
        /// type; an entity that is none of the four types fills no slot. A null entity returns null
        /// without creating anything.
        /// </summary>
        public History NewLibraryDocument(MutableEntity entity, string attachmentFilename, bool attachAsShortcut = false, bool deleteFileAfterAttaching = false)
        {
            if (entity != null)
            {
                History actReturn = NewHistory(GetHistoryType("Library Document"), DateTime.Now, 0, string.Empty, string.Empty, false, attachmentFilename, attachAsShortcut, entity is Contact ? actfwk.Contacts.GetContactAsContactList(entity as Contact) : null, entity is Company ? actfwk.Companies.GetCompanyAsCompanyList(entity as Company) : null, entity is Group ? actfwk.Groups.GetGroupAsGroupList(entity as Group) : null, entity is Opportunity ? actfwk.Opportunities.GetOpportunityAsOpportunityList(entity as Opportunity) : null);

                if (!attachAsShortcut && deleteFileAfterAttaching)
                {

                    try
                    {
                        File.Delete(attachmentFilename);
                    }
                    catch
                    {
                    }

                }

                return actReturn;
            }

            return null;

        }

        /// <summary>
        /// List version: each as cast succeeds only for the matching list type, so exactly one slot
        /// is filled for a contact, company, group or opportunity list.
        /// </summary>
        public History NewLibraryDocument(MutableEntityList entities, string attachmentFilename, bool attachAsShortcut = false, bool deleteFileAfterAttaching = false)
        {
            if (entities != null)
            {
                History actReturn = NewHistory(GetHistoryType("Library Document"), DateTime.Now, 0, string.Empty, string.Empty, false, attachmentFilename, attachAsShortcut, entities as ContactList, entities as CompanyList, entities as GroupList, entities as OpportunityList);

                if (!attachAsShortcut && deleteFileAfterAttaching)
                {

                    try
                    {
                        File.Delete(attachmentFilename);
                    }
                    catch
                    {
                    }


                }
                return actReturn;
            }

            return null;

        }

        #endregion

        #region Fields

        /// <summary>
        /// Returns one history field as text, chosen by matching fieldName against the resource
        /// strings; the first matching case wins and unknown names give string.Empty.
        /// </summary>
        public string GetField_String(History history, string fieldName)
        {
            string curReturn;   // field content as string

            // A null field name is turned into an empty string so the guarded cases compare
            // against a non-null value.
            switch (fieldName ?? "")
            {
                case var @case when @case == Properties.Resources.RESOURCE_HISTORY_ATTACH:
                    curReturn = history.AttachmentDisplayName;
                    break;
                case var case2 when case2 == Properties.Resources.RESOURCE_HISTORY_DURATION:
                    curReturn = (string)history.Duration;
                    break;
                case var case1 when case1 == Properties.Resources.RESOURCE_HISTORY_DETAILS:
                    curReturn = (string)history.Details;
                    break;
                case var case3 when case3 == Properties.Resources.RESOURCE_HISTORY_ENDDATE:
                    {
                        var dt_EndTime = history.EndTime;
                        // Date and time parts use the current culture's short formats, so the same
                        // record can read differently on differently configured machines.
                        curReturn = dt_EndTime.ToShortDateString();
                        break;
                    }
                case var case4 when case4 == Properties.Resources.RESOURCE_HISTORY_ENDTIME:
                    {
                        var dt_EndTime = history.EndTime;
                        curReturn = dt_EndTime.ToShortTimeString();
                        break;
                    }
                case var case5 when case5 == Properties.Resources.RESOURCE_HISTORY_EDITDATE:
                    {
                        var dt_EditDate = history.EditDate;
                        curReturn = dt_EditDate.ToShortDateString();
                        break;
                    }
                case var case6 when case6 == Properties.Resources.RESOURCE_HISTORY_REGARDING:
                    curReturn = (string)history.Regarding;
                    break;
                case var case7 when case7 == Properties.Resources.RESOURCE_HISTORY_STARTDATE:
                    {
                        var dt_StartTime = history.StartTime;
                        curReturn = dt_StartTime.ToShortDateString();
                        break;
                    }
                case var case8 when case8 == Properties.Resources.RESOURCE_HISTORY_STARTTIME:
                    {
                        var dt_StartTime = history.StartTime;
                        curReturn = dt_StartTime.ToShortTimeString();
                        break;
                    }
                case var case9 when case9 == Properties.Resources.RESOURCE_HISTORY_USERNAME:
                    curReturn = (string)history.ManageUserName;
                    break;
                case var case10 when case10 == Properties.Resources.RESOURCE_HISTORY_ACTIVITY:
                    // Both this case and the type-name case cast HistoryType to reach its
                    // activity-type name or its own name.
                    curReturn = ((HistoryType)history.HistoryType).ActivityTypeName;
                    break;
                case var case11 when case11 == Properties.Resources.RESOURCE_HISTORY_CREATEDATE:
                    {
                        var dt_CreateDate = history.CreateDate;
                        curReturn = dt_CreateDate.ToShortDateString();
                        break;
                    }
                case var case12 when case12 == Properties.Resources.RESOURCE_HISTORY_TYPE:
                    curReturn = ((HistoryType)history.HistoryType).Name;
                    break;
                default:
                    {
                        curReturn = string.Empty;
                        break;
                    }
            }

            return curReturn;
        }

        #endregion
    }
}
