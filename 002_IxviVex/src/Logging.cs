using System;
using System.Text;
using System.IO;

namespace IxviVex 
{
    /// <summary>
    /// A log mechanism to manage information logging to a file.
    /// </summary>
    public static class Logging {
        #region "Private members"
        /// <summary>
        /// Opened by StartLogging and closed by EndLogging; while it is null, nothing is written to
        /// the main file.
        /// </summary>
        private static StreamWriter wtr;
        /// <summary>
        /// Opened on the first WriteError call, not by StartLogging; EndLogging closes it.
        /// </summary>
        private static StreamWriter wtrError;
        #endregion

        #region "Properties"
        /// <summary>
        /// Full path and name of the log file being written.
        /// </summary>
        public static string Filename { get; private set; }

        /// <summary>
        /// Filename template used when the log file is auto-named.
        /// </summary>
        private static string FilenameTemplate { get; set; }

        /// <summary>
        /// Full path and name of the Error Log file being written.
        /// </summary>
        private static string ErrorFilename { get; set; }

        /// <summary>
        /// Error Logfile filename template used when the log file is auto-named.
        /// </summary>
        private static string ErrorFilenameTemplate { get; set; }
        /// <summary>
        /// Specifies if every log item, including ones that exclude themselves, are written to the console.  Default = false.
        /// </summary>
        public static bool WriteToConsole { get; set; } = false;
        /// <summary>
        /// Specifies if every log item, including ones that exlude themselves from the log file, are written to the log file.  Default = false.
        /// </summary>
        public static bool VerboseLogging { get; set; } = false;
        /// <summary>
        /// Specifies the default setting for prepending timestamps to each new line of text.
        /// </summary>
        public static bool? DefaultIncludeTimestamp { get; set; } = true;

        /// <summary>
        /// Specifies if the current log of this run should be stored in the <see cref="Logging.CurrentLog"/> property.
        /// </summary>
        public static bool storeCurrentLog { get; set; } = true;
        /// <summary>
        /// Specifies if an error log of this run should be stored in the <see cref="Logging.ErrorLog"/> property.
        /// </summary>
        public static bool storeErrorLog { get; set; } = true;

        /// <summary>
        /// Provides a persistent copy in memory of the current log if the <see cref="Logging.storeCurrentLog"/> property is true.
        /// </summary>
        public static StringBuilder CurrentLog { get; set; }
        /// <summary>
        /// Provides a persistent copy in memory of the current error log if the <see cref="Logging.storeErrorLog"/> property is true.
        /// </summary>
        public static StringBuilder ErrorLog { get; set; }

        /// <summary>
        /// Provides a running verbose log when running. This isn't persisted in memory for use elsewhere like <see cref="Logging.CurrentLog"/>.
        /// </summary>
        public static StringBuilder VerboseLog { get; set; }

        /// <summary>
        /// Returns a formatted HTML version of the Error Log.
        /// </summary>
        public static string ErrorAsHTML {
            get {
                if (ErrorLog != null && ErrorLog.Length>0) {
                    // Only line breaks are converted; the text is otherwise inserted as it stands.
                    return "<pre>" + ErrorLog.ToString().Replace(Environment.NewLine, "<br>") + "</pre>";
                }
                return "";
            }
        }
        /// <summary>
        /// Provides the current line held if it is held from once line to the next <see cref="Logging.Write(string, bool?, bool?, bool?)"/> (not the <see cref="Logging.WriteLine(string, bool?, bool, bool?, bool?, bool?)" /> version of the method).
        /// </summary>
        public static string currentLine { get; set; } = "";

        /// <summary>
        /// Returns true or false indicating whether there have been entries into the ErrorLog.
        /// </summary>
        public static bool hasErrors {
            get {
                return (ErrorLog != null && ErrorLog.Length > 0);
            }
        }

        /// <summary>
        /// If null, the properties <see cref="Logging.Filename">.Filename<see/> property hasn't been assigned and this isn't set.
        /// If false, the filename exists and any log writes will be this.
        /// If true, the filename doesn't exist nad a new log file has beenc created.
        /// </summary>
        public static bool? isNewFile { get; set; } = null;

        /// <summary>
        /// Returns true when the <see cref="Logging.StartLogging">.Start</see> statement has been called and is still actively in use.
        /// </summary>
        public static bool isLogging { get; set; } = false;

        /// <summary>
        /// The current time, as it is prepended to each new line of text.
        /// </summary>
        public static string TIME_STAMP => DateTime.Now.ToString("HH:mm:ss");
        #endregion

