using System;
using System.Collections.Generic;
using System.IO;

namespace IxviVex
{
    public class Histories
    {
        private ActLibrary actLibrary;
        private Act.Framework.ActFramework actfwk;
        public ActLibrary act { get => actLibrary; private set => actLibrary = value; }

        public Histories(ActLibrary _ActLibrary)
        {
            act = _ActLibrary;
            actfwk = act.actfwk;
        }

        #region public methods

        public Act.Framework.Histories.History NewHistory(
                Act.Framework.Histories.HistoryType _HistoryType,
                DateTime? _StartTime = null,
                double _DurationMinutes = 0,
                string _Regarding = "",
                string _Details = "",
                bool _IsPrivate = false,
                string _AttachmentFilename = null,
                bool _AttachAsShortcut = false,
                Act.Framework.Contacts.ContactList _Contacts = null,
                Act.Framework.Companies.CompanyList _Companies = null,
                Act.Framework.Groups.GroupList _Groups = null,
                Act.Framework.Opportunities.OpportunityList _Opportunities = null,
                Guid? _RecordManagerID = null)
        {
            if (!String.IsNullOrEmpty(_AttachmentFilename) && !System.IO.File.Exists(_AttachmentFilename))
            {
                throw new System.IO.FileNotFoundException(_AttachmentFilename);
            }
            if (!_StartTime.HasValue)
                _StartTime = DateTime.Now;

            Act.Framework.SupplementalFiles.Attachment att = null;
            if (!String.IsNullOrEmpty(_AttachmentFilename))
            {
                var fi = new System.IO.FileInfo(_AttachmentFilename);
                if (_AttachAsShortcut)
                    att = actfwk.SupplementalFileManager.CreateShortcutAttachment(Act.Framework.SupplementalFiles.AttachmentMate.History, _AttachmentFilename, fi.Name);
                else
                    att = actfwk.SupplementalFileManager.CreateAttachment(Act.Framework.SupplementalFiles.AttachmentMate.History, _AttachmentFilename, fi.Name);
            }
            Act.Framework.Histories.History h = actfwk.Histories.CreateHistory(
                _Contacts,
                _Groups,
                _Companies,
                _Opportunities,
                Guid.Empty,
                _HistoryType,
                _IsPrivate,
                _StartTime.Value,
                _StartTime.Value.AddMinutes(_DurationMinutes),
                _Regarding,
                _Details,
                att,
                actfwk.CurrentUser.ID, 
                _RecordManagerID.HasValue? _RecordManagerID.Value: actfwk.CurrentUser.ID);

            h.Update();
            return h;
        }

        public Act.Framework.Histories.History NewHistory_DailyLimit(
                int _DailyLimit,
                Act.Framework.Histories.HistoryType _HistoryType,
                DateTime _StartTime,
                double _DurationMinutes = 0,
                string _Regarding = "",
                string _Details = "",
                bool _IsPrivate = false,
                string _AttachmentFilename = null,
                bool _AttachAsShortcut = false,
                Act.Framework.Contacts.Contact _Contact = null,
                Guid? _RecordManagerID = null)
        {
            Act.Framework.Histories.HistoryList histories = GetContactHistories(_Contact, new List<Act.Framework.Histories.HistoryType>() { _HistoryType }, _Regarding, _StartTime.Date, _StartTime.Date.AddDays(1));
            if (histories != null && histories.Count >= _DailyLimit) return null;

            return NewHistory(
                _HistoryType,
                _StartTime,
                _DurationMinutes,
                _Regarding,
                _Details,
                _IsPrivate,
                _AttachmentFilename,
                _AttachAsShortcut,
                actfwk.Contacts.GetContactAsContactList(_Contact),
                null, null, null,
                _RecordManagerID);
        }


        /// <summary>
        /// Returns the HistoryList of Histories belonging to the activity
        /// </summary>
        /// <param name="_Activity">Activity the histories belong to</param>
        /// <returns>HistoryList</returns>
        public Act.Framework.Histories.HistoryList GetHistory(Act.Framework.Activities.Activity _Activity)

        {
            return (Act.Framework.Histories.HistoryList)actfwk.Histories.GetHistories(_Activity);
        }

