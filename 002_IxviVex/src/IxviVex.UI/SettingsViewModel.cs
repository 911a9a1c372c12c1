using System;
using System.Net;
using System.Security;
using IxviVex.DocArchive;
using Microsoft.Win32.TaskScheduler;

namespace IxviVex.UI
{
    /// <summary>
    /// Properties are read by binding through the PropertyChanged event from BaseViewModel;
    /// OnPropertyChanged is called with the name of the property that changed, and hasChanges
    /// relies on those calls.
    /// </summary>
    public class SettingsViewModel : BaseViewModel, IDisposable
    {
        #region private 
        /// <summary>
        /// The flags are nullable so the bool? values of Settings can be held and returned exactly,
        /// including null.
        /// </summary>
        private bool? _useActSdk;
        private bool? _useActApi;
        private bool? _useActSQL;
        private string _actWebApiUrl;
        private string _actDatabaseName;
        private string _actDatabaseHost;
        private string _actUsername;
        private bool? _useWindowsAuth;
        private bool? _useSQLAuth;
        private string _sqlUsername;
        private bool? _processHistory;
        private bool? _processDocument;
        private bool? _processActivity;
        private bool? _processNotes;
        private bool? _processShortCuts;
        private UserCredentials _userAccount;
        private string _sharepointUrl;
        private string _destinationFolder;
        private bool? _useYearlyFolders;
        private string _processAfter;
        private bool? _fileCheckIn;
        private string _version;
        private string _supportEmail;
        private string _ScheduledTaskName;
        
        #endregion

        #region Endpoints 
        public bool? useActSdk
        {
            get
            {
                return this._useActSdk;
            }
            set
            {
                // Nullable Equals with the boxed new value treats null and null as equal, so no
                // event is raised for them; null against false, or true against false, is unequal,
                // so the value is stored and an event is raised. Each bool? property below follows
                // this pattern.
                if (this._useActSdk.Equals((object)value))
                    return;
                this._useActSdk = value;
                this.OnPropertyChanged("useActSdk");
            }
        }

        public bool? useActApi
        {
            get
            {
                return this._useActApi;
            }
            set
            {
                if (this._useActApi.Equals((object)value))
                    return;
                this._useActApi = value;
                this.OnPropertyChanged("useActApi");
            }
        }
        public bool? useActSQL
        {
            get
            {
                return this._useActSQL;
            }
            set
            {
                if (this._useActSQL.Equals((object) value))
                    return;
                this._useActSQL = value;
                this.OnPropertyChanged("useActSQL");
            }
        }
        public string actWebApiUrl
        {
            get
            {
                return this._actWebApiUrl;
            }
            set
            {
                // The comparison is ordinal and case sensitive, and null is not equal to the empty
                // string, so changing null to "" or "abc" to "ABC" still stores the value and
                // raises the event. Each string property below does the same.
                if (string.Equals(this._actWebApiUrl, value, StringComparison.Ordinal))
                    return;
                this._actWebApiUrl = value;
                this.OnPropertyChanged(nameof(actWebApiUrl));
            }
        }


        #endregion
        #region ACT Settings
        public string actDatabaseName
        {
            get
            {
                return this._actDatabaseName;
            }
            set
            {
                if (string.Equals(this._actDatabaseName, value, StringComparison.Ordinal))
                    return;
                this._actDatabaseName = value;
                // ScheduleTaskText builds a default task name from the database name, so bound
                // views are told to read it again when the name changes.
                this.OnPropertyChanged(nameof(ScheduleTaskText));
                this.OnPropertyChanged(nameof(actDatabaseName));
            }
        }

        public string actDatabaseHost
        {
            get
            {
                return this._actDatabaseHost;
            }
            set
            {
                if (string.Equals(this._actDatabaseHost, value, StringComparison.Ordinal))
                    return;
                this._actDatabaseHost = value;
                this.OnPropertyChanged(nameof(actDatabaseHost));
            }
        }
        public string actUsername
        {
            get
            {
                return this._actUsername;
            }
            set
            {
                if (string.Equals(this._actUsername, value, StringComparison.Ordinal))
                    return;
                this._actUsername = value;
                this.OnPropertyChanged(nameof(actUsername));
            }
        }
        