        /// <summary>
        /// Assigns the full path and name of a log file to <see cref="Logging.Filename"/>. 
        /// This will be used during a Write statement unless you have not assigned a Filename.
        /// </summary>
        /// <param name="filename">
        /// The full path and name of the filename to assign to the Filename property.
        /// </param>
        /// <param name="DailyLogFiles">
        /// Specify if you want the filename to be automatically renamed daily.
        /// </param>
        /// <param name="addTimestamp">
        /// Specify if you want the current date format to be automatically appended to the filename.
        /// </param>
        public static void SetFilename(string filename, bool DailyLogFiles = false, bool addTimestamp=true) {
            // With a bare file name, the directory is "", so Combine yields a name relative to the
            // working directory.
            string extn = Path.GetExtension(filename);
            string path = Path.GetDirectoryName(filename);

            string fn;
            if (addTimestamp) {
                if (DailyLogFiles) {
                    // Daily names share one file per day; otherwise each call gets a name down to
                    // the second.
                    fn = "_" + DateTime.Now.ToString("yyyyMMdd");
                } else {
                    fn = "_" + DateTime.Now.ToString("yyyyMMdd_Thhmmss");
                }
            } else {
                fn = "";
            }

            string basename = Path.GetFileNameWithoutExtension(filename);

            // The pattern needs an underscore after the base name, so a file named without a
            // suffix (addTimestamp false) is never picked up by cleanup. If the extension is .txt,
            // this pattern also matches the "_Errors.txt" files.
            FilenameTemplate = basename + "_*" + extn;
            Filename = Path.Combine(path, basename + fn + extn);

            // CreateDirectory rejects an empty path, so a bare file name skips it.
            if (path != "" && !Directory.Exists(path)) {
                Directory.CreateDirectory(path);
            }

            // Errors always go to a .txt file beside the log, whatever the log's own extension.
            ErrorFilenameTemplate = basename + "_*_Errors.txt";
            ErrorFilename = Path.Combine(path, basename + fn + "_Errors.txt");

            Console.WriteLine("Log file: " + Filename);
        }

        /// <summary>
        /// Starts a log and assigns a log filename if you introduce a new name.
        /// </summary>
        /// <param name="fileName">
        /// The full path and name of the log file to assign to the Filename property.
        /// </param>
        /// <param name="OverwriteFile">
        /// Specify if you want the log file to be overwritten each time this is called.
        /// </param>
        /// <param name="CleanUpOlderThan">
        /// Removes auto-named log files from this current program's log files if they are older than the provided number of days (<paramref name="CleanUpOlderThan"/>).
        /// </param>
        public static void StartLogging(string fileName = null, bool OverwriteFile = false, int? CleanUpOlderThan = null) {
            if (!string.IsNullOrWhiteSpace(fileName)) {
                SetFilename(fileName);
            }

            // Fresh buffers on every start, so anything collected before a restart is dropped.
            CurrentLog = new StringBuilder();
            ErrorLog = new StringBuilder();
            VerboseLog = new StringBuilder();

            // Filename must already be set, either here or by an earlier SetFilename call; if it
            // is still null, GetFullPath throws before any writer is opened.
            FileInfo fi = new FileInfo(Path.GetFullPath(Filename));
            string path = fi.DirectoryName;
            if (! Directory.Exists(path)) Directory.CreateDirectory(path);

            // Checked before the writer is created, because creating the writer creates the file.
            isNewFile = (! File.Exists(Filename)) || OverwriteFile;

            // Appends to an existing file unless OverwriteFile is true, in which case the file is
            // truncated.
            wtr = new StreamWriter(Filename, !OverwriteFile);

            // Each write reaches disk at once, so the log survives an abrupt exit without
            // EndLogging.
            wtr.AutoFlush = true;

            isLogging = true;
            // Runs after the writer is open so the "Removing ... old log files" line goes into the
            // new file.
            if (CleanUpOlderThan != null) CleanupLogFiles(CleanUpOlderThan.Value);
        }

        /// <summary>
        /// Stops logging and releases the Log filename so a new log file can be started.
        /// </summary>
        /// <param name="CleanUpOlderThan">
        /// Removes auto-named log files from this current program's log files if they are older than the provided number of days (<paramref name="CleanUpOlderThan"/>).
        /// </param>
        public static void EndLogging(int? CleanUpOlderThan = null) {
            if (wtr != null) {
                wtr.Close();
                wtr = null;
            }
            if (wtrError != null) {
                wtrError.Close();
                wtrError = null;
            }
            // Runs after the writers are closed, so its summary line only reaches memory and the
            // console, not a file.
            if (CleanUpOlderThan != null)  CleanupLogFiles(CleanUpOlderThan.Value);

            isLogging = false;
        }