        /// <summary>
        /// Returns a HistoryList of Histories matching the criterias
        /// </summary>
        /// <param name="_Contact">Contact the histories are regarding</param>
        /// <param name="_Historytypes">(optional) HistoryType(s) returned histories must have</param>
        /// <param name="_Regarding">(optional) String the History-Regarding must be matched exactly with</param>
        /// <param name="_FromDate">(optional) History date range from</param>
        /// <param name="_ToDate">(optional) History date range to</param>
        /// <returns>HistoryList</returns>
        public Act.Framework.Histories.HistoryList GetContactHistories(
                Act.Framework.Contacts.Contact _Contact,
                List<Act.Framework.Histories.HistoryType> _Historytypes = null,
                string _Regarding = null,
                DateTime? _FromDate = null,
                DateTime? _ToDate = null)
        {
            Act.Framework.Histories.HistorySortCriteria[] sorts = new Act.Framework.Histories.HistorySortCriteria[] {
                 new Act.Framework.Histories.HistorySortCriteria(new Act.Framework.Histories.HistoryFieldDescriptor(Act.Framework.Histories.HistoryField.StartDate), System.ComponentModel.ListSortDirection.Descending)
            };
            System.Collections.Generic.List<Act.Framework.IFilterCriteria> filters = new System.Collections.Generic.List<Act.Framework.IFilterCriteria>();
            System.Collections.Generic.List<Act.Framework.IFilterCriteria> hTypeFilters = new System.Collections.Generic.List<Act.Framework.IFilterCriteria>();
            if (_Historytypes != null && _Historytypes.Count > 0)
            {
                // Adding the filter that defines types of special histories to return
                foreach (var hdt in _Historytypes)
                {
                    hTypeFilters.Add(new Act.Framework.InFilterCriteria(new Act.Framework.Histories.HistoryFieldDescriptor(Act.Framework.Histories.HistoryField.HistoryTypeId), new int[] { hdt.HistoryTypeId }));
                }
            }
            if (hTypeFilters.Count > 0)
            {
                filters.Add(new Act.Framework.FilterClause(hTypeFilters.ToArray(), Act.Framework.FilterClause.LogicalConnector.Or));
            }
            if (_Regarding != null)
            {
                filters.Add(new Act.Framework.ComparisonFilterCriteria(new Act.Framework.Histories.HistoryFieldDescriptor(Act.Framework.Histories.HistoryField.Regarding), Act.Framework.ComparisonFilterCriteria.Operation.Equal, _Regarding));
            }
            if (_FromDate.HasValue && _ToDate.HasValue)
            {
                filters.Add(new Act.Framework.DateFilterCriteria(new Act.Framework.Histories.HistoryFieldDescriptor(Act.Framework.Histories.HistoryField.StartDate), _FromDate.Value, _ToDate.Value));
            }
            var list = actfwk.Histories.GetHistories(sorts, _Contact, filters.ToArray(), false);
            return list;
        }

        /// <summary>
        /// Returns a HistoryList of Histories matching the criterias
        /// </summary>
        /// <param name="_Company">Company the histories are regarding</param>
        /// <param name="_AggregationsType">PrimaryOnly, PrimaryAndSecondary</param>
        /// <param name="_Historytypes">(optional) HistoryType(s) returned histories must have</param>
        /// <param name="_Regarding">(optional) String the History-Regarding must be matched exactly with</param>
        /// <param name="_FromDate">(optional) History date range from</param>
        /// <param name="_ToDate">(optional) History date range to</param>
        /// <returns>HistoryList</returns>
        public Act.Framework.Histories.HistoryList GetCompanyHistories(
                Act.Framework.Companies.Company _Company,
                Act.Framework.ComponentModel.AggregationType _AggregationsType,
                List<Act.Framework.Histories.HistoryType> _Historytypes = null,
                string _Regarding = null,
                DateTime? _FromDate = null,
                DateTime? _ToDate = null)
        {
            Act.Framework.Histories.HistorySortCriteria[] sorts = new Act.Framework.Histories.HistorySortCriteria[] {
                 new Act.Framework.Histories.HistorySortCriteria(new Act.Framework.Histories.HistoryFieldDescriptor(Act.Framework.Histories.HistoryField.StartDate), System.ComponentModel.ListSortDirection.Descending)
            };
            System.Collections.Generic.List<Act.Framework.IFilterCriteria> filters = new System.Collections.Generic.List<Act.Framework.IFilterCriteria>();
            if (_Historytypes != null && _Historytypes.Count > 0)
            {
                System.Collections.Generic.List<Act.Framework.IFilterCriteria> hTypeFilters = new System.Collections.Generic.List<Act.Framework.IFilterCriteria>();
                // Adding the filter that defines types of special histories to return
                foreach (var hdt in _Historytypes)
                {
                    hTypeFilters.Add(new Act.Framework.InFilterCriteria(new Act.Framework.Histories.HistoryFieldDescriptor(Act.Framework.Histories.HistoryField.HistoryTypeId), new int[] { hdt.HistoryTypeId }));
                }
                if (hTypeFilters.Count > 0)
                {
                    filters.Add(new Act.Framework.FilterClause(hTypeFilters.ToArray(), Act.Framework.FilterClause.LogicalConnector.Or));
                }
            }
            if (_Regarding != null)
            {
                filters.Add(new Act.Framework.ComparisonFilterCriteria(new Act.Framework.Histories.HistoryFieldDescriptor(Act.Framework.Histories.HistoryField.Regarding), Act.Framework.ComparisonFilterCriteria.Operation.Equal, _Regarding));
            }
            if (_FromDate.HasValue && _ToDate.HasValue)
            {
                filters.Add(new Act.Framework.DateFilterCriteria(new Act.Framework.Histories.HistoryFieldDescriptor(Act.Framework.Histories.HistoryField.StartDate), _FromDate.Value, _ToDate.Value));
            }
            var list = actfwk.Histories.GetHistories(sorts, _Company, _AggregationsType, filters.ToArray(), false);
            return list;
        }

