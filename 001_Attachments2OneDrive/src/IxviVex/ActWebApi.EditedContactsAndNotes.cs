using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Collections.Generic;
using IxviVex.WebApi;
using System.Windows.Forms;
using System.Runtime.Remoting.Messaging;
using System.Data;
using System.Net.NetworkInformation;
using System.Text;
using System.IO.Compression;
using Act.Framework;
using Act.Shared.Collections;
using IxviVex.Services;

namespace IxviVex
{
	public partial class ActWebApi
	{
		public async Task<List<Contact>> GetContactsAsync(DateTime? editedSince = null)
		{
			string queryString = "";
			if (editedSince != null)
				queryString = Uri.EscapeDataString(String.Format(EditSinceFilter, editedSince.Value.ToString(Constants.SortableDateTimeFormat)));

			return await GetContactsAsync(queryString);
		}

		// Get a single page of contact notes
		public async Task<List<Note>> GetContactNoteSinglePageAsync(string contactId = null, string filter = null, string orderBy = null, string select = null, int pageSize = PAGE_SIZE, int requestPage = 0, int retryCount = 0)
		{ 
			AuthoriseAsync(false).Wait();

			using (HttpClient client = new HttpClient())
			{
				int skip = requestPage * pageSize;

				List<Note> notesList = new List<Note>();

				string requestUri = null;

				if (string.IsNullOrWhiteSpace(contactId))
					requestUri = BaseUrl + BaseEndPoint + NotesEndPoint + "/?";
				else
					requestUri = BaseUrl + BaseEndPoint + ContactEndPoint + "/" + contactId + "/" + NotesEndPoint + "/?";

				string paging = string.Format("nextpage.fetchrows={0}&nextpage.skip={1}", pageSize, skip);

				if (!string.IsNullOrWhiteSpace(filter))
					requestUri = requestUri + "$filter=(" + filter + ")&" + paging;
				else
					requestUri = requestUri + paging;

				if (!string.IsNullOrWhiteSpace(select))
					requestUri = requestUri + "&$select=" + select;

				if (!string.IsNullOrWhiteSpace(orderBy))
					requestUri = requestUri + "&$orderby=" + orderBy;

				requestUri = requestUri.TrimEnd('?');

				// Request the resource
				client.DefaultRequestHeaders.Accept.Clear();
				client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				client.DefaultRequestHeaders.Add("X-ACT-TenantID", ActDatabaseName);
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", BearerToken);

				var response = await client.GetAsync(requestUri);

				// Get the response
				var notesJson = await response.Content.ReadAsStringAsync();

				if (!response.IsSuccessStatusCode)
				{
					// If the call fails with 401.1 (Access denied due to invalid credentials) then reauthorise, then re-execute
					if (response.StatusCode == HttpStatusCode.Unauthorized)
					{
						if (retryCount < 5)
						{
							retryCount++;
							Thread.Sleep(1000 * retryCount);
							await AuthoriseAsync(true);
							return await GetContactNoteSinglePageAsync(contactId, filter, orderBy, select, pageSize, requestPage, retryCount);
						}

						throw new Exception(string.Format("GetContactNoteSinglePageAsync - API returned HTTP {0}", response.StatusCode));
					}

					// If we're at the end of the contact notes and there are no more contact notes then we will get a 404 response code, which we interpret as meaning we can stop getting notes
					if (response.StatusCode == HttpStatusCode.NotFound)
						return null;
					else
						throw new Exception(string.Format("GetContactNoteSinglePageAsync - API returned HTTP {0}: {1}", response.StatusCode, notesJson));
				}

				// Deserialise the data (results in a list of notes)
				List<Note> notesList1 = JsonConvert.DeserializeObject<List<Note>>(notesJson);

				if (notesList1 != null && notesList1.Count > 0)
					notesList.AddRange(notesList1);

				return notesList;
			}
		}
	}
}
