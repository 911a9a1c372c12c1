/*
 * Uploads a local file as an attachment to a history record through a multipart POST that carries
 * a bearer token. The public overload starts the private one with retried set to false. An
 * Unauthorized reply triggers one re-authorisation and one retry, and any other failure throws
 * with the status and body. On success, the JSON body is deserialised and its attachment returned.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.IO;
using IxviVex.WebApi;

namespace IxviVex
{
	public partial class ActWebApi
	{
		public async Task<Attachment> CreateHistoryAttachmentAsync(History NewHistory, string fileName)
		{
			return await CreateHistoryAttachmentAsync(NewHistory, fileName, false);
		}

		/// <summary>
		/// The retried flag caps retries at one, so a second Unauthorized reply throws instead of
		/// looping.
		/// </summary>
		private async Task<Attachment> CreateHistoryAttachmentAsync(History NewHistory, string fileName, bool retried)
		{
			await AuthoriseAsync();

			Attachment Attachment = null;
			System.Net.Http.HttpClient Client = new System.Net.Http.HttpClient();
			try
			{
				string Url = BaseUrl + BaseEndPoint + AttachmentEndPoint + "CreateHistoryAttachment?HistoryId=" + NewHistory.id;

				Client.DefaultRequestHeaders.Accept.Clear();
				Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

				Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", BearerToken);

				var Content = new MultipartFormDataContent();
				try
				{
					// The whole file is read into memory, so a missing path throws here before any
					// request is sent.
					var FileContent = new ByteArrayContent(File.ReadAllBytes(fileName));
					try
					{
						FileContent.Headers.ContentType = MediaTypeHeaderValue.Parse("application/binary");
						Content.Add(FileContent, "FormFile", fileName);
						HttpResponseMessage Response = await Client.PostAsync(Url, Content);
						// The body is read before the status check so a failed call's message can
						// include it.
						string json = await Response.Content.ReadAsStringAsync();
						if (!Response.IsSuccessStatusCode)
						{
							if (Response.StatusCode == System.Net.HttpStatusCode.Unauthorized && !retried)
							{
								// The retry is awaited inside these try blocks, so this attempt's
								// client and content are disposed only after the retry finishes.
								await AuthoriseAsync(true);
								return await CreateHistoryAttachmentAsync(NewHistory, fileName, true);
							}
							else
							{
								throw new Exception(string.Format("Web API call failed with status code: {0}\nResponse: {1}", Response.StatusCode, json));
							}
						}

						// If the body deserialises to null, for example the literal null, the
						// method returns null rather than throwing.
						AttachmentResponse AttachmentResponse = JsonConvert.DeserializeObject<AttachmentResponse>(json);
						if (AttachmentResponse != null)
							Attachment = AttachmentResponse.attachment;
					}
					finally
					{
						FileContent.Dispose();
					}
				}
				finally
				{
					Content.Dispose();
				}
			}
			finally
			{
				Client.Dispose();
			}
			return Attachment;
		}
	}
}
