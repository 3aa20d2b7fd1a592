/*
 * Runs each round as a chain of callbacks and async void methods. StartPolling, SyncPrintJobs and
 * DownloadPrintJobs lead to FlashAirApi.CheckPrintJobsExist, then OnPrintOrdersExist fetches the
 * order file into the temp folder. ReadPrintJobs parses it through AddPrintJobs into _printOrder,
 * pushes the jobs through _printJobs so its CollectionChanged handler starts one download each,
 * and asks the card to delete the order file. OnFileDownloaded copies each picture into the
 * session folder and drops its job. Steps are not awaited end to end, so each step's errors stay
 * in its own catch, and a timer restart is the only sign that a round has ended.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using JALNENIX.Interfaces;
using JALNENIX.Services.FlashAir.Models;
using JALNENIX.Services.Logging;
using SimpleWifi;

namespace JALNENIX.Services.FlashAir
{
    public interface IFlashAirService : IWifiCardService
    {
        Task GetAvailableSpace();
    }
    
    /// <summary>
    /// Polls the card on a DispatcherTimer: connect to its network, fetch the print-order file,
    /// download each marked picture into the session folder, then delete the order file. The timer
    /// is stopped at the start of each tick and restarted only from the end of whichever callback
    /// chain that tick started, after the last of its downloads, so ticks do not overlap.
    /// </summary>
    public class FlashAirService : IFlashAirService
    {
        private readonly ILoggerFacade _logger;
        private readonly Wifi _wifi;
        private readonly DirectoryInfo _sessionDir;
        
        /// <summary>
        /// Static, so shared by all instances; incremented at each polling round and reset to zero
        /// when a picture download completes and its job is removed.
        /// </summary>
        private static int _pollingCounter;
        private readonly DispatcherTimer _flashAirTimer;
        /// <summary>
        /// Static and shared by all instances. Every timer restart checks it first, so after
        /// StopService a callback still in flight ends the round without scheduling another tick.
        /// </summary>
        private static bool _serviceRunning;

        public IWifiCardSettings Settings { get; }


        public IWifiCardStatus Status { get; }

        /// <summary>
        /// Jobs waiting for download, keyed by PrintJob.Id, filled by AddPrintJobs on a worker
        /// thread and drained by OnFileDownloaded, hence the concurrent dictionary. An entry stays
        /// until its picture is copied, so a failed download is retried on a later tick.
        /// </summary>
        private readonly PrintOrder _printOrder = new PrintOrder();
        
        /// <summary>
        /// Acts as a trigger: adding a job starts its download through
        /// _printJobs_CollectionChanged, and ReadPrintJobs clears it straight afterwards.
        /// </summary>
        private readonly ObservableCollection<PrintJob> _printJobs = new ObservableCollection<PrintJob>();
        
        /// <summary>
        /// Picture downloads started and not yet reported to OnFileDownloaded.
        /// </summary>
        private int _downloadsRunning;

        /// <summary>
        /// The static FlashAirApi logger and base URL must be set before any request can run, and
        /// the session folder is created here so later copies into it do not fail. The timer is
        /// built but only StartService starts it.
        /// </summary>
        public FlashAirService(ILoggerFacade logger, IFlashAirSettingsService settingsService)
        {
            _logger = logger;
            Settings = settingsService.Settings;
            FlashAirApi.Logger = _logger;

            _sessionDir = new DirectoryInfo(Settings.SessionFolder);
            _wifi = new Wifi();

            // Created as FlashAirStatus, which GetAvailableSpace relies on when it casts Status
            // back.
            Status = new FlashAirStatus {IsConnected = IsConnected()};

            FlashAirApi.SetBaseUrl(Settings.Url);
            
            if (!_sessionDir.Exists)
            {
                _sessionDir.Create();
            }

            _printJobs.CollectionChanged += _printJobs_CollectionChanged;

            _flashAirTimer = new DispatcherTimer();
            _flashAirTimer.Tick += FlashAirTimer_Tick;
            // A fixed five-second gap between the end of one round and the next tick, because each
            // tick stops the timer.
            _flashAirTimer.Interval = new TimeSpan(0, 0, 5);
        }
        
        #region Timer Methods
        /// <summary>
        /// **********************************************
        /// Handles the polling of print jobs from the card
        /// **********************************************
        /// </summary>
        private async void FlashAirTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stopped first so no second tick fires during this round; from here the timer
                // restarts only from the catch below or from a callback at the end of the round.
                _flashAirTimer.Stop();
                if (!IsConnected())
                {
                    Status.IsConnected = false;
                    _logger.Info("Flash Air card is not connected.");
                    // The timer is restarted by OnConnectedComplete or, when the access point is
                    // not found, by ConnectToFlashAirCard.
                    await ConnectToFlashAirCard();
                    return;
                }

                Status.IsConnected = true;

                // Jobs left over because their download reported ERROR are retried here before the
                // card is polled again.
                if (_printOrder.PrintJobs.Any())
                {
                    Status.IsDownloading = true;
                    
                    foreach (var job in _printOrder.PrintJobs.Values)
                    {
                        ProcessPrintJob(job);
                    }
                }
                else
                {
                    Status.IsDownloading = false;
                    // StartPolling is async void, so Task.Run finishes when it reaches its first
                    // await; the rest of the round runs detached and its errors never reach the
                    // catch below.
                    await Task.Run(StartPolling);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "flashAirTimer");
                _flashAirTimer.Stop();
                
                // Keeps polling alive after an exception, unless the service was stopped
                // meanwhile.
                if (_serviceRunning)
                {
                    _flashAirTimer.Start();
                }
            }
        }

        private async void StartPolling()
        {
            try
            {
                _pollingCounter++;

                await Task.Run(SyncPrintJobs);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "StartPolling exception handled.");
            }
        }

        /// <summary>
        /// The flag is set before the timer starts because a tick's callbacks read it to decide
        /// whether to restart.
        /// </summary>
        public void StartService()
        {
            _logger.Info("Flash Air Service Timer started.");
            _serviceRunning = true;
            _flashAirTimer.Start();
        }

        /// <summary>
        /// Stops the current wait; callbacks still running see the cleared flag and leave the timer
        /// stopped.
        /// </summary>
        public void StopService()
        {
            _logger.Info("Flash Air Service Timer stopped.");
            _serviceRunning = false;
            _flashAirTimer.Stop();
        }

        #endregion Timer Methods

        /// <summary>
        /// Removes the stored Wi-Fi profile of the card's network, and only while connected to it.
        /// </summary>
        private void DisconnectWiFi()
        {
            var accessPoint = GetAccessPoint();
            if (accessPoint != null && accessPoint.IsConnected)
            {
                accessPoint.DeleteProfile();
            }
        }
        
        private bool IsConnected()
        {
            var accessPoint = GetAccessPoint();
            return accessPoint != null && accessPoint.IsConnected;
        }
        
        /// <summary>
        /// Names must equal Settings.Ssid exactly, and sorting by signal strength first means that
        /// of two matches at 40 and 80 the 80 one is returned. Yields null when none matches or
        /// when enumeration throws, which is logged.
        /// </summary>
        private AccessPoint GetAccessPoint()
        {
            try
            {
                return _wifi.GetAccessPoints()

                    .OrderByDescending(x => x.SignalStrength)
                    .FirstOrDefault(x => x.Name.Equals(Settings.Ssid));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, $"{nameof(FlashAirService)}::{nameof(GetAccessPoint)}() exception");
            }

            return null;
        }

        private async Task ConnectToFlashAirCard()
        {
            if (_wifi.NoWifiAvailable)
            {
                _logger.Error("-- NO WIFI CARD WAS FOUND --");
                return;
            }

            var accessPoint = GetAccessPoint();
            if (accessPoint != null)
            {
                _logger.Info("Attempting to connect to Access Point: " + accessPoint.Name);
                await ConnectToAccessPoint(accessPoint, Settings.WifiPassword);
            }
            else
            {
                _logger.Error("Access Point could not be found: " + Settings.Ssid);
                // No connection attempt will call back, so the timer is restarted here to try
                // again on the next tick.
                if (_serviceRunning)
                {
                    _flashAirTimer.Start();
                }
            }
        }

        private async Task ConnectToAccessPoint(AccessPoint accessPoint, string password)
        {
            // Already connected: the callback is called directly so the timer still restarts.
            if (accessPoint.IsConnected)
            {
                OnConnectedComplete(true);
                return;
            }
            
            _logger.Info("************ Authentication Request to Access Point **********************");
            // Task.Run returns once ConnectAsync has started; the result arrives later in
            // OnConnectedComplete.
            await Task.Run(() =>
            {
                var request = new AuthRequest(accessPoint) { Password = password };
                accessPoint.ConnectAsync(request, true, OnConnectedComplete);
            });
        }
        
        // The callback from SimpleWifi assuming the user ID and password are correct.
        private void OnConnectedComplete(bool success)
        {
            if (success)
            {
                _logger.Info("FlashAir card connected.");
            }
            
            // Restarts whether or not the connection succeeded, so a failed attempt is retried on
            // the next tick.
            if (_serviceRunning)
            {
                _flashAirTimer.Start();
            }
        }

        /// <summary>
        /// Stores the raw response text in Status.MemoryCapacity, or an empty string when the call
        /// failed.
        /// </summary>
        public async Task GetAvailableSpace()
        {
            var url = Settings.Url + "/command.cgi?op=140";
            var status = (FlashAirStatus) Status;
            status.MemoryCapacity = await FlashAirApi.CallApi(url);
        }
        
        /// <summary>
        /// Receives the temp path of the order file, or "ERROR" after a failed download.
        /// ReadPrintJobs treats either as a path, so "ERROR" takes its not-found branch unless a
        /// file of that name exists in the current directory.
        /// </summary>
        private async void OnPrintJobsDownloaded(string filename)
        {
            await Task.Run(() => ReadPrintJobs(filename));
        }
        
        // this method can be executed as a background thread.
        private async void ReadPrintJobs(string filePath)
        {
            if (!File.Exists(filePath))
            {
                _logger.Info("DPOF file not found: " + filePath);
                if (_serviceRunning)
                {
                    _flashAirTimer.Start();
                }
            }
            else
            {
                try
                {
                    _logger.Info("Reading DPOF file.");
                    var text = await ReadTextAsync(filePath);
                    _logger.Info(text);

                    // After this the new jobs are in _printOrder; jobs whose file is already in
                    // the session folder were skipped.
                    await AddPrintJobs(text);
                    
                    // Copied to a list because downloads started by the Add calls below remove
                    // dictionary entries while the loop runs.
                    var printJobs = new List<PrintJob>(_printOrder.PrintJobs.Values);

                    if (printJobs.Any())
                    {
                        foreach (var job in printJobs)
                        {
                            // Each Add raises CollectionChanged, whose handler starts that job's
                            // download.
                            _printJobs.Add(job);
                        }
                    }

                    // Clearing raises a Reset action, which the handler ignores.
                    _printJobs.Clear();

                    // Runs once the downloads have started, not once they finish. The order file
                    // is deleted either way; the timer restart falls to DeleteDpofOnCamera when no
                    // job is pending, otherwise to the last OnFileDownloaded.
                    await Task.Run(DeleteDpofOnCamera);
                }
                catch (Exception e)
                {
                    // A parse failure, such as the short-file case in AddPrintJobs, lands here and
                    // restarts the timer.
                    _logger.Error(e.Message);
                    if (_serviceRunning)
                    {
                        _flashAirTimer.Start();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the whole file in 4096-byte chunks with asynchronous I/O, decoding each chunk as
        /// UTF-8 and appending it; FileShare.Read lets other readers open the file meanwhile.
        /// </summary>
        private async Task<string> ReadTextAsync(string filePath)
        {
            using (var sourceStream = 
                new FileStream(filePath, 
                    FileMode.Open, FileAccess.Read, FileShare.Read,
                    bufferSize: 4096, useAsync: true))
            {
                var sb = new StringBuilder();
                
                var buffer = new byte[0x1000];
                int numRead;
                while ((numRead = await sourceStream.ReadAsync(buffer, 0, buffer.Length)) != 0)
                {
                    var text = Encoding.UTF8.GetString(buffer, 0, numRead);
                    sb.Append(text);
                }

                return sb.ToString();
            }
        }

        private async void SyncPrintJobs()
        {
            try
            {
                await Task.Run(DownloadPrintJobs);
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, $"{nameof(FlashAirService)} background SyncPrintJobs(): " + ex);
            }
        }

        /// <summary>
        /// Only Add actions start downloads; Remove and the Reset from Clear do nothing.
        /// </summary>
        private void _printJobs_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                foreach (var item in e.NewItems)
                {
                    if (item is PrintJob job)
                    {
                        Status.IsDownloading = true;
                        ProcessPrintJob(job);
                    }
                }
            }
        }

        private async void ProcessPrintJob(PrintJob job)
        {
            try
            {
                if (job != null && !string.IsNullOrEmpty(job.SRC))
                {
                    Status.IsDownloading = true;

                    // With SRC "SDALBUM/100_0002/IMG_0001.JPG" the request goes to Settings.Url
                    // plus "/SDALBUM/100_0002/IMG_0001.JPG", and the file is saved in the temp
                    // folder as IMG_0001.JPG.
                    var url = Settings.Url + "/" + job.SRC;
                    var filename = job.FILENAME;

                    // Counted before the download starts, matching the single decrement
                    // OnFileDownloaded makes for both success and ERROR.
                    Interlocked.Increment(ref _downloadsRunning);
                    await Task.Run(() => DownloadFileAsync(url, filename, OnFileDownloaded));
                    
                }
                else
                {
                    _logger.Error("PrintJob is null or has errors: " + job.Id.ToString());
                }
            }
            catch (Exception ex)
            {
                // Only the trigger collection is touched; the job stays in _printOrder.
                _printJobs.Remove(job);
                _logger.Error(ex, "Handled exception on ProcessPrintJob. Removing job from collection: " + job.FILENAME);
            }
        }
        
        private void OnFileDownloaded(string filename)
        {
            // ERROR leaves the job in _printOrder for a retry on a later tick.
            if (filename == "ERROR")
            {
                if (Interlocked.Decrement(ref _downloadsRunning) == 0 && _serviceRunning)
                {
                    _flashAirTimer.Start();
                }

                return;
            }
            
            var originalFile = new FileInfo(filename);
            if (originalFile.Exists)
            {
                // Keeps the temp file's name, overwriting any same-named picture already in the
                // session folder.
                var destFile = Path.Combine(_sessionDir.FullName, originalFile.Name);
                _logger.Info($"Copying {originalFile.FullName} to {destFile}");
                
                File.Copy(originalFile.FullName, destFile, true);
                _logger.Info("End of the DownloadFile method.");
            }

            //Remove the downloaded filename from the list of print jobs.
            var printJob = _printOrder.PrintJobs.FirstOrDefault(p => p.Value.FILENAME.Equals(originalFile.Name));
            // FirstOrDefault on a dictionary yields a default pair with Key Guid.Empty when no
            // FILENAME matches (case-sensitively), so only a real match is removed.
            if (printJob.Key != Guid.Empty)
            {
                _printOrder.PrintJobs.TryRemove(printJob.Key, out _);
                _pollingCounter = 0;
            }
            
            // Only the download that brings the count to zero restarts the timer: with three jobs,
            // completions leave 2, 1 and 0, and only the third restarts it.
            if (Interlocked.Decrement(ref _downloadsRunning) == 0 && _serviceRunning)
            {
                _flashAirTimer.Start();
            }
        }

        /// <summary>
        /// Parses the order text on a worker thread: lines are split on CR and LF with blanks
        /// dropped, and each "[JOB]" line's source is read from the fifth line after it.
        /// </summary>
        private Task AddPrintJobs(string data)
        {
            return Task.Run(() =>
            {
                // [JOB]
                // PID =,465,3 / 15 / 2021 10:37:10 PM
                // TYPE = STD,8 - String
                // SIZE = 4 x6 ,8 - String
                // QTY = 1,1 - Integer
                // FMT = STD,8 - String
                // NAME = ,1 - String
                // SRC = "SDALBUM/100_0002/IMG_0001.JPG",32 - String

                var tokens = data.Split(new[] {'\r', '\n'}, StringSplitOptions.RemoveEmptyEntries);

                var counter = 0;
                foreach (var token in tokens)
                {
                    if (token.Equals("[JOB]"))
                    {
                        var job = new PrintJob();
                        job.Id = Guid.NewGuid();

                        // Splitting the sample SRC line on double quotes gives "SRC = ",
                        // "SDALBUM/100_0002/IMG_0001.JPG" and ",32 - String"; the second is kept
                        // as the first part with "JPG". A "[JOB]" within the last five lines makes
                        // the index throw, faulting the returned task.
                        var src = tokens[counter + 5].Split(new[] {'"'}, StringSplitOptions.RemoveEmptyEntries)
                            .Where(p => p.Contains("JPG"))
                            .FirstOrDefault();

                        if (src != null)
                        {
                            // Removes every ".." from the source path before it becomes part of
                            // the request URL.
                            src = src.Replace("..", "");
                            job.SRC = src;
                            var segments = src.Split(new[] {'/'}, StringSplitOptions.RemoveEmptyEntries);
                            // The file name is the first path segment containing "JPG", e.g.
                            // "IMG_0001.JPG" from "SDALBUM/100_0002/IMG_0001.JPG"; lowercase
                            // extensions are skipped. Only its last part is kept, so the temp and
                            // session copies stay inside their folders.
                            job.FILENAME = Path.GetFileName(segments.Where(p => p.Contains("JPG")).FirstOrDefault());

                            // Skips the job when a file of that name is already in the session
                            // folder; the folder is listed again for each job.
                            var printFile = _sessionDir.GetFiles().Where(f => f.Name.Equals(job.FILENAME))
                                .FirstOrDefault();

                            if (printFile != null)
                            {
                                _logger.Info("File already downloaded.");
                                Status.IsDownloading = false;
                            }
                            else
                            {
                                _printOrder.PrintJobs.TryAdd(job.Id, job);
                            }
                        }
                    }

                    // Keeps counter equal to token's index in tokens for the look-ahead above.
                    counter++;
                }
            });
        }
        
        // this method can be executed as a background thread.
        private async void DownloadPrintJobs()
        {
            try
            {
                _logger.Info("Checking if AUTPRINT.MRK exists.");
                // CheckPrintJobsExist is async void, so this Task.Run completes early;
                // OnPrintOrdersExist carries the round on.
                await Task.Run(() => FlashAirApi.CheckPrintJobsExist(OnPrintOrdersExist));
            }
            catch (Exception e)
            {
                _logger.Error(e.Message);
            }
        }

        private void OnPrintOrdersExist(bool result)
        {
            if (result)
            {
                var url = Settings.Url + "/MISC/AUTPRINT.MRK";
                // Saved in the temp folder as AUTPRINT.MRK; OnPrintJobsDownloaded continues from
                // there.
                DownloadFileAsync(url, "AUTPRINT.MRK", OnPrintJobsDownloaded);
            }
            else
            {
                _logger.Info("DPOP file not found.");

                // We want to stop the service when printing has happened.
                if (_serviceRunning)
                {
                    _logger.Info("Restarting FlashAir timer.");
                    _flashAirTimer.Start();
                }
                else
                {
                    _logger.Info("FlashAir service is currently suspended.");
                }
            }
        }

        private async void DownloadFileAsync(string url, string filename, Action<string> callback)
        {
            try
            {
                // The temp file takes the download's name, so a copy left from an earlier run is
                // deleted first.
                var tempFile = new FileInfo(Path.Combine(Path.GetTempPath(), filename));

                if (tempFile.Exists)
                {
                    // Delete any temporary files in Windows temp directory.
                    tempFile.Delete();
                }
                
                _logger.Info("DownloadAsync() " + url);
                // A malformed url throws inside the task; awaiting rethrows it into the catch,
                // which reports ERROR to the callback.
                await Task.Run(() => FlashAirApi.DownloadAsync(new Uri(url), tempFile.FullName, callback));
            }
            catch (Exception ex)
            {
                _logger.Error("Downloading file: " + url + " " + ex.Message);
                callback?.Invoke("ERROR");
            }
        }

        private async void DeleteDpofOnCamera()
        {
            // deletes print job order file - it has been downloaded.
            try
            {
                // A failed request is only logged, because CallApi returns an empty string instead
                // of throwing.
                var response =
                    await FlashAirApi.CallApi(Settings.Url + "/upload.cgi?DEL=/MISC/AUTPRINT.MRK");
                _logger.Info("Delete DPOF msg - " + response);

                // If printing has completed for all images then restart the timer
                if (!_printOrder.PrintJobs.Any() && _serviceRunning)
                {
                    _flashAirTimer.Start();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Unable to delete AUTPRINT.MRK - " + ex.Message);
                if (!_printOrder.PrintJobs.Any() && _serviceRunning)
                {
                    _flashAirTimer.Start();
                }
            }
        }
        
        private async void GetWirelessLANMode()
        {
            var response = await FlashAirApi.CallApi(Settings.Url + "/command.cgi?op=110");
            _logger.Info("Wireless LAN Mode=" + response);

            // Any other response, including the empty string from a failed call, is logged as an
            // error.
            if (response != "4")
            {
                _logger.Error("The Wireless LAN mode is not set correctly.");
            }
        }
    }
}