        /// <summary>
        /// Returns a HistoryList of Histories matching the criterias
        /// </summary>
        /// <param name="_Group">Group the histories are regarding</param>
        /// <param name="_AggregationsType">PrimaryOnly, PrimaryAndSecondary</param>
        /// <param name="_Historytypes">(optional) HistoryType(s) returned histories must have</param>
        /// <param name="_Regarding">(optional) String the History-Regarding must be matched exactly with</param>
        /// <param name="_FromDate">(optional) History date range from</param>
        /// <param name="_ToDate">(optional) History date range to</param>
        /// <returns>HistoryList</returns>
        public Act.Framework.Histories.HistoryList GetGroupHistories(
                Act.Framework.Groups.Group _Group,
                Act.Framework.ComponentModel.AggregationType _AggregationsType,
                List<Act.Framework.Histories.HistoryType> _Historytypes = null,
                string _Regarding = null,
                DateTime? _FromDate = null,
                DateTime? _ToDate = null)
        {
            Act.Framework.Histories.HistorySortCriteria[] sorts = new Act.Framework.Histories.HistorySortCriteria[] {
                 new Act.Framework.Histories.HistorySortCriteria(new Act.Framework.Histories.HistoryFieldDescriptor(Act.Framework.Histories.HistoryField.StartDate), System.ComponentModel.ListSortDirection.Descending)
            };
            System.Collections.Generic.List<Act.Framework.IFilterCriteria> filters = new System.Collections.Generic.List<Act.Framework.IFilterCriteria>();
            if (_Historytypes != null && _Historytypes.Count > 0)
            {
                System.Collections.Generic.List<Act.Framework.IFilterCriteria> hTypeFilters = new System.Collections.Generic.List<Act.Framework.IFilterCriteria>();
                // Adding the filter that defines types of special histories to return
                foreach (var hdt in _Historytypes)
                {
                    hTypeFilters.Add(new Act.Framework.InFilterCriteria(new Act.Framework.Histories.HistoryFieldDescriptor(Act.Framework.Histories.HistoryField.HistoryTypeId), new int[] { hdt.HistoryTypeId }));
                }
                if (hTypeFilters.Count > 0)
                {
                    filters.Add(new Act.Framework.FilterClause(hTypeFilters.ToArray(), Act.Framework.FilterClause.LogicalConnector.Or));
                }
            }
            if (_Regarding != null)
            {
                filters.Add(new Act.Framework.ComparisonFilterCriteria(new Act.Framework.Histories.HistoryFieldDescriptor(Act.Framework.Histories.HistoryField.Regarding), Act.Framework.ComparisonFilterCriteria.Operation.Equal, _Regarding));
            }
            if (_FromDate.HasValue && _ToDate.HasValue)
            {
                filters.Add(new Act.Framework.DateFilterCriteria(new Act.Framework.Histories.HistoryFieldDescriptor(Act.Framework.Histories.HistoryField.StartDate), _FromDate.Value, _ToDate.Value));
            }
            var list = actfwk.Histories.GetHistories(sorts, _Group, _AggregationsType, filters.ToArray(), false);
            return list;
        }

