/*
 * Runs one lead-capture pass as a console job. It opens a log, loads settings from the last
 * command-line argument when that names an existing file (defaults otherwise), picks an Act back
 * end from the settings and passes it to DocumentArchiveMain.Run. An exception, a missing Web API
 * URL or a false result from Run marks the run as failed. The finally block then ends logging and,
 * when a support address is set, emails the log file's text.
 */
using IxviVex.DocArchive;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Graph;


namespace IxviVex
{
	class LeadCaptureScheduledTask
	{
		static async Task Main(string[] args)
		{
			
			TimeSpan timeDiff;
			DateTime sTime, eTime;
			bool error = false;
			string supportEmail = null;
			sTime = DateTime.Now;
			try
			{
				try
				{
					Logging.SetFilename("LeadCapture_log.txt", true, true);
					Logging.StartLogging();
					Logging.WriteToConsole = true;

					Logging.WriteLine("LeadCapture", showDate: true);

					string pArgs = "";
					if (args!=null && args.Length>0)
					{
						// Each pass overwrites pArgs, so only the last argument is kept; for
						// example, "a.xml b.xml" yields "b.xml".
						foreach (var a in args)
							pArgs = a;
					}
					Logging.WriteLine("Param="+ pArgs, showDate: true);

					Settings settings = null;
					if (!System.IO.File.Exists(pArgs))
					{
						settings = new Settings();
					}
					else
					{
						settings = Settings.Load(pArgs);
					}
					
					// The empty-string check avoids passing "" to Path.GetFullPath, which throws
					// on an empty path.
					Logging.WriteLine("Xml File=" + (pArgs != "" ? Path.GetFullPath(pArgs) : ""), showDate: true);
					settings.GetProcessOffsetDate();
					// The address is read before settings are validated, so the finally block can
					// still send the log when the settings are invalid or a later step throws.
					supportEmail = settings.supportEmail;
					if (settings != null && settings.HasValidSettings())
					{
						DocArchive.Act act_database = null;
						// useSQL takes precedence over useActWebApi, and ActSDK is the fallback
						// when neither is set.
						if (settings.useSQL == true)
						{
							Logging.WriteLine("ActSDK, SQL Server: "+ settings.actDatabase + ", Acer Server: " + settings.actHost + ".", showDate: true);
							act_database = new DocArchive.ActSQL(settings);
						}
						else if (settings.useActWebApi == true)
						{
							if (string.IsNullOrWhiteSpace(settings.actWebApiUrl))
							{
								Logging.WriteLine("Error: Missing Act! Web API Url in the Settings File. Please contact support for help.", showDate: true);
								error = true;
								// Returning here still runs the finally block, so this error is
								// emailed.
								return;
							}
							Logging.WriteLine("ActApi, Acer Database: " + settings.actDatabase + ", Acer Server: " + settings.actWebApiUrl, showDate: true);
							act_database = new ActApi(settings);
						}
						else
						{
							Logging.WriteLine("ActSDK, Acer Server: " + settings.actHost + ", Acer Database: " + settings.actDatabase, showDate: true);
							act_database = new ActSDK(settings);
						}
						
						if (!DocumentArchiveMain.Run(act_database, pArgs, settings))
							error = true;
					}
					eTime = DateTime.Now;
					Logging.WriteLine($"Runtime: { (eTime - sTime).TotalSeconds } seconds.", showDate: true);
				}
				catch (Exception ex)
				{
					Logging.WriteLine("Error: Unhandled exception while processing.", showDate: true);
					Logging.WriteLine(ex, true);
					Logging.WriteLine("Processing stopped.", showDate: true);
					error = true;
				}
			}
			finally
			{
				Logging.EndLogging(14);

				if (error && !string.IsNullOrWhiteSpace(supportEmail))
				{
					try
					{
						var logText_Email = System.IO.File.ReadAllText(Logging.Filename);

						var subject = "Error: Act! to OneDrive log";
						
						await EmailApi.SendEmail_ViaApi(supportEmail, subject, logText_Email, null);
					}
					catch (Exception ex)
					{
						// Logging was already ended above, so it is restarted to record the email
						// failure and then ended again.
						Logging.StartLogging();

						Logging.WriteLine("Application Exception: " + ex.Message);

						var iex = Logging.InnerExceptionMessage(ex, true);
						if (!string.IsNullOrWhiteSpace(iex))
							Logging.WriteLine("iex=" + iex);

						Logging.EndLogging();
					}
				}
			}
		}


	}
}
