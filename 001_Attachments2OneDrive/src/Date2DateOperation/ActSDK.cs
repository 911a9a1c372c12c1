/*
 * Moves file attachments off Act! history and activity records and into cloud storage. Each
 * uploaded file becomes a link in the record's details, and the local attachment is then deleted.
 * processAttachments is the entry point: it stores the trial flag in inTrial, runs the history
 * pass and then the activity pass according to flags on s, and folds their results into one
 * success value. Each pass queries its records oldest first and handles them one at a time. A
 * missing file gets a note written into the details before the attachment is removed. An existing
 * file is uploaded, or a .url shortcut is resolved, then the record is updated and the attachment
 * deleted.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;

using Act.Framework;
using Act.Framework.Histories;
using Act.Framework.Activities;
using Microsoft.Graph;
using System.IO;

namespace IxviVex.DocArchive
{
    class ActSDK : Act
    {
        private ActLibrary actLibrary;
        /// <summary>
        /// Plain pass-through over actLibrary; every Act framework call below goes through
        /// al.actfwk or al.Histories.
        /// </summary>
        private ActLibrary al
        {
            get => actLibrary;
            set => actLibrary = value;
        }

        public ActSDK(Settings settings) : base(settings)
        {
            al = new ActLibrary(s.actDatabase, s.actHost, s.actUsername, s.actSecurePassword);
        }

        /// <summary>
        /// Returns true only when every enabled pass succeeded; the shown code never returns null.
        /// isTrial is stored first because both passes read inTrial.
        /// </summary>
        public override bool? processAttachments(DateTime? recordOffsetDate = null, bool? isTrial =null)
        {
            inTrial = isTrial;
            bool hasErrors = false;

            if (inTrial == true)
            {
                Logging.WriteLine("Processing Trial Attachments for " + al.actfwk.CurrentUser.DisplayName, writeLength: true);
            }

            if (s.processHistoryAttachments == true)
            {
                // Plain assignment because this is the first pass; the activity pass below uses |=
                // so an earlier failure is kept. Example: history fails so hasErrors is true,
                // activity succeeds so it stays true | false = true, and false is returned.
                hasErrors = !ProcessHistoryAttachments(recordOffsetDate);
            }

            if (s.processActivityAttachments == true)
            {
                hasErrors |= !ProcessActivityAttachments(recordOffsetDate);
            }

            if (s.processNoteAttachments == true)
            {
                // ignore for now as there is not capability to deal with links on notes as no attachments
            }
            
            return !hasErrors;
        }

        private bool ProcessHistoryAttachments(DateTime? recordOffsetDate = null)
        {
            bool hasErrors = false;

            // Ascending start time means the oldest records are handled first.
            HistorySortCriteria[] HistorySortCriteria =
                new[] { new HistorySortCriteria(new HistoryFieldDescriptor(HistoryField.StartTime), ListSortDirection.Ascending) };

            IFilterCriteria[] FilterCriteria = null;

            // With an offset date, the filter also limits start time to the range from
            // ActDatabase.actMinDate up to recordOffsetDate. Without one, only the non-blank
            // attachment file name is required.
            if (recordOffsetDate != null)
            {
                FilterCriteria =
                new IFilterCriteria[]
                {
                    new ComparisonFilterCriteria(new HistoryFieldDescriptor(HistoryField.AttachmentFileName), ComparisonFilterCriteria.Operation.IsNotBlank, ""),
                    new DateFilterCriteria(new HistoryFieldDescriptor(HistoryField.StartTime), ActDatabase.actMinDate, recordOffsetDate.Value),
                };
                Logging.Write($"Getting all histories with an attachment and start time >= {recordOffsetDate}", writeLength: false, wrapText: false);
            }
            else
            {
                FilterCriteria =
                new IFilterCriteria[]
                { new ComparisonFilterCriteria(new HistoryFieldDescriptor(HistoryField.AttachmentFileName), ComparisonFilterCriteria.Operation.IsNotBlank, ""),
                };
                Logging.Write("Getting all histories with an attachment", writeLength: false, wrapText: false);
            }
            try
            {
                // In trial mode only histories on the current user's own contact are fetched;
                // otherwise all matching histories are fetched.
                var histories = inTrial == true ? al.actfwk.Histories.GetHistories(HistorySortCriteria, al.actfwk.CurrentUser.Contact, FilterCriteria) : al.actfwk.Histories.GetHistories(HistorySortCriteria, FilterCriteria);
                Logging.WriteLine($"retrieved {histories.Count} record{(histories.Count == 1 ? "" : "s")}", addDots: false, writeLength: true);

                var historyType = al.Histories.libraryDocumentHistoryType;
                foreach (global::Act.Framework.Histories.History h in histories)
                {
                    string attachmentUri = null;
                    string attachmentDisplayName = null;

                    // A missing file cannot be uploaded, so the details get a missing-file note
                    // via AddMissingFileHTML. The record is saved before the attachment is
                    // deleted.
                    if (!File.Exists(h.AttachmentFileName))
                    {
                        Logging.WriteLine("File for attachment " + h.AttachmentDisplayName + " is missing from filesystem. Removing attachment from record", writeLength: true);
                        h.Details = AddMissingFileHTML(h.AttachmentDisplayName, h.Details);
                        h.Update();
                        al.actfwk.SupplementalFileManager.DeleteAttachment(h.Attachment);
                        Logging.WriteLine("Attachment removed", writeLength: true);
                    }
                    else
                    {
                        // For .url shortcuts nothing is uploaded; the target is linked instead.
                        // When processShortCuts is not true, attachmentUri stays null and the
                        // record and its attachment are left untouched.
                        if (h.AttachmentFileExtension != null && h.AttachmentFileExtension.Equals(".url", StringComparison.OrdinalIgnoreCase))
                        {
                            if (s.processShortCuts == true)
                            {
                                string linkedFile = FileShortcuts.GetLinkedFile(h.AttachmentFileName);
                                // Uri.AbsoluteUri turns a local path into a file: URI, so the link
                                // points at the shortcut's target rather than a copy.
                                attachmentUri = new Uri(linkedFile).AbsoluteUri;
                                attachmentDisplayName = Path.GetFileName(linkedFile);
                            }
                        }
                        else
                        {
                            // .Result blocks until the upload finishes, and a failed upload throws
                            // out of the loop. That lands in the catch below and skips every
                            // remaining history. With useYearlyFolder, the record's start year is
                            // passed as the folder year.
                            DriveItem item = UploadFile(h.AttachmentFileName, GetDestinationPath(Path.GetFileName(h.AttachmentFileName), s.destinationFolder, (s.useYearlyFolder == true ? (int?)h.StartTime.Year : null))).Result;
                            // A null item leaves attachmentUri null, so the record keeps its
                            // attachment and is not changed.
                            if (item != null)
                            {
                                attachmentUri = CleanWebUrl(item.WebUrl);
                                attachmentDisplayName = item.Name;
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(attachmentUri))
                        {
                            // Records of the library document history type have their details
                            // replaced outright by the link and their regarding set to the file
                            // name. Other types keep their details, with the link added by
                            // AddFileUrlHTML.
                            if (h.HistoryTypeID == historyType.HistoryTypeId)
                            {
                                h.Details = attachmentUri;
                                h.Regarding = attachmentDisplayName;
                                h.Update();
                                Logging.WriteLine("Updated History", writeLength: true);
                            }
                            else
                            {
                                string newDetails = AddFileUrlHTML(attachmentUri, attachmentDisplayName, h.Details);
                                h.Details = newDetails;
                                h.Update();
                                Logging.WriteLine($"Updated History {h.StartTime} {h.Regarding}", writeLength: true);
                            }
                            // The attachment is deleted only after Update succeeds, so a failed
                            // update leaves the file attached.
                            al.actfwk.SupplementalFileManager.DeleteAttachment(h.Attachment);
                            Logging.WriteLine($"File attachment removed from Notes: {h.AttachmentDisplayName}", writeLength: true);
                        }
                    }
                    
                }
            }
            catch (Exception ex)
            {
                Logging.Failed();
                Logging.WriteLine(ex, doubleSpace: true);
                hasErrors = true;
            }
            // Any exception stops the whole pass; records already updated stay updated.
            return !hasErrors;
        }

        private bool ProcessActivityAttachments(DateTime? recordOffsetDate = null)
        {
            bool hasErrors = false;

            // Sorted on StartTimeInt ascending, so activities are also handled oldest first.
            ActivitySortCriteria activitySortCriteria = new ActivitySortCriteria(new ActivityFieldDescriptor(ActivityField.StartTimeInt), ListSortDirection.Ascending);

            IActivityFilterCriteria[] filterCriteria;
            // Only ActivityTypeId is filtered here; the date range is passed to the query call
            // itself.
            filterCriteria = new IActivityFilterCriteria[]
            {
                    new ActivityComparisonFilterCriteria(new ActivityFieldDescriptor(ActivityField.ActivityTypeId), ComparisonFilterCriteria.Operation.IsNotBlank, global::Act.Framework.Activities.ActivityType.ActivityDocumentation)
            };

            if (recordOffsetDate != null)
            {
                Logging.Write($"Getting all activities with an attachment and start time >= {recordOffsetDate}", writeLength: false, wrapText: false);
            }
            else
            {
                Logging.Write("Getting all activities with an attachment", writeLength: false, wrapText: false);
            }
            try
            {
                // The upper bound is recordOffsetDate, or ActLibrary.actMaxDate when none is
                // given. Trial mode limits the query to the current user's contact and does not
                // restrict recurring activities to their first instance.
                var activityList = inTrial == true ? al.actfwk.Activities.GetActivitiesForContact(activitySortCriteria, filterCriteria, al.actfwk.CurrentUser.Contact, ActLibrary.actMinDate, recordOffsetDate ?? ActLibrary.actMaxDate, FirstInstanceRestriction.DoNotRestrictToFirstInstance) : al.actfwk.Activities.GetActivityList(activitySortCriteria, filterCriteria, ActLibrary.actMinDate, recordOffsetDate ?? ActLibrary.actMaxDate);
                Logging.WriteLine($"retrieved {activityList.Count} record{(activityList.Count == 1 ? "" : "s")}", addDots: false, writeLength: true);

                var historyType = al.Histories.libraryDocumentHistoryType;
                foreach (Activity a in activityList)
                {
                    string attachmentUri = null;
                    string attachmentDisplayName = null;

                    // Activities with no attachment are skipped without logging.
                    if (a.Attachment == null)
                    {
                        continue;
                    }

                    if (!File.Exists(a.Attachment.FileName))
                    {
                        Logging.WriteLine("File for attachment " + a.Attachment.DisplayName + " is missing from filesystem. Removing attachment from record", writeLength: true);
                        a.Details = AddMissingFileHTML(a.Attachment.DisplayName, a.Details);
                        a.Update();
                        al.actfwk.SupplementalFileManager.DeleteAttachment(a.Attachment);
                        Logging.WriteLine("Attachment removed", writeLength: true);
                    }
                    else if (a.Attachment.FileExtension == null || !a.Attachment.FileExtension.Equals(".url", StringComparison.OrdinalIgnoreCase))
                    {
                        // Unlike histories, .url attachments on activities match neither branch
                        // and are left unchanged. Other files are uploaded and follow the same
                        // yearly-folder rule as histories.
                        DriveItem item = UploadFile(a.Attachment.FileName, GetDestinationPath(Path.GetFileName(a.Attachment.FileName), s.destinationFolder, (s.useYearlyFolder == true ? (int?)a.StartTime.Year : null))).Result;
                        if (item != null)
                        {
                            attachmentUri = CleanWebUrl(item.WebUrl);
                            attachmentDisplayName = item.Name;
                        }
                        // Activities always get the link added to their existing details; there is
                        // no special history-type case here.
                        if (!string.IsNullOrWhiteSpace(attachmentUri))
                        {
                            string newDetails = AddFileUrlHTML(attachmentUri, attachmentDisplayName, a.Details);
                            a.Details = newDetails;
                            a.Update();
                            Logging.WriteLine($"Updated Activity {a.StartTime} {a.Regarding}", writeLength: true);
                            // Deletion follows Update for the same reason as in the history pass.
                            al.actfwk.SupplementalFileManager.DeleteAttachment(a.Attachment);
                            Logging.WriteLine($"File attachment removed from Notes: {a.Attachment.DisplayName}", writeLength: true);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // As with histories, one failure ends the activity pass and makes
                // processAttachments return false.
                Logging.Failed();
                Logging.WriteLine(ex, doubleSpace: true);
                hasErrors = true;
            }
            return !hasErrors;
        }

    }
}
