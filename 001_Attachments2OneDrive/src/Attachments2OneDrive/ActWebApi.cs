using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxviVex.WebApi;
using Newtonsoft.Json;

using System.Net.Http;
using System.Net.Http.Headers;

namespace IxviVex
{
	/// <summary>
	/// Access to the IxviVex Web API (REST calls).
	/// </summary>
	public partial class ActWebApi
	{
		/// <summary>
		/// Get the Dropdown for the field that matches record type and display name.
		/// </summary>
		/// <param name="recordType"></param>
		/// <param name="displayName"></param>
		/// <returns></returns>
		public async Task<DropDown?> GetDropDownAsync(string recordType, string displayName)
		{
			// Find dropdown field for matching record type and display name:
			var field = await GetFieldAsync(recordType, displayName);

			// Return dropdown for field:
			return await GetDropDownAsync(field);
		}

		/// <summary>
		/// Get the Dropdown for the pick list of the field (if the field has a pick list).
		/// </summary>
		/// <param name="field"></param>
		/// <returns></returns>
		public async Task<DropDown?> GetDropDownAsync(Field field)
		{
			// Return proper result step, based on presence of pick list for field:
			return field is null || string.IsNullOrWhiteSpace(field.picklist?.id) ? null : await GetDropDownAsync(field.picklist.id);
		}

		/// <summary>
		/// Get the Dropdown for the specified pick list Id.
		/// </summary>
		/// <param name="pickListId"></param>
		/// <returns></returns>
		public async Task<DropDown> GetDropDownAsync(string pickListId)
		{
			// Create HttpClient instance and clear header values:
			using var httpClient = new HttpClient();
			// Each call builds its own HttpClient, so these four header lines must stay in step
			// with the same set in GetFieldAsync; Accept is cleared first so that JSON is the only
			// media type requested.
			httpClient.DefaultRequestHeaders.Accept.Clear();
			httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			// The ACT-DATABASE header selects the database for the request, and it goes on every
			// call because no client is shared between calls.
			httpClient.DefaultRequestHeaders.Add("ACT-DATABASE", ActDatabaseName);
			// BearerToken is read at call time, so a token replaced on this instance applies from
			// the next request.
			httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", BearerToken);

			// Make client call and get response:
			var response = await httpClient.GetAsync($"{BaseUrl}{BaseEndPoint}{DropDownEndPoint}/{pickListId}");

			// Return data from response content in JSON format:
			return JsonConvert.DeserializeObject<DropDown>(await response.Content.ReadAsStringAsync());
		}

		/// <summary>
		/// Get field (metadata) for specified record type and display name.
		/// </summary>
		/// <param name="recordType"></param>
		/// <param name="displayName"></param>
		/// <returns></returns>
		public async Task<Field?> GetFieldAsync(string recordType, string displayName)
		{
			// Create HttpClient instance and clear header values:
			using var httpClient = new HttpClient();
			// The same headers as in GetDropDownAsync; note that the route below puts displayName
			// before recordType, the reverse of the parameter order.
			httpClient.DefaultRequestHeaders.Accept.Clear();
			httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
			httpClient.DefaultRequestHeaders.Add("ACT-DATABASE", ActDatabaseName);
			httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", BearerToken);

			// Make client call and get response:
			var response = await httpClient.GetAsync($"{BaseUrl}{BaseEndPoint}{FieldEndPoint}/{displayName}/{recordType}");

			// Get data in JSON format from client call:
			var records = JsonConvert.DeserializeObject<List<Field>>(await response.Content.ReadAsStringAsync());

			// Return either first result (wrapped up as result) or null result:
			return records == null || records.Count == 0 ? null : records[0];
		}
	}
}