        /// <summary>
        /// Returns a HistoryList of Histories matching the criterias
        /// </summary>
        /// <param name="_Opportunity">Opportunity the histories are regarding</param>
        /// <param name="_AggregationsType">PrimaryOnly, PrimaryAndSecondary</param>
        /// <param name="_Historytypes">(optional) HistoryType(s) returned histories must have</param>
        /// <param name="_Regarding">(optional) String the History-Regarding must be matched exactly with</param>
        /// <param name="_FromDate">(optional) History date range from</param>
        /// <param name="_ToDate">(optional) History date range to</param>
        /// <returns>HistoryList</returns>
        public Act.Framework.Histories.HistoryList GetOpportunityHistories(
                Act.Framework.Opportunities.Opportunity _Opportunity,
                Act.Framework.ComponentModel.AggregationType _AggregationsType,
                List<Act.Framework.Histories.HistoryType> _Historytypes = null,
                string _Regarding = null,
                DateTime? _FromDate = null,
                DateTime? _ToDate = null)
        {
            Act.Framework.Histories.HistorySortCriteria[] sorts = new Act.Framework.Histories.HistorySortCriteria[] {
                 new Act.Framework.Histories.HistorySortCriteria(new Act.Framework.Histories.HistoryFieldDescriptor(Act.Framework.Histories.HistoryField.StartDate), System.ComponentModel.ListSortDirection.Descending)
            };
            System.Collections.Generic.List<Act.Framework.IFilterCriteria> filters = new System.Collections.Generic.List<Act.Framework.IFilterCriteria>();
            if (_Historytypes != null && _Historytypes.Count > 0)
            {
                System.Collections.Generic.List<Act.Framework.IFilterCriteria> hTypeFilters = new System.Collections.Generic.List<Act.Framework.IFilterCriteria>();
                // Adding the filter that defines types of special histories to return
                foreach (var hdt in _Historytypes)
                {
                    hTypeFilters.Add(new Act.Framework.InFilterCriteria(new Act.Framework.Histories.HistoryFieldDescriptor(Act.Framework.Histories.HistoryField.HistoryTypeId), new int[] { hdt.HistoryTypeId }));
                }
                if (hTypeFilters.Count > 0)
                {
                    filters.Add(new Act.Framework.FilterClause(hTypeFilters.ToArray(), Act.Framework.FilterClause.LogicalConnector.Or));
                }
            }
            if (_Regarding != null)
            {
                filters.Add(new Act.Framework.ComparisonFilterCriteria(new Act.Framework.Histories.HistoryFieldDescriptor(Act.Framework.Histories.HistoryField.Regarding), Act.Framework.ComparisonFilterCriteria.Operation.Equal, _Regarding));
            }
            if (_FromDate.HasValue && _ToDate.HasValue)
            {
                filters.Add(new Act.Framework.DateFilterCriteria(new Act.Framework.Histories.HistoryFieldDescriptor(Act.Framework.Histories.HistoryField.StartDate), _FromDate.Value, _ToDate.Value));
            }
            var list = actfwk.Histories.GetHistories(sorts, _Opportunity, filters.ToArray(), false);
            return list;
        }

        /// <summary>
        /// Get a History-object of the specified HistoryID.
        /// </summary>
        /// <param name="_HistoryID">ID of the history</param>
        public Act.Framework.Histories.History getHistory_ByID(Guid _HistoryID)
        {
            var result = Reflection.invokeMethod(act.actfwk.Histories, "GetHistoryByID", new object[] { _HistoryID });
            return result as Act.Framework.Histories.History;
        }

        /// <summary>
        /// Get HistoryType for library documents
        /// </summary>
        public Act.Framework.Histories.HistoryType libraryDocumentHistoryType
        {
            get
            {
                return GetHistoryType("Library Document");
            }
        }

        #region HistoryType methods

        /// <summary>
        /// Returns true if the history represents a standard opportunity related history
        /// </summary>
        /// <param name="history">history to check</param>
        /// <returns>True/False</returns>
        public bool isStandardOpportunityHistory(Act.Framework.Histories.History history)
        {
            return (isOpportunityStatusChange(history)
                || isOpportunityStageChangeOrNewOpportunity(history)
                || isOpportunityFieldChange(history));
        }

        public bool isOpportunityFieldChange(Act.Framework.Histories.History _History)
        {
            return _History.OpportunityList != null && _History.OpportunityList.Count > 0
                    && _History.HistoryTypeID == 3;

        }

        public bool isOpportunityStageChangeOrNewOpportunity(Act.Framework.Histories.History _History)
        {
            return     _History.HistoryTypeID == 61
                    || _History.HistoryTypeID == 59;
        }

        public bool isOpportunityStageChange(Act.Framework.Histories.History _History)
        {
            return _History.HistoryTypeID == 61;
        }


        public bool isOpportunityStatusChange(Act.Framework.Histories.History _History)
        {
            return _History.HistoryTypeID == 57
                    || _History.HistoryTypeID == 58
                    || _History.HistoryTypeID == 60
                    || _History.HistoryTypeID == 66;
        }

        public bool isOpportunityStatusChangeOrNewOpportunity(Act.Framework.Histories.History _History)
        {
            return _History.HistoryTypeID == 57
                    || _History.HistoryTypeID == 58
                    || _History.HistoryTypeID == 59
                    || _History.HistoryTypeID == 60
                    || _History.HistoryTypeID == 66;
        }

