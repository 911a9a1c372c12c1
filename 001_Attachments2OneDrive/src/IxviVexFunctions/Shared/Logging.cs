using System;
using System.Linq;
using System.IO;
using System.Text;

namespace IxviVex
{
    /// <summary>
    /// A process-wide static logger holding one main log file and a lazily opened error file, plus
    /// in-memory copies created by StartLogging.
    /// </summary>
    public static class Logging
    {
        private static StreamWriter wtr = null, wtrError = null;
        public static string Filename { get; private set; }
        private static string FilenameTemplate { get; set; }
        private static string ErrorFilename { get; set; }
        private static string ErrorFilenameTemplate { get; set; }
        public static bool WriteToConsole { get; set; } = false;
        public static bool VerboseLogging { get; set; } = false;
        /// <summary>
        /// formatText tests for == true, so null here behaves as false.
        /// </summary>
        public static bool? DefaultIncludeTimestamp { get; set; } = true;
        public static bool storeCurrentLog { get; set; } = true;
        public static bool storeErrorLog { get; set; } = true;
        /// <summary>
        /// The buffers stay null until StartLogging, so text written before then is kept only in
        /// the file or on the console.
        /// </summary>
        public static StringBuilder CurrentLog { get; set; } = null;
        public static StringBuilder ErrorLog { get; set; } = null;
        public static StringBuilder VerboseLog { get; set; } = null;
        /// <summary>
        /// This returns an empty string when there are no errors. Double quotes are stripped before
        /// the text is wrapped in pre tags.
        /// </summary>
        public static string ErrorAsHTML => ErrorLog != null && ErrorLog.Length > 0 ? "<pre>" + ErrorLog.ToString().Replace("\"", "") + "</pre>" : "";
        public static string currentLine { get; set; } = "";
        public static bool hasErrors => ErrorLog != null && ErrorLog.Length > 0;
        /// <summary>
        /// This stays null until StartLogging decides whether the file is new or being overwritten.
        /// </summary>
        public static bool? isNewFile { get; set; } = null;
        public static bool isLogging { get; set; } = false;

        public static void SetFilename(string filename, bool DailyLogFiles = false, bool addTimestamp = true)
        {
            string dirPath;
            string logFilename;
            string fileExtension;
            string timestamp;

            dirPath = Path.GetDirectoryName(filename);
            fileExtension = Path.GetExtension(filename);
            logFilename = Path.GetFileNameWithoutExtension(filename);
            // Daily mode yields one name per day, so every run that day appends to the same file.
            // Otherwise each run gets its own file, down to the second.
            timestamp = addTimestamp ? (DailyLogFiles ? "-" + DateTime.Now.ToString("yyyMMdd") : "-" + DateTime.Now.ToString("yyyyMMdd-HHmmss")) : string.Empty;
            // The directory is created here so that opening the writer later does not fail on a
            // missing folder.
            if (!string.IsNullOrEmpty(dirPath) && !Directory.Exists(dirPath))
                Directory.CreateDirectory(dirPath);

            // GetDirectoryName returns null for a root or bare path, and Path.Combine does not
            // accept null.
            Filename = Path.Combine(dirPath ?? string.Empty, logFilename + timestamp + fileExtension);
            // For "logs/run.txt" the template is "run*.txt". That pattern also matches the
            // "run*.error.txt" files, so the first cleanup pass can already remove old error
            // files.
            FilenameTemplate = logFilename + "*" + fileExtension;

            ErrorFilename = Path.Combine(dirPath ?? string.Empty, logFilename + timestamp + ".error" + fileExtension);
            ErrorFilenameTemplate = logFilename + "*.error" + fileExtension;

            Console.WriteLine("Log file: " + Filename);
        }

        /// <summary>
        /// Start logging information in the specified file.
        /// Log filename can be set using the 'SetFilename' function call.
        /// </summary>
        /// <param name="filename">Filename to log to</param>
        /// <param name="OverwriteFile">If true, file is opened for rewrite, if false it will be appended to the existing file.</param>
        /// <param name="CleanUpOlderThan">Optionally remove log files older than the specified number of days.</param>
        public static void StartLogging(string fileName = null, bool OverwriteFile = false, int? CleanUpOlderThan = null)
        {
            // Without a name, Filename must already have been set by SetFilename. Otherwise the
            // FileInfo below is given null.
            if (!string.IsNullOrWhiteSpace(fileName))
                SetFilename(fileName);

            CurrentLog = new StringBuilder();
            ErrorLog = new StringBuilder();
            VerboseLog = new StringBuilder();

            FileInfo fileInfo = new FileInfo(Filename);
            string directory = fileInfo.DirectoryName;

            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            // This must be computed before the StreamWriter is created, because opening the writer
            // creates the file.
            isNewFile = !File.Exists(Filename) || OverwriteFile;

            wtr = new StreamWriter(Filename, !OverwriteFile);
            wtr.AutoFlush = true;
            isLogging = true;

            // Cleanup runs after the writer is open, so its "Deleted" message lands in the new
            // log.
            if (CleanUpOlderThan != null)
                CleanupLogFiles(CleanUpOlderThan.Value);
        }

