using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Microsoft.Graph;
using Newtonsoft.Json;

namespace IxviVex
{
    public partial class GraphAPI
    {
        public async Task<MailFolderMessagesCollectionResponse> Get_MessagesFromFolder(string folderId, DateTimeOffset? receivedSince = null, Boolean isReceived = false, Boolean includeAttachments = false, Boolean plainTextBody = false, string url = null)
        {
            MailFolderMessagesCollectionResponse messages = null;
            string messagesUrl = url;

            if (String.IsNullOrWhiteSpace(messagesUrl))
            {
                messagesUrl = $"{GetEndPointURL(graphAPIEndpoint_Messages, true)}";
                messagesUrl = String.Format(messagesUrl, folderId);

                if (receivedSince.HasValue)
                {
                    if (isReceived)
                    {
                        messagesUrl = messagesUrl + $"?$filter=receivedDateTime ge {receivedSince.Value.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ")}";
                    }
                    else
                    {
                        messagesUrl = messagesUrl + $"?$filter=(SentDateTime ge { receivedSince.Value.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ")}";
                    }

                    if (includeAttachments)
                    {
                        messagesUrl = $"{messagesUrl}&$expand=Attachments";
                    }
                }
                else if (includeAttachments)
                {
                    messagesUrl = $"{messagesUrl}?$expand=Attachments";
                }
            }

            ResponseHandler responseHandler = new ResponseHandler(new Serializer());
            HttpResponseMessage response = await GetHttpResponseWithToken(messagesUrl, plainTextBody);
            if (response.IsSuccessStatusCode)
            {
                messages = await responseHandler.HandleResponse<MailFolderMessagesCollectionResponse>(response);
            }
            else
            {
                var json = await response.Content.ReadAsStringAsync();
            }

            return messages;
        }

        public async Task<MailFolder> Get_MailFolder(string folderPath)
        {
            MailFolder f = null;

            if (String.IsNullOrWhiteSpace(folderPath))
            {
                return f;
            }

            string[] mailFolders = folderPath.Split(new[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            int i;

            if (mailFolders == null || mailFolders.Length == 0)
            {
                return f;
            }

            Logging.WriteLine($"Searching for {mailFolders[0]}", null, true, false, false, null);
            MailFolder rootFolder = await Get_MailFolder(mailFolders[0]);

            if (rootFolder == null)
            {
                Logging.WriteLine($"Missing root Mail Folder {mailFolders[0]}", null, true, false, false, null);
                return null;
            }

            f = rootFolder;
            string folderRoute = rootFolder.DisplayName;

            if (mailFolders.Length > 1)
            {
                for (i = 1; i < mailFolders.Length; i++)
                {
                    Logging.Write($"Route: {folderRoute} searching for {mailFolders[i]}", null, false, false);
                    List<MailFolder> ls = await Get_ChildMailFolders(f.Id);

                    if (ls == null || ls.Count <= 0)
                    {
                        Logging.WriteLine($"Failure listing child Mail Folders", false, true, true, false, null);
                        return null;
                    }

                    MailFolder folder = ls.FirstOrDefault(x => x.DisplayName == mailFolders[i]);
                    if (folder == null)
                    {
                        Logging.WriteLine($"Missing Mail Folder {mailFolders[i]}", null, true, true, false, null);
                        return null;
                    }

                    f = folder;
                    folderRoute = folderRoute + "/" + folder.DisplayName;
                    Logging.WriteLine($"Found", false, true, false, false, null);
                }
            }

            return f;
        }

        public async Task<Site> Get_SiteFromServerPath(string serverPath)
        {
            Site site = null;

            ResponseHandler responseHandler = new ResponseHandler(new Serializer());
            using (HttpResponseMessage response = await GetHttpResponseWithToken(serverPath))
            {
                if (response.IsSuccessStatusCode)
                {
                    site = await responseHandler.HandleResponse<Site>(response);
                }
                else
                {
                    var json = await response.Content.ReadAsStringAsync();
                }
            }

            return site;
        }
    }
}
