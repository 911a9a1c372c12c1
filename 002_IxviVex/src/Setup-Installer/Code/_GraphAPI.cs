/*
 * Creates and deletes contacts through the Graph contacts endpoint: each method builds its URL
 * with GetEndPointURL, sends the request through the class's token-bearing HTTP helpers, and
 * reports failure as null or false rather than throwing.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using IxviVex;

namespace IxviVex
{
	public partial class GraphAPI
	{
		#region Set Individual Contact
		public async Task<Contact> SetIndividualContactWithToken(Contact emailContact)
		{
			string url = GetEndPointURL(graphAPIEndpoint_Contacts);
			string content = string.Empty;

			// Clearing ODataType lets NullValueHandling.Ignore leave it out of the JSON body along
			// with every other null property.
			emailContact.ODataType = null;
			// Dates are written in UTC with day precision only, so any time part is dropped.
			content = JsonConvert.SerializeObject(emailContact, Formatting.None, new JsonSerializerSettings
			{
				NullValueHandling = NullValueHandling.Ignore,
				DateTimeZoneHandling = DateTimeZoneHandling.Utc,
				DateFormatHandling = DateFormatHandling.IsoDateFormat,
				DateFormatString = "yyyy-MM-dd"
			});

			ResponseHandler responseHandler = new ResponseHandler(new Serializer());

			var response = await PostHttpResponseWithToken(url, content).ConfigureAwait(false);
			// On success the returned contact is read back from the response body, not the object
			// passed in.
			if (response.IsSuccessStatusCode)
				return await responseHandler.HandleResponse<Contact>(response).ConfigureAwait(false);
			else
			{
				string contentReason = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				// Any non-success status makes the caller receive null.
				emailContact = null;
			}
			return emailContact;
		}
		#endregion
		#region Remove Graph Contact
		public async Task<bool> RemoveIndividualContactWithToken(string emailContactId)
		{
			bool result = false;
			// The contact id becomes the last path segment of the contacts URL.
			string url = GetEndPointURL(graphAPIEndpoint_Contacts) + "/" + emailContactId;
			var responseHandler = new ResponseHandler(new Serializer());
			var response = await DeleteHttpResponseWithToken(url).ConfigureAwait(false);
			// Only a success status code yields true; every other status yields false.
			if (response.IsSuccessStatusCode)
			{
				result = true;
			}
			else
			{
				var contentReason = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				result = false;
			}
			return result;
		}
		#endregion
	}
}