        /// <summary>
        /// End log session. Closes the log file.
        /// </summary>
        /// <param name="CleanUpOlderThan">Optionally remove log files older than the specified number of days.</param>
        public static void EndLogging(int? CleanUpOlderThan = null)
        {
            // Writers are nulled after closing, so later Write calls skip the file and WriteError
            // can reopen the error file.
            if (wtr != null)
            {
                wtr.Close();
                wtr = null;
            }

            if (wtrError != null)
            {
                wtrError.Close();
                wtrError = null;
            }

            if (CleanUpOlderThan != null)
                CleanupLogFiles(CleanUpOlderThan.Value);

            isLogging = false;
        }

        /// <summary>
        /// Clean up log files that are older than the specified number of days
        /// </summary>
        public static void CleanupLogFiles(int OlderThanDays)
        {
            RemoveLogFiles(Filename, FilenameTemplate, OlderThanDays);
            RemoveLogFiles(ErrorFilename, ErrorFilenameTemplate, OlderThanDays);
        }

        /// <summary>
        /// Remove log files older than the specified number of days
        /// </summary>
        private static void RemoveLogFiles(string currentLogFilename, string logFileNameTemplate, int OlderThanDays)
        {
            int x;

            if (!string.IsNullOrWhiteSpace(logFileNameTemplate))
            {
                int deleted = 0;
                FileInfo fileInfo = new FileInfo(currentLogFilename);
                // This relies on currentLogFilename being set. SetFilename always sets it together
                // with the template.
                FileInfo[] logFiles = new DirectoryInfo(fileInfo.DirectoryName).GetFiles(logFileNameTemplate, SearchOption.TopDirectoryOnly);

                // With OlderThanDays = 7, files created more than 7 days before the current UTC
                // time are deleted. Both sides are UTC, so the local time zone does not matter.
                DateTime compareDate = DateTime.UtcNow.AddDays(-1 * OlderThanDays);

                for (x = 0; x < logFiles.Length; x++)
                {
                    FileInfo aFile = logFiles[x];

                    if (aFile.CreationTimeUtc < compareDate)
                    {
                        try
                        {
                            // A file that cannot be deleted, for example one still held open, is
                            // skipped and not counted.
                            aFile.Delete();
                            deleted++;
                        }
                        catch
                        { }
                    }
                }

                if (deleted > 0)
                    WriteLine($"Deleted {deleted} old error log file{(deleted == 1 ? "" : "s")}.");
            }
        }

        /// <summary>
        /// Format text prior to writing to the log.
        /// This function adds timestamp text if required.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="timestamped"></param>
        private static string formatText(string text, bool? timestamped = null)
        {
            // A Write without a newline leaves text in currentLine, so anything continuing that
            // line gets no timestamp. Only a WriteLine that reaches the file clears it.
            if (!string.IsNullOrWhiteSpace(currentLine))
                return text;

            if ((timestamped ?? DefaultIncludeTimestamp) == true)
                return DateTime.Now.ToString("[yyyyMMdd-HH:mm:ss]") + " " + text;

            return text;
        }

        /// <summary>
        /// Write line of text to the error log
        /// </summary>
        /// <param name="text">Text to be written</param>
        /// <param name="timestamped">Prefix the text with a timestamp</param>
        public static void WriteError(string text, bool? timestamped = null)
        {
            // The error file is opened on the first error and appended to, so a run without errors
            // creates no error file.
            if (wtrError == null && !string.IsNullOrWhiteSpace(ErrorFilename))
            {
                wtrError = new StreamWriter(ErrorFilename, true);
                wtrError.AutoFlush = true;
            }

            string Text = formatText(text, timestamped);
            // The in-memory error log and the error file receive the text without the timestamp
            // prefix.
            if (storeErrorLog && ErrorLog != null)
                ErrorLog.AppendLine(text);

            if (WriteToConsole)
                Console.Out.WriteLine("ERROR: " + text);
            
            if (wtrError != null)
                wtrError.WriteLine(text);
        }

        /// <summary>
        /// Write text to current log file
        /// </summary>
        /// <param name="text">Text to be written</param>
        /// <param name="timestamped">Prefix the text with a timestamp</param>
        /// <param name="isError">Also write the text to the error log</param>
        public static void Write(string text, bool? timestamped = null, bool? isError = false, bool? isVerbose = false)
        {
            string Text = formatText(text, timestamped);
            if (isVerbose == true) VerboseLog?.Append(Text);

            if (wtr != null && ((isVerbose == true && VerboseLogging) || (isVerbose != true)))
            {
                wtr.Write(Text);
                // currentLine only grows when the text reaches the file, so partial-line tracking
                // follows the file and not the in-memory logs.
                currentLine += Text;
            }

            if (storeCurrentLog && CurrentLog != null)
                CurrentLog.Append(Text);

            if (isError == true)
                WriteError(text, timestamped);

            if (WriteToConsole)
                Console.Out.Write(text);
        }