        /// <summary>
        /// useWindowsAuth and useSQLAuth have separate setters that do not update each other; only
        /// the constructor sets them together, from one stored setting.
        /// </summary>
        public bool? useWindowsAuth
        {
            get
            {
                return this._useWindowsAuth;
            }
            set
            {
                if (this._useWindowsAuth.Equals((object)value))
                    return;
                this._useWindowsAuth = value;
                this.OnPropertyChanged("useWindowsAuth");
            }
        }

        #endregion
        #region SQL Settings
        public bool? useSQLAuth
        {
            get
            {
                return this._useSQLAuth;
            }
            set
            {
                if (this._useSQLAuth.Equals((object)value))
                    return;
                this._useSQLAuth = value;
                this.OnPropertyChanged("useSQLAuth");
            }
        }
        public string sqlUsername
        {
            get
            {
                return this._sqlUsername;
            }
            set
            {
                if (string.Equals(this._sqlUsername, value, StringComparison.Ordinal))
                    return;
                this._sqlUsername = value;
                this.OnPropertyChanged(nameof(sqlUsername));
            }
        }

        #endregion
        #region Other Settings
        public bool? processHistory
        {
            get
            {
                return this._processHistory;
            }
            set
            {
                if (this._processHistory.Equals((object)value))
                    return;
                this._processHistory = value;
                this.OnPropertyChanged("processHistory");
            }
        }

        public bool? processDocument
        {
            get
            {
                return this._processDocument;
            }
            set
            {
                if (this._processDocument.Equals((object)value))
                    return;
                this._processDocument = value;
                this.OnPropertyChanged("processDocument");
            }
        }

        public bool? processActivity
        {
            get
            {
                return this._processActivity;
            }
            set
            {
                if (this._processActivity.Equals((object)value))
                    return;
                this._processActivity = value;
                this.OnPropertyChanged("processActivity");
            }
        }

        public bool? processNotes
        {
            get
            {
                return this._processNotes;
            }
            set
            {
                if (this._processNotes.Equals((object)value))
                    return;
                this._processNotes = value;
                this.OnPropertyChanged("processNotes");
            }
        }

        public bool? processShortCuts
        {
            get
            {
                return this._processShortCuts;
            }
            set
            {
                if (this._processShortCuts.Equals((object)value))
                    return;
                this._processShortCuts = value;
                this.OnPropertyChanged("processShortCuts");
            }
        }
        #endregion
        #region User/Account Settings
        public UserCredentials userAccount
        {
            get
            {
                return this._userAccount;
            }
            set
            {
                // The static object.Equals returns true when both references are the same object
                // or both are null; otherwise it calls Equals on the current value.
                if (UserCredentials.Equals(this._userAccount, (object)value))
                    return;
                this._userAccount = value;
                // The button label is derived from userAccount, so its notification is raised
                // together with the one for userAccount.
                this.OnPropertyChanged(nameof(userAccountButtonLabel));
                this.OnPropertyChanged(nameof(userAccount));
            }
        }
        public string userAccountButtonLabel
        {
            get
            {
                // When userAccount is null the label is the fixed "Authorise"; otherwise it comes
                // from the credentials object.
                return this.userAccount != null ? this.userAccount.authoriseLabel : "Authorise";
            }
        }
        public string sharepointUrl
        {
            get
            {
                return this._sharepointUrl;
            }
            set
            {
                if (string.Equals(this._sharepointUrl, value, StringComparison.Ordinal))
                    return;
                this._sharepointUrl = value;
                this.OnPropertyChanged(nameof(sharepointUrl));
            }
        }

        public string destinationFolder
        {
            get
            {
                return this._destinationFolder;
            }
            set
            {
                if (string.Equals(this._destinationFolder, value, StringComparison.Ordinal))
                    return;
                this._destinationFolder = value;
                this.OnPropertyChanged(nameof(destinationFolder));
            }
        }

        public bool? useYearlyFolders
        {
            get
            {
                return this._useYearlyFolders;
            }
            set
            {
                if (this._useYearlyFolders.Equals((object)value))
                    return;
                this._useYearlyFolders = value;
                this.OnPropertyChanged("useYearlyFolders");
            }
        }

