/*
 * Wraps a logged-on Act.Framework session with shared helpers for file paths, phone and address
 * formatting, date parsing, dollar extraction, detail-text conversion and calendar permissions. A
 * constructor sets actfwk, either by logging on or by taking an existing framework, and then calls
 * initialiseMembers. That method builds the entity helper objects, passing each one this instance,
 * and publishes the instance through the static instance property. The folder properties and
 * file-name builders all derive from databasepath (the workgroup folder) or installpath (the
 * registry install path). The static helpers need no session and only transform their arguments.
 */
using Act.Framework;
using Act.Framework.Activities;
using Act.Framework.CalendarDelegates;
using Act.Framework.Groups;
using Act.Framework.Histories;
using Act.Framework.Opportunities;
using Act.Framework.PickLists;
using Act.Framework.Relationships;
using Act.Framework.Roles;
using Act.Framework.SupplementalFiles;
using Act.Framework.Teams;
using Act.Framework.Users;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace IxviVex
{
    public class ActLibrary
    {
        /// <summary>
        /// Backing field for instance; it holds the most recently initialised library, because
        /// every constructor overwrites it.
        /// </summary>
        private static ActLibrary el;
        public static int MaximumCharacterFieldLength = 450;
        public static string htmlLineTemplate = "";
        /// <summary>
        /// Global access point assigned at the end of initialiseMembers, so it stays null until a
        /// constructor finishes, and a second ActLibrary replaces the first.
        /// </summary>
        public static ActLibrary instance { get => el; set => el = value; }
        public ActFramework actfwk;
        public Assembly Plugin;
        public ActDatabase actDB;
        public Activities Activities;
        public Companies Companies;
        public Contacts Contacts;
        public Groups Groups;
        public Histories Histories;
        public MutableEntities MutableEntities;
        public Opportunities Opportunities;
        public PickLists PickLists;
        public Relationships Relationships;
        public Teams Teams;
        public Users Users;
        public static DateTime actMinDate = new DateTime(1754, 1, 1, 0, 30, 0);
        public static DateTime actMaxDate = new DateTime(3000, 1, 1, 0, 30, 0);
        public static DateTime actSmallDateMin = new DateTime(1900, 1, 2);
        [DllImport("kernel32.dll")]
        private static extern uint GetSystemDefaultLCID();
        /// <summary>
        /// A blank host falls back to a fixed default name and a null password becomes empty, so
        /// LogOn never receives null for either.
        /// </summary>
        public ActLibrary(string _DatabaseName, string _DatabaseHost, string _Username, string _Password, bool _SurpressVersionChecks = false)
        {
            actfwk = new ActFramework();
            if (string.IsNullOrWhiteSpace(_DatabaseHost))
                _DatabaseHost = "Act!ve";
            if (_Password == null)
                _Password = string.Empty;
            if (_SurpressVersionChecks)
            {
                // Calls LogOn by name through the Reflection helper with an extended argument
                // list, rather than the four-argument overload used in the else branch.
                Reflection.invokeMethod(actfwk, "LogOn", new object[] { _Username, _Password, "", _DatabaseHost, _DatabaseName, true, true, true, true, true, (LogonTrack)2 });
            }
            else
                actfwk.LogOn(_Username, _Password, _DatabaseHost, _DatabaseName);
            initialiseMembers();
        }
        /// <summary>
        /// Logs on through a database file path rather than a host and database name, then builds
        /// the same helper set.
        /// </summary>
        public ActLibrary(string _PadFilename, string _Username, string _Password)
        {
            actfwk = new ActFramework();
            actfwk.LogOn(_PadFilename, _Username, _Password);
            initialiseMembers();
        }
        /// <summary>
        /// Adopts an existing framework without logging on, so the caller owns the session and its
        /// login state.
        /// </summary>
        public ActLibrary(ActFramework _ActFramework)
        {
            actfwk = _ActFramework;
            initialiseMembers();
        }
        /// <summary>
        /// actfwk must already be assigned because ActDatabase and every entity helper are built
        /// from it or from this instance. instance is set last, so it only ever points at a fully
        /// built library.
        /// </summary>
        private void initialiseMembers()
        {
            Plugin = new Assembly((System.Reflection.Assembly)null);
            actDB = new ActDatabase(actfwk);
            Activities = new Activities(this);
            Companies = new Companies(this);
            Contacts = new Contacts(this);
            Groups = new Groups(this);
            Histories = new Histories(this);
            MutableEntities = new MutableEntities(this);
            Opportunities = new Opportunities(this);
            PickLists = new PickLists(this);
            Relationships = new Relationships(this);
            Teams = new Teams(this);
            Users = new Users(this);
            instance = this;
        }
        /// <summary>
        /// Throws NotLoggedOnException instead of returning false, so callers can use it as a
        /// guard; true is the only value it returns.
        /// </summary>
        public bool isLoggedIn()
        {
            if (actfwk == null || !actfwk.IsLoggedOn)
                throw new Act.Framework.NotLoggedOnException();
            return true;
        }
        public static string getExecutingPath()
        {
            // Uses the process's current working directory, which can differ from where the
            // assembly lives.
            string p = Directory.GetCurrentDirectory();
            if (string.IsNullOrEmpty(p))
                return p;
            if (!p.EndsWith("\\Act.Library"))
            {
                p += "";
            }
            return p;
        }
        public string installpath
        {
            get
            {
                // Reads the install folder from a value under HKEY_LOCAL_MACHINE. An empty or
                // missing value falls through to getExecutingPath.
                string p = new clsRegistry().GetStringValue(
                    Registry.LocalMachine, @"Software\Act\2017.1", @"InstallPath");
                if (string.IsNullOrWhiteSpace(p))
                    p = "";
                string path = p.EndsWith("") ? p : p + "";
                if (!string.IsNullOrEmpty(path))
                    return path;
                p = getExecutingPath();
                if (p.EndsWith(""))
                    return p;
                return p + "";
            }
        }
        public string layoutpath { get => databasepath + @"\Layout\"; }
        public string reportpath { get => databasepath + @"\Reports\"; }
        public string templatepath { get => databasepath + @"\Template\"; }
        public string dashboardpath { get => databasepath + @"\Dashboard\"; }
        public string attachmentpath { get => databasepath + @"\Attachments\"; }
        /// <summary>
        /// Root folder of the database's supplemental files, read from the SupplementalFileManager
        /// workgroup. The layout, report, template, dashboard and attachment properties append a
        /// subfolder and a trailing backslash to it.
        /// </summary>
        public string databasepath
        {
            get
            {
                SupplementalFileManager sfm = actfwk.SupplementalFileManager;
                Workgroup wkgm = sfm.Workgroup;
                return wkgm.Path;
            }
        }
        public string GetDatabaseFilesFolder(string SUBFOLDER)
        {
            return string.Format(@"{0}\{1}", databasepath, SUBFOLDER);
        }
        public string PluginsFolder { get => string.Format(@"{0}\Plugins", installpath); }
        /// <summary>
        /// Creates the Act! folder under the roaming application-data folder if it does not exist,
        /// so callers can write the returned path straight away.
        /// </summary>
        public static string getAppDataFileName(string filename)
        {
            string t = string.Format(@"{0}\Act!", Environment.GetFolderPath(
               Environment.SpecialFolder.ApplicationData));
            if (!Directory.Exists(t))
            {
                Directory.CreateDirectory(t);
            }
            return string.Format(@"{0}\Act!\{1}",
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), filename);
        }
        public string getDBFilesFileName(string filename)
        {
            return string.Format(@"{0}\{1}", databasepath, filename);
        }
        public string getTemplateFileName(string filename)
        {
            return string.Format(@"{0}\{1}", templatepath, filename);
        }
        public string getReportFileName(string filename)
        {
            // reportpath already ends with a backslash, so the file name is appended with no
            // separator.
            return string.Format(@"{0}{1}", reportpath, filename);
        }
        public string getAttachmentsFileName(string filename)
        {
            return string.Format(@"{0}\{1}", attachmentpath, filename);
        }
        public static string getTempFileName(string filename)
        {
            // Splitting on the invalid filename characters and rejoining removes them, path
            // separators included, so the result always lands directly in the temp folder. For
            // example "a/b:c.txt" becomes "abc.txt".
            string fn = string.Join("", filename.Split(Path.GetInvalidFileNameChars()));
            return string.Format(@"{0}{1}", Path.GetTempPath(), fn);
        }
        /// <summary>
        /// An exact match in the template folder is returned first. Otherwise a wildcard goes
        /// before the last dot, so "Invoice.docx" searches "Invoice*.docx", and the last entry
        /// after sorting with SortFileInfo_ByModifiedDate is returned. Null means nothing matched.
        /// A name without a dot is searched as given.
        /// </summary>
        public string getTemplateFileName(string filename, bool checkstartswith)
        {
            if (File.Exists(string.Format(@"{0}\{1}", templatepath, filename)))
                return string.Format(@"{0}\{1}", templatepath, filename);
            object fn = filename + "";
            int i = filename.LastIndexOf('.');
            if (i > -1)
                fn = filename.Insert(i, "*");
            FileInfo[] matches = new DirectoryInfo(templatepath).GetFiles(fn.ToString(), SearchOption.TopDirectoryOnly);
            if (matches.Length == 0)
                return null;
            List<FileInfo> fiL = new List<FileInfo>(matches);
            fiL.Sort(new SortFileInfo_ByModifiedDate());
            return fiL[fiL.Count - 1].FullName;
        }
        public string getPluginsFileName(string filename)
        {
            return string.Format(@"{0}\Plugins\{1}", installpath, filename);
        }
        public string getToolsFileName(string filename)
        {
            return string.Format(@"{0}\Tools\{1}", installpath, filename);
        }
        public string getDesktopFileName(string filename)
        {
            // Invalid filename characters are removed as in getTempFileName, so the file always
            // sits directly on the desktop.
            string fn = string.Join("", filename.Split(Path.GetInvalidFileNameChars()));
            return string.Format(@"{0}\{1}", Environment.GetFolderPath(
                Environment.SpecialFolder.DesktopDirectory), fn);
        }
        /// <summary>
        /// Keeps only the digits. Ten digits group 4-3-3, so "0123456789" becomes "0123 456 789".
        /// Eleven digits group 2-3-3-3, so "61234567890" becomes "61 234 567 890". Any other count,
        /// including none, returns the input unchanged.
        /// </summary>
        public static string Format_Phone(string PHONE)
        {
            if (string.IsNullOrEmpty(PHONE)) return "";
            System.Text.StringBuilder s = new System.Text.StringBuilder();
            foreach (char c in PHONE)
            {
                if (char.IsDigit(c))
                    s.Append(c);
            }
            string sf = s.ToString();
            if (string.IsNullOrEmpty(sf)) return PHONE;
            if (sf.Length == 11)
            {
                return sf.Substring(0, 2) + " " + sf.Substring(2, 3) + " " + sf.Substring(5, 3) + " " + sf.Substring(8);
            }
            else if (sf.Length == 10)
            {
                return sf.Substring(0, 4) + " " + sf.Substring(4, 3) + " " + sf.Substring(7, 3);
            }
            return PHONE;
        }
        /// <summary>
        /// An empty country name defaults to Australia. The country code is looked up from the
        /// name, and it is stripped only when the trimmed number starts with its digits and
        /// removeCountryCode is set. With code 61, "61298765432" becomes "298765432", while "+61…"
        /// is left as is because of the leading plus.
        /// </summary>
        public Act.Framework.Phones.PhoneNumber formatPhone(string rawNumber, string countryName, bool removeCountryCode)
        {
            string rn = rawNumber.TrimStart(' ');
            Act.Framework.Phones.Mask m;
            int cc;
            if (string.IsNullOrEmpty(countryName) || countryName == "")
                countryName = "Australia";
            cc = actfwk.PhoneManager.GetCountryCodeFromCountry(countryName);
            m = actfwk.PhoneManager.GetDefaultMask(countryName, true);
            if (rn.StartsWith(cc.ToString()))
            {
                if (removeCountryCode)
                {
                    rn = rn.Substring(cc.ToString().Length);
                }
            }
            return new Act.Framework.Phones.PhoneNumber(rn,rawNumber, m, cc);
        }
        public Act.Framework.Phones.PhoneNumber formatPhoneNumber(string rawNumber, 
            string countryCodeString, bool removeCountryCode)
        {
            string rn = rawNumber.TrimStart(' ');
            Act.Framework.Phones.Mask m;
            // A blank code defaults to 61. Convert.ToInt16 throws on non-numeric text or values
            // outside the Int16 range, and that exception is not caught here.
            int cc = !string.IsNullOrWhiteSpace(countryCodeString) ?
                Convert.ToInt16(countryCodeString) 
                : 61;
            // The country name is derived from the numeric code so the default mask can be fetched
            // by country, the reverse of the lookup in formatPhone.
            string c = ((Act.Framework.Phones.PhoneManager)actfwk.PhoneManager).GetCountryFromCountryCode(cc);
            m = ((Act.Framework.Phones.PhoneManager)actfwk.PhoneManager).GetDefaultMask(c, true);
            if (rn.StartsWith(cc.ToString()))
            {
                if (removeCountryCode)
                {
                    rn = rn.Substring(cc.ToString().Length);
                }
            }
            return new Act.Framework.Phones.PhoneNumber(rn, rawNumber, m, cc);
        }

        #region functions to calculate days, month
        /// <summary>
        /// Steps one calendar day at a time and counts a day each step. A step that lands on a
        /// weekend jumps past it, so Friday plus 1 gives Monday and Monday minus 1 gives Friday.
        /// Starting on a Saturday, plus 1 lands on Sunday, jumps to Monday and counts as one day.
        /// ADD_DAYS of 0 returns the start date even if it falls on a weekend.
        /// </summary>
        public static DateTime AddBusinessDays(DateTime STARTDATE, int ADD_DAYS)
        {
            DateTime today = STARTDATE;
            int daysManupilated = 0;

            if (ADD_DAYS >= 0)
            {
                while (daysManupilated < ADD_DAYS)
                {
                    today = today.AddDays(1);
                    if (today.DayOfWeek == DayOfWeek.Saturday)
                        today = today.AddDays(2);
                    else if (today.DayOfWeek == DayOfWeek.Sunday)
                        today = today.AddDays(1);
                    daysManupilated++;
                }
            }
            else
            {
                daysManupilated = 0;
                while (daysManupilated > ADD_DAYS)
                {
                    today = today.AddDays(-1);
                    if (today.DayOfWeek == DayOfWeek.Saturday)
                        today = today.AddDays(-1);
                    else if (today.DayOfWeek == DayOfWeek.Sunday)
                        today = today.AddDays(-2);
                    daysManupilated--;
                }
            }
            return today;
        }

        public static TimeSpan ParseDuration(string DURATION_STRING)
        {
            // Delegates to ActivityDateTimeUtilities; Time_ToString is its counterpart in the
            // other direction.
            return ActivityDateTimeUtilities.ParseDurationString(DURATION_STRING);
        }
        public string Time_ToString(TimeSpan DURATION)
        {
            return ActivityDateTimeUtilities.DurationString(DURATION, false);
        }
        #endregion functions to calculate days, month
        #region funcitons to convert input
        public DateTime? parseDate(string dateStr)
        {
            try
            {
                // Parsing is pinned to en-AU day-first formats, so "03/04/2024" is 3 April
                // whatever the machine's culture is.
                IFormatProvider culture = new CultureInfo("en-AU", true);
                string[] formats = { "dd/MM/yyyy",
                                     "dd/M/yyyy",
                                     "ddMMyy",
                                     "d/M/yyyy",
                                     "dd-MM-yyyy",
                                     "d-M-yyyy",
                                     "dd.MM.yyyy",
                                     "d.M.yyyy",
                                     "dd/MM/yyyy HH:mm:ss",
                                     "dd/MM/yyyy hh:mm:ss tt",
                                     "yyyy-MM-dd'T'HH:mm:ss.fffffff$\'Z\'"};
                var dt = DateTime.ParseExact(dateStr, formats, culture, DateTimeStyles.AllowWhiteSpaces);
                // A year before actMinDate's year is moved into the 2000s by keeping its last two
                // digits, so year 1023 becomes 2023. For a one-digit year Substring throws, and
                // the catch returns null.
                if (dt.Year<actMinDate.Year)
                {
                    int year = Convert.ToInt32("20" + dt.Year.ToString().Substring(2));
                    dt = dt.AddYears(year - dt.Year);
                }
                return dt;
            }
            catch { return null; }
        }
        public DateTime? parseDate(string dateStr, string dateFormat)
        {
            try
            {
                string[] formats = { dateFormat };
                // With an explicit format the current culture is used. With none, DateTime.Parse
                // applies its own culture rules. The same early-year adjustment as the en-AU
                // overload follows.
                DateTime dt = !string.IsNullOrEmpty(dateFormat) ? DateTime.ParseExact(dateStr, formats, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces) :
                    DateTime.Parse(dateStr);
                if (dt.Year < actMinDate.Year)
                {
                    int year = Convert.ToInt32("20" + dt.Year.ToString().Substring(2));
                    dt = dt.AddYears(year - dt.Year);
                }
                return dt;
            }
            catch { return null; }
        }
        public DateTime? parseTime(string dateStr)
        {
            try
            {
                IFormatProvider culture = new CultureInfo("en-AU", true);
                string[] formats = { "HH:mm",
                                     "HH:mm:ss",
                                     "hh:mm tt",
                                     "hh:mm:ss tt"
                                     };
                // The formats carry no date part, so the returned DateTime's date is the current
                // date and only its time of day is meaningful.
                return DateTime.ParseExact(dateStr, formats, culture, DateTimeStyles.AllowWhiteSpaces);
            }
            catch { return null; }
        }
        /// <summary>
        /// Counts whole calendar months while end is strictly later than start plus one month, then
        /// adds the leftover days divided by the end month's length. For 15 January to 20 March
        /// that is 2 whole months plus 5/31, about 2.16.
        /// </summary>
        public static double ReturnDiffereceBetweenTwoDatesInMonths(DateTime startDateTime, DateTime endDateTime)
        {
            //define and initialize method-level variables:
            double wholeMonths = 0;
            double extraDays = 0;
            DateTime tempStartDateTime = startDateTime;
            //get the whole (rounded down) months:
            while (endDateTime > tempStartDateTime.AddMonths(1))
            {
                wholeMonths += 1;
                tempStartDateTime = tempStartDateTime.AddMonths(1);
            }
            //get extra days as the difference between the adjusted start date time and the end date time
            if (endDateTime > tempStartDateTime)
                extraDays = endDateTime.Subtract(tempStartDateTime).TotalDays;
            return wholeMonths + extraDays / DateTime.DaysInMonth(endDateTime.Year, endDateTime.Month);
        }
        public bool isWeekend(DateTime _date)
        {
            if (_date.DayOfWeek == DayOfWeek.Saturday || _date.DayOfWeek == DayOfWeek.Sunday)
            {
                return true;
            }
            return false;
        }
        public bool isWorkDay(DateTime _date)
        {
            return !isWeekend(_date);
        }
        /// <summary>
        /// Matching ignores case. Any unrecognised text falls back to DAYS, while a null argument
        /// throws from ToUpper.
        /// </summary>
        public TimeUnits getTimeUnit(string _tu)
        {
            string tu = _tu.ToUpper();
            switch (tu)
            {
                case "SECONDS": return TimeUnits.SECONDS;
                case "MINUTES": return TimeUnits.MINUTES;
                case "HOURS": return TimeUnits.HOURS;
                case "DAYS": return TimeUnits.DAYS;
                case "WEEKS": return TimeUnits.WEEKS;
                case "MONTHS": return TimeUnits.MONTHS;
                case "YEARS": return TimeUnits.YEARS;
                default: break;
            }
            return TimeUnits.DAYS;
        }

        /// <summary>
        /// Plural(1) gives the single suffix (empty by default). Every other count, including 0 and
        /// negatives, gives the plural suffix, so 0 items reads "items".
        /// </summary>
        public static string Plural(int count, string singleSuffix = "", string puralSuffix = "s")
        {
            if (count == 1)
                return singleSuffix;
            else
                return puralSuffix;
        }
        /// <summary>
        /// Drops each invalid filename character. The overload below can substitute one instead, so
        /// "a:b" with "_" becomes "a_b", while an empty replacement behaves like this overload.
        /// </summary>
        public static string CleanFilename(string FILENAME)
        {
            string s = "";
            List<char> invalids = new List<char>(Path.GetInvalidFileNameChars());
            invalids.Add('/');
            string name = FILENAME;
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (!invalids.Contains(c))
                    s += c;
            }
            return s;
        }
        public static string CleanFilename(string FILENAME, string REPLACE_CHAR)
        {
            string s = "";
            List<char> invalids = new List<char>(Path.GetInvalidFileNameChars());
            invalids.Add('/');
            string name = FILENAME;
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                if (invalids.Contains(c))
                {
                    if (!string.IsNullOrEmpty(REPLACE_CHAR))
                        s += REPLACE_CHAR;
                }
                else
                    s += c;
            }
            return s;
        }
        /// <summary>
        /// Joins with "; " and trims the trailing separator, so ["a","b"] gives "a; b".
        /// StringToList reverses this.
        /// </summary>
        public static string ListToString(List<string> OBJECTS)
        {
            StringBuilder s = new StringBuilder();
            foreach (string o in OBJECTS)
            {
                try { s.AppendFormat("{0}; ", o); }
                catch { }
            }
            return s.ToString().TrimEnd(';', ' ');
        }
        public static List<string> StringToList(string STRING)
        {
            List<string> s = new List<string>();
            // Empty segments are dropped before trimming, so a whitespace-only segment such as the
            // middle of "a; ;b" survives as an empty string.
            foreach (string o in STRING.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                try { s.Add(o.Trim()); }
                catch { }
            }
            return s;
        }
        public string TrimToLength(string TEXT, int LENGTH)
        {
            // Null or short text is returned unchanged, and longer text is cut to exactly LENGTH
            // characters.
            if (!string.IsNullOrEmpty(TEXT) && TEXT.Length > LENGTH)
                return TEXT.Substring(0, LENGTH);
            return TEXT;
        }
        public static string Format_ABN(string RAW_ABN)
        {
            // Only an 11-character value is regrouped 2-3-3-3, so "12345678901" becomes "12 345
            // 678 901". Any other length is returned untouched.
            if (!string.IsNullOrEmpty(RAW_ABN) && RAW_ABN.Length == 11)
            {
                return RAW_ABN.Substring(0, 2) + " " + RAW_ABN.Substring(2, 3) + " " + RAW_ABN.Substring(5, 3) + " " + RAW_ABN.Substring(8);
            }
            return RAW_ABN;
        }
        public string Get_AbbrieviatedState(string STATE)
        {
            // A lookup is attempted only when the value is empty or longer than three characters,
            // on the assumption that shorter text is already a code. The match against a picklist
            // item's description is exact and case-sensitive. With no match the input comes back
            // unchanged.
            if (string.IsNullOrEmpty(STATE) || STATE.Length > 3)
            {
                PickList pl = PickLists.getPickList("State Code", false);
                if (pl != null)
                {
                    foreach (PickListItem pi in pl.Items)
                    {
                        if (pi.Description == STATE)
                            return pi.Value.ToString();
                    }
                }
            }
            return STATE;
        }
        /// <summary>
        /// Parts are joined with ", " and empty parts are skipped, but the postcode follows the
        /// state after a single space. For example "1 Main St", "Springfield", "NSW", "2000" gives
        /// "1 Main St, Springfield, NSW 2000".
        /// </summary>
        public static string Format_Address_SingleLine(string ADDRESS1, string ADDRESS2, string ADDRESS3, string SUBURB, string STATE, string POSTCODE, string COUNTRY)
        {
            var sb = new StringBuilder();
            if (!String.IsNullOrEmpty(ADDRESS1))
                sb.Append(ADDRESS1);
            if (!String.IsNullOrEmpty(ADDRESS2))
            { if (sb.Length > 0) sb.Append(", "); sb.Append(ADDRESS2); }
            if (!String.IsNullOrEmpty(ADDRESS3))
            { if (sb.Length > 0) sb.Append(", "); sb.Append(ADDRESS3); }
            if (!string.IsNullOrEmpty(SUBURB))
            { if (sb.Length > 0) sb.Append(", "); sb.Append(SUBURB); }
            if (!string.IsNullOrEmpty(STATE))
            { if (sb.Length > 0) sb.Append(", "); sb.Append(STATE); }
            if (!String.IsNullOrEmpty(POSTCODE))
            { if (sb.Length > 0) sb.Append(" "); sb.Append(POSTCODE); }
            if (!String.IsNullOrEmpty(COUNTRY))
            { if (sb.Length > 0) sb.Append(", "); sb.Append(COUNTRY); }
            return sb.ToString();
        }
        /// <summary>
        /// Same as the single-line form except that the postcode is also comma-separated, giving
        /// "…, NSW, 2000".
        /// </summary>
        public static string Format_Address_CommaSeparated(string ADDRESS1, string ADDRESS2, string ADDRESS3, string SUBURB, string STATE, string POSTCODE, string COUNTRY)
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(ADDRESS1))
            {
                sb.Append(ADDRESS1);
            }
            if (!string.IsNullOrEmpty(ADDRESS2))
            {
                if (sb.Length > 0)
                    sb.Append(", ");
                sb.Append(ADDRESS2);
            }
            if (!String.IsNullOrEmpty(ADDRESS3))
            { if (sb.Length > 0) sb.Append(", "); sb.Append(ADDRESS3); }
            if (!string.IsNullOrEmpty(SUBURB))
            { if (sb.Length > 0) sb.Append(", "); sb.Append(SUBURB); }
            if (!string.IsNullOrEmpty(STATE))
            { if (sb.Length > 0) sb.Append(", "); sb.Append(STATE); }
            if (!String.IsNullOrEmpty(POSTCODE))
            { if (sb.Length > 0) sb.Append(", "); sb.Append(POSTCODE); }
            if (!String.IsNullOrEmpty(COUNTRY))
            { if (sb.Length > 0) sb.Append(", "); sb.Append(COUNTRY); }
            return sb.ToString();
        }
        public static int convert_StringToInt(string _StringValue, int _DefaultValue)
        {
            int i;
            if (int.TryParse(_StringValue, out i))
                return i;
            return _DefaultValue;
        }
        /// <summary>
        /// Scans for a '$' and collects the digits after it plus at most one decimal point. The
        /// first other character ends the scan, so "Total $12.50 due" gives 12.50. A trailing point
        /// is trimmed, so "$5." gives 5. Null means no '$' or no digits.
        /// </summary>
        public static decimal? ExtractDollarValue(string STR)
        {
            string no = string.Empty;
            bool isDollar = false;
            bool isDollared = false;
            foreach (char c in STR)
            {
                if (c == '$')
                    isDollar = true;
                else if (isDollar)
                {
                    if (char.IsDigit(c))
                        no += c;
                    else if (c == '.' && !isDollared)
                    {
                        no += c;
                        isDollared = true;
                    }
                    else break;
                }
            }
            if (!string.IsNullOrEmpty(no) && decimal.TryParse(no.TrimEnd('.'), out decimal dollar))
                return dollar;
            return null;
        }
        /// <summary>
        /// Same scan as ExtractDollarValue, returning a double instead of a decimal.
        /// </summary>
        public static double? ExtractDollarValue_AsDouble(string STR)
        {
            string no = string.Empty;
            bool isDollar = false;
            bool isDollared = false;
            foreach (char c in STR)
            {
                if (c == '$')
                    isDollar = true;
                else if (isDollar)
                {
                    if (char.IsDigit(c))
                        no += c;
                    else if (c == '.' && !isDollared)
                    {
                        no += c;
                        isDollared = true;
                    }
                    else break;
                }
            }
            if (!string.IsNullOrEmpty(no) && double.TryParse(no.TrimEnd('.'), out double dollar))
                return dollar;
            return null;
        }
        /// <summary>
        /// Each '$' restarts the collected number, so the amount after the last '$' is returned.
        /// Every character outside an amount goes to STR_WITHOUTDOLLAR, which is trimmed. "Fee
        /// $12.50 paid" gives 12.50 and "Fee  paid", with both spaces kept.
        /// </summary>
        public static decimal? ExtractDollarValue(string STR, out string STR_WITHOUTDOLLAR)
        {
            STR_WITHOUTDOLLAR = string.Empty;
            string no = string.Empty;
            bool isDollar = false;
            bool isDollared = false;
            foreach (char c in STR)
            {
                if (c == '$')
                {
                    isDollar = true;
                    no = "";
                }
                else if (isDollar)
                {
                    if (char.IsDigit(c))
                        no += c;
                    else if (c == '.' && !isDollared)
                    {
                        no += c;
                        isDollared = true;
                    }
                    else
                    {
                        isDollar = false;
                        STR_WITHOUTDOLLAR += c;
                    }
                }
                else
                    STR_WITHOUTDOLLAR += c;
            }
            if (!string.IsNullOrEmpty(STR_WITHOUTDOLLAR))
                STR_WITHOUTDOLLAR = STR_WITHOUTDOLLAR.Trim();
            if (!string.IsNullOrEmpty(no) && decimal.TryParse(no.TrimEnd('.'), out decimal dollar))
                return dollar;
            return null;
        }
        public static decimal convert_StringToDecimal(string _StringValue, decimal _DefaultValue)
        {
            decimal i;

            // Commas are removed before parsing, so "1,234.50" gives 1234.50. A null string throws
            // here instead of returning the default.
            if (decimal.TryParse(_StringValue.Replace(",", ""), out i))
                return i;
            return _DefaultValue;
        }
        public static object formatDecimalValue(decimal _Value)
        {
            // Zero is shown as an empty string so blank cells stay blank; any other value is
            // returned boxed as a decimal.
            return _Value == decimal.Zero ? "" : (object)_Value;
        }
        public static object formatDateValue(DateTime _Value)
        {
            // DateTime.MinValue and MaxValue both act as "no date" and render empty. Other dates
            // use an ISO-style form that does not depend on culture.
            return (_Value == DateTime.MinValue || _Value == DateTime.MaxValue) ? (object)string.Empty : (object)_Value.ToString("yyyy-MM-dd");
        }
        public static object formatDateTimeValue(DateTime _Value)
        {
            return (_Value == DateTime.MinValue || _Value == DateTime.MaxValue) ? (object)string.Empty : (object)_Value.ToString("yyyy-MM-dd HH:mm");
        }
        public static object formatTimeValue(DateTime _Value)
        {
            return (_Value == DateTime.MinValue || _Value == DateTime.MaxValue) ? (object)string.Empty : (object)_Value.ToShortTimeString();
        }
        /// <summary>
        /// Only the Hours and Minutes components are used, so days and seconds are dropped and 25
        /// hours prints as "1 hour". When the hours are zero the result starts with a space, for
        /// example " 45 minutes". A zero span gives "".
        /// </summary>
        public static string formatTimeValue(TimeSpan _Value)
        {
            string ds = "";
            if (_Value.Hours != 0)
                ds = ds+string.Format("{0} hour{1}", _Value.Hours, _Value.Hours > 1 ? "s" : "");
            if (_Value.Minutes != 0)
                ds = ds + string.Format(" {0} minute{1}", _Value.Minutes, _Value.Minutes > 1 ? "s" : "");
            return ds;
        }

        /// <summary>
        /// A null or empty value counts as valid, so callers can treat the field as optional. Only
        /// non-empty text is checked against the pattern, without regard to case.
        /// </summary>
        public static bool validate_EmailAddress(object _EmailAddress)
        {
            if(_EmailAddress != null && _EmailAddress.ToString()!=string.Empty)
            {
                Regex temp = new Regex(@"^[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?$", RegexOptions.IgnoreCase);
                if (!temp.IsMatch(_EmailAddress.ToString()))
                    return false;
            }
            return true;
        }
        public static string clean_Details(string formattedText)
        {
            if (string.IsNullOrWhiteSpace(formattedText))
                return formattedText;
            // An RTF header prefix selects the RTF converter. An <html> tag anywhere, in any case,
            // or a leading </body> selects the HTML converter. Anything else is returned as is.
            if (formattedText.StartsWith(@"{\rtf1"))
                return Converters.RTFToPlainText(formattedText);
            if (formattedText.IndexOf("<html>", StringComparison.OrdinalIgnoreCase) > -1 || formattedText.StartsWith(@"</body>"))
                return Converters.HTMLToPlainText(formattedText);
            return formattedText;
        }

        /// <summary>
        /// Uses the same detection as clean_Details but reports it: true when a conversion ran,
        /// with htmlRemoved set to false for RTF, true for HTML and null when nothing changed.
        /// </summary>
        public static bool PlainTextDetails(string formattedText, out string plainText, out bool? htmlRemoved)
        {
            if (string.IsNullOrWhiteSpace(formattedText))
            {
                plainText = formattedText;
                htmlRemoved = null;
                return false;
            }
            if (formattedText.StartsWith(@"{\rtf1"))
            {
                plainText = Converters.RTFToPlainText(formattedText);
                htmlRemoved = false;
                return true;
            }
            if (formattedText.IndexOf("<html>", StringComparison.OrdinalIgnoreCase) > -1 || formattedText.StartsWith(@"</body>"))
            {
                plainText = Converters.HTMLToPlainText(formattedText);
                htmlRemoved = true;
                return true;
            }
            plainText = formattedText;
            htmlRemoved = null;
            return false;
        }


        /// <summary>
        /// Lowercases everything, then capitalises the first letter of each space-separated word. A
        /// space is appended after every word, so "JOHN SMITH" becomes "John Smith ".
        /// </summary>
        public static string ToProperCase(string s)
        {
            s = s.ToLower();
            string plainText = "";
            char[] delimeters = new char[] { ' ' };
            string[] strArray = s.Split(delimeters);
            for (int index = 0; index < strArray.Length; ++index)
            {
                string str = strArray[index];
                plainText = plainText + (str.Length > 0 ? char.ToUpper(str[0]) + str.Substring(1, str.Length - 1) : "") + " ";
            }
            return plainText;
        }

        /// <summary>
        /// Uses en-US title casing after lowercasing, so all-capital words, which TextInfo would
        /// otherwise leave alone, are capitalised too.
        /// </summary>
        public static string ToInitialCaps(string strText)
        {
            System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo("en-us");
            strText = strText.ToLower();
            return cultureInfo.TextInfo.ToTitleCase(strText);
        }
       
        #endregion
        #region funcitons to find installation path
        public bool isActForWebInstallation()
        {
            try
            {
                // Checks the install path for a fixed marker substring. Any exception while
                // reading the path, such as a registry failure, returns false.
                if (installpath.Contains("Sage"))
                    return true;
                return false;
            }
            catch { return false; }
        }
        #endregion
        #region Funcitons for attached Emails, details HTML & Plain



        public bool UseHTMLDetails()
        {
            // HTML details are chosen from the database's major version alone.
            return actDB.Version.Major >= 22;
        }
        public string FormatHTMLDetails(string plainText)
        {
            if (string.IsNullOrWhiteSpace(plainText))
                return "";
            System.Text.StringBuilder sb = new StringBuilder();
            // Splitting on both CR and LF and removing empty entries drops blank lines, so
            // paragraph spacing is lost.
            string[] brokenLines = plainText.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var line in brokenLines)
            {
                // '&' is escaped first so the entities added for '<', '>' and '\' are not escaped
                // a second time.
                string brokenLine = line.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace(@"\", @"&#92;");
                // htmlLineTemplate must hold a {0} placeholder. With its default empty value every
                // line formats to an empty string, so the result is empty.
                sb.Append(string.Format(htmlLineTemplate, brokenLine));
            }
            return sb.ToString();
        }
        #endregion

        #region DVLPR Donts
        /// <summary>
        /// Sets the given access level on every delegate whose role is the standard role, then
        /// writes the whole delegate list back for that user. Delegates in other roles are sent
        /// back unchanged.
        /// </summary>
        public void setCalendarPermissions(User USER, CalendarAccessLevel ACCESSLEVEL)
        {
            UserCalendarDelegate[] udl = actfwk.CalendarDelegates.UserDelegateList();
            foreach (UserCalendarDelegate d in udl)
            {
                if (d.RoleID == actfwk.Roles.Role_Standard.RoleID)
                    d.CalendarAccessLevel = ACCESSLEVEL;
            }
            actfwk.CalendarDelegates.UpdateDelegateAccess(
                USER.ID, udl);
        }

        public void setCalendarPermissions(User USER, CalendarAccessLevel ACCESSLEVEL, Act.Framework.CalendarDelegates.UserCalendarDelegate[] DELEGATEARRAY)
        {
            foreach (UserCalendarDelegate d in DELEGATEARRAY)
            {
                if (d.RoleID == actfwk.Roles.Role_Standard.RoleID)
                    d.CalendarAccessLevel = ACCESSLEVEL;
            }
            actfwk.CalendarDelegates.UpdateDelegateAccess(USER.ID, DELEGATEARRAY);
        }

        /// <summary>
        /// The delegate list is fetched once and the same array is changed and submitted for each
        /// user in turn.
        /// </summary>
        public void grantCalendarPermissions(User[] USERS)
        {
            UserCalendarDelegate[] udc = actfwk.CalendarDelegates.UserDelegateList();
            for (int i = 0; i < USERS.Length; i++)
            {
                User u = USERS[i];
                setCalendarPermissions
                    (u, CalendarAccessLevel.Full, udc);
            }
        }
        #endregion
        #region regional settings and rounding
        public static System.Globalization.CultureInfo getSystemRegionalSettings()
        {
            // Builds the culture from the system default locale through a kernel32 call, so it
            // reflects the machine setting rather than the current user's.
            return new CultureInfo((int)GetSystemDefaultLCID());
        }

        public static decimal MRound(decimal _Value, decimal _Multiple)
        {
            // Rounds to the nearest multiple using decimal Math.Round, which rounds midpoints to
            // even. 7.3 to 0.5 gives 7.5, and 2.5 to 1 gives 2. A zero multiple throws
            // DivideByZeroException.
            return Math.Round(_Value / _Multiple, 0) * _Multiple;
        }
        #endregion
    }
}
