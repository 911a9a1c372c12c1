using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
namespace IxviVex
    {
    public partial class GraphAPI
        {

        public async Task<List<MailFolder>> GetAllMailFoldersWithToken()
            {
            List<MailFolder> mailFolders = new List<MailFolder>();

            Logging.Write("[GetAllMailFoldersWithToken()]", null, false, false);

            string mailFoldersUrl = GetEndPointURL(graphAPIEndpoint_MailFolders);

            while (true)
                {
                Microsoft.Graph.ResponseHandler responseHandler = new Microsoft.Graph.ResponseHandler(new Microsoft.Graph.Serializer());

                // Authenticate (if needed)
                var httpResult = await GetHttpResponseWithToken(mailFoldersUrl);

                string responseContent = await httpResult.Content.ReadAsStringAsync();

                MailFolderChildFoldersCollectionResponse mailFoldersCollectionPage = await responseHandler.HandleResponse<MailFolderChildFoldersCollectionResponse>(httpResult);

                if ( mailFoldersCollectionPage?.Value != null && mailFoldersCollectionPage.Value.Count > 0 )
                    mailFolders.AddRange(mailFoldersCollectionPage.Value);

                string pageUrl = mailFoldersCollectionPage?.NextLink;

                responseHandler = null;

                httpResult = null;

                if ( string.IsNullOrEmpty(pageUrl) )
                    {
                    Logging.WriteLine("Total Mail Folders " + mailFolders.Count + ( mailFolders.Count == 1 ? "" : "" ), writeToLogFileOnly: true);
                    break;
                    }

                mailFoldersUrl = pageUrl;
                }

            return mailFolders;
            }



        public async Task<MailFolder> GetChildMailFolderById(string folderName)
            {
            Logging.Write("[GetChildMailFolderById()]  folderName = " + folderName, null, false, false);

            var ResponseHandler = new Microsoft.Graph.ResponseHandler(new Microsoft.Graph.Serializer());

            var httpResult = await GetHttpResponseWithToken(GetEndPointURL(graphAPIEndpoint_MailFolders), false, false);

            string responseContent = await httpResult.Content.ReadAsStringAsync();

            Microsoft.Graph.MailFolderChildFoldersCollectionResponse mailFoldersCollectionPage = await ResponseHandler.HandleResponse<MailFolderChildFoldersCollectionResponse>(httpResult);

            if ( mailFoldersCollectionPage == null || mailFoldersCollectionPage.Value == null || mailFoldersCollectionPage.Value.Count == 0 )
                {
                Logging.WriteLine("No mail folder returned, nothing to do!", false, true, false, false);

                return null;
                }

            Microsoft.Graph.MailFolder mailFolder = mailFoldersCollectionPage.Value.FirstOrDefault(x => x.DisplayName == folderName);

            if ( mailFolder != null )
                {
                Logging.WriteLine("Mailfolder found [match on parameter]", false, true, false, false);
                }
            else
                {
                Logging.WriteLine("Mailfolder NOT [direct] found [attempt to match on display name, example: Files], outputting folder display names", false, true, false, false);

                Logging.WriteLine("Total Mail Folders to check " + mailFoldersCollectionPage.Value.Count + ( mailFoldersCollectionPage.Value.Count == 1 ? "" : "" ), writeToLogFileOnly: true);

                foreach ( Microsoft.Graph.MailFolder folder in mailFoldersCollectionPage.Value )
                    {
                    Logging.WriteLine("Found: " + folder.DisplayName, writeToLogFileOnly: true);
                    }
                }

            return mailFolder;
            }


        public async Task<string> GetImmutableIdForMessageId(string messageId)
            {
            Logging.WriteLine("[GetImmutableIdForMessageId()]  messageId = " + messageId, writeToLogFileOnly: true);

            Microsoft.Graph.ResponseHandler ResponseHandler = new Microsoft.Graph.ResponseHandler(new Microsoft.Graph.Serializer());

            var httpResult = await GetHttpResponseWithToken(string.Format(GetEndPointURL(graphAPIEndpoint_SingleMessageValue), messageId));

            string responseContent = await httpResult.Content.ReadAsStringAsync();

            return responseContent;
            }
        }

    }
