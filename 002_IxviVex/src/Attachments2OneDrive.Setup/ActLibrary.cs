using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using Act.Framework;
using System.Reflection;
using System.Globalization;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Net.Http;


namespace IxviVex
{
    /// <summary>
    /// Singleton class that provides access to the Act! framework and a set of common helper functions.
    /// isLoggedIn will throw a NotLoggedOnException error if no database is logged on.
    /// </summary>
    public class ActLibrary
    {
        /// <summary>
        /// Holds the most recently constructed library. The instance setter lets callers replace or
        /// clear it.
        /// </summary>
        private static ActLibrary _instance;

        /// <summary>
        /// The maximum length of a character field.
        /// </summary>
        public static int MaximumCharacterFieldLength = 450;

        /// <summary>
        /// Provides access to the required Act Add-On Framework object.
        /// </summary>
        public ActFramework actfwk;

        /// <summary>
        /// The assembly object that refers to the DLL that has invoked this singleton class, if any.
        /// </summary>
        public Assembly Plugin;

        /// <summary>
        /// The earliest date accepted by Act!
        /// </summary>
        public static DateTime actMinDate = new DateTime(1754, 1, 1, 0, 30, 0);

        /// <summary>
        /// The latest date accepted by Act!
        /// </summary>
        public static DateTime actMaxDate = new DateTime(3000, 1, 1, 0, 30, 0);

        /// <summary>
        /// The earliest date accepted by a small date field.
        /// </summary>
        public static DateTime actSmallDateMin = new DateTime(1900, 1, 2);


        #region declare-extensions

        public IxviVex.ActDatabase actDB;
        public IxviVex.Activities Activities;
        public IxviVex.Companies Companies;
        public IxviVex.Contacts Contacts;
        public IxviVex.Groups Groups;
        public IxviVex.Histories Histories;
        public IxviVex.MutableEntities MutableEntities;
        public IxviVex.Opportunities Opportunities;
        public IxviVex.PickLists PickLists;
        public IxviVex.Relationships Relationships;
        public IxviVex.Teams Teams;
        public IxviVex.Users Users;

        #endregion

        #region Instance