        public string processAfter
        {
            get
            {
                return this._processAfter;
            }
            set
            {
                if (string.Equals(this._processAfter, value, StringComparison.Ordinal))
                    return;
                this._processAfter = value;
                this.OnPropertyChanged(nameof(processAfter));
            }
        }

        public bool? fileCheckIn
        {
            get
            {
                return this._fileCheckIn;
            }
            set
            {
                if (this._fileCheckIn.Equals((object)value))
                    return;
                this._fileCheckIn = value;
                this.OnPropertyChanged("fileCheckIn");
            }
        }
        public string version
        {
            get
            {
                return this._version;
            }
            set
            {
                if (string.Equals(this._version, value, StringComparison.Ordinal))
                    return;
                this._version = value;
                this.OnPropertyChanged(nameof(version));
            }
        }

        public string supportEmail
        {
            get
            {
                return this._supportEmail;
            }
            set
            {
                if (string.Equals(this._supportEmail, value, StringComparison.Ordinal))
                    return;
                this._supportEmail = value; 
                this.OnPropertyChanged(nameof(supportEmail));
            }
        }
        #endregion
        #region Windows Scheduler settings
        /// <summary>
        /// Reading ScheduleTaskText can also set this property when it is blank.
        /// </summary>
        public string ScheduledTaskName
        {
            get
            {
                return this._ScheduledTaskName;
            }
            set
            {
                if (string.Equals(this._ScheduledTaskName, value, StringComparison.Ordinal))
                    return;
                this._ScheduledTaskName = value;
                // The status text is looked up by task name, so it is refreshed whenever the name
                // changes.
                this.OnPropertyChanged(nameof(ScheduleTaskText));
                this.OnPropertyChanged(nameof(ScheduledTaskName));
            }
        }
        public string ScheduleTaskText
        {
            get
            {
                // Reading this property can write a default name: if the task name is blank and
                // the database name is "Sales", ScheduledTaskName becomes "ActAttachments-Sales".
                // The setter then raises notifications, and once the constructor has attached its
                // handler this also sets hasChanges.
                if (string.IsNullOrWhiteSpace(this.ScheduledTaskName) && !string.IsNullOrWhiteSpace(this.actDatabaseName))
                    this.ScheduledTaskName = "ActAttachments-"+this.actDatabaseName;
                // The name is blank only when the database name is blank as well; no lookup is
                // made then.
                if (string.IsNullOrWhiteSpace(this.ScheduledTaskName))
                    return "Not Installed";
                // A null result is treated the same as an unmatched state and gives "Not
                // Installed".
                TaskState? nullable = ScheduledTask.GetScheduledTask(this.ScheduledTaskName);
                if (nullable.HasValue)
                {
                    var state = nullable.Value;
                    // Unknown and Disabled give "Installed", Queued, Ready and Running give
                    // "Enabled"; for example, a task in the Ready state shows "Enabled".
                    switch (state)
                    {
                        case TaskState.Unknown:
                        case TaskState.Disabled:
                            return "Installed";
                        case TaskState.Queued:
                        case TaskState.Ready:
                        case TaskState.Running:
                            return "Enabled";
                         // Any other TaskState value also gives "Not Installed".
                         default:
                            return "Not Installed";
                    }

                }
                return "Not Installed";
                
            }
        }

        #endregion

        #region methods
        /// <summary>
        /// Set to true by the handlers attached in the constructor on any property change after
        /// construction; nothing in this class sets it back to false.
        /// </summary>
        public bool hasChanges;