        public bool isNewOpportunity(Act.Framework.Histories.History _History)
        {
            return _History.HistoryTypeID == 59;
        }

        public bool isAccessChanged(Act.Framework.Histories.History _History)
        {
            return _History.HistoryTypeID == 18;
        }

        /// <summary>
        /// Returns a HistoryType matching the provided string defined as 'Name' in ActiveDatabase, (ie call/appointment etc)
        /// </summary>
        /// <param name="_HistoryResult">string Name of HistoryType to find in ActiveDatabase, Call/Appointment</param>
        /// <returns>HistoryType matching name provided or null</returns>
        public Act.Framework.Histories.HistoryType GetHistoryType(string _HistoryResult)
        {
            Act.Framework.Histories.HistoryType HT = (Act.Framework.Histories.HistoryType)actfwk.Histories.GetHistoryType(_HistoryResult);
            return HT;
        }

        /// <summary>
        /// Returns the HistoryType of the specified ActivityType whose name matches the provided string (case-insensitive)
        /// </summary>
        /// <param name="_ActivityType">Type of activity to return HistoryTypes on, Call, Appointment or Task</param>
        /// <param name="_Result">String matched against a list of HistoryType Names</param>
        /// <returns>HistoryType matching the name or null</returns>
        public Act.Framework.Histories.HistoryType GetHistoryType(Act.Framework.Activities.ActivityType _ActivityType, string _Result)
        {
            Act.Framework.Histories.HistoryType[] HTA = (Act.Framework.Histories.HistoryType[])((Act.Framework.Histories.HistoryManager)this.actfwk.Histories).GetHistoryTypes(_ActivityType, true, false);
            for (int i = 0; i < HTA.Length; i++)
            {
                Act.Framework.Histories.HistoryType AHT = HTA[i];
                if (((string)AHT.Name).ToLower() == _Result.ToLower())
                {
                    return AHT;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the Common HistoryType for selected StandardActivityType
        /// </summary>
        /// <param name="_StandardType">Type of activity to get default HistoryType on, Call, Appointment or Task</param>
        public Act.Framework.Histories.HistoryType GetDefaultHistoryType(Act.Framework.Activities.StandardActivityType _StandardType)
        {
            return GetDefaultHistoryType(((Act.Framework.Activities.ActivityType)this.actfwk.Activities.GetActivityType(_StandardType)));

        }

        /// <summary>
        /// Returns the "Common" HistoryType for selected ActivityType
        /// </summary>
        /// <param name="_ActivityType">Type of activity to get default HistoryType on, Call, Appointment or Task</param>
        public Act.Framework.Histories.HistoryType GetDefaultHistoryType(Act.Framework.Activities.ActivityType _ActivityType)
        {
            if (_ActivityType == null) return null;
            Act.Framework.Histories.HistoryType[] HTA = (Act.Framework.Histories.HistoryType[])this.actfwk.Histories.GetHistoryTypes(_ActivityType, true);
            for (int i = 0; i < HTA.Length; i++)
            {
                Act.Framework.Histories.HistoryType AHT = HTA[i];
                if (AHT.IsDefault)
                {
                    return AHT;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the Completed HistoryType for the specified ActivityType
        /// </summary>
        /// <param name="_ActivityType">Type of activity; Call, Appointment or Task</param>
        public Act.Framework.Histories.HistoryType GetCompletedHistoryType(Act.Framework.Activities.ActivityType _ActivityType)
        {
            if (_ActivityType == null) return null;
            Act.Framework.Histories.HistoryType[] HTA = this.actfwk.Histories.GetHistoryTypes(_ActivityType, true);
            for (int i = 0; i < HTA.Length; i++)
            {
                Act.Framework.Histories.HistoryType AHT = HTA[i];
                if (AHT.ClearType == Act.Framework.Histories.HistoryClearType.Completed) { return AHT; }
            }
            return null;
        }

        /// <summary>
        /// Returns the Not Completed HistoryType for the specified ActivityType
        /// </summary>
        /// <param name="_ActivityType">Type of activity; Call, Appointment or Task</param>
        public Act.Framework.Histories.HistoryType GetNotCompletedHistoryType(Act.Framework.Activities.ActivityType _ActivityType)
        {
            if (_ActivityType == null) return null;
            Act.Framework.Histories.HistoryType[] HTA = (Act.Framework.Histories.HistoryType[])this.actfwk.Histories.GetHistoryTypes(_ActivityType, true);
            for (int i = 0; i < HTA.Length; i++)
            {
                Act.Framework.Histories.HistoryType AHT = HTA[i];
                if (AHT.ClearType == Act.Framework.Histories.HistoryClearType.NotCompleted) return AHT;
            }
            return null;
        }
        #endregion HistoryType methods

        #region library document methods

        /// <summary>
        /// Gets the latest added library document with the provided filename from a methods contact.
        /// </summary>
        /// <param name="_Contact">The library documents contact</param>
        /// <param name="_Filename">Name of the library document</param>
        public Act.Framework.Histories.History GetLibraryDocument(Act.Framework.Contacts.Contact _Contact, String _Filename, bool endsWith = false, bool contains = false)
        {
            Act.Framework.Histories.HistoryList dlist = GetContactHistories(_Contact, new List<Act.Framework.Histories.HistoryType>() { GetHistoryType("Library Document") });
            if (dlist != null && dlist.Count > 0)
            {
                string name = Path.GetFileNameWithoutExtension(_Filename);
                string extension = Path.GetExtension(_Filename);
                foreach (Act.Framework.Histories.History hist in dlist)
                {
                    if (!hist.HasAttachment)
                    {
                        continue;
                    }

                    if (string.IsNullOrWhiteSpace(hist.AttachmentFileName))
                    {
                        continue;
                    }

                    string filenameWithoutExtension = Path.GetFileNameWithoutExtension(hist.AttachmentFileName);
                    string fileExtension = Path.GetExtension(hist.AttachmentFileName);
                    if (contains
                        && filenameWithoutExtension.ToUpper().Contains(name.ToUpper())
                        && fileExtension.Equals(extension, StringComparison.OrdinalIgnoreCase))
                    {
                        return hist;
                    }

                    if (endsWith)
                    {
                        if (filenameWithoutExtension.EndsWith(name)
                            && fileExtension.Equals(extension, StringComparison.OrdinalIgnoreCase))
                        {
                            return hist;
                        }

                        continue;
                    }

                    if (filenameWithoutExtension.Equals(name, StringComparison.OrdinalIgnoreCase)
                        && fileExtension.Equals(extension, StringComparison.OrdinalIgnoreCase))
                    {
                        return hist;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Gets the latest added library document with the provided filename from a methods group.
        /// </summary>
        /// <param name="_Group">The library documents group</param>
        /// <param name="_Filename">Name of the library document</param>
        public Act.Framework.Histories.History GetLibraryDocument(Act.Framework.Groups.Group _Group, String _Filename, bool endsWith = false, bool contains = false)
        {
            Act.Framework.Histories.HistoryList dlist = GetGroupHistories(_Group, Act.Framework.ComponentModel.AggregationType.PrimaryAndSecondary, new List<Act.Framework.Histories.HistoryType>() { GetHistoryType("Library Document") });
            if (dlist != null && dlist.Count > 0)
            {
                string fileName = Path.GetFileName(_Filename);
                foreach (Act.Framework.Histories.History hist in dlist)
                {
                    if (!hist.HasAttachment || string.IsNullOrWhiteSpace(hist.AttachmentDisplayName))
                    {
                        continue;
                    }

                    if (contains)
                    {
                        string name = Path.GetFileNameWithoutExtension(_Filename).ToLower();
                        string extension = Path.GetExtension(_Filename).ToLower();
                        string displayName = hist.AttachmentDisplayName.ToLower();
                        if (displayName.Contains(name) && displayName.EndsWith(extension))
                        {
                            return hist;
                        }
                    }

                    if (endsWith)
                    {
                        if (hist.AttachmentDisplayName.EndsWith(fileName))
                        {
                            return hist;
                        }
                        continue;
                    }

                    if (hist.AttachmentDisplayName == fileName)
                    {
                        return hist;
                    }
                }
            }
            return null;
        }


        /// <summary>
        /// Gets the latest added library document with the provided filename from a methods opportunity.
        /// </summary>
        /// <param name="_Opportunity">The library documents opportunity</param>
        /// <param name="_Filename">Name of the library document</param>
        public Act.Framework.Histories.History GetLibraryDocument(Act.Framework.Opportunities.Opportunity _Opportunity, String _Filename, Act.Framework.ComponentModel.AggregationType _AggregationType = Act.Framework.ComponentModel.AggregationType.PrimaryAndSecondary)
        {
            Act.Framework.Histories.HistoryList dlist = GetOpportunityHistories(_Opportunity, _AggregationType, new List<Act.Framework.Histories.HistoryType>() { GetHistoryType("Library Document") });
            if (dlist != null && dlist.Count > 0)
            {
                foreach (Act.Framework.Histories.History hist in dlist)
                {
                    if (hist.HasAttachment && hist.AttachmentFileName == _Filename)
                    {
                        return hist;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the library documents from the provided method contact.
        /// </summary>
        /// <param name="_Contact">The library documents contact</param>
        public Act.Framework.Histories.HistoryList GetLibraryDocuments(Act.Framework.Contacts.Contact _Contact)
        {
            return GetContactHistories(_Contact, new List<Act.Framework.Histories.HistoryType>() { GetHistoryType("Library Document") });
        }

        /// <summary>
        /// Gets the library documents from the provided method company.
        /// </summary>
        /// <param name="_Group">The library documents company</param>
        public Act.Framework.Histories.HistoryList GetLibraryDocuments(Act.Framework.Companies.Company _Group, Act.Framework.ComponentModel.AggregationType _AggregationType = Act.Framework.ComponentModel.AggregationType.PrimaryAndSecondary)
        {
            return GetCompanyHistories(_Group, _AggregationType, new List<Act.Framework.Histories.HistoryType>() { GetHistoryType("Library Document") });
        }

        /// <summary>
        /// Gets the library documents from the provided method group.
        /// </summary>
        /// <param name="_Group">The library documents group</param>
        public Act.Framework.Histories.HistoryList GetLibraryDocuments(Act.Framework.Groups.Group _Group, Act.Framework.ComponentModel.AggregationType _AggregationType = Act.Framework.ComponentModel.AggregationType.PrimaryAndSecondary)
        {
            return GetGroupHistories(_Group, _AggregationType, new List<Act.Framework.Histories.HistoryType>() { GetHistoryType("Library Document") });
        }

        /// <summary>
        /// Gets the library documents from the provided method opportunity.
        /// </summary>
        /// <param name="_Opportunity">The library documents opportunity</param>
        public Act.Framework.Histories.HistoryList GetLibraryDocuments(Act.Framework.Opportunities.Opportunity _Opportunity, Act.Framework.ComponentModel.AggregationType _AggregationType = Act.Framework.ComponentModel.AggregationType.PrimaryAndSecondary)
        {
            return GetOpportunityHistories(_Opportunity, _AggregationType, new List<Act.Framework.Histories.HistoryType>() { GetHistoryType("Library Document") });
        }

        /// <summary>
        /// Creates a new library document on the methods Contact, Group, Opportunity or Company, whichever is not null.
        /// Method attempts to move the file into the ActiveDatabase if _DeleteFileAfterwards equals true.
        /// </summary>
        /// <param name="_Contact">Attachments contact assignment</param>
        /// <param name="_Group">Attachments Group assignment</param>
        /// <param name="_Opportunity">Attachments Opportunity assignment</param>
        /// <param name="_Company">Attachments Company assignment</param>
        /// <param name="_AttachmentFilename">Filename of the file to attach</param>
        /// <param name="_AttachAsShortcut">Attach the file as a shortcut instead of a copy.</param>
        /// <param name="_DeleteFileAfterwards">Delete Physical file once attachment has been created (not for shortcuts).</param>
        /// <param name="regarding">Regarding of the library document.</param>
        public Act.Framework.Histories.History NewLibraryDocument(
                                                    Act.Framework.Contacts.Contact _Contact,
                                                    Act.Framework.Companies.Company _Company,
                                                    Act.Framework.Groups.Group _Group,
                                                    Act.Framework.Opportunities.Opportunity _Opportunity,
                                                    String _AttachmentFilename,
                                                    bool _AttachAsShortcut,
                                                    bool _DeleteFileAfterwards = false,
                                                    string regarding = "")
        {
            Act.Framework.Histories.History lib = NewHistory(
                   GetHistoryType("Library Document"), DateTime.Now, 0, regarding, string.Empty, false, _AttachmentFilename, _AttachAsShortcut,
                   (_Contact == null ? null : actfwk.Contacts.GetContactAsContactList(_Contact)),
                   (_Company == null ? null : actfwk.Companies.GetCompanyAsCompanyList(_Company)),
                   (_Group == null ? null : actfwk.Groups.GetGroupAsGroupList(_Group)),
                   (_Opportunity == null ? null : actfwk.Opportunities.GetOpportunityAsOpportunityList(_Opportunity))
                   );
            if (_DeleteFileAfterwards && !_AttachAsShortcut)
            {
                try
                {
                    File.Delete(_AttachmentFilename);
                }
                catch { }
            }
            return lib;
        }

        /// <summary>
        /// Creates a new library document on any Contact, Group, Opportunity or Company.
        /// Method attempts to move the file into the ActiveDatabase if deleteFileAfterAttaching equals true.
        /// </summary>
        /// <param name="entity">library documents entity</param>
        /// <param name="attachmentFilename">Filename of the file to attach</param>
        /// <param name="attachAsShortcut">Attach the file as a shortcut instead of a copy.</param>
        /// <param name="deleteFileAfterAttaching">Delete Physical file once attachment has been created (not for shortcuts).</param>
        public Act.Framework.Histories.History NewLibraryDocument(
                                                    Act.Framework.MutableEntities.MutableEntity entity,
                                                    String attachmentFilename,
                                                    bool attachAsShortcut = false,
                                                    bool deleteFileAfterAttaching = false)
        {
            if (entity != null)
            {
                Act.Framework.Histories.History lib = this.NewHistory(
                       this.GetHistoryType("Library Document"), DateTime.Now, 0, string.Empty, string.Empty, false, attachmentFilename, attachAsShortcut,
                       (entity is Act.Framework.Contacts.Contact ? this.actfwk.Contacts.GetContactAsContactList((entity as Act.Framework.Contacts.Contact)) : null),
                       (entity is Act.Framework.Companies.Company ? this.actfwk.Companies.GetCompanyAsCompanyList((entity as Act.Framework.Companies.Company)) : null),
                       (entity is Act.Framework.Groups.Group ? this.actfwk.Groups.GetGroupAsGroupList((entity as Act.Framework.Groups.Group)) : null),
                       (entity is Act.Framework.Opportunities.Opportunity ? this.actfwk.Opportunities.GetOpportunityAsOpportunityList((entity as Act.Framework.Opportunities.Opportunity)) : null)
                       );
                if (deleteFileAfterAttaching && !attachAsShortcut)
                {
                    try
                    {
                        File.Delete(attachmentFilename);
                    }
                    catch { }
                }
                return lib;
            }
            return null;
        }

        /// <summary>
        /// Creates a new library document on a list of managed entities.
        /// Method attempts to move the file into the ActiveDatabase if deleteFileAfterAttaching equals true.
        /// </summary>
        /// <param name="entities">library documents entity list</param>
        /// <param name="attachmentFilename">Filename of the file to attach</param>
        /// <param name="attachAsShortcut">Attach the file as a shortcut instead of a copy.</param>
        /// <param name="deleteFileAfterAttaching">Delete Physical file once attachment has been created (not for shortcuts).</param>
        public Act.Framework.Histories.History NewLibraryDocument(
                                                    Act.Framework.MutableEntities.MutableEntityList entities,
                                                    String attachmentFilename,
                                                    bool attachAsShortcut = false,
                                                    bool deleteFileAfterAttaching = false)
        {
            if (entities != null)
            {
                Act.Framework.Histories.History lib = this.NewHistory(
                   this.GetHistoryType("Library Document"), DateTime.Now, 0, string.Empty, string.Empty, false, attachmentFilename, attachAsShortcut,
                   (entities is Act.Framework.Contacts.ContactList ? (Act.Framework.Contacts.ContactList)entities : null),
                   (entities is Act.Framework.Companies.CompanyList ? (Act.Framework.Companies.CompanyList)entities : null),
                   (entities is Act.Framework.Groups.GroupList ? (Act.Framework.Groups.GroupList)entities : null),
                   (entities is Act.Framework.Opportunities.OpportunityList ? (Act.Framework.Opportunities.OpportunityList)entities : null)
                   );
                if (deleteFileAfterAttaching && !attachAsShortcut)
                {
                    try
                    {
                        File.Delete(attachmentFilename);
                    }
                    catch { }
                }
                return lib;
            }
            return null;
        }

        #endregion library document methods

        /// <summary>
        /// returns history field as string
        /// </summary>
        /// <param name="history">history to get string from</param>
        /// <param name="fieldName">Action Field name.</param>
        /// <returns>string</returns>
        public string GetField_String(Act.Framework.Histories.History history, String fieldName)
        {
            string result = string.Empty;
            switch (fieldName)
            {
                case "Details":
                    result = history.Details;
                    break;
                case "HistoryDuration":
                    result = history.Duration;
                    break;
                case "HistoryTypeName":
                    result = history.HistoryType.Name;
                    break;
                case "End Date":
                    result = history.EndTime.ToShortDateString();
                    break;
                case "Time End":
                    result = history.EndTime.ToShortTimeString();
                    break;
                case "Duration":
                    result = history.Duration;
                    break;
                case "ManageUserName":
                    result = history.ManageUserName;
                    break;
                case "Create Date":
                    result = history.CreateDate.ToShortDateString();
                    break;
                case "StartTime":
                    result = history.StartTime.ToShortDateString();
                    break;
                case "Time Start":
                    result = history.StartTime.ToShortTimeString();
                    break;
                case "History":
                    result = history.HistoryType.ActivityTypeName;
                    break;
                case "Edit Date":
                    result = history.EditDate.ToShortDateString();
                    break;
                case "Regarding":
                    result = history.Regarding;
                    break;
            }
            return result;
        }

        #endregion public methods

    }
}
