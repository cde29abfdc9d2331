/*
 * Wraps the search server's HTTP calls behind callbacks that carry a value and a success flag.
 * PostImage uploads with HttpClient and reports where the server's redirect ended. The three
 * listing calls go through GetData, which builds the query, fetches it through Download over
 * WebClient and parses the JSON. A failed request or an unreadable reply comes back as null with
 * false, not as an exception.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using Stu.Models;

namespace Stu.Services {
    /// <summary>
    /// Talks HTTP to the image search server. WebClient hands the Get callbacks back on the
    /// caller's context; PostImage's callback may come on any thread.
    /// </summary>
    public class StuService : IStuService {
        private readonly Uri baseAddress;

        public StuService(string baseAddress) {
            // Relative names such as upload and exact replace the last path segment of this
            // address under Uri rules, so a base without a trailing slash loses its final segment:
            // base path /api with upload gives /upload, while /api/ gives /api/upload.
            this.baseAddress = new Uri(baseAddress);
        }

        public int PageSize {
            get { return 10; }
        }

        /// <summary>Posts the whole picture, whatever the stream's position, and follows the redirect.</summary>
        public async void PostImage(MemoryStream stream, Action<string, bool> callback) {
            var content = new ByteArrayContent(stream.ToArray());
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("image/jpeg");
            string url;
            try {
                using (var client = new HttpClient())
                using (var response = await client.PostAsync(new Uri(baseAddress, "upload"), content)) {
                    response.EnsureSuccessStatusCode();
                    // HttpClient follows redirects by default, so this is the address of the last
                    // request sent, the page the upload redirected to.
                    url = response.RequestMessage.RequestUri.AbsoluteUri;
                }
            } catch (Exception) {
                callback(null, false);
                return;
            }
            // Calling back outside the try keeps an exception thrown by the callback from causing
            // a second, failed callback.
            callback(url, true);
        }

        public void GetExactData(int page, string querySign, Action<ImageResultPage, bool> callback) {
            GetData("exact", page, querySign, callback);
        }

        public void GeLikeData(int page, string querySign, Action<ImageResultPage, bool> callback) {
            GetData("like", page, querySign, callback);
        }

        public void GeOtherData(int page, string querySign, Action<ImageResultPage, bool> callback) {
            GetData("other", page, querySign, callback);
        }

        private void GetData(string kind, int page, string querySign, Action<ImageResultPage, bool> callback) {
            // Kind like, page 2 and sign a/b give like?querysign=a%2Fb&page=2&size=10 under the
            // base address.
            var url = new Uri(baseAddress, String.Format("{0}?querysign={1}&page={2}&size={3}", kind, Uri.EscapeDataString(querySign), page, PageSize));
            Download(url, data => {
                ImageResultPage result = null;
                if (data != null)
                    try {
                        result = (ImageResultPage)new DataContractJsonSerializer(typeof(ImageResultPage)).ReadObject(new MemoryStream(data));
                    } catch (Exception) {
                    }
                callback(result, result != null);
            });
        }

        public void GetImage(string url, Action<Stream, bool> callback) {
            Download(new Uri(url), data => callback(data == null ? null : new MemoryStream(data), data != null));
        }

        /// <summary>Downloads the address; the callback gets its bytes, or null on any failure.</summary>
        private static void Download(Uri url, Action<byte[]> callback) {
            var client = new WebClient();
            // Reading e.Result throws when the download failed or was cancelled, so it is read
            // only after both checks.
            client.DownloadDataCompleted += (s, e) => callback(e.Error == null && !e.Cancelled ? e.Result : null);
            client.DownloadDataAsync(url);
        }
    }
}
