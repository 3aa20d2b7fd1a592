/*
 * Checks a remote JSON endpoint for the newest version and downloads the file that endpoint points
 * to. GetLatestVersion must run first, because it stores the download_url value in a field that
 * Download reads, and Download returns false while that field is empty. Download starts a
 * WebClient transfer on a background task and returns at once. client_DownloadCompleted later
 * reads the target file and callback that Download stored in fields. CancelDownload cancels the
 * shared token source, and a callback registered on that token aborts the transfer.
 */
using JALNENIX.Services.Extensions;
using JALNENIX.Services.Logging;
using JALNENIX.Services.RemoteUpdate.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace JALNENIX.Services.RemoteUpdate
{
    public class RemoteUpdateService : IRemoteUpdateService
    {
        #region .Ctors
        public RemoteUpdateService(ILoggerFacade loggerFacade)
        {
            _loggerFacade = loggerFacade;
            // Reads the endpoint settings once, at construction, so a missing or malformed
            // RemoteUpdate.json throws here before any method can run.
            _remoteUpdateModel = JsonConvert.DeserializeObject<RemoteUpdateModel>(File.ReadAllText("./Res/RemoteUpdate.json".GetResourceFilePath()));
        }
        #endregion

        #region Fields
        private readonly ILoggerFacade _loggerFacade;
        private readonly RemoteUpdateModel _remoteUpdateModel;

        private string _downloadUrl;
        private string _downloadFile;
        private Action _downloadCompletedCallback;
        private CancellationTokenSource _tokenSource;
        #endregion

        #region Properties
        /// <summary>
        /// Evaluates to the literal text "NoInternetConnection", which GetLatestVersion returns in
        /// place of a version so callers can compare its result with this property.
        /// </summary>
        public string NoInternetConnection => nameof(NoInternetConnection);
        #endregion

        #region Public methods   
        public async Task<string> GetLatestVersion()
        {
            // Stays empty on a non-success status code and on any exception other than an
            // unresolved host, so an empty string means no version was found.
            string version = string.Empty;
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                    // Every version request sends the API key from the settings file in the
                    // X-API-Token header.
                    client.DefaultRequestHeaders.Add("X-API-Token", _remoteUpdateModel.ApiKey);
                    var response = await client.GetAsync(_remoteUpdateModel.Url);
                    if (response.IsSuccessStatusCode)
                    {
                        var remoteUpdateJson = await response.Content.ReadAsStringAsync();
                        var jObject = JObject.Parse(remoteUpdateJson);
                        // Download reads this field later, and a response without this key leaves
                        // it null, which makes Download return false.
                        _downloadUrl = (string)jObject["download_url"];
                        version = (string)jObject["version"];
                    }
                }
            }
            catch (Exception e)
            {
                _loggerFacade.Error(e, $"RemoteUpdate::{nameof(GetLatestVersion)}() exception");
                // A host-lookup failure is recognised only by matching the lowercased exception
                // message; any other error leaves the version empty.
                if (e.Message.ToLower().Contains("no such host is known"))
                {
                    version = NoInternetConnection;
                }
            }
            return version;
        }
        public bool Download(string filename, Action downloadCompletedCallback)
        {
            if (string.IsNullOrEmpty(_downloadUrl))
            {
                _loggerFacade.Info($"RemoteUpdate::{nameof(Download)}() the url is null or empty");
                return false;
            }
            // These values are kept in fields because client_DownloadCompleted reads them after
            // this method has already returned.
            _downloadCompletedCallback = downloadCompletedCallback;
            _downloadFile = filename;
            try
            {
                // Disposes the token source of any earlier download before replacing it, so
                // CancelDownload only reaches the newest download.
                _tokenSource?.Dispose();
                _tokenSource = new CancellationTokenSource();
                var token = _tokenSource.Token;                
                // The task is not awaited, so Download returns true as soon as the task is queued,
                // and the transfer's outcome arrives through client_DownloadCompleted.
                Task.Run(async () =>
                {
                    using (var client = new WebClient())
                    {
                        client.DownloadFileCompleted += client_DownloadCompleted;
                        // Cancelling the token aborts the running WebClient transfer; the token
                        // passed to Task.Run only stops the task if it is cancelled before
                        // starting.
                        token.Register(() =>
                        {
                            client.CancelAsync();
                        });
                        await client.DownloadFileTaskAsync(new Uri(_downloadUrl), filename);
                    }
                }, token);
            }
            catch (WebException e) when (e.Status == WebExceptionStatus.RequestCanceled)
            {
                return false;
            }
            catch (Exception e)
            {
                _loggerFacade.Error(e, $"RemoteUpdate::{nameof(Download)}() exception {_downloadUrl}");
                return false;
            }
            return true;
        }
        public void CancelDownload()
        {
            // Does nothing before the first Download; passing true makes an exception from a
            // registered callback propagate immediately.
            _tokenSource?.Cancel(true);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Runs when the WebClient transfer ends, whether it succeeded, failed or was cancelled.
        /// </summary>
        private void client_DownloadCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // A cancelled download never invokes the callback, so a caller of CancelDownload gets
            // no completion notice.
            if (!e.Cancelled)
            {
                // The download runs in the background, so a failure is only seen here: it is logged and
                // the partial file removed, so the callback finds no installer.
                if (e.Error != null)
                {
                    _loggerFacade.Error(e.Error, $"RemoteUpdate::{nameof(Download)}() exception {_downloadUrl}");
                    if (File.Exists(_downloadFile))
                        File.Delete(_downloadFile);
                }
                // Runs after both a successful and a failed transfer, so the callback must check
                // whether the file exists.
                _downloadCompletedCallback?.Invoke();
            }
        }
        #endregion
    }
}
