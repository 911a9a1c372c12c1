/*
 * Holds the archiving job's configuration and saves it as indented JSON through Newtonsoft.Json:
 * connection choices, SQL credentials, destination folder, which attachment kinds to process and a
 * relative age cutoff. Load reads a whole file and deserializes it, and Save writes back every
 * public property not marked JsonIgnore. sqlPassword and actPassword hold text as produced by
 * SavePassword, and the JsonIgnore'd secure-password properties decrypt it through LoadPassword on
 * each read. GetProcessOffsetDate turns the processAfter phrase into a date, and
 * registrationStatus summarises a decrypted registration token as display text.
 */
using IxviVex.UI;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows.Forms;

namespace IxviVex.DocArchive
{
    /// <summary>
    /// The bool? fields let JSON tell an unset value from false. Json.NET runs the parameterless
    /// constructor before filling properties, so keys absent from the file keep the constructor's
    /// defaults, while an explicit null in the file overwrites them.
    /// </summary>
    public class Settings
    {
        private string _sharepointUrl;
        private bool? _useActWebApi;
        private bool? _useActSDK;
        private string _actWebApiUrl;
        private string _actDatabase;
        private string _actHost;
        private string _actUsername;
        private string _actPassword;
        private string _supportEmail;
        private UserCredentials _userAccount;
        private bool? _testMode;
        private string _sqlUsername;
        private string _sqlPassword;
        private bool? _useSQL;
        private bool? _useWindowsAuthenication;

        /// <summary>
        /// Derived on every read and kept out of the JSON. actHost is used as the SQL data source
        /// and actDatabase as the catalog.
        /// </summary>
        [JsonIgnore]
        public string sqlConnectionString
        {
            get
            {
                bool? trueOrFalseNull = true;
                // Comparing a bool? with == against true holds only when it has the value true, so
                // a null or false setting takes the SQL-login branch. For example, host SRV and
                // database Db with Windows authentication give Data Source=SRV;Initial
                // Catalog=Db;...;Integrated Security=SSPI. Only the SQL-login branch adds
                // MultipleActiveResultSets, and it decrypts the stored password through
                // sqlSecurePassword.
                if (useWindowsAuthenication == trueOrFalseNull)
                    return "Data Source=" + actHost + ";Initial Catalog=" + actDatabase + ";Persist Security Info=True;Integrated Security=SSPI;";
                else
                    return "Data Source=" + actHost + ";Initial Catalog=" + actDatabase + ";Persist Security Info=True;User ID=" + sqlUsername + ";Password=" + sqlSecurePassword + ";MultipleActiveResultSets=True;";
            }
        }
        private string _ScheduledTaskName;
        private string _destinationFolder;
        private bool? _useYearlyFolder;
        private bool? _processActivityAttachments;
        private bool? _processDocumentAttachments;
        private bool? _processHistoryAttachments;
        private bool? _processNoteAttachments;
        private bool? _processShortCuts;
        private string _processAfter;
        private bool? _filesRequireCheckIn;

        #region Properties
        public string sharepointUrl
        {
            get { return _sharepointUrl; }
            set { _sharepointUrl = value; }
        }

        public bool? useActWebApi
        {
            get { return _useActWebApi; }
            set { _useActWebApi = value; }
        }

        public bool? useActSDK
        {
            get { return _useActSDK; }
            set { _useActSDK = value; }
        }

        public string actWebApiUrl
        {
            get { return _actWebApiUrl; }
            set { _actWebApiUrl = value; }
        }


        public string actDatabase
        {
            get { return _actDatabase; }
            set { _actDatabase = value; }
        }

        public string actHost
        {
            get { return _actHost; }
            set { _actHost = value; }
        }

        public string actUsername
        {
            get { return _actUsername; }
            set { _actUsername = value; }
        }

        /// <summary>
        /// Stores the encrypted text; actSecurePassword returns the decrypted value.
        /// </summary>
        public string actPassword
        {
            get { return _actPassword; }
            set { _actPassword = value; }
        }

        public string supportEmail
        {
            get { return _supportEmail; }
            set { _supportEmail = value; }
        }

        public UserCredentials userAccount
        {
            get { return _userAccount; }
            set { _userAccount = value; }
        }

        public bool? testMode
        {
            get { return _testMode; }
            set { _testMode = value; }
        }

        public string sqlUsername
        {
            get { return _sqlUsername; }
            set { _sqlUsername = value; }
        }

        /// <summary>
        /// Stores the encrypted text that sqlConnectionString decrypts via sqlSecurePassword; the
        /// constructor seeds sqlUsername with sa.
        /// </summary>
        public string sqlPassword
        {
            get { return _sqlPassword; }
            set { _sqlPassword = value; }
        }

        public bool? useSQL
        {
            get { return _useSQL; }
            set { _useSQL = value; }
        }

        public bool? useWindowsAuthenication
        {
            get { return _useWindowsAuthenication; }
            set { _useWindowsAuthenication = value; }
        }