        /// <summary>
        /// Write line of text to current log file
        /// </summary>
        /// <param name="text">Text to be written</param>
        /// <param name="timestamped">Prefix the text with a timestamp</param>
        /// <param name="isError">Also write the text to the error log</param>
        public static void WriteLine(string text, bool? timestamped = null, bool includeInCurrentLog = true, bool? isError = false, bool? isVerbose = false, bool? toConsole = null)
        {
            string Text = formatText(text, timestamped);
            if (isVerbose == true) VerboseLog?.AppendLine(Text);

            // Verbose text always goes to VerboseLog, but reaches the file only when
            // VerboseLogging is on. Non-verbose text reaches the file whenever it is open.
            if (wtr != null && ((isVerbose == true && VerboseLogging) || (isVerbose != true)))
            {
                wtr.WriteLine(Text);
                currentLine = "";
            }

            if (storeCurrentLog && CurrentLog != null && includeInCurrentLog)
                CurrentLog.AppendLine(Text);

            if (isError == true)
                WriteError(text, timestamped);

            // toConsole is tri-state: true forces console output, false suppresses it, and null
            // follows WriteToConsole.
            if (toConsole == true || (WriteToConsole && toConsole != false))
                Console.Out.WriteLine(text);
        }

        /// <summary>
        /// Write blank line to current log
        /// </summary>
        public static void WriteLine()
        {
            // A blank line is written without a timestamp.
            WriteLine("", false);
        }

        /// <summary>
        /// Write as exception to the log, including inner exceptions.
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="timestamped"></param>
        public static void WriteLine(Exception ex, bool timestamped = true)
        {
            string Text;

            Text = formatText(InnerExceptionMessage(ex, true), timestamped);

            if (wtr != null)
                wtr.WriteLine(Text);

            if (storeCurrentLog && CurrentLog != null)
                CurrentLog.AppendLine(Text);

            WriteError(Text);

            if (WriteToConsole)
                Console.Out.WriteLine(InnerExceptionMessage(ex));
        }

        /// <summary>
        /// Write a "successful" end message to the log
        /// </summary>
        public static void Successful()
        {
            WriteLine("Successful.", false);
        }

        /// <summary>
        /// Write a "cancelled" message to the log
        /// </summary>
        public static void Cancelled()
        {
            WriteLine("Cancelled.", false);
        }

        /// <summary>
        /// Write a "failed" message to the log
        /// </summary>
        public static void Failed(Exception ex = null)
        {
            if (ex != null)
                WriteLine($"Failed: {InnerExceptionMessage(ex)}", false);
            else
                WriteLine("Failed.", false);
        }

        /// <summary>
        /// Get the full inner exception message, and all inner exceptions
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="includeExceptionTypes"></param>
        public static string InnerExceptionMessage(Exception ex, bool includeExceptionTypes = true)
        {
            StringBuilder sb = new StringBuilder();
            string innerException = null;

            // A null exception yields an empty string.
            if (ex is Exception)
            {
                // This is the default AggregateException message. It is dropped so that the
                // wrapped inner messages carry the information.
                if (!string.IsNullOrWhiteSpace(ex.Message) && ex.Message != "One or more errors occurred.")
                    sb.AppendLine(ex.Message);

                if (ex.InnerException != null)
                {
                    innerException = InnerExceptionRecursive(ex.InnerException, includeExceptionTypes);

                    if (!string.IsNullOrWhiteSpace(innerException))
                        sb.AppendLine(innerException);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Recursive function to get inner exception messages
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="includeExceptionTypes"></param>
        private static string InnerExceptionRecursive(Exception ex, bool includeExceptionTypes = true)
        {
            StringBuilder sb = new StringBuilder();
            string innerException = null;

            if (ex is Exception)
            {
                if (!string.IsNullOrWhiteSpace(ex.Message) && ex.Message != "One or more errors occurred.")
                    sb.AppendLine(ex.Message);

                if (ex.InnerException != null)
                {
                    innerException = InnerExceptionRecursive(ex.InnerException, includeExceptionTypes);

                    if (!string.IsNullOrWhiteSpace(innerException))
                    {
                        if (includeExceptionTypes)
                            sb.AppendLine($"[$Exception type: {ex.InnerException.GetType()}]{innerException}");
                        else
                            sb.AppendLine(innerException ?? "");
                    }
                }
            }

            return sb.ToString();
        }
    }
}