        /// <summary>
        /// Removes auto-named log files from this current program's log files if they are older than the provided number of days (<paramref name="OlderThanDays"/>).
        /// </summary>
        /// <param name="OlderThanDays">
        /// The maximum number of days back to keep log files before removing them.
        /// </param>
        public static void CleanupLogFiles(int OlderThanDays) {
            RemoveLogFiles(Filename, FilenameTemplate, OlderThanDays);
            RemoveLogFiles(Logging.ErrorFilename, Logging.ErrorFilenameTemplate, OlderThanDays);
        }

        /// <summary>
        /// Removes auto-named log files from this current program's log directory if they are older than the provided number of days (<paramref name="OlderThanDays"/>).
        /// </summary>
        /// <param name="currentLogFilename">
        /// The current log file being used, whose directory is searched.
        /// </param>
        /// <param name="logFileNameTemplate">
        /// The filename template used when saying file(s) are eligible for deletion.
        /// </param>
        /// <param name="OlderThanDays">
        /// The maximum number of days back to keep log files before removing them.
        /// </param>
        private static void RemoveLogFiles(string currentLogFilename, string logFileNameTemplate, int OlderThanDays) {
            // Templates and filenames are set together in SetFilename, so this also keeps a null
            // filename away from FileInfo.
            if (string.IsNullOrWhiteSpace(logFileNameTemplate)) return;

            int count = 0;
            var dirinfo = new DirectoryInfo(new FileInfo(currentLogFilename).DirectoryName);
            FileInfo[] files = dirinfo.GetFiles(logFileNameTemplate, SearchOption.TopDirectoryOnly);
            // The cutoff is a rolling span, not calendar days: 7 means anything created more than
            // 7 × 24 hours ago. Zero or a negative value makes every matching file eligible,
            // including the one just opened.
            DateTime dt = DateTime.UtcNow.AddDays(-1 * OlderThanDays);
            FileInfo file;

            foreach (var currfile in files) {
                file = currfile;
                if (file.CreationTimeUtc < dt) {
                    try {
                        file.Delete();
                        count++;
                    } catch (Exception ex) {
                        //We are just cleaning up old files when starting logging so
                        //we will not fail if a logfile is still being used in another process
                    }
                }
            }

            if (count>0) {
                // Goes through WriteLine, so it reaches whatever writer is open when cleanup runs.
                Logging.WriteLine(string.Format("Removing {0} old log file{1}...", count, count == 1 ? "" : "s"));
            }
        }
        #region "Formatting for text"
        private static string formatText(string text, bool? timestamped) {
            // A timestamp is added only at the start of a line. currentLine is only advanced when
            // text reaches the file, so with no file open every Write gets its own timestamp.
            if (string.IsNullOrWhiteSpace(currentLine)) {
                //Prepend a timestamp
                if ((timestamped ?? false) || ((timestamped == null) && (DefaultIncludeTimestamp ?? false))) {
                    return DateTime.Now.ToString("HH:mm:ss") + "> " + text;
                }
            }

            return text;
        }
        #endregion

        #region "Write Error"
        /// <summary>
        /// Writes an entry to an error log.
        /// </summary>
        /// <param name="text">
        /// The text to write to the error log.
        /// </param>
        public static void WriteError(string text, bool? timestamped = null) {
            // The error file is opened lazily on the first error and in append mode, so errors
            // from earlier runs stay in it. Without a SetFilename call, errors go only to memory
            // and the console.
            if (wtrError == null && !string.IsNullOrWhiteSpace(ErrorFilename)) {
                //Error Logfile hasn't been opened yet
                wtrError = new StreamWriter(ErrorFilename, true);
                wtrError.AutoFlush = true;
            }

            if (storeErrorLog && (ErrorLog != null)) {
                ErrorLog.AppendLine(text);
            }

            if (WriteToConsole) {
                Console.Out.WriteLine("ERROR: " + text);
            }

            if (wtrError != null) {
                // Written without a timestamp; callers that want one pass text already formatted.
                wtrError.WriteLine(text);
            }
        }
        #endregion