        public string ScheduledTaskName
        {
            get
            {
                return _ScheduledTaskName;
            }
            set
            {
                _ScheduledTaskName = value;
            }
        }

        public string destinationFolder
        {
            get
            {
                return _destinationFolder;
            }
            set
            {
                _destinationFolder = value;
            }
        }

        public bool? useYearlyFolder
        {
            get
            {
                return _useYearlyFolder;
            }
            set
            {
                _useYearlyFolder = value;
            }
        }

        public bool? processActivityAttachments
        {
            get
            {
                return _processActivityAttachments;
            }
            set
            {
                _processActivityAttachments = value;
            }
        }

        public bool? processDocumentAttachments
        {
            get
            {
                return _processDocumentAttachments;
            }
            set
            {
                _processDocumentAttachments = value;
            }
        }

        public bool? processHistoryAttachments
        {
            get
            {
                return _processHistoryAttachments;
            }
            set
            {
                _processHistoryAttachments = value;
            }
        }

        public bool? processNoteAttachments
        {
            get
            {
                return _processNoteAttachments;
            }
            set
            {
                _processNoteAttachments = value;
            }
        }

        public bool? processShortCuts
        {
            get
            {
                return _processShortCuts;
            }
            set
            {
                _processShortCuts = value;
            }
        }

        /// <summary>
        /// Free text read by GetProcessOffsetDate, for example 1 year 2 months or 6months. A null
        /// or blank value means no cutoff date.
        /// </summary>
        public string processAfter
        {
            get
            {
                return _processAfter;
            }
            set
            {
                _processAfter = value;
            }
        }

        public bool? filesRequireCheckIn
        {
            get
            {
                return _filesRequireCheckIn;
            }
            set
            {
                _filesRequireCheckIn = value;
            }
        }
        #endregion

        /// <summary>
        /// Decrypts on each access. A blank stored value gives an empty string rather than null.
        /// </summary>
        [JsonIgnore]
        public string sqlSecurePassword
        {
            get
            {
                return LoadPassword(sqlPassword);
            }
        }

        [JsonIgnore]
        public string actSecurePassword
        {
            get
            {
                return LoadPassword(actPassword);
            }
        }

        public bool HasValidSettings()
        {
            return true;
        }

        /// <summary>
        /// Exceptions from a missing file or malformed JSON reach the caller. A file holding only
        /// the JSON literal null yields a null Settings.
        /// </summary>
        public static Settings Load(string jsonFilename)
        {
            var jsonSettings = File.ReadAllText(jsonFilename);

            return JsonConvert.DeserializeObject<Settings>(jsonSettings);

        }

        /// <summary>
        /// Overwrites the whole file. The JsonIgnore properties are skipped, so the decrypted
        /// passwords and the connection string are never written.
        /// </summary>
        public void Save(string jsonFilename)
        {
            string jsonSettings = JsonConvert.SerializeObject(this, Formatting.Indented);
            File.WriteAllText(jsonFilename, jsonSettings);
        }

        /// <summary>
        /// Splits processAfter on single spaces and moves a date back from today for each unit word
        /// it recognises; the steps add up. Tracing 1 year 2 months: 1 sets forwardProcess to -1,
        /// year applies AddYears(-1), 2 sets it to -2, and months applies AddMonths(-2). Empty
        /// tokens from doubled spaces match nothing.
        /// </summary>
        public DateTime? GetProcessOffsetDate()
        {
            DateTime? proccessLimit = null;

            if (!string.IsNullOrWhiteSpace(processAfter))
            {
                string[] valuesArray = processAfter.Split(" ".ToCharArray());

                // Starts from today's date with no time part. Any non-blank input therefore
                // returns a date, and that date is today itself when no unit is recognised.
                proccessLimit = DateTime.Today;
                int forwardProcess = 0;
                foreach (string keyValue in valuesArray)
                {
                    int result;
                    if (int.TryParse(keyValue, out result))
                    {
                        // Negated so that later unit words move the date backward. The value stays
                        // in force for every following unit word until another number replaces it.
                        forwardProcess = result * -1;
                    }
                    else if (keyValue.Length > 0 && char.IsDigit(keyValue[0]))
                    {
                        int num;
                        string str;
                        // A token such as 3days fails int.TryParse but begins with a digit, so it
                        // is split here and applied at once. Nothing changes unless the call
                        // returns a non-blank word and a non-zero number.
                        Converters.SeparateDigitsAndWords(keyValue, out num, out str);
                        if (!string.IsNullOrWhiteSpace(str) && num != 0)
                        {
                            num = num * -1;
                            // Matching is by case-insensitive prefix, so year, Years and yearly
                            // all count. A word that matches no unit leaves the date unchanged.
                            if (str.StartsWith("year", StringComparison.CurrentCultureIgnoreCase))
                                proccessLimit = proccessLimit.Value.AddYears(num);
                            else if (str.StartsWith("month", StringComparison.CurrentCultureIgnoreCase))
                                proccessLimit = proccessLimit.Value.AddMonths(num);
                            else if (str.StartsWith("day", StringComparison.CurrentCultureIgnoreCase))
                                proccessLimit = proccessLimit.Value.AddDays(num);
                        }
                    }
                    else if (forwardProcess != 0)
                    {
                        // Reached only for non-numeric tokens after a standalone number has been
                        // seen. A unit word before any number is ignored.
                        if (keyValue.StartsWith("year", StringComparison.CurrentCultureIgnoreCase))
                            proccessLimit = proccessLimit.Value.AddYears(forwardProcess);
                        else if (keyValue.StartsWith("month", StringComparison.CurrentCultureIgnoreCase))
                            proccessLimit = proccessLimit.Value.AddMonths(forwardProcess);
                        else if (keyValue.StartsWith("day", StringComparison.CurrentCultureIgnoreCase))
                            proccessLimit = proccessLimit.Value.AddDays(forwardProcess);
                    }
                }
            }
            return proccessLimit;
        }


