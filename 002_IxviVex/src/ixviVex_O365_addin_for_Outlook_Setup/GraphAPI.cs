/*
 * Reads Microsoft Graph data for the partial GraphAPI class: the messages in a mail folder, and a
 * site by its server path. Both methods send their URL through GetHttpResponseWithToken and turn a
 * successful response into a typed Graph object with a ResponseHandler. Any status that is not a
 * success returns null. The messages URL is either supplied by the caller or built here, with an
 * optional date filter and attachment expansion.
 */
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
            // A non-blank url is used as it stands, so none of the filter or expand options below
            // are applied to it.
            string messagesUrl = url;

            if (String.IsNullOrWhiteSpace(messagesUrl))
            {
                messagesUrl = $"{GetEndPointURL(graphAPIEndpoint_Messages, true)}";
                // The endpoint string is a format template, and String.Format puts folderId into
                // its placeholder.
                messagesUrl = String.Format(messagesUrl, folderId);

                // Only the date filter starts the query string with ?, so the attachment expansion
                // is joined with & after a filter and with ? when there is none.
                if (receivedSince.HasValue)
                {
                    if (isReceived)
                    {
                        // The date is converted to UTC and written to the second with a literal Z;
                        // for mail that was not received, SentDateTime is filtered instead.
                        messagesUrl = messagesUrl + $"?$filter=receivedDateTime ge {receivedSince.Value.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ")}";
                    }
                    else
                    {
                        messagesUrl = messagesUrl + $"?$filter=(SentDateTime ge { receivedSince.Value.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ")})";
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
            // A failed status leaves messages null, and callers get that null back instead of an
            // exception.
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

        public async Task<Site> Get_SiteFromServerPath(string serverPath)
        {
            Site site = null;

            ResponseHandler responseHandler = new ResponseHandler(new Serializer());
            // The using block disposes the response once its content has been read.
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
