using System;

namespace IxviVex.DocArchive
{
    /// <summary>
    /// One archive run of the chosen Act! backend, as the scheduled task starts it (LeadCaptureScheduledTask.Main).
    /// </summary>
    internal static class DocumentArchiveMain
    {
        /// <summary>
        /// Moves the attachments older than the settings' age cut-off; unless the settings file holds a valid
        /// registration, only in trial mode.
        /// </summary>
        /// <returns>true when every attachment pass succeeded</returns>
        public static bool Run(Act act_database, string pArgs, Settings settings)
        {
            DateTime? recordOffsetDate = settings.GetProcessOffsetDate();

            string registration;
            try
            {
                registration = settings.registrationStatus();
            }
            catch (Exception ex)
            {
                registration = "Not Registered: " + ex.Message;
            }
            bool isTrial = !registration.StartsWith("Registered");

            Logging.WriteLine($"Settings: {pArgs}, {registration.Replace("\n", " ")}, trial: {isTrial}, attachments before: {recordOffsetDate?.ToString() ?? "(all dates)"}", showDate: true);

            bool? processed = act_database.processAttachments(recordOffsetDate, isTrial);

            Logging.WriteLine($"{act_database.GetType().Name}: attachments " + (processed == true ? "processed." : "not all processed."), showDate: true);
            return processed == true;
        }
    }
}