        #region "Write"
        /// <summary>
        /// Writes text to the log file without a new line character at the end.
        /// </summary>
        /// <param name="text">
        /// The text to write to the log file.
        /// </param>
        /// <param name="timestamped">
        /// Specify if you want a timestamp prepended to the text writen or not.  Passing nothing or a null value 
        /// will use the default <see cref="Logging.DefaultIncludeTimestamp"/> value if there is one.
        /// </param>
        /// <param name="isError">
        /// Specify if this log item should be entered as an Error and logged into the Error Log file and/or 
        /// stored in <see cref="Logging.ErrorLog"/>.
        /// </param>
        /// <param name="isVerbose">
        /// Specify if this log item should be considered extra information and only logged if <see cref="Logging.VerboseLogging"/> is true.
        /// </param>
        public static void Write(string text, bool? timestamped = null, bool? isError = false, bool? isVerbose = false, bool writeLength = false, bool wrapText = true, bool writeToFile = true) {
            string formatted = formatText(text, timestamped);

            if (isVerbose ?? false) {
                // Verbose items are always kept in VerboseLog, even when VerboseLogging is off.
                VerboseLog?.Append(formatted);
            }

            if (wtr != null && writeToFile) {
                // Non-verbose items are always written; verbose items only when VerboseLogging is
                // on.
                if (((isVerbose ?? false) && VerboseLogging) || !(isVerbose ?? false)) {
                    wtr.Write(formatted);
                    currentLine = currentLine + formatted;
                }
            }

            if (storeCurrentLog && (CurrentLog != null)) {
                // CurrentLog receives verbose items whether or not they reached the file.
                CurrentLog.Append(formatted);
            }

            if (isError ?? false) {
                // The raw text is passed, so the error log entry carries no timestamp.
                WriteError(text, timestamped);
            }

            if (WriteToConsole) {
                // The console gets the unformatted text, without the timestamp.
                Console.Out.Write(text);
            }
        }

        /// <summary>
        /// Writes text to the log file with a new line character at the end.
        /// </summary>
        /// <param name="message">
        /// The text to write to the log file.
        /// </param>
        /// <param name="timestamped">
        /// Specify if you want a timestamp prepended to the text writen or not.  Passing nothing or a null value 
        /// will use the default <see cref="Logging.DefaultIncludeTimestamp"/> value if there is one.
        /// </param>
        /// <param name="includeInCurrentLog">
        /// Specify if this log item should be excluded from the <see cref="Logging.CurrentLog"/> in memory which is useful for getting
        /// web response text and might be too verbose or could expose sensitive information where needed to exclude.
        /// </param>
        /// <param name="isError">
        /// Specify if this log item should be entered as an Error and logged into the Error Log file and/or 
        /// stored in <see cref="Logging.ErrorLog"/>.
        /// </param>
        /// <param name="isVerbose">
        /// Specify if this log item should be considered extra information and only logged if <see cref="Logging.VerboseLogging"/> is true.
        /// </param>
        /// <param name="toConsole">
        /// Specify if you want to write this to the console as well as writing to the log file (default uses <see cref="Logging.WriteToConsole"/>).
        /// </param>
        public static void WriteLine(string message, bool? timestamped = null, bool includeInCurrentLog = true, bool? isError = false, bool? isVerbose = false, bool? toConsole = null,
            bool? showDate = null, bool? showDateTime = null, bool isFailMsg = false, bool verbose = false, bool writeToLogFileOnly = false, bool section = false, bool writeLength = false, bool addDots = true) {
            string text = message;
            // Precedence: timestamped, then showDate, then showDateTime; if all are null,
            // formatText uses the default.
            timestamped = timestamped ?? showDate ?? showDateTime;
            if (isFailMsg) isError = true;
            if (verbose) isVerbose = true;
            if (writeToLogFileOnly) toConsole = false;
            // The blank line is written before formatText so that currentLine has already been
            // cleared and the message starts a fresh, timestamped line.
            if (section) WriteLine();
            string formatted = formatText(text, timestamped);

            if (isVerbose ?? false) {
                VerboseLog?.AppendLine(formatted);
            }

            if (wtr != null) {
                if (((isVerbose ?? false) && VerboseLogging) || !(isVerbose ?? false)) {
                    wtr.WriteLine(formatted);
                    // Only reset when the line actually reached the file; a suppressed verbose
                    // line leaves a pending Write line open.
                    currentLine = "";
                }
            }

            if ((storeCurrentLog && (CurrentLog != null)) && includeInCurrentLog) {
                CurrentLog.AppendLine(formatted);
            }

            if (isError ?? false) {
                WriteError(text, timestamped);
            }

            // writeToLogFileOnly has already forced this to false; null falls back to
            // WriteToConsole.
            if (toConsole ?? WriteToConsole) {
                Console.Out.WriteLine(text);
            }
        }

        /// <summary>
        /// Writes a blank line to the log file with a new line character at the end.
        /// </summary>
        public static void WriteLine() {
            // false keeps a bare "HH:mm:ss> " prefix off blank lines.
            WriteLine("", false);
        }

