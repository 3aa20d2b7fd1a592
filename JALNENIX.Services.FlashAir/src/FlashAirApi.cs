/*
 * Static HTTP helpers for talking to the card, sharing one HttpClient, a base URL and a logger
 * that FlashAirService sets in its constructor before polling starts. Failures do not reach
 * callers. CallApi turns them into an empty string and DownloadAsync into an "ERROR" callback
 * argument. CheckPrintJobsExist builds on CallApi to look for the print-order file in a directory
 * listing and reports the answer through its callback.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using JALNENIX.Services.Logging;

namespace JALNENIX.Services.FlashAir
{
    public static class FlashAirApi
    {
        /// <summary>
        /// Set by SetBaseUrl; CheckPrintJobsExist appends a path starting with "/" to it.
        /// </summary>
        private static string _baseUrl;
        private static readonly HttpClient Client = new HttpClient();
        public static ILoggerFacade Logger;
        
        public static void SetBaseUrl(string value)
        {
            _baseUrl = value;
        }

        /// <summary>
        /// Sends a GET (the HttpRequestMessage default) and returns the body; a malformed url,
        /// network error or non-success status is logged and yields string.Empty, so callers test
        /// for empty instead of catching.
        /// </summary>
        public static async Task<string> CallApi(string url)
        {
            try
            {
                var request = new HttpRequestMessage {RequestUri = new Uri(url)};
                var response = await Client.SendAsync(request);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"Exception caught : {url}");
            }

            return string.Empty;
        }

        /// <summary>
        /// async void, so the outcome arrives only through callback: the saved path on success, the
        /// literal "ERROR" on any failure. FileMode.Create overwrites an existing file.
        /// </summary>
        public static async void DownloadAsync(Uri requestUri, string filename, Action<string> callback)
        {
            try
            {
                var response = await Client.GetAsync(requestUri);
                response.EnsureSuccessStatusCode();
                using (var fs = new FileStream(filename, FileMode.Create))
                {
                    await response.Content.CopyToAsync(fs);
                }
                // Called after the using block, so the file is closed before the callback reads or
                // copies it.
                callback?.Invoke(filename);
            }
            catch (Exception ex)
            {
                Logger.Error(ex, $"ERROR : FlashAirApi::DownloadAsync({requestUri}, {filename})");
                callback?.Invoke("ERROR");
            }
        }

        public static async void CheckPrintJobsExist(Action<bool> callback)
        {
            var exists = false;

            try
            {
                var listing = await CallApi(_baseUrl + "/command.cgi?op=100&DIR=MISC");

                if (!string.IsNullOrEmpty(listing))
                {
                    var tokens = listing.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var token in tokens)
                    {
                        var fields = token.Split(',');
                        // A line such as "A,AUTPRINT.MRK,B,C,D,E" counts: exactly six
                        // comma-separated fields with the second matching case-sensitively. An
                        // empty listing from a failed call leaves exists false.
                        if (fields.Length == 6 && fields[1].Equals("AUTPRINT.MRK"))
                        {
                            exists = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Handled exception: ");
            }

            callback?.Invoke(exists);
        }
    }
}
