/*
 * Makes sure the signed-in user's Outlook master category list contains a category with a given
 * display name, creating it through Microsoft Graph only when it is missing. It first GETs the
 * category collection and deserializes it with a Graph ResponseHandler. An exact name match ends
 * the work with success. Otherwise it POSTs a JSON body and treats the call as successful only if
 * the returned category carries an Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Act.Data;
using Act.Shared;
using Microsoft.Graph;

namespace IxviVex
    {
    public partial class GraphAPI
        {
        /// <summary>
        /// Returns true when the category already existed or was just created, and false on any
        /// failure it detects; it reports progress through Logging.
        /// </summary>
        public async Task<bool> AddActOutlookCategory(
            string displayName,
            string colourPreset)
            {
            Logging.Write("### --- Outlook: Adding '" + displayName + "' category... ", null, false, false);

            //[A] Get Http response...
            HttpResponseMessage? response = await
                GetHttpResponseWithToken(
                    GetEndPointURL(graphAPIEndpoint_Categories, true), false, false);
            // A null response means the authenticated GET produced nothing usable, so nothing is
            // posted.
            if (response == null)
                {
                Logging.WriteLine("FAILED", false, true, false, false, null);
                return false;
                }
            ResponseHandler responseHandler = new(new Serializer());

            //[B] Check resulting Categories - look for 'displayName'...
            var categories = await
                responseHandler.HandleResponse<OutlookUserMasterCategoriesCollectionResponse>(response);
            // An empty collection is handled like a missing one, so no category is added for a
            // user whose list comes back empty; any extra response fields are logged as "key:
            // value; " pairs.
            if (categories?.Value is null ||
                categories.Value.Count <= 0)
                {
                StringBuilder details = new StringBuilder();
                foreach (KeyValuePair<string, object> item in categories?.AdditionalData ?? new Dictionary<string, object>())
                    {
                    details.Append(string.Format("{0}: {1}; ", item.Key, item.Value));
                    }
                Logging.WriteLine(string.Format("FAILED - no categories returned: {0}", details), false, true, false, false, null);
                return false;
                }

            Logging.Write("Found " + categories.Value.Count + " existing categories...", false, false, false);
            //If exists, no need to add new... Done.
            if (categories.Value.FirstOrDefault(c => c.DisplayName == displayName) != null)
                {
                Logging.WriteLine(".. Already exists - DONE.", false, true, false, false, null);
                return true;
                }
            Logging.WriteLine(".. Not found - adding it.", false, true, false, false, null);
            Logging.WriteLine("(Outlook: Adding '" + displayName + "' category...)", null, true, false, false, null);

            // Only the POST and its parsing are guarded; an exception from the earlier GET or its
            // deserialization reaches the caller.
            try
                {
                //[C] Promote post Outlook API (https://docs.microsoft.com/en-us/graph/api/outlookuser-post-mastercategories?view=graph-rest-beta&tabs=csharp),
                // to add the category...
                response = await
                    PostHttpResponseWithToken(
                        GetEndPointURL(graphAPIEndpoint_Categories, true),
                        string.Concat(@"{ ""displayName"": """, displayName, @""",""color"": """, colourPreset, "\" }"));
                await response.Content.ReadAsStringAsync();

                //[D] Check that the new category was added...
                var category = await
                    responseHandler.HandleResponse<OutlookCategory>(response);
                // A blank Id is read as the category not having been created.
                if (category is null ||
                    string.IsNullOrWhiteSpace(category.Id))
                    {
                    Logging.WriteLine("FAILED", false, true, false, false, null);
                    return false;
                    }
                Logging.WriteLine("SUCCESS", false, true, false, false, null);
                return true;
                }
            catch (Exception e)
                {
                Logging.WriteLine("FAILED", false, true, false, false, null);
                // The inner exception text goes on a separate log line after "FAILED".
                Logging.WriteLine(Logging.InnerExceptionMessage(e, true), null, true, false, false, null);
                return false;
                }
            }
        }
    }