        /// <summary>
        /// Writes the exception message to the log file with a new line character at the end.
        /// </summary>
        /// <param name="ex">
        /// The exception to write to the log file
        /// </param>
        /// <param name="timestamped">
        /// Specify if you want a timestamp prepended to the text writen (default is true).
        /// </param>
        public static void WriteLine(Exception ex, bool timestamped = true, bool isFailMsg = true, bool doubleSpace = false) {
            // Exceptions are written regardless of VerboseLogging and isFailMsg, and currentLine
            // is not cleared.
            string msg = formatText(InnerExceptionMessage(ex), timestamped);

            if (wtr != null) {
                wtr.WriteLine(msg);
            }

            if (storeCurrentLog && (CurrentLog != null)) {
                CurrentLog.AppendLine(msg);
            }

            // The message is already formatted, so the error entry keeps the timestamp. This
            // always opens the error file when ErrorFilename is set.
            WriteError(msg, null);

            if (WriteToConsole) {
                Console.Out.WriteLine(InnerExceptionMessage(ex));
            }

            if (doubleSpace) WriteLine();
        }
        #endregion

        #region "Als"
        /// <summary>
        /// This writes to the log file whether the logging completed successfully.
        /// </summary>
        public static void Successful() {
            // Status lines are written without a timestamp.
            WriteLine($"SUCCESSFUL.", false);
        }

        /// <summary>
        /// This writes to the log file whether the logging has been cancelled.
        /// </summary>
        public static void Cancelled() {
            WriteLine($"CANCELLED.", false);
        }

        /// <summary>
        /// This writes to the log file that the process failed while optionally providing the exception
        /// passed in.
        /// </summary>
        public static void Failed(Exception ex = null) {
            if (ex != null) {
                WriteLine($"FAILED:  {InnerExceptionMessage(ex)}", false);
            } else {
                WriteLine($"FAILED.", false);
            }
        }
        #endregion

        #region "Inner Exception Messages"
        /// <summary>
        /// Generates a full exception message (formatted for Log files).
        /// </summary>
        /// <param name="ex">The exception to format</param>
        /// <param name="includeExceptionTypes">If you want exception types included</param>
        /// <returns>The formatted message, or an empty string if no exception is passed.</returns>
        public static string InnerExceptionMessage(Exception ex, bool includeExceptionTypes = true) {
            StringBuilder sb;
            string tmpmsg;

            sb = new StringBuilder();

            if (ex != null) {
                // The top-level exception's type is never written, only its message. A null
                // exception returns an empty string. The result ends with a newline, so WriteLine
                // callers leave a blank line after it.
                if (!string.IsNullOrWhiteSpace(ex.Message) && ex.Message != "One or more errors occurred.") {
                    //Catch wrappers on Tasks that throw an exception when in fact the first exception has 
                    // all the information and these wrappers are useless
                    sb.AppendLine(ex.Message);
                }

                if (ex.InnerException != null) {
                    tmpmsg = InnerExceptionRecursive(ex.InnerException, includeExceptionTypes);

                    if (!string.IsNullOrWhiteSpace(tmpmsg)) { 
                        sb.AppendLine(tmpmsg);
                    }
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Each inner level is labelled with the type of the exception below it, so the first inner
        /// exception's own type never appears. Example: A wrapping B (IOException) wrapping C gives
        /// "A", "B", "Inner Exception [System.IO.IOException's inner type]: C" only if C is below
        /// B; the label names C's type, not B's.
        /// </summary>
        private static string InnerExceptionRecursive(Exception ex, bool includeExceptionTypes = true) {
            StringBuilder sb;
            string tmpmsg;

            sb = new StringBuilder();

            if (!string.IsNullOrWhiteSpace(ex.Message) && ex.Message != "One or more errors occurred.") {
                //Catch wrappers on Tasks that throw an exception when in fact the first exception has 
                // all the information and these wrappers are useless
                sb.AppendLine(ex.Message);
            }

            if (ex.InnerException != null) {
                tmpmsg = InnerExceptionRecursive(ex.InnerException, includeExceptionTypes);

                if (!string.IsNullOrWhiteSpace(tmpmsg)) {
                    if (includeExceptionTypes) {
                        sb.AppendLine("Inner Exception [" + ex.InnerException.GetType().ToString() + "]: " + tmpmsg);
                    } else {
                        sb.AppendLine(tmpmsg);
                    }
                }
            }

            return sb.ToString();
        }
        #endregion

    }
}
