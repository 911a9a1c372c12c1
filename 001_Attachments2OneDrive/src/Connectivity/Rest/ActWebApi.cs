#if NET8_0_OR_GREATER
global using System.Text.Json;
#endif

#pragma warning disable IDE0010
#pragma warning disable IDE0027

using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace IxviVex
{
	
	public partial class ActWebApi
	{
		#region async Task<WebApi.Contact> GetMyRecordAsync()
		public async Task<WebApi.Contact> GetMyRecordAsync()
		{
			string response = null;
			WebApi.Contact contact = null;
			HttpClient httpClient = new HttpClient();

			try
			{
				string uri = BaseUrl + BaseEndPoint + MyRecordEndPoint;

				httpClient.DefaultRequestHeaders.Accept.Clear();
				httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				httpClient.DefaultRequestHeaders.Add("ActDatabaseName", ActDatabaseName);
				httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", BearerToken);

				Logging.WriteLine(uri);

				HttpResponseMessage response2 = await httpClient.GetAsync(uri);

				if (response2.IsSuccessStatusCode)
				{
					response = await response2.Content.ReadAsStringAsync();
					contact = JsonConvert.DeserializeObject<WebApi.Contact>(response);
				}
				else
				{
					throw new Exception();
				}
			}
			finally
			{
				httpClient?.Dispose();
			}

			return contact;
		}
		#endregion

		#region async Task<WebApi.User> GetUserAsync(string userLogonName)
		public async Task<WebApi.User> GetUserAsync(string userLogonName)
		{
			string response = null;
			WebApi.User user = null;
			HttpClient httpClient = new HttpClient();

			try
			{
				string uri = BaseUrl + BaseEndPoint + UserEndPoint;

				httpClient.DefaultRequestHeaders.Accept.Clear();
				httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
				httpClient.DefaultRequestHeaders.Add("ActDatabaseName", ActDatabaseName);
				httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", BearerToken);

				HttpResponseMessage response2 = await httpClient.GetAsync(uri);

				if (response2.IsSuccessStatusCode)
				{
					response = await response2.Content.ReadAsStringAsync();
					List<WebApi.User> users = JsonConvert.DeserializeObject<List<WebApi.User>>(response);

					WebApi.User found = users.FirstOrDefault(u => u.username == userLogonName);
					if (found == null)
						found = users.FirstOrDefault(u => string.Equals(u.username, userLogonName, StringComparison.OrdinalIgnoreCase));

					user = found;
				}
				else
				{
					throw new Exception();
				}
			}
			finally
			{
				httpClient?.Dispose();
			}

			return user;
		}
		#endregion
	}
}
