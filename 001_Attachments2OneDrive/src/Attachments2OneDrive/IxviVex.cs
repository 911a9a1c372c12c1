/*
 * Fetches activity lists and single contact records from a JSON web API, sending an X-Version
 * header and a bearer token with every request. GetActivitiesAsync picks its endpoint from
 * RequestType, builds an OData-style query string, and loops on failures. A 401 response makes
 * both fetchers call AuthoriseAsync(true) and resend the request with the refreshed BearerToken.
 * The Guid overload of GetContactAsync hands off to the string overload.
 */
using IxviVex.WebApi;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace IxviVex
{
  public partial class ActWebApi
  {
    /// <summary>
    /// Loops until it returns a sorted list or throws. One retryCount is shared by 401 retries and
    /// IOException retries, so there are at most three retries in total.
    /// </summary>
    public async Task<List<Activity>> GetActivitiesAsync(int requestPage, int pageSize, string contactId, string filter, string select, string orderBy)
    {
      int retryCount = 0;

      while (true)
      {
        try
        {
          // When requestPage is 0, an empty contactId is not rejected here.
          if (requestPage > 0 && string.IsNullOrWhiteSpace(contactId)) throw new Exception($@"Error - GetActivitiesAsync - contactId not specified");

          var urlIncompleteActivity = "";
          // For any other RequestType value the base URL stays empty.
          switch (RequestType)
          {
            case ActWebRequestType.Activity:
              {
                urlIncompleteActivity = $"{BaseUrl}{BaseEndPoint}{UserActivityEndPoint}";
                break;
              }
            case ActWebRequestType.Contact:
              {
                urlIncompleteActivity = $"{BaseUrl}{BaseEndPoint}{ContactEndPoint}({contactId})/UserActivity";
                break;
              }
          }

          // Example: requestPage 2, pageSize 50 and filter "x" give "?$top=50&$skip=2&$filter=x".
          // $skip receives requestPage as given, and TrimEnd drops the dangling '&', or the lone
          // '?' when nothing is added.
          var url = $"{urlIncompleteActivity}?{(requestPage == 0 ? "" : $@"$top={pageSize}&$skip={requestPage}&")}{(string.IsNullOrWhiteSpace(filter) ? "" : $@"$filter={filter}&")}{(string.IsNullOrWhiteSpace(select) ? "" : $@"$select={select}&")}{(string.IsNullOrWhiteSpace(orderBy) ? "" : $@"$orderby={orderBy}")}".TrimEnd('?', '&');
          var httpClient = new HttpClient();
          httpClient.DefaultRequestHeaders.Accept.Clear();
          httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
          httpClient.DefaultRequestHeaders.Add("X-Version", ActDatabaseName);
          httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", BearerToken);
          var response = httpClient.GetAsync(url).Result;

          foreach (var header in response.Headers)
          {
            var headerKey = header.Key;
            var headerValue = header.Value;
          }

          if (response.IsSuccessStatusCode)
          {
            switch (RequestType)
            {
              case ActWebRequestType.Activity:
                {
                  var jsonString = await response.Content.ReadAsStringAsync();
                  var jsonResult = JsonConvert.DeserializeObject<List<Activity>>(jsonString);

                  // Sorts with Activity's default comparison, run on the thread pool.
                  await Task.Run(() => jsonResult.Sort());

                  return jsonResult;
                }
              case ActWebRequestType.Contact:
                {
                  var jsonString = await response.Content.ReadAsStringAsync();
                  var jsonContact = JsonConvert.DeserializeObject<Contact>(jsonString);

                  // The Contact endpoint returns a contact object, and its UserActivity list is
                  // what gets sorted and returned.
                  var jsonResult = jsonContact.UserActivity;

                  await Task.Run(() => jsonResult.Sort());

                  return jsonResult;
                }
            }
          }
          else if (response.StatusCode == HttpStatusCode.Unauthorized && retryCount < 3)
          {
            retryCount++;
            // Forces a token refresh. The continue rebuilds the client, so the new BearerToken is
            // used.
            await AuthoriseAsync(true);

            continue;
          }

          // Reached for any other failing status, or after three 401 retries. The catch below
          // rethrows it because it is not an IOException.
          throw new Exception($@"Error - GetActivitiesAsync - {response.StatusCode}");
        }
        catch (Exception ex)
        {
          // The exact type is compared, so exceptions derived from IOException are not retried.
          if (ex.GetType() == typeof(IOException))
          {
            if (this.IxviVex.AutoRetry == ActWebApiAutoRetry.Retry)
            {
              // The two-second wait happens before the count check, so even the final failing
              // attempt waits.
              Thread.Sleep(2000);

              if (retryCount < 3)
              {
                retryCount++;

                continue;
              }
            }
          }

          // Rethrows with the original stack trace.
          throw;
        }
      }
    }

    // Get a single Contact record identified by contactId.
    public async Task<Contact> GetContactAsync(Guid contactId)
    {
      // Passes the Guid's string form to the string overload and blocks on its result. The loop
      // body runs exactly once.
      if (contactId != Guid.Empty)
      {
        Contact contact = null;
        for (int i = 0; i < 1; i++)
        {
          contact = GetContactAsync(Convert.ToString(contactId)).Result;
        }
        return contact;
      }

      throw new Exception($@"Error - GetContactAsync - contactId is empty {contactId}");
    }

    // Get a single Contact record identified by contactId.
    public async Task<Contact> GetContactAsync(string contactId)
    {
      if (!string.IsNullOrWhiteSpace(contactId))
      {
        using var httpClient = new HttpClient();
        var url = $"{BaseUrl}{BaseEndPoint}{ContactEndPoint}({contactId})";
        {
          httpClient.DefaultRequestHeaders.Accept.Clear();
          httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
          httpClient.DefaultRequestHeaders.Add("X-Version", ActDatabaseName);
          httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", BearerToken);
          var response = httpClient.GetAsync(url).Result;

          foreach (var header in response.Headers)
          {
            var headerKey = header.Key;
            var headerValue = header.Value;
          }

          // The body is read before the status check so that it can appear in the error message.
          var jsonString = await response.Content.ReadAsStringAsync();

          if (response.IsSuccessStatusCode)
          {
            return JsonConvert.DeserializeObject<Contact>(jsonString);
          }
          else if (response.StatusCode == HttpStatusCode.Unauthorized)
          {
            // On a 401 the token is refreshed and the request is resent once, on the same client
            // with its Authorization header replaced.
            await AuthoriseAsync(true);

            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", BearerToken);
            response = httpClient.GetAsync(url).Result;
            jsonString = await response.Content.ReadAsStringAsync();
            if (response.IsSuccessStatusCode)
              return JsonConvert.DeserializeObject<Contact>(jsonString);
          }

          // Reached for non-401 failures, or when the single retry also fails.
          throw new Exception($@"Error - GetContactAsync - {response.StatusCode} - {jsonString}");
        }
      }

      throw new Exception($@"Error - GetContactAsync - contactId is empty {contactId}");
    }
  }
}