        /// <summary>
        /// Provides an instance of the interface.
        /// </summary>
        /// <returns></returns>
        public static ActLibrary instance
        {
            get { return ActLibrary._instance; }
            set { ActLibrary._instance = value; }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Logon to the Act! database using the provided credentials.
        /// </summary>
        /// <param name="_DatabaseName"></param>
        /// <param name="_DatabaseHost"></param>
        /// <param name="_Username"></param>
        /// <param name="_Password"></param>
        /// <param name="_SurpressVersionChecks"></param>
        public ActLibrary(string _DatabaseName, string _DatabaseHost, string _Username, string _Password, Boolean _SurpressVersionChecks = false)
        {
            this.actfwk = new ActFramework();

            // A blank host falls back to the local machine, and a null password becomes an empty
            // string before logon.
            if (String.IsNullOrWhiteSpace(_DatabaseHost))
                _DatabaseHost = "localhost";

            if (_Password == null)
                _Password = String.Empty;

            // The version-check path passes the application name, five boolean flags and a
            // LogonTrack value positionally, so their order must match the LogOn overload being
            // invoked. The other path uses the four-argument LogOn.
            if (_SurpressVersionChecks)
                Reflection.invokeMethod(actfwk, "LogOn", new object[] { _Username, _Password, "IXVIVEX", _DatabaseHost, _DatabaseName, true, true, true, true, true, LogonTrack.PlugInOnly });
            else
                actfwk.LogOn(_Username, _Password, _DatabaseHost, _DatabaseName);

            initialiseMembers();

            // The singleton is replaced only after logon and member setup succeed, so an exception
            // from either leaves any earlier instance in place.
            instance = this;
        }

        /// <summary>
        /// Construct the interface using an existing Act Framework reference.
        /// </summary>
        /// <param name="_ActFramework">The instance of the ActFramework object to supply to the interface.</param>
        public ActLibrary(ActFramework _ActFramework)
        {
            // No logon happens here. The supplied framework is used in whatever state it is in,
            // and isLoggedIn reports whether it is usable.
            this.actfwk = _ActFramework;

            initialiseMembers();

            instance = this;
        }

        private void initialiseMembers()
        {
            // actfwk must already be assigned when this runs. ActDatabase receives the framework
            // directly, and the other helpers receive this library.
            this.actDB = new IxviVex.ActDatabase(this.actfwk);
            this.Activities = new IxviVex.Activities(this);
            this.Companies = new IxviVex.Companies(this);
            this.Contacts = new IxviVex.Contacts(this);
            this.Groups = new IxviVex.Groups(this);
            this.Histories = new IxviVex.Histories(this);
            this.MutableEntities = new IxviVex.MutableEntities(this);
            this.Opportunities = new IxviVex.Opportunities(this);
            this.PickLists = new IxviVex.PickLists(this);
            this.Relationships = new IxviVex.Relationships(this);
            this.Teams = new IxviVex.Teams(this);
            this.Users = new IxviVex.Users(this);

            this.Plugin = new Assembly((System.Reflection.Assembly)null);
        }
        #endregion

        #region Act! Framework Related Properties
        /// <summary>
        /// Checks to see if a database is logged in.
        /// </summary>
        /// <returns>True, if an ActFramework object reference is available and logged on;
        /// otherwise a NotLoggedOnException is thrown.</returns>
        public Boolean isLoggedIn()
        {
            // This never returns false. A missing framework, or one that is not logged on, throws
            // NotLoggedOnException, so callers use it as a guard.
            if (this.actfwk == null || !this.actfwk.IsLoggedOn)
                throw new NotLoggedOnException();

            return true;
        }
        #endregion

        #region "Path" related functions
        /// <summary>
        /// Retrieve the current working folder path, ending with a path separator.
        /// </summary>
        /// <returns></returns>
        public static string getExecutingPath()
        {
            var retval = default(string);

            // This is the process working directory, not the folder of this assembly, so the
            // result changes whenever the working directory does. A trailing backslash is added
            // unless one is already there.
            retval = (string)Directory.GetCurrentDirectory();

            if (String.IsNullOrEmpty(retval) || retval.EndsWith(@"\"))
                return retval;

            return retval + @"\";
        }

        /// <summary>
        /// Retrieve the installation path containing the plugins directory.
        /// </summary>
        public string installpath
        {
            get
            {
                string v = default;

                // The registry is read on every access. The result always ends with a backslash,
                // and falls back to the default install folder when the value is missing or blank.
                clsRegistry reg = new clsRegistry();
                v = reg.GetStringValue(Microsoft.Win32.Registry.LocalMachine, @"Software\Interact Software\Act365\8.0", @"InstallPath");
                if (String.IsNullOrEmpty(v) || String.IsNullOrWhiteSpace(v))
                {
                    // Default installation folder
                    v = (@"C:\Program Files (x86)\Interact Software\Act for Windows Desktop");
                }

                if (v.EndsWith("\\"))
                    return v;

                return v + "\\";
            }
        }

        /// <summary>
        /// Retrieve the installation path containing the database and layout folders
        /// </summary>
        public string layoutpath
        {
            get
            {
                return (string)this.databasepath + @"\Layout";
            }
        }

        /// <summary>
        /// Retrieve the installation path containing the database and report folders
        /// </summary>
        public string reportpath
        {
            get
            {
                return (string)this.databasepath + @"\Reports";
            }
        }

        /// <summary>
        /// Retrieve the installation path containing the database and templates folders
        /// </summary>
        public string templatepath
        {
            get
            {
                return this.databasepath + @"\Templates";
            }
        }

        /// <summary>
        /// Retrieve the installation path containing the database and Act! dashboards folders
        /// </summary>
        public string dashboardpath
        {
            get
            {
                return this.databasepath + @"\Act! Dashboards";
            }
        }

        public string attachmentpath
        {
            get
            {
                return this.databasepath + @"\Attachments";
            }
        }

        /// <summary>
        /// Retrieve the installation path containing the database and attachments folders
        /// </summary>
        public string databasepath
        {
            get
            {
                // The database-relative paths all derive from this workgroup path by appending
                // "\Name", so it is used without a trailing separator. It needs a logged-on
                // framework.
                return this.actfwk.SupplementalFileManager.Workgroup.Path;
            }
        }

        /// <summary>
        /// Retrieve the installation path containing the database Files folder
        /// </summary>
        public string GetDatabaseFilesFolder(string SUBFOLDER)
        {
            return string.Format(@"{0}\Files\{1}", databasepath, SUBFOLDER);
        }

        /// <summary>
        /// Retrieve the installation path containing the plugins folder
        /// </summary>
        public string PluginsFolder
        {
            get { return string.Format(@"{0}\plugins", installpath); }
        }

        /// <summary>
        /// Produces the AppData path to a specific file
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static string getAppDataFileName(string filename)
        {
            string path = default;
            // The folder is created if missing, as a side effect of asking for a file name; the
            // file itself is not created.
            path = string.Format(@"{0}\ACTTODAY\Pie", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            return string.Format(@"{0}\ACTTODAY\Pie\{1}", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), filename);
        }

        /// <summary>
        /// Produces the DBFiles file path to a specific file
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public string getDBFilesFileName(string filename)
        {
            return string.Format(@"{0}\Files\{1}", databasepath, filename);
        }

        /// <summary>
        /// Produces the template file path to a specific file
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public string getTemplateFileName(string filename)
        {
            return string.Format(@"{0}\{1}", templatepath, filename);
        }

        /// <summary>
        /// Produces the reports file path to a specific file
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public string getReportFileName(string filename)
        {
            return string.Format(@"{0}\{1}", reportpath, filename);
        }

        /// <summary>
        /// Produces the attachments file path to a specific file
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public string getAttachmentsFileName(string filename)
        {
            return string.Format(@"{0}\{1}", attachmentpath, filename);
        }

        /// <summary>
        /// Invalid file name characters are removed, not replaced, and a null name throws.
        /// </summary>
        public static string getTempFileName(string filename)
        {
            // Remove the characters that are not valid in a file name.
            string filename2 = String.Join("", filename.Split(System.IO.Path.GetInvalidFileNameChars()));

            // GetTempPath already ends with a separator, so the cleaned name is appended directly.
            return string.Format(@"{0}{1}", System.IO.Path.GetTempPath(), filename2);
        }

        /// <summary>
        /// If the template file doesn't exist, gets the most recently modified template file matching the name with a wildcard.
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="checkstartswith"></param>
        /// <returns></returns>
        public string getTemplateFileName(string filename, bool checkstartswith)
        {
            string x = null;
            // When the exact file is missing, the wildcard goes before the extension, so
            // "Letter.docx" searches "Letter*.docx"; a name without an extension gets a trailing
            // '*'. Only the templates folder itself is searched. The last entry after sorting with
            // SortFileInfo_ByModifiedDate is returned, or null when nothing matches.
            if (!File.Exists(string.Format(@"{0}\{1}", templatepath, filename)))
            {
                // place the wildcard character in front of the file extension
                var index = filename.LastIndexOf('.');
                if (index > -1)
                    x = filename.Insert(index, "*");
                else
                    x = filename + "*";

                var fi = new DirectoryInfo(templatepath).GetFiles(x, SearchOption.TopDirectoryOnly);
                if (fi.Length > 0)
                {
                    List<FileInfo> ff = new List<FileInfo>(fi);
                    ff.Sort(new SortFileInfo_ByModifiedDate());

                    return ff[ff.Count() - 1].FullName;
                }
            }
            else
                return string.Format(@"{0}\{1}", templatepath, filename);

            return null;
        }

        /// <summary>
        /// Produces the plugins file path to a specific file
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public string getPluginsFileName(string filename)
        {
            return string.Format(@"{0}\plugins\{1}", installpath, filename);
        }

        /// <summary>
        /// Produces the tools file path to a specific file
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public string getToolsFileName(string filename)
        {
            return string.Format(@"{0}\Tools\{1}", installpath, filename);
        }

        /// <summary>
        /// Gets the filename as if it was on the desktop
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public string getDesktopFileName(string filename)
        {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory) + @"\" + string.Join("", filename.Split(System.IO.Path.GetInvalidFileNameChars()));
        }
        #endregion

        #region Formatting Functions
        /// <summary>
        /// Formats the provided phone number into dash-separated groups of digits
        /// </summary>
        /// <param name="PHONE">Raw phone number</param>
        /// <returns>Formatted number or string</returns>
        public static string Format_Phone(string PHONE)
        {
            StringBuilder sb;
            string num;
            string strReturn;

            if (string.IsNullOrEmpty(PHONE))
                return "";

            sb = new StringBuilder();
            string numr = PHONE;
            // Only digits are kept for grouping, so spaces, brackets and '+' are ignored.
            for (int i = 0; i < numr.Length; i++)
            {
                char c = numr[i];
                if (char.IsDigit(c))
                    sb.Append(c);
            }

            num = sb.ToString();

            if (!string.IsNullOrEmpty(num))
            {
                // Eleven digits are grouped 2-3-3-3, so "61212345678" gives "61-212-345-678". Ten
                // digits are grouped 4-3-3, so "0412345678" gives "0412-345-678". Any other digit
                // count returns the original input, not the digits.
                if (num.Length == 11)
                {
                    strReturn = string.Concat(
                        num[0].ToString(),
                        num[1].ToString(),
                        "-",
                        num.Substring(2, 3),
                        "-",
                        num.Substring(5, 3),
                        "-",
                        num.Substring(8));
                }
                else if (num.Length == 10)
                {
                    strReturn = string.Concat(
                        num.Substring(0, 4),
                        "-",
                        num.Substring(4, 3),
                        "-",
                        num.Substring(7, 3));
                }
                else
                    strReturn = PHONE;
            }
            else
                strReturn = PHONE;

            return strReturn;
        }

        /// <summary>
        /// Formats the raw number into a nicely displayed phone number.
        /// </summary>
        /// <param name="rawNumber">The raw number text.</param>
        /// <param name="countryName">The country associated with the number and mask.</param>
        /// <param name="removeCountryCode">True to remove a dialing prefix from the number display.</param>
        /// <returns>A formatted Act! phone number.</returns>
        /// <remarks>This function will not change a phone number, it just formats it for display.</remarks>
        public Act.Framework.Phones.PhoneNumber formatPhone(string rawNumber, string countryName, bool removeCountryCode)
        {
            Act.Framework.Phones.Mask mask = default;
            string displayNumber = default;
            int countryCode;

            // A missing country defaults to "United States".
            if (countryName == null || countryName == "")
                countryName = "United States";

            countryCode = this.actfwk.PhoneManager.GetCountryCodeFromCountry(countryName);

            mask = (Act.Framework.Phones.Mask)this.actfwk.PhoneManager.GetDefaultMask(countryName, true);

            displayNumber = rawNumber.TrimStart(new char[] { ' ' });

            // Only the display text loses the country-code prefix; the raw number stays whole.
            // With code 61, "61298765432" displays as "298765432". Only leading spaces are
            // trimmed, so a leading '+' stops the prefix from matching.
            if (removeCountryCode)
            {
                if (displayNumber.StartsWith(countryCode.ToString()))
                    displayNumber = displayNumber.Substring(countryCode.ToString().Length);
            }

            return new Act.Framework.Phones.PhoneNumber(displayNumber, rawNumber, mask, countryCode);
        }

        /// <summary>
        /// Formats the raw number into a nicely displayed phone number. This version takes a Act! phone country "external ID".
        /// </summary>
        /// <param name="rawNumber">The raw number text.</param>
        /// <param name="countryCodeString">The Act! phone country external ID</param>
        /// <param name="removeCountryCode">True to remove a dialing prefix from the number display.</param>
        /// <returns>A formatted Act! phone number.</returns>
        /// <remarks>This function will not change a phone number, it just formats it for display.</remarks>
        public Act.Framework.Phones.PhoneNumber formatPhoneNumber(string rawNumber, string countryCodeString, bool removeCountryCode)
        {
            Act.Framework.Phones.Mask mask;
            string countryName;
            int countryCode;
            string retval;

            // A blank code defaults to 61. Non-numeric text throws FormatException, and values
            // beyond the Int16 range throw OverflowException, as Convert.ToInt16 does.
            countryCode = (!String.IsNullOrWhiteSpace(countryCodeString) ? Convert.ToInt16(countryCodeString) : 61);
            countryName = (string)this.actfwk.PhoneManager.GetCountryFromCountryCode(countryCode);

            mask = (Act.Framework.Phones.Mask)this.actfwk.PhoneManager.GetDefaultMask(countryName, true);

            retval = rawNumber.TrimStart(new Char[] { ' ' });

            if (removeCountryCode && retval.StartsWith(countryCode.ToString()))
                retval = retval.Substring(countryCode.ToString().Length);

            return new Act.Framework.Phones.PhoneNumber(retval, rawNumber, mask, countryCode);
        }
        #endregion

        #region Time and Duration Functions
        /// <summary>
        /// Returns weekdays only including the provided number of days
        /// </summary>
        /// <param name="STARTDATE"></param>
        /// <param name="ADD_DAYS"></param>
        /// <returns></returns>
        public static DateTime AddBusinessDays(DateTime STARTDATE, int ADD_DAYS)
        {
            DateTime retdate = default;
            int counter;

            // The start date itself is never moved, so adding 0 days returns it even when it falls
            // on a weekend. Each counted day that lands on a Saturday or Sunday is pushed to the
            // next Monday going forward, or back to the previous Friday going backward. Friday
            // plus 1 gives Monday, and Monday minus 1 gives Friday.
            retdate = STARTDATE;

            if (ADD_DAYS >= 0)
            {
                // Look forward
                for (counter = 0; counter < ADD_DAYS; counter++)
                {
                    retdate = retdate.AddDays(1);

                    // Is it weekend? Move on to the Monday
                    if (retdate.DayOfWeek == DayOfWeek.Saturday)
                        retdate = retdate.AddDays(2);
                    else if (retdate.DayOfWeek == DayOfWeek.Sunday)
                        retdate = retdate.AddDays(1);
                }
            }
            else
            {
                // Looking backwards
                for (counter = 0; counter > ADD_DAYS; counter--)
                {
                    retdate = retdate.AddDays(-1);

                    // Is it weekend? Move back to the Friday
                    if (retdate.DayOfWeek == DayOfWeek.Saturday)
                        retdate = retdate.AddDays(-1);
                    else if (retdate.DayOfWeek == DayOfWeek.Sunday)
                        retdate = retdate.AddDays(-2);
                }
            }

            return retdate;
        }

        #region TimeSpan Support Functions (String Value to TimeSpan and TimeSpan to String Value)
        /// <summary>
        /// Convert a well-formed duration into a TimeSpan object, including fractions of a time unit.
        /// </summary>
        /// <param name="DURATION_STRING">The string containing the duration value, such as "5 days"</param>
        /// <returns></returns>
        public static System.TimeSpan ParseDuration(string DURATION_STRING)
        {
            return Act.Framework.Activities.ActivityDateTimeUtilities.ParseDurationString(DURATION_STRING);
        }

        /// <summary>
        /// Formats a Duration (TimeSpan) as a string with units
        /// </summary>
        /// <param name="DURATION"></param>
        /// <returns></returns>
        public string Time_ToString(TimeSpan DURATION)
        {
            return Act.Framework.Activities.ActivityDateTimeUtilities.DurationString(DURATION, false);
        }
        #endregion

        #region DateTime Support Functions

        /// <summary>
        /// Attempts multiple date and time formats to resolve into a DateTime object
        /// </summary>
        /// <param name="dateStr">String in a representation of a date value in a commen format</param>
        /// <returns>A DateTime object with the closest corresponding date and time</returns>
        public DateTime? parseDate(string dateStr)
        {
            try
            {
                IFormatProvider culture = new CultureInfo("en-US", true);
                string[] formats = { 
                    "M/d/yy", "M/d/yyyy", "M-d-yyyy",
                    "MM/dd/yy", "MM-dd-yy",
                    "MM/dd/yyyy", "MM-dd-yyyy",
                    "yyyy-MM-dd HH:mm:ss",
                    "ddd dd MMM yyyy",
                    "ddd, d MMM yyyy",
                    "dd-MMM-yy"};
                // The formats are tried under en-US rules with surrounding white space allowed.
                // Any failure, including a null string, lands in the catch and yields null rather
                // than an exception.
                DateTime dt = DateTime.ParseExact(dateStr, formats, culture, DateTimeStyles.AllowWhiteSpaces);

                // A year before actMinDate's year is rebuilt as "20" plus its last two digits,
                // keeping month, day and time. A year parsed as 1024 becomes 2024, and years from
                // 1754 on pass through untouched.
                if (dt.Year < actMinDate.Year)
                {
                    int newYear = Convert.ToInt32("20" + dt.Year.ToString().Substring(2));
                    dt = dt.AddYears(newYear - dt.Year);
                }
                return dt;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Uses DateTime.ParseExact to resolve a date string with a DateTime object using the specified format provider.
        /// </summary>
        /// <param name="dateStr">String in a representation of a date value in a commen format</param>
        /// <param name="dateFormat">The specified format to use for conversion.</param>
        /// <returns>A DateTime object with the closest corresponding date and time</returns>
        public DateTime? parseDate(string dateStr, string dateFormat)
        {
            try
            {
                string[] formats = { dateFormat };
                // An empty or null format falls back to DateTime.Parse under the current culture,
                // so the same text can parse differently from one machine to another.
                DateTime dt = !string.IsNullOrEmpty(dateFormat) ? DateTime.ParseExact(dateStr, formats, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces) : DateTime.Parse(dateStr);

                // This is the same year rebuild as the single-argument overload, so 1024 becomes
                // 2024.
                if (dt.Year < actMinDate.Year)
                {
                    int newYear = Convert.ToInt32("20" + dt.Year.ToString().Substring(2));
                    dt = dt.AddYears(newYear - dt.Year);
                }
                return dt;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Attempts to match the text entered with a valid time format
        /// </summary>
        /// <param name="dateStr"></param>
        /// <returns></returns>
        public DateTime? parseTime(string dateStr)
        {
            try
            {
                IFormatProvider culture = new CultureInfo("en-US", true);
                string[] formats = {
                    "H:m tt",
                    "H:m:s tt",
                    "HH:mm tt",
                    "HH:mm:ss" };

                // These formats hold only a time, so the date part of the result is the current
                // date.
                DateTime dt = DateTime.ParseExact(dateStr, formats, culture, DateTimeStyles.AllowWhiteSpaces);

                return dt;
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// Calculates PRECISE difference between to dates, precise to X decimal points in months
        /// </summary>
        /// <param name="startDateTime">Date from</param>
        /// <param name="endDateTime">Date to</param>
        /// <returns>A double of the differnece between the two dates</returns>
        public static double ReturnDiffereceBetweenTwoDatesInMonths(System.DateTime startDateTime, System.DateTime endDateTime)
        {

            double retVal = 0.0;
            double restMonthDays = 0.0;

            DateTime addingStartDateTime = startDateTime;

            // Whole months are counted by stepping AddMonths from the start until one more month
            // would reach or pass the end. The leftover days are divided by the length of the end
            // date's month. Starting on the 10th and ending on the 20th two months later gives 2
            // whole months plus 10 days over a 30-day month, about 2.33. An end at or before the
            // start returns 0.
            while (true)
            {

                if (endDateTime <= addingStartDateTime.AddMonths(1))
                {
                    break;
                }

                retVal++;
                addingStartDateTime = addingStartDateTime.AddMonths(1);
            }

            TimeSpan restTimeSpan;

            if (endDateTime > addingStartDateTime)
            {
                restTimeSpan = endDateTime.Subtract(addingStartDateTime);
                restMonthDays = restTimeSpan.TotalDays;
            }
            else
            {
                restMonthDays = 0;
            }

            return retVal + (restMonthDays / DateTime.DaysInMonth(endDateTime.Year, endDateTime.Month));
        }


        /// <summary>
        /// Checks a specified date to see if it falls on a Sunday or Saturday
        /// </summary>
        /// <param name="_date">The date to be evaluated</param>
        /// <returns>True if it's between Saturday and Sunday</returns>
        public Boolean isWeekend(System.DateTime _date)
        {
            if (_date.DayOfWeek == System.DayOfWeek.Saturday || _date.DayOfWeek == System.DayOfWeek.Sunday)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Checks if the date provided is a week day.
        /// </summary>
        /// <param name="_date"></param>
        /// <returns></returns>
        public Boolean isWorkDay(System.DateTime _date)
        {
            return !isWeekend(_date);
        }

        /// <summary>
        /// Converts the name of a unit of time into the corresponding time unit
        /// </summary>
        /// <param name="_tu">The name of the unit of time to be evaluated. EG "WEEKS" for weeks</param>
        /// <returns>Either TimeUnits.DAYS or whichever unit of time is equivalent to the following string passed</returns>
        public TimeUnits getTimeUnit(string _tu)
        {
            string temp = default;

            // A null name throws here. Matching ignores case, and any name not listed, including
            // singular forms such as "DAY", maps to DAYS.
            temp = _tu.ToUpper();

            switch (temp)
            {
                case "SECONDS":
                    return TimeUnits.SECONDS;

                case "MINUTES":
                    return TimeUnits.MINUTES;

                case "HOURS":
                    return TimeUnits.HOURS;

                case "DAYS":
                    return TimeUnits.DAYS;

                case "WEEKS":
                    return TimeUnits.WEEKS;

                case "MONTHS":
                    return TimeUnits.MONTHS;

                case "YEARS":
                    return TimeUnits.YEARS;
            }

            return TimeUnits.DAYS;
        }

        /// <summary>
        /// Pluralizes a string
        /// </summary>
        /// <param name="count"></param>
        /// <param name="singleSuffix"></param>
        /// <param name="puralSuffix"></param>
        /// <returns></returns>
        public static String Plural(int count, string singleSuffix = "", string puralSuffix = "s")
        {
            // Only the suffix is returned, not the word. Any count other than exactly 1, including
            // 0 and negatives, gets the plural suffix.
            if (count == 1)
            {
                return singleSuffix;
            }
            else
            {
                return puralSuffix;
            }
        }
        #endregion
        #endregion

        #region String Functions
        /// <summary>
        /// Cleans up a filename to convert invalid filename characters using a preset parameters
        /// </summary>
        /// <param name="FILENAME">A filename to be evaluated</param>
        /// <returns>A filename compatible with NTFS filesystems</returns>
        public static string CleanFilename(string FILENAME)
        {
            string retval;
            List<char> invalidfilechars;
            string s;
            int i;
            char c;

            retval = "";

            // Get the list of invalid characters and compare against it
            invalidfilechars = new List<char>(System.IO.Path.GetInvalidFileNameChars());
            // Adding '/' to the platform's invalid characters ensures it is always stripped.
            // Characters are dropped, not replaced, and a null name throws.
            invalidfilechars.Add('/');
            // Hack to include the forward slash in the comparison.
            s = FILENAME;
            for (i = 0; i < s.Length; i++)
            {
                c = s[i];
                if (invalidfilechars.Contains(c))
                    continue;

                retval += c.ToString();
            }

            return retval;
        }

        /// <summary>
        /// Cleans up a filename to convert invalid filename characters using a custom character to replace invalid characters
        /// </summary>
        /// <param name="FILENAME">A filename to be evaluated</param>
        /// <param name="REPLACE_CHAR">A character used to replace all invalid characters</param>
        /// <returns></returns>
        public static string CleanFilename(string FILENAME, string REPLACE_CHAR)
        {
            string retval;
            List<char> invalidfilechars;
            string s;
            int i;
            char c;

            retval = "";


            // Get the list of invalid characters and compare against it
            invalidfilechars = new List<char>(System.IO.Path.GetInvalidFileNameChars());
            invalidfilechars.Add('/');
            // Hack to include the forward slash in the comparison.
            s = FILENAME;
            for (i = 0; i < s.Length; i++)
            {
                c = s[i];
                if (invalidfilechars.Contains(c))
                {
                    // An empty or null replacement drops the character instead, matching the
                    // one-argument overload.
                    if (String.IsNullOrEmpty(REPLACE_CHAR))
                        continue;
                    retval += REPLACE_CHAR;
                    continue;
                }

                retval += c.ToString();
            }

            return retval;
        }

        /// <summary>
        /// Converts a list of strings into a single semi-colon separated string.
        /// </summary>
        /// <param name="OBJECTS">The list to be converted.</param>
        /// <returns>A semi-colon separated string.</returns>
        public static string ListToString(List<string> OBJECTS)
        {
            StringBuilder sb = new StringBuilder();

            foreach (string s in OBJECTS)
            {
                try
                {
                    sb.AppendFormat("{0};", s);
                }
                catch { }
            }

            // Items are joined with ';', then every trailing ';' and space is trimmed. Trailing
            // empty items and trailing spaces on the last item vanish, so ["a", "b", ""] gives
            // "a;b". Null items become empty entries.
            return sb.ToString().TrimEnd(new char[] { ';', ' ' });
        }


        /// <summary>
        /// Converts a semi-colon separated string into a list of strings.
        /// </summary>
        /// <param name="STRING">The string to be converted.</param>
        /// <returns>A List of strings.</returns>
        public static List<string> StringToList(string STRING)
        {
            List<string> objs = new List<string>();
            // Empty entries are dropped and each item is trimmed, so "a; b;;" gives ["a", "b"].
            // Whitespace-only pieces survive as empty strings after trimming. A null string
            // throws.
            string[] strings = STRING.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (var s in strings)
            {
                try
                {
                    objs.Add(s.Trim());
                }
                catch { }
            }

            return objs;
        }

        /// <summary>
        /// Trims a string to the specified length if the length is less than the provided text length.
        /// </summary>
        /// <param name="TEXT">The input string.</param>
        /// <param name="LENGTH">The maximum length of the string.</param>
        /// <returns></returns>
        public string TrimToLength(string TEXT, int LENGTH)
        {
            // Null and empty text pass through unchanged. LENGTH must not be negative when the
            // text is non-empty, since Substring would throw.
            if (!string.IsNullOrEmpty(TEXT))
            {
                if (TEXT.Length > LENGTH)
                    return TEXT.Substring(0, LENGTH);
                else
                    return TEXT;
            }
            else
                return TEXT;

        }

        /// <summary>
        /// Formats an ABN into ## ### ### ### format
        /// </summary>
        /// <param name="RAW_ABN"></param>
        /// <returns></returns>
        public static string Format_ABN(string RAW_ABN)
        {
            // Only strings of exactly 11 characters are regrouped, so "12345678901" gives "12 345
            // 678 901". Already-spaced input and other lengths come back unchanged, so calling it
            // twice gives the same result.
            if (!string.IsNullOrEmpty(RAW_ABN) && RAW_ABN.Length == 11)
            {
                return string.Concat(
                    RAW_ABN.Substring(0, 2),
                    " ",
                    RAW_ABN.Substring(2, 3),
                    " ",
                    RAW_ABN.Substring(5, 3),
                    " ",
                    RAW_ABN.Substring(8));
            }

            return RAW_ABN;
        }

        /// <summary>
        /// Converts state name to reduced state format (NSW)
        /// </summary>
        /// <param name="STATE"></param>
        /// <returns></returns>
        public string Get_AbbrieviatedState(string STATE)
        {
            // Values of up to three characters are taken as already abbreviated. Longer, empty or
            // null values are looked up by exact, case-sensitive match on the description in the
            // "States" pick list. A value with no match is returned unchanged.
            if (!string.IsNullOrEmpty(STATE))
            {
                if (STATE.Length <= 3)
                    return STATE;
            }

            Act.Framework.PickLists.PickList p = this.PickLists.getPickList("States", false);

            if (p != null)
            {
                foreach (Act.Framework.PickLists.PickListItem v in p.Items)
                {
                    if (v.Description == STATE)
                        return v.Value.ToString();
                }
            }

            return STATE;
        }

        /// <summary>
        /// Takes various items of an address and formats them into a comma-separated string.
        /// </summary>
        /// <param name="ADDRESS1"></param>
        /// <param name="ADDRESS2"></param>
        /// <param name="ADDRESS3"></param>
        /// <param name="SUBURB"></param>
        /// <param name="STATE"></param>
        /// <param name="POSTCODE"></param>
        /// <param name="COUNTRY"></param>
        /// <returns></returns>
        public static string Format_Address_SingleLine(string ADDRESS1, string ADDRESS2, string ADDRESS3, string SUBURB, string STATE, string POSTCODE, string COUNTRY)
        {
            StringBuilder sb;

            sb = new StringBuilder();

            // Empty or null parts are skipped, so no doubled ", " appears. Parts keep the fixed
            // order: street lines, suburb, state, postcode, country.
            if (!string.IsNullOrEmpty(ADDRESS1))
                sb.Append(ADDRESS1);
            if (!string.IsNullOrEmpty(ADDRESS2))
            {
                if (sb.Length > 0)
                    sb.Append(", ");
                sb.Append(ADDRESS2);
            }
            if (!string.IsNullOrEmpty(ADDRESS3))
            {
                if (sb.Length > 0)
                    sb.Append(", ");
                sb.Append(ADDRESS3);
            }
            if (!string.IsNullOrEmpty(SUBURB))
            {
                if (sb.Length > 0)
                    sb.Append(", ");
                sb.Append(SUBURB);
            }
            if (!string.IsNullOrEmpty(STATE))
            {
                if (sb.Length > 0)
                    sb.Append(", ");
                sb.Append(STATE);
            }
            if (!string.IsNullOrEmpty(POSTCODE))
            {
                if (sb.Length > 0)
                    sb.Append(", ");
                sb.Append(POSTCODE);
            }
            if (!string.IsNullOrEmpty(COUNTRY))
            {
                if (sb.Length > 0)
                    sb.Append(", ");
                sb.Append(COUNTRY);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Takes various items of an address and formats them into a comma-separated string.
        /// </summary>
        /// <param name="ADDRESS1"></param>
        /// <param name="ADDRESS2"></param>
        /// <param name="ADDRESS3"></param>
        /// <param name="SUBURB"></param>
        /// <param name="STATE"></param>
        /// <param name="POSTCODE"></param>
        /// <param name="COUNTRY"></param>
        /// <returns></returns>
        public static string Format_Address_CommaSeparated(string ADDRESS1, string ADDRESS2, string ADDRESS3, string SUBURB, string STATE, string POSTCODE, string COUNTRY)
        {
            StringBuilder sb;
            sb = new StringBuilder();

            // Gives the same output as Format_Address_SingleLine for the same arguments.
            if (!(string.IsNullOrEmpty(ADDRESS1)))
            {
                sb.Append(ADDRESS1);
            }

            if (!(string.IsNullOrEmpty(ADDRESS2)))
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(ADDRESS2);
            }

            if (!(string.IsNullOrEmpty(ADDRESS3)))
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(ADDRESS3);
            }

            if (!(string.IsNullOrEmpty(SUBURB)))
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(SUBURB);
            }

            if (!(string.IsNullOrEmpty(STATE)))
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(STATE);
            }

            if (!(string.IsNullOrEmpty(POSTCODE)))
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(POSTCODE);
            }

            if (!(string.IsNullOrEmpty(COUNTRY)))
            {
                if (sb.Length > 0)
                {
                    sb.Append(", ");
                }
                sb.Append(COUNTRY);
            }

            return sb.ToString();
        }
        #endregion

        #region Data type conversions
        /// <summary>
        /// Convert a string to an Integer, using the provided default value.
        /// </summary>
        /// <param name="_StringValue">The string containing the value to convert.</param>
        /// <param name="_DefaultValue">The value to return if the string does not contain an Integer.</param>
        /// <returns></returns>
        public static int convert_StringToInt(string _StringValue, int _DefaultValue)
        {
            // A null, empty or non-numeric string, or one outside the Int32 range, returns
            // _DefaultValue.
            if (Int32.TryParse(_StringValue, out int v) == true)
                return v;

            return _DefaultValue;
        }

        /// <summary>
        /// Extracts a value pre-fixed with the dollar sign in a string, such as "$146.00 / month"
        /// </summary>
        /// <param name="STR"></param>
        /// <returns></returns>
        public static decimal? ExtractDollarValue(string STR)
        {
            string sValue = string.Empty;
            bool gettingValue = false;
            bool decFound = false; //Can only be one decimal point in the value
            decimal retVal;

            // Digits after the first '$' are collected until the first character that is neither a
            // digit nor the single allowed decimal point. "$146.00 / month" gives 146.00. A string
            // with no '$', or no digits after it, returns null, and a null STR throws.
            foreach (char c in STR)
            {
                if (c == '$')
                {
                    gettingValue = true; //We've found the beginning of a value
                }
                else if (gettingValue)
                {
                    if (Char.IsDigit(c))
                    {
                        sValue += c;
                    }
                    else if (c == '.' && !decFound)
                    {
                        sValue += c;
                        decFound = true; //And now we need to find the end of the value
                    }
                    else
                        break;
                }
            }

            // A trailing point such as "$12." is trimmed before parsing so it reads as 12. Parsing
            // follows the current culture's number rules.
            if (!string.IsNullOrEmpty(sValue) && decimal.TryParse(sValue.TrimEnd('.'), out retVal))
                return retVal;
            else
                return null;
        }

        /// <summary>
        /// Extracts a value pre-fixed with the dollar sign in a string, returns a double instead of a decimal
        /// </summary>
        /// <param name="STR"></param>
        /// <returns></returns>
        public static double? ExtractDollarValue_AsDouble(string STR)
        {
            string sValue = string.Empty;
            bool gettingValue = false;
            bool decFound = false; //Can only be one decimal point in the value
            double retVal;

            // This is the same scan as ExtractDollarValue, but it returns a double.
            foreach (char c in STR)
            {
                if (c == '$')
                {
                    gettingValue = true; //We've found the beginning of a value
                }
                else if (gettingValue)
                {
                    if (Char.IsDigit(c))
                    {
                        sValue += c;
                    }
                    else if (c == '.' && !decFound)
                    {
                        sValue += c;
                        decFound = true; //And now we need to find the end of the value
                    }
                    else
                        break;
                }
            }
            if (!string.IsNullOrEmpty(sValue) && double.TryParse(sValue.TrimEnd('.'), out retVal))
                return retVal;
            else
                return null;
        }

        /// <summary>
        /// Extracts a dollar value from a string which contains a dollar sign (eg '$')
        /// </summary>
        /// <param name="STR"></param>
        /// <param name="STR_WITHOUTDOLLAR"></param>
        /// <returns></returns>
        public static decimal? ExtractDollarValue(string STR, out string STR_WITHOUTDOLLAR)
        {
            string sValue;
            bool gettingValue;
            bool decFound; //Can only be one decimal point in the value
            decimal retVal;
            STR_WITHOUTDOLLAR = sValue = string.Empty;

            gettingValue = false;
            decFound = false;
            // Each '$' restarts the captured amount, so when several amounts appear the last one
            // is returned. The character that ends an amount, and everything outside amounts, goes
            // into STR_WITHOUTDOLLAR; the '$' signs are dropped. "$146.00 / month" gives 146.00
            // and "/ month".
            foreach (char c in STR)
            {
                if (c == '$')
                {
                    gettingValue = true; //We've found the beginning of a value
                    sValue = "";
                }
                else if (gettingValue)
                {
                    if (Char.IsDigit(c))
                    {
                        sValue += c;
                    }
                    else if (c == '.' && !decFound)
                    {
                        sValue += c;
                        decFound = true; //And now we need to find the end of the value
                    }
                    else
                    {
                        gettingValue = false;
                        STR_WITHOUTDOLLAR += c;
                    }
                }
                else
                {
                    STR_WITHOUTDOLLAR += c;
                }
            }

            if (!string.IsNullOrEmpty(STR_WITHOUTDOLLAR))
                STR_WITHOUTDOLLAR = STR_WITHOUTDOLLAR.Trim();

            if (!string.IsNullOrEmpty(sValue) && decimal.TryParse(sValue.TrimEnd('.'), out retVal))
                return retVal;
            else
                return null;
        }

        /// <summary>
        /// Convert a string to a Decimal, using the provided default value.
        /// </summary>
        /// <param name="_StringValue">The string containing the value to convert.</param>
        /// <param name="_DefaultValue">The value to return if the string does not contain a Decimal.</param>
        /// <returns></returns>
        public static decimal convert_StringToDecimal(string _StringValue, decimal _DefaultValue)
        {
            // '$' signs are removed before parsing, which uses the current culture. A null string
            // throws.
            if (decimal.TryParse(_StringValue.Replace("$", ""), out decimal v) == true)
                return v;

            return _DefaultValue;
        }

        /// <summary>
        /// Steps through the decimal value to ensure we're not formatting a number that's equal to decimal.Zero;
        /// </summary>
        /// <param name="_Value">Value to be evaluated</param>
        /// <returns>A decimal value or string of length 0. This value is indended to be used in data binding.</returns>
        public static object formatDecimalValue(decimal _Value)
        {
            // Zero returns an empty string so bound controls show a blank. Callers receive object
            // and must handle both a string and a decimal.
            if (_Value == decimal.Zero)
                return "";
            else
                return _Value;
        }

        /// <summary>
        /// Check to see if the provided DateTime is set to MinValue, and return string.Empty
        /// </summary>
        /// <param name="_Value"></param>
        /// <returns></returns>
        public static object formatDateValue(DateTime _Value)
        {
            // Both DateTime.MinValue and MaxValue are treated as unset. The format puts the day
            // first, with neither day nor month padded.
            if (_Value == DateTime.MinValue || _Value == DateTime.MaxValue)
                return string.Empty;
            else
                return _Value.ToString("d/M/yyyy");
        }

        /// <summary>
        /// Check to see if the provided DateTime is set to MinValue, and return string.Empty
        /// </summary>
        /// <param name="_Value"></param>
        /// <returns></returns>
        public static object formatDateTimeValue(DateTime _Value)
        {
            // The day is two digits, the month has no leading zero, and the time is 24-hour.
            if (_Value == DateTime.MinValue || _Value == DateTime.MaxValue)
                return string.Empty;
            else
                return _Value.ToString("dd-M-yyyy HH:mm:ss");
        }

        /// <summary>
        /// Check to see if the provided DateTime is set to MinValue, and return string.Empty
        /// </summary>
        /// <param name="_Value"></param>
        /// <returns></returns>
        public static object formatTimeValue(DateTime _Value)
        {
            // ToShortTimeString follows the current culture.
            if (_Value == DateTime.MinValue || _Value == DateTime.MaxValue)
                return string.Empty;
            else
                return _Value.ToShortTimeString();
        }

        /// <summary>
        /// Checks to see if the passed timespan is zero hours or zero minutes and returns "" if so. Otherwise it formats.
        /// </summary>
        /// <param name="_Value"></param>
        /// <returns></returns>
        public static string formatTimeValue(TimeSpan _Value)
        {
            string retval = string.Empty;

            // Only the Hours and Minutes components are read, not totals, so whole days and
            // seconds are ignored and exactly one day returns "". One hour thirty gives "1 hr 30
            // mins". Two hours gives "2 hrs " with a trailing space.
            if (_Value.Hours != 0 || _Value.Minutes != 0)
            {
                retval = string.Empty;
                if (_Value.Hours != 0)
                    retval += string.Format("{0} hr{1} ", _Value.Hours, _Value.Hours > 1 ? "s" : "");

                if (_Value.Minutes != 0)
                    retval += string.Format("{0} min{1}", _Value.Minutes, _Value.Minutes > 1 ? "s" : "");

                return retval;
            }

            return retval;
        }
        #endregion

        #region Data Format functions
        public static bool validate_EmailAddress(object _EmailAddress)
        {
            // Null or empty input returns true, so a blank field passes. Only a non-empty value is
            // checked against the pattern, which requires a final label of at least two letters.
            if (_EmailAddress != null && _EmailAddress.ToString() != "")
            {
                Regex clsRegex = new Regex(@"^[-!#$%&'*+\\.?/^_`{}~\w]+@[a-zA-Z0-9][\w-]*(\.[a-zA-Z0-9][\w-]*)*\.[a-zA-Z]{2,}$");

                if (clsRegex.IsMatch(_EmailAddress.ToString()) == false)
                    return false;
            }

            return true;
        }

        #endregion

        #region RTF and HTML support functions
        /// <summary>
        /// Removes HTML markup from a HTML/RTF formatted string.
        /// </summary>
        /// <param name="formattedText">The formatted string to be evaluated.</param>
        /// <returns>Plain text</returns>
        public static string clean_Details(string formattedText)
        {
            // RTF is recognised only by a leading "{\rtf". HTML is recognised by "<html>"
            // anywhere, in any case, or by a leading "<!DOCTYPE" in exact case. Leading white
            // space defeats both prefix checks. Blank text and anything else come back unchanged.
            if (string.IsNullOrEmpty(formattedText) || string.IsNullOrWhiteSpace(formattedText))
                return formattedText;

            if (formattedText.StartsWith("{\\rtf"))
            {
                return Converters.RTFToPlainText(formattedText);
            }
            else if (formattedText.IndexOf("<html>", StringComparison.OrdinalIgnoreCase) > -1 || formattedText.StartsWith("<!DOCTYPE"))
            {
                return Converters.HTMLToPlainText(formattedText);
            }
            else

                return formattedText;
        }

        /// <summary>
        /// Evaluates a string to determine whether it has RTF or HTML formatting
        /// </summary>
        /// <param name="formattedText"></param>
        /// <param name="plainText"></param>
        /// <param name="htmlRemoved"></param>
        /// <returns></returns>
        public static bool PlainTextDetails(string formattedText, out string plainText, out bool? htmlRemoved)
        {
            // Returns true only when a conversion happened. htmlRemoved is true for HTML, false
            // for RTF, and null when nothing was converted.
            if (String.IsNullOrWhiteSpace(formattedText) || string.IsNullOrEmpty(formattedText))
            {
                plainText = formattedText;
                htmlRemoved = null;
                return false;
            }

            if (formattedText.StartsWith("{\\rtf"))
            {
                plainText = Converters.RTFToPlainText(formattedText);
                htmlRemoved = false;
                return true;
            }
            else if (formattedText.IndexOf("<html>", StringComparison.OrdinalIgnoreCase) > -1 || formattedText.StartsWith("<!DOCTYPE"))
            {
                plainText = Converters.HTMLToPlainText(formattedText);
                htmlRemoved = true;
                return true;
            }
            else
            {
                plainText = formattedText;
                htmlRemoved = null;
                return false;
            }
        }

        public static string ToProperCase(string s)
        {
            string returnString;
            char[] splitter;
            string[] r;
            int j;

            string i;

            // Input is lower-cased, then each space-separated word gets an upper-case first letter
            // and a trailing space, so the result always ends with a space. "hello WORLD" gives
            // "Hello World ". Runs of spaces are kept because each empty piece adds one space. A
            // null string throws.
            s = s.ToLower();

            returnString = "";

            splitter = new char[] { ' ' };

            r = s.Split(splitter);

            for (j = 0; j < r.Length; j++)
            {
                i = r[j];
                if (i.Length == 0)
                {
                    returnString += " ";
                    continue;
                }
                returnString += char.ToUpper(i[0]).ToString();
                returnString += i.Substring(1, (i.Length - 1)) + " ";
            }

            return returnString;
        }

        /// <summary>
        /// Converts any normal string into PROPER CASE
        /// </summary>
        /// <param name="strText"></param>
        /// <returns></returns>
        public static string ToInitialCaps(string strText)
        {
            // Lower-casing first matters because TextInfo.ToTitleCase leaves words that are
            // entirely upper case unchanged. Without it, "NEW SOUTH WALES" would come back as it
            // was. The fixed en-AU culture keeps the result independent of machine settings.
            return new CultureInfo("en-AU").TextInfo.ToTitleCase(strText.ToLower());
        }

        /// <summary>
        /// Checks to see if this installation was installed on A4W
        /// </summary>
        /// <returns>True if A4W detected</returns>
        public Boolean isActForWebInstallation()
        {
            try
            {
                // Detection rests only on the install path containing "Act4WebUI". Any failure
                // reading the path counts as not web.
                if (this.installpath.Contains("Act4WebUI"))
                    return true;
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }

        public Boolean UseHTMLDetails()
        {
            // True from major version 22 on.
            return actDB.Version.Major > 21;
        }

        /// <summary>
        /// Every call to FormatHTMLDetails shares this template. A replacement must keep a {0}
        /// placeholder for the escaped line and no higher index, or string.Format throws
        /// FormatException.
        /// </summary>
        public static string htmlLineTemplate = @"<p>{0}</p>";

        public string FormatHTMLDetails(string plainText)
        {
            if (String.IsNullOrWhiteSpace(plainText))
                return "";


            // Splitting on both '\r' and '\n' with empty entries removed means a CRLF pair adds no
            // extra paragraph. Blank lines are dropped entirely, so spacing between paragraphs in
            // the plain text is not kept.
            string[] lines = plainText.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            StringBuilder sb;
            sb = new StringBuilder();

            foreach (var l in lines)
            {
                // Escaping runs in a fixed order. Semicolons become &#059; first. Then every
                // ampersand that does not start such an entity becomes &#038;. Angle brackets come
                // last. Escaping ampersands first would break the &#059; entities inserted
                // afterwards, and escaping semicolons last would split &#038;, &lt; and &gt;. For
                // "a & b;" the line becomes "<p>a &#038; b&#059;</p>".
                sb.Append(string.Format(htmlLineTemplate, Regex.Replace(l.Replace(";", "&#059;"), "&(?!#059;)", "&#038;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("&#38;#038;", "&#038;")));
            }

            return sb.ToString();
        }

        #endregion

        #region Calendar Delegate access to an enitre entire of users
        /// <summary>
        /// Provides calendar permissions from one user onto another user
        /// </summary>
        /// <param name="USER">The user that will receive the delegate priv</param>
        /// <param name="ACCESSLEVEL">Switch from Availability to Details or vice versa</param>
        public void setCalendarPermissions(Act.Framework.Users.User USER, Act.Framework.CalendarDelegates.CalendarAccessLevel ACCESSLEVEL)
        {
            Act.Framework.CalendarDelegates.UserCalendarDelegate[] udlist;

            udlist = actfwk.CalendarDelegates.UserDelegateList();
            setCalendarPermissions(USER, ACCESSLEVEL, udlist);
        }

        /// <summary>
        /// Provides calendar permissions from one user onto another user
        /// </summary>
        /// <param name="USER">The user that will receive the delegate priv</param>
        /// <param name="ACCESSLEVEL">Switch from Availability to Details or vice versa</param>
        public void setCalendarPermissions(Act.Framework.Users.User USER, Act.Framework.CalendarDelegates.CalendarAccessLevel ACCESSLEVEL, Act.Framework.CalendarDelegates.UserCalendarDelegate[] DELEGATEARRAY)
        {
            Act.Framework.CalendarDelegates.UserCalendarDelegate[] udlist;
            int i;
            Act.Framework.CalendarDelegates.UserCalendarDelegate ud;

            udlist = DELEGATEARRAY;
            // Only delegates in the standard role are changed, but the whole array, including
            // untouched entries, is sent to UpdateDelegateAccess for USER.
            for (i = 0; i < udlist.Length; i++)
            {
                ud = udlist[i];

                // Only update the delegates with the standard role
                if (ud.RoleID != actfwk.Roles.Role_Standard.RoleID)
                    continue;

                ud.CalendarAccessLevel = ACCESSLEVEL;
            }

            actfwk.CalendarDelegates.UpdateDelegateAccess(USER.ID, DELEGATEARRAY);
        }

        /// <summary>
        /// Grants delegate access to calendars for all users
        /// </summary>
        public void grantCalendarPermissions(Act.Framework.Users.User[] USERS)
        {
            Act.Framework.CalendarDelegates.UserCalendarDelegate[] udlist;
            Act.Framework.Users.User[] uarr;
            int i;
            Act.Framework.Users.User u;

            // The delegate list is read once, and the same array is handed to every user's update
            // rather than re-read per user.
            udlist = actfwk.CalendarDelegates.UserDelegateList();
            uarr = USERS;
            for (i = 0; i < uarr.Length; i++)
            {
                u = uarr[i];
                setCalendarPermissions(u, Act.Framework.CalendarDelegates.CalendarAccessLevel.Details, udlist);
            }
        }
        #endregion

        #region WMI Property Retrieval
        /// <summary>
        /// Gets the system's regional settings
        /// </summary>
        /// <returns></returns>
        public static CultureInfo getSystemRegionalSettings()
        {
            // Uses the system default locale from Windows, not the current user's or thread
            // culture. The kernel32 call makes this Windows-only.
            return new CultureInfo((int)GetSystemDefaultLCID());
        }

        [DllImport("kernel32.dll")]
        private static extern uint GetSystemDefaultLCID();
        #endregion

        #region Math Functions
        /// <summary>
        /// Implements something like the equivilent excel mround function. It returns a rounded number up or down
        /// to the required increment. eg. has the same output as the excel function mround(number, multiple)
        /// </summary>
        /// <param name="_Value"></param>
        /// <param name="_Multiple"></param>
        public static decimal MRound(decimal _Value, decimal _Multiple)
        {

            // Math.Round on a decimal rounds midpoints to the nearest even number. MRound(7.5, 5)
            // gives 10 because 1.5 rounds to 2, and MRound(12.5, 5) also gives 10 because 2.5
            // rounds to 2. A zero multiple throws DivideByZeroException.
            decimal intermediateVal = _Value / _Multiple;
            return Math.Round(intermediateVal, 0) * _Multiple;
        }
        #endregion
    }
}
