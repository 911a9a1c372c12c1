using Act.Data.Entities;
using Act.Framework;
using Act.Framework.Graph;
using Act.Shared.Collections;
using Microsoft.Graph;
using Microsoft.Identity.Client;
using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace IxviVex;

public partial class GraphAPI
{
	async public Task<List<Site>> GetAllSites()
	{
		GraphAPI graph = this;

		Logging.Write("GraphAPI.GetAllSites()", default, false, false);


		List<Site> allSites = new List<Site>();

		// Results are ordered by web URL, and only id, webUrl and isPersonalSite are requested, so
		// other Site properties stay unset.
		string strUrlQuery = graph.GetEndPointURL(graph.graphAPIEndpoint_Sites, false) + "?$orderby=webUrl&$select=id,webUrl,isPersonalSite";


		while (true)
		{
			HttpResponseMessage httpResponseMessage = await graph.GetHttpResponseWithToken(strUrlQuery, false, false);
			ResponseHandler responseHandler = new ResponseHandler(new Serializer());

			await httpResponseMessage.Content.ReadAsStringAsync();

			SiteSitesCollectionResponse sitesCollectionResponse = await responseHandler.HandleResponse<SiteSitesCollectionResponse>(httpResponseMessage);


			// An empty or missing page adds nothing but does not stop paging. Only a null response
			// or a missing next link ends the loop.
			if (sitesCollectionResponse != null && sitesCollectionResponse.Value != null && sitesCollectionResponse.Value.Count > 0)
			{
				allSites.AddRange(sitesCollectionResponse.Value);
			}

			// The Microsoft Graph paginates any results set that returns more than 100 items.
			// To get the next page of results, detect for an @odata.nextLink annotation, which contains the URL that returns the next page of results. Then just make another call to that URL.

			if (sitesCollectionResponse == null || string.IsNullOrEmpty(sitesCollectionResponse.NextLink))
			{
				// No more results to display.
				break;
			}

			// The next link is a complete URL that already carries the paging state, so it
			// replaces the query instead of being appended to it.
			strUrlQuery = sitesCollectionResponse.NextLink;
		}

		Logging.WriteLine(string.Format("Got {0} Site{1}...", allSites.Count, allSites.Count == 1 ? "" : "s"), default, true, false, false, default);

		return allSites;
	}


	// Use the Microsoft Graph to move the message 
	async public Task<Microsoft.Graph.Message> MoveMessage(string destinationFolderId, Microsoft.Graph.Message message)
	{
		GraphAPI graph = this;


		// Microsoft Graph Message.move Method
		// https://learn.microsoft.com/en-us/graph/api/message-move?view=graph-rest-1.0&tabs=http

		ResponseHandler handler = new(new Serializer());


		// Build the JSON body we need to POST to the API...
		string strRequestJSON = $"{{ " +
			  $"\"destinationId\": \"{destinationFolderId}\"" +
			$" }}";


		// The endpoint template takes the message id as its {0} placeholder.
		string strUrlQuery = string.Format(graph.GetEndPointURL(graph.graphAPIEndpoint_MoveMessageValue, true), message.Id);



		var response = await graph.PostHttpResponseWithToken(strUrlQuery, strRequestJSON);

		// Null means the POST threw. A non-success status also returns null, further down.
		if (response == null)
			return null;


		if (response.IsSuccessStatusCode)
		{
			// Return whatever the API wish to return...

			var msg = await handler.HandleResponse<Microsoft.Graph.Message>(response);


			return msg;
		}

		await response.Content.ReadAsStringAsync();



		return null;
	}



	async private Task<HttpResponseMessage> PostHttpResponseWithToken(string url, string json, bool bAddAccessToken = true)
	{
		GraphAPI graph = this;


		// This runs before authResult.AccessToken is read for the Bearer header.
		await graph.ValidateAccessToken();


		HttpClient hc = new HttpClient();

		try
		{


			HttpRequestMessage msg = new HttpRequestMessage(new HttpMethod("POST"), url);

			msg.Headers.Authorization = new AuthenticationHeaderValue("Bearer", graph.authResult.AccessToken);


			msg.Content = new StringContent(json, Encoding.UTF8, "application/json");
			return await hc.SendAsync(msg);
		}
		catch (Exception)
		{
			// Any exception while sending becomes null instead of propagating, so callers must
			// check for null.
			return null;
		}
	}
}
