using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Graph;

namespace IxviVex
{
    public partial class GraphAPI
    {
        /// <summary>
        /// Process attachments on the email
        /// Save them locally
        /// Create database records
        /// </summary>
        /// <param name="customerName"></param>
        /// <param name="engagementName"></param>
        /// <param name="engagementId"></param>
        /// <param name="messageId"></param>
        /// <returns></returns>
        public async Task<List<EmailAttachmentData>> ProcessInboundMessageAttachments(string customerName, string engagementName, string engagementId, string messageId)
        {
            // Declared outside the try so the outer catch can still report the subject and the
            // last step reached when reading the message itself fails.
            MessageAttachmentsCollectionPage attachments = null;
            Message message = null;
            string lastOperationStep = $"begin in ProcessInboundMessageAttachments";
            List<EmailAttachmentData> emailAttachmentDatas = null;
            try
            {
                //read raw data into AttachmentData
                AttachmentData messageData = await this.GetMessageDataWithAttachments(messageId);
                attachments = messageData.Attachments;
                message = messageData.Message;

                lastOperationStep = $"after reading message info; message subject: {message.Subject}.";

                // Null attachments returns null rather than an empty list; callers get null here,
                // when no attachment passes the checks, and on any failure.
                bool hasAttachments = attachments != null;
                if (!hasAttachments)
                    return null;

                int validAttachmentCount = 0;
                foreach (Microsoft.Graph.Attachment attachment in attachments)
                {
                    lastOperationStep = $"looping thru attachments; name: {attachment.Name}.";

                    //step0, record threads
                    EmailAttachmentData emailThreadData = new EmailAttachmentData
                    {
                        StoredFilePath = "",//fill local later
                        CloudStoredFolderId = "",//onedrive
                        MessageId = message.Id,//onedrive
                        CloudStoredFileId = attachment.Id,//fill cloud later
                        FileExtension = attachment.Name,
                        CloudFileLastUpdated = Convert.ToDateTime(message.LastModifiedDateTime),
                        IsAttachmentProcessed = false,//fill local later
                        AttachmentReceivedDateTime = Convert.ToDateTime(message.ReceivedDateTime),
                        CustomerName = customerName,
                        EngagementName = engagementName,
                        CustomerEngagementRecordid = engagementId
                    };

                    // Each attachment gets a row before the size and filter checks, so skipped
                    // ones are still recorded; if this first save fails, the attachment is skipped
                    // entirely.
                    try
                    {
                        lastOperationStep = $"save thread to database {attachment.Name}";
                        AppSettings.lts.SaveToDatabase(emailThreadData);
                    }
                    catch (Exception ex)
                    {
                        ExceptionManager.ManageException($"{this.messageName}\\$Operation {lastOperationStep}, file: {attachment.Name}", ex);
                        continue;
                    }

                    //step3, we need to process the attachments
                    //3.5MB or smaller
                    lastOperationStep = $"save attachment {attachment.Name}";
                    // The limit is inclusive: an attachment exactly maxEmailSize in size is still
                    // processed.
                    bool hasPassedMaxSize = attachment.Size <= maxEmailSize;
                    bool shouldProcess = !AttachmentFilter.ShouldFilter(attachment);
                    if (!hasPassedMaxSize || !shouldProcess)
                    {
                        // Only size failures are reported; filtered attachments are just recorded
                        // as unprocessed.
                        if (!hasPassedMaxSize)
                        {
                            ExceptionManager.ManageException($"{this.messageName}$Operation {lastOperationStep}, file too large:{attachment.Name}", null);
                            this.onelakeLogger.LogProcess("Attachment exceeds maximum size: " + attachment.Name, ONELAKE_LOG_STATUS.FAIL_PROCESS);
                        }
                        emailThreadData.IsAttachmentProcessed = false;
                        // This save has no catch of its own, so a failure here ends the whole loop
                        // through the outer catch.
                        AppSettings.lts.SaveToDatabase(emailThreadData);
                    }
                    else
                    {
                        // Counted before decoding, so an attachment that later fails to save still
                        // triggers the record lookup after the loop.
                        validAttachmentCount++;
                        try
                        {
                            // A missing "contentBytes" entry or bad base64 throws into the catch
                            // below and leaves the row unprocessed.
                            byte[] contentBytes = System.Convert.FromBase64String(attachment.Additional["contentBytes"].ToString());
                            MemoryStream contentStream = new MemoryStream(contentBytes);


                            emailThreadData.StoredFilePath = DatabaseCommon.GetStoreLocation(emailThreadData, engagementId);

                            lastOperationStep = $"save permanent file to {emailThreadData.StoredFilePath}";
                            //store to local cache
                            try
                            {
                                FileHelper.SaveToFile(contentStream, emailThreadData.StoredFilePath);
                            }
                            catch (Exception ex)
                            {
                                ExceptionManager.ManageException(this.messageName + "\\save file to perm folder=" + this.errorMessageFormat, ex);
                                // Skips the journal entry and the second save, so the stored row
                                // keeps its empty path and unprocessed flag.
                                continue;
                            }

                            //log info
                            string jsonFileName = $"{ToFileNamePart(message.Subject)}JSONFile.txt";
                            // Checked in this order, so a message flagged as more than one kind
                            // uses the EDI file name first.
                            if (messageData.IsEDISSOFile)
                                jsonFileName = Common.EDIAttachmentJsonFileName;
                            else if (messageData.IsAtomicStockReport)
                                jsonFileName = Common.AtomicAttachmentJsonFileName;
                            else if (messageData.IsDuoMeasuredFile)
                                jsonFileName = Common.DuoMeasuredAttachmentJsonFileName;
                            LogManager.SaveMessageAttachment(Path.Combine(AppSettings.permanentStorageLoc, jsonFileName), emailThreadData.StoredFilePath);

                            lastOperationStep = $"save attachment to database";
                            // Marked processed only after the file is written and logged.
                            emailThreadData.IsAttachmentProcessed = true;
                            AppSettings.lts.SaveToDatabase(emailThreadData);
                        }
                        catch (Exception ex)
                        {
                            string lastOperationMessage = $"{lastOperationStep}, file name: {attachment.Name}";
                            ExceptionManager.ManageException($"{this.messageName}$Operation {lastOperationMessage}", ex);
                        }
                    }
                }

                // Reads back every row for the message, including ones saved as unprocessed above.
                if (validAttachmentCount > 0)
                    emailAttachmentDatas = await AppSettings.lts.GetEmailAttachmentsByMessageId(messageId);
            }
            catch (Exception ex)
            {
                // A deleted mail is recognised only by this exact message text; nothing has been
                // assigned by then, so this returns null.
                if (ex.Message == "Item not found.")
                {
                    LogFile.Log($"Failed to get attachment records as mail has been deleted from mailbox, customer name: {customerName}, engagement name: {engagementName}, engagement id: {engagementId}, message id: {messageId}");
                    return emailAttachmentDatas;
                }
                string lastOperationMessage = $"{lastOperationStep}, subject: {(message != null ? message.Subject : "Query message based on Id failed")}";
                ExceptionManager.ManageException($"{this.messageName}$Operation {lastOperationMessage}", ex);
            }

            return emailAttachmentDatas;
        }

        /// <summary>
        /// Replaces each character not allowed in a file name with '_', e.g. "a/b" becomes "a_b".
        /// Null or empty comes back unchanged, so an empty subject yields "JSONFile.txt".
        /// </summary>
        private static string ToFileNamePart(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;
            char[] invalidChars = Path.GetInvalidFileNameChars();
            char[] chars = value.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (Array.IndexOf(invalidChars, chars[i]) >= 0)
                    chars[i] = '_';
            }
            return new string(chars);
        }
    }
}