        /// <summary>
        /// With no userAccount, or when Token.DecryptToken returns null, the result is Not
        /// Registered. The checks run in order: email match, then past expiry, then missing expiry,
        /// then the choice of registered wording.
        /// </summary>
        public string registrationStatus()
        {
            Token token = null;
            DateTime? expiryDate = null;

            if (userAccount != null)
                token = Token.DecryptToken(userAccount.registrationToken);
            if (token == null)
                return "Not Registered";

            // The email check applies only when the token carries an address. Equals compares
            // exactly, so a difference in case alone already gives Please Login!.
            if (!string.IsNullOrWhiteSpace(token.emailAddress))
            {
                if (!token.emailAddress.Equals(userAccount.emailAddress))
                    return "Please Login!";
            }

            expiryDate = token.expiryDate;
            // The comparison is strictly greater than today's date, so a token that expires today
            // still counts as registered. The expiry is tested here before the check for a missing
            // expiry.
            if (expiryDate != null && DateTime.Today > expiryDate.Value)
            {
                return string.Format("Expired!\nPlease renew your registration by visiting https://www.vendor.example", token.serialNumber, expiryDate.Value);
            }

            if (expiryDate == null)
                return "Not Registered";

            // A serial number in the token selects the authenticated-email wording, which shows
            // that number. The expiry is printed with default DateTime formatting.
            if (string.IsNullOrWhiteSpace(token.serialNumber))
            {
                return string.Format("Registered\nExpiry:{0}", expiryDate.Value);
            }
            else
            {
                return string.Format("Registered with Authenticated Email\n{0}\nExpiry:{1}", token.serialNumber, expiryDate.Value);
            }
        }

        /// <summary>
        /// Copies the secure text into an unmanaged Unicode buffer and reads it into a managed
        /// string. The finally block zeroes and frees the buffer even if the read throws. Null or
        /// empty input gives an empty string. Encryption uses the same fixed key as LoadPassword,
        /// so the two must stay matched.
        /// </summary>
        public static string SavePassword(SecureString secureText)
        {
            if (secureText != null && secureText.Length > 0)
            {
                string plainText;
                IntPtr pointer = Marshal.SecureStringToGlobalAllocUnicode(secureText);
                try { plainText = Marshal.PtrToStringUni(pointer); }
                finally { Marshal.ZeroFreeGlobalAllocUnicode(pointer); }
                return Encryption.Encrypt(plainText, "ENCRYPTION_KEY_PLACEHOLDER");
            }
            return "";
        }

        /// <summary>
        /// Unlike the SecureString overload, whitespace-only text is not encrypted and gives an
        /// empty string.
        /// </summary>
        public static string SavePassword(string plainText)
        {
            if (!string.IsNullOrWhiteSpace(plainText))
            {
                return Encryption.Encrypt(plainText, "ENCRYPTION_KEY_PLACEHOLDER");
            }
            return "";
        }

        /// <summary>
        /// Blank input returns an empty string without calling Decrypt, which keeps unset passwords
        /// in a fresh Settings readable.
        /// </summary>
        public static string LoadPassword(string encryptedText)
        {
            if (!string.IsNullOrWhiteSpace(encryptedText))
            {
                return Encryption.Decrypt(encryptedText, "ENCRYPTION_KEY_PLACEHOLDER");
            }
            return "";
        }

        /// <summary>
        /// Defaults turn on every attachment kind and shortcuts, choose SQL with Windows
        /// authentication and yearly folders, and turn off both Act connection modes. testMode,
        /// filesRequireCheckIn, destinationFolder and processAfter start null.
        /// </summary>
        public Settings()
        {
            _sqlUsername = "sa";

            _processNoteAttachments = true;
            _processHistoryAttachments = true;
            _processDocumentAttachments = true;
            _processShortCuts = true;

            _useActSDK = false;
            _useActWebApi = false;
            _useSQL = true;
            _useWindowsAuthenication = true;
            _useYearlyFolder = true;
            _processActivityAttachments = true;
            _actWebApiUrl = "";
        }
    }
}
