// Stand-in for the Microsoft Graph v4 client library (Microsoft.Graph.Core 2.x): LargeFileUploadTask and UploadResult.
// Sends a stream to an upload session in slices (PUT uploadUrl with Content-Range, no Authorization header),
// retries a slice once on generalException/timeout, asks the session for its missing ranges (GET uploadUrl)
// after a pass that did not finish, and gives up after maxTries passes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;

namespace Microsoft.Graph
{
    public class UploadResult<T>
    {
        public UploadSession UploadSession { get; set; }
        public T ItemResponse { get; set; }
        public Uri Location { get; set; }
        public bool UploadSucceeded => ItemResponse != null || Location != null;
    }

    public class LargeFileUploadTask<T>
    {
        private const int RequiredSliceSizeIncrement = 320 * 1024;
        private static readonly HttpClient httpClient = new HttpClient();
        private readonly Stream uploadStream;
        private readonly int maxSliceSize;
        private List<Tuple<long, long>> rangesRemaining;

        public LargeFileUploadTask(UploadSession uploadSession, Stream uploadStream, int maxSliceSize = -1)
        {
            if (!uploadStream.CanRead || !uploadStream.CanSeek)
                throw new ArgumentException("Must provide stream that can read and seek");
            this.maxSliceSize = maxSliceSize < 0 ? 5 * 1024 * 1024 : maxSliceSize;
            if (this.maxSliceSize % RequiredSliceSizeIncrement != 0)
                throw new ArgumentException("Max slice size must be a multiple of 320 KiB", nameof(maxSliceSize));
            this.uploadStream = uploadStream;
            Session = uploadSession;
            rangesRemaining = GetRangesRemaining(uploadSession);
        }

        public UploadSession Session { get; private set; }

        public async Task<UploadResult<T>> UploadAsync(IProgress<long> progress = null, int maxTries = 3)
        {
            var exceptions = new List<Exception>();
            for (int tries = 1; tries <= maxTries; tries++)
            {
                foreach (var range in rangesRemaining.ToList())
                {
                    for (long begin = range.Item1; begin <= range.Item2; begin += maxSliceSize)
                    {
                        long end = Math.Min(begin + maxSliceSize - 1, range.Item2);
                        var result = await UploadSliceAsync(begin, end, exceptions);
                        progress?.Report(end);
                        if (result.UploadSucceeded) return result;
                    }
                }
                await UpdateSessionStatusAsync();
                if (tries < maxTries) await Task.Delay(2000 * tries * tries);
            }
            throw new TaskCanceledException("Upload failed too many times. See InnerException for list of exceptions that occured.",
                new AggregateException(exceptions.ToArray()));
        }

        public async Task<UploadResult<T>> ResumeAsync(IProgress<long> progress = null, int maxTries = 3)
        {
            var session = await UpdateSessionStatusAsync();
            if (session.ExpirationDateTime < DateTimeOffset.Now)
                throw new ServiceException(new Error { Code = "timeout", Message = "The upload session has expired, it cannot be resumed." });
            return await UploadAsync(progress, maxTries);
        }

        /// <summary>Asks the session which ranges it still expects (GET uploadUrl).</summary>
        public async Task<UploadSession> UpdateSessionStatusAsync()
        {
            using (var response = await httpClient.GetAsync(Session.UploadUrl))
            {
                if (!response.IsSuccessStatusCode) throw await ServiceException.FromResponse(response);
                var session = new Serializer().DeserializeObject<UploadSession>(await response.Content.ReadAsStringAsync());
                session.UploadUrl = session.UploadUrl ?? Session.UploadUrl;
                rangesRemaining = GetRangesRemaining(session);
                return Session = session;
            }
        }

        private async Task<UploadResult<T>> UploadSliceAsync(long begin, long end, List<Exception> exceptions)
        {
            for (bool firstAttempt = true; ; firstAttempt = false)
            {
                try
                {
                    return await PutSliceAsync(begin, end);
                }
                catch (ServiceException exception) when (exception.IsMatch("generalException") || exception.IsMatch("timeout"))
                {
                    if (!firstAttempt) throw;
                    exceptions.Add(exception);
                }
                catch (ServiceException exception) when (exception.IsMatch("invalidRange"))
                {
                    return new UploadResult<T>();   // the slice arrived before; nothing to return for it
                }
            }
        }

        private async Task<UploadResult<T>> PutSliceAsync(long begin, long end)
        {
            var slice = new byte[end - begin + 1];
            uploadStream.Seek(begin, SeekOrigin.Begin);
            for (int read = 0, n; read < slice.Length; read += n)
                if ((n = await uploadStream.ReadAsync(slice, read, slice.Length - read)) == 0) throw new EndOfStreamException();
            var request = new HttpRequestMessage(HttpMethod.Put, Session.UploadUrl) { Content = new ByteArrayContent(slice) };
            request.Content.Headers.ContentRange = new ContentRangeHeaderValue(begin, end, uploadStream.Length);
            using (var response = await httpClient.SendAsync(request))
            {
                if (!response.IsSuccessStatusCode) throw await ServiceException.FromResponse(response);
                var json = await response.Content.ReadAsStringAsync();
                var result = new UploadResult<T>();
                if (response.StatusCode == HttpStatusCode.OK || response.StatusCode == HttpStatusCode.Created)
                {
                    result.ItemResponse = new Serializer().DeserializeObject<T>(json);
                    result.Location = response.Headers.Location;
                }
                else
                {
                    result.UploadSession = new Serializer().DeserializeObject<UploadSession>(json);
                }
                return result;
            }
        }

        private List<Tuple<long, long>> GetRangesRemaining(UploadSession session)
        {
            var ranges = new List<Tuple<long, long>>();
            foreach (var range in session.NextExpectedRanges ?? Enumerable.Empty<string>())
            {
                var bounds = range.Split('-');
                ranges.Add(Tuple.Create(long.Parse(bounds[0]), string.IsNullOrEmpty(bounds[1]) ? uploadStream.Length - 1 : long.Parse(bounds[1])));
            }
            return ranges;
        }
    }
}