        /// <summary>
        /// The settings argument must not be null, since its members are read directly; only its
        /// userAccount may be null.
        /// </summary>
        public SettingsViewModel(DocArchive.Settings settings)
        {
            // These assignments run before the handlers at the end are attached, so loading the
            // values does not set hasChanges.
            this.actDatabaseName = settings.actDatabase;
            this.actDatabaseHost = settings.actHost;
            this.actUsername = settings.actUsername;
            this.actWebApiUrl = settings.actWebApiUrl;
            this.destinationFolder = settings.destinationFolder;
            this.processActivity = settings.processActivityAttachments;
            this.processDocument = settings.processDocumentAttachments;
            this.processHistory = settings.processHistoryAttachments;
            this.processNotes = settings.processNoteAttachments;
            this.processShortCuts = settings.processShortCuts;
            this.processAfter = settings.processAfter;
            this.ScheduledTaskName = settings.ScheduledTaskName;
            this.sharepointUrl = settings.sharepointUrl;
            this.sqlUsername = settings.sqlUsername;
            this.supportEmail = settings.supportEmail;
            this.useActApi = settings.useActWebApi;
            this.useActSQL = settings.useSQL;
            this.useActSdk = settings.useActSDK;
            this.useWindowsAuth = settings.useWindowsAuthenication;
            // Comparing a bool? with false is true only when the stored value is exactly false, so
            // a null setting gives useSQLAuth false and useWindowsAuth null.
            this.useSQLAuth = settings.useWindowsAuthenication == false;
            this.useYearlyFolders = settings.useYearlyFolder;
            // A fresh credentials object is built even when settings.userAccount is null; its
            // three fields are then null, and userAccount itself is not null after construction.
            this.userAccount = new UserCredentials()
            {
                accessToken = settings.userAccount?.accessToken,
                emailAddress = settings.userAccount?.emailAddress,
                registrationToken = settings.userAccount?.registrationToken
            };
            this.fileCheckIn = settings.filesRequireCheckIn;

            // Attached last so only edits made after loading count as changes.
            this.PropertyChanged += (sender, e) => this.hasChanges = true;
            // This handler is attached only to the credentials object created above; if
            // userAccount is replaced, that assignment raises this object's own notification,
            // which still sets hasChanges.
            this.userAccount.PropertyChanged += (sender, e) => this.hasChanges = true;
        }

        /// <summary>
        /// Builds a new Settings object from the current values and the two passwords, which are
        /// not kept anywhere in this view model.
        /// </summary>
        public DocArchive.Settings toDocArchiveSettings(SecureString secureActPassword, SecureString secureSQLPassword)
        {
            // A null SecureString stores an empty string; otherwise NetworkCredential converts it
            // to a plain string, which goes through Settings.SavePassword before it is stored.
            // userAccount must not be null here, as its fields are read directly, and useSQLAuth
            // is not copied.
            DocArchive.Settings settings = new DocArchive.Settings()
            {
                actDatabase = this.actDatabaseName,
                actHost = this.actDatabaseHost,
                actPassword = secureActPassword == null ? "" : DocArchive.Settings.SavePassword(new NetworkCredential(string.Empty, secureActPassword).Password),
                actUsername = this.actUsername,
                actWebApiUrl = this.actWebApiUrl,
                destinationFolder = this.destinationFolder,
                processActivityAttachments = this.processActivity,
                processDocumentAttachments = this.processDocument,
                processHistoryAttachments = this.processHistory,
                processNoteAttachments = this.processNotes,
                processShortCuts = this.processShortCuts,
                processAfter = this.processAfter,
                ScheduledTaskName = this.ScheduledTaskName,
                sharepointUrl = this.sharepointUrl,
                sqlPassword = secureSQLPassword == null ? "" : DocArchive.Settings.SavePassword(new NetworkCredential(string.Empty, secureSQLPassword).Password),
                sqlUsername = this.sqlUsername,
                supportEmail = this.supportEmail,
                useActWebApi = this.useActApi,
                useSQL = this.useActSQL,
                useActSDK = this.useActSdk,
                useWindowsAuthenication = this.useWindowsAuth,
                useYearlyFolder = this.useYearlyFolders,
                userAccount = new DocArchive.UserCredentials()
                {
                    accessToken = this.userAccount.accessToken,
                    emailAddress = this.userAccount.emailAddress,
                    registrationToken = this.userAccount.registrationToken
                },
                filesRequireCheckIn = fileCheckIn
            };
            return settings;
        }
        #endregion

        /// <summary>
        /// Has an empty body; the handlers attached in the constructor are not removed here.
        /// </summary>
        public void Dispose()
        {

        }
    }
}
