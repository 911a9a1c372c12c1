/*
 * Reads Act contact records and custom table entities from a web API over HTTP. GetContactsAsync
 * authorises, then pages through contacts with $top/$skip query options until a page comes back
 * empty, and on a 401 it forces one fresh authorisation and retries the same page. GetEntityAsync
 * sends a single request for a named custom table. Both send JSON accept, database name and bearer
 * token headers, and throw on other failure statuses.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Windows.Forms;

using Newtonsoft.Json;
using IxviVex.WebApi;

namespace IxviVex
{
/// <summary>
/// Act web api interface
/// </summary>
public partial class ActWebApi
{
	public async Task<List<Contact>> GetContactsAsync(string Filter)
	{

		await AuthoriseAsync();

		// Counts forced re-authorisations for the whole call, not per page, so a second 401 on any
		// page throws.
		int
			authAttempts = 0;

		bool
			tryAgain;


		using (HttpClient httpClient = new HttpClient())
		{

			int
				skip = 0,
				chunk = PAGE_SIZE;

			List<Contact>
				allContacts = new List<Contact>();


			List<Contact>
				records = null;


			HttpResponseMessage
				response;


			while (true)
			{


				tryAgain = false;


				string
					url = BaseUrl + BaseEndPoint + ContactEndPoint,
					skipTakeOption = $"$top={chunk}&$skip={skip}";
					

					// The filter is inserted into the query unescaped. With chunk 50, the third
					// page asks for $top=50&$skip=100.
					if (!string.IsNullOrWhiteSpace(Filter))
						url += $"?$filter={ Filter }&{ skipTakeOption }";
					else
						url += $"?{ skipTakeOption }";

				

				httpClient.DefaultRequestHeaders.Accept.Clear();
				httpClient.DefaultRequestHeaders.Accept.Add
															(
															new MediaTypeWithQualityHeaderValue("application/json")

															);
					
					
					// The same client is reused on every pass, so the old header is removed first
					// to avoid sending it twice.
					httpClient.DefaultRequestHeaders.Remove("X-ActDatabaseName");
					httpClient.DefaultRequestHeaders.Add("X-ActDatabaseName", ActDatabaseName);
					httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", BearerToken);

					
				response = httpClient.GetAsync(url).Result;


				string
					json = await response.Content.ReadAsStringAsync();

					if (response.IsSuccessStatusCode)
					{
						records = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Contact>>(json);

						if (records != null && records.Count > 0)
							allContacts.AddRange(records);

						// Skip only advances on success, so a retry after a 401 requests the same
						// page again.
						skip += chunk;

					}
					else if (response.StatusCode == HttpStatusCode.Unauthorized)
					{
						if (authAttempts == 0)
						{

							authAttempts++;

							await AuthoriseAsync(forceNew: true);

							tryAgain = true;

						}
						else
							throw new Exception(string.Format("Web Api Error: unauthorised access.\r\nStatus:- {0}\r\nResponse:- {1}", response.StatusCode, json));
					}
					else
						throw new Exception(string.Format("Web Api Error:\r\nStatus:- {0}\r\nResponse:- {1}", response.StatusCode, json));



				response = null;


					// Paging stops at the first null or empty page. After a 401 retry the loop
					// continues whatever records holds.
					if ((records != null && records.Count > 0) || tryAgain)
						continue;

					else
						return allContacts;



			}

		}

	}



	public async Task<List<T>> GetEntityAsync<T>(string entityName, string filter)
	{

		if (string.IsNullOrWhiteSpace(entityName))
			throw new Exception($"Entity name cannot be null or white space.\r\nEntityName- {entityName}");



		ActWebApi
			z = this;
		

		List<T>
			records = null;



		using (HttpClient httpClient = new HttpClient())
		{


				string
					url = BaseUrl + BaseEndPoint + CustomTableEndPoint + "/" + entityName;

				// The filter becomes an extra path segment, not a query option.
				if (!string.IsNullOrWhiteSpace(filter))
					url += "/" + filter;


				httpClient.DefaultRequestHeaders.Accept.Clear();
				httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				httpClient.DefaultRequestHeaders.Add("X-ActDatabaseName", ActDatabaseName);
				httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", BearerToken);
				HttpResponseMessage response = httpClient.GetAsync(url).Result;


					string
						json = await response.Content.ReadAsStringAsync();

					if (response.IsSuccessStatusCode)
						records = Newtonsoft.Json.JsonConvert.DeserializeObject<List<T>>(json);
					else
						throw new Exception(string.Format("Web Api Error:\r\nStatus:- {0}\r\nResponse:- {1}", response.StatusCode, json));

			}

			return records;

	}

	}

}
