/*
 * Keeps a local session folder filled with images from a Wi-Fi memory card by polling it on a
 * BackgroundWorker loop. Each pass joins the configured access point and reports connection state
 * into Status through ProgressChanged. It then either hands image download to the injected
 * IEzAutoDownloadService, or fetches the card's DPOF print order file, parses its jobs and
 * downloads those not yet stored locally. RunWorkerCompleted restarts the worker after each pass
 * until StopService cancels it. Settings must be loaded before anything reads them, and print job
 * state carries over between passes so an unchanged order file triggers no downloads.
 */
using HtmlAgilityPack;
using JALNENIX.Interfaces;
using JALNENIX.Services.EZShare.Models;
using JALNENIX.Services.Extensions;
using JALNENIX.Services.Logging;
using Newtonsoft.Json;
using SimpleWifi;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace JALNENIX.Services.EZShare
{
    public class EZCardService : IEZCardService
    {
        private readonly IEzAutoDownloadService _ezAutoDownloadService;
        private readonly ILoggerFacade _logger;
        private readonly Wifi _wifi;
        /// <summary>
        /// Receives downloaded images and the copied order file; the file names present here decide
        /// which print jobs still need downloading.
        /// </summary>
        private readonly DirectoryInfo _sessionDir;
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Newest [HDR] timestamp accepted so far; null until the first order file is parsed, and a
        /// file is acted on only when its timestamp is later than this.
        /// </summary>
        private DateTime? _lastFileTimeStamp;
        private bool _downloading;
        /// <summary>
        /// Jobs of the last accepted order file, in file order, compared position by position with
        /// the next file's jobs.
        /// </summary>
        private List<PrintJob> _lastPrintJobs = new List<PrintJob>();
        /// <summary>
        /// Jobs queued for download; entries are added and marked downloaded but never removed, so
        /// a failed download stays unmarked and is retried on later passes.
        /// </summary>
        private List<PrintJob> _printJobs = new List<PrintJob>();

        public EZCardService(IEzAutoDownloadService ezAutoDownloadService, ILoggerFacade logger)
        {
            _ezAutoDownloadService = ezAutoDownloadService;
            _logger = logger;
            LoadSettings();
            _wifi = new Wifi();
            _httpClient = new HttpClient();
            _sessionDir = new DirectoryInfo(Settings.SessionFolder);
            _backgroundWorker = new BackgroundWorker();
            _backgroundWorker.DoWork += _backgroundWorker_DoWork;
            _backgroundWorker.ProgressChanged += _backgroundWorker_ProgressChanged;
            _backgroundWorker.RunWorkerCompleted += _backgroundWorker_RunWorkerCompleted;
            _backgroundWorker.WorkerReportsProgress = true;
            _backgroundWorker.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Waits for each transfer, so the worker completes, and RunWorkerCompleted starts the
        /// next pass, only once this pass has finished.
        /// </summary>
        private void _backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Passes started from RunWorkerCompleted carry ("Wait", PollingInterval) and sleep
                // that many milliseconds first, so PollingInterval 5000 gives a five-second gap;
                // the first pass from StartService has no argument and starts at once.
                if (e.Argument != null && e.Argument is Tuple<string, int> && (e.Argument as Tuple<string, int>).Item1.Equals("Wait"))
                {
                    System.Threading.Thread.Sleep((e.Argument as Tuple<string, int>).Item2);
                }

                var connectStatus = NewConnect(Settings.Ssid, Settings.WifiPassword);

                // Cancellation is checked only here and at the end of the handler, so a pass
                // already past this point runs to completion.
                if (connectStatus && !_backgroundWorker.CancellationPending)
                {
                    _backgroundWorker.ReportProgress(100, _IsConnected);

                    if (Settings.AutoDownload)
                    {
                        // Guards against overlapping passes; the flag is reset even after an
                        // exception because the catch does not rethrow.
                        if (!_downloading)
                        {
                            _downloading = true;
                            try
                            {

                                // The list passes through RemoveImages and then GetDownloadImages,
                                // and DownloadImages runs only when the second call returns any
                                // images; a null first list skips the step.
                                var images = _ezAutoDownloadService.GetImages();
                                if (images != null)
                                {
                                    _ezAutoDownloadService.RemoveImages(images);
                                    images = _ezAutoDownloadService.GetDownloadImages(images);

                                    if (images.Any())
                                    {
                                        _backgroundWorker.ReportProgress(0, _IsDownloading);
                                        _ezAutoDownloadService.DownloadImages(images).GetAwaiter().GetResult();
                                        _backgroundWorker.ReportProgress(100, _IsDownloading);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.Error(ex, "Auto download exception");
                            }

                            _downloading = false;
                        }
                    }
                    else
                    {


                        // Blocks the worker thread on the async fetch; a null or empty result
                        // means no order file or a failed fetch, and nothing more happens this
                        // pass.
                        var printJobFileTaskResult = NewGetPrintJobsFromCardAsync().GetAwaiter().GetResult();

                        if (!string.IsNullOrEmpty(printJobFileTaskResult))
                        {
                            // The order file is copied into the session folder before parsing so
                            // LoadPreviouslyDPOFedImages can read it at the next startup; the temp
                            // copy is deleted after parsing, and only then are queued jobs
                            // downloaded.
                            CopyDPOF(printJobFileTaskResult);
                            ReadPrintJobsFromFile(printJobFileTaskResult).GetAwaiter().GetResult();
                            File.Delete(printJobFileTaskResult);

                            NewDownloadPrintJobsAsync().GetAwaiter().GetResult();
                        }
                    }
                }
                else
                {
                    if (!connectStatus)
                    {
                        _backgroundWorker.ReportProgress(0, _IsConnected);
                    }

                }
            }
            catch (Exception ex)
            {
                // Every exception in the pass is logged and swallowed, so the worker still
                // completes normally and RunWorkerCompleted schedules the next pass.
                _logger.Error(ex, "EzShare BackgroundWorker DoWork");
            }


            if (_backgroundWorker.CancellationPending)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Drives the polling loop: a normal completion starts the next pass with a wait, while a
        /// cancelled one restarts only if StartService set _restartService during the cancellation.
        /// </summary>
        private void _backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                if (_restartService)
                {
                    _restartService = false;
                    _backgroundWorker.RunWorkerAsync(new Tuple<string, int>("Wait", Settings.PollingInterval));
                }
            }
            else
            {
                _backgroundWorker.RunWorkerAsync(new Tuple<string, int>("Wait", Settings.PollingInterval));
            }
        }
        /// <summary>
        /// Maps each tagged report to a Status flag: the UserState string picks the flag and
        /// percent 0 or 100 picks its value, so IsDownloading is true only between a 0 and a 100
        /// report.
        /// </summary>
        private void _backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            if (e.UserState.ToString() == _IsDownloading)
            {
                if (e.ProgressPercentage == 0)
                {
                    Status.IsDownloading = true;
                }
                else if (e.ProgressPercentage == 100)
                {
                    Status.IsDownloading = false;
                }
            }
            else if (e.UserState.ToString() == _IsConnected)
            {
                if (e.ProgressPercentage == 0)
                {
                    Status.IsConnected = false;
                }
                else if (e.ProgressPercentage == 100)
                {
                    Status.IsConnected = true;
                }
            }
        }

        /// <summary>
        /// Copies the order file into the session folder under the same name, overwriting an
        /// earlier copy; a missing file is skipped.
        /// </summary>
        private void CopyDPOF(string filepath)
        {
            var file = new FileInfo(filepath);
            if (file.Exists)
            {
                var filename = Path.Combine(_sessionDir.FullName, file.Name);
                File.Copy(file.FullName, filename, true);
            }
        }

        /// <summary>
        /// Returns true when the strongest access point whose name exactly matches ssid is already
        /// connected or is connected after a blocking attempt; false when none matches or the
        /// attempt fails.
        /// </summary>
        private bool NewConnect(string ssid, string wifiPassword)
        {
            //SimpleWifi APIs
            var ap = _wifi.GetAccessPoints().OrderByDescending(x => x.SignalStrength)
                    .FirstOrDefault(x => x.Name.Equals(ssid));

            if (ap != null)
            {
                if (ap.IsConnected)
                {
                    return true;
                }

                var authReq = new AuthRequest(ap) { Password = wifiPassword };
                ap.Connect(authReq, true);
                if (ap.IsConnected)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                _logger.Info("ezShare Access Point could not be found::SSID="+ssid);
                return false;
            }
        }

        /// <summary>
        /// Saves the card's order file to the temp folder as autprint.mrk, overwriting an earlier
        /// copy, and returns its full path; a 404 and any exception both return null, which DoWork
        /// treats as no order file.
        /// </summary>
        private async Task<string> NewGetPrintJobsFromCardAsync()
        {
            try
            {
                FileInfo downloadpath = new FileInfo(Path.Combine(Path.GetTempPath(), "autprint.mrk"));

                //http://192.168.4.1/download?file=MISC\AUTPRINT.MRK
                var requestUri = new Uri(Settings.Url + "/download?file=MISC%5CAUTPRINT.MRK");

                _logger.Info("DownloadFromCard() " + requestUri?.ToString());

                var response = await _httpClient.GetAsync(requestUri);

                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    return null;
                }

                response.EnsureSuccessStatusCode();
                using (var fs = new FileStream(downloadpath.FullName, FileMode.Create))
                {
                    await response.Content.CopyToAsync(fs);
                    return downloadpath.FullName;
                }

            }
            catch (Exception ex)
            {
                _logger.Error(ex, "NewGetPrintJobsFromCardAsync()");
                return null;
            }
        }
        /// <summary>
        /// Downloads each queued job not yet marked downloaded, one at a time, into the temp folder
        /// and then into the session folder; a failed job stays unmarked for the next pass, and an
        /// exception ends the loop for this pass.
        /// </summary>
        private async Task NewDownloadPrintJobsAsync()
        {
            try
            {
                var downloadFiles = _printJobs.Where(j => j.IsDownloaded == false);

                if (downloadFiles.Any())
                {
                    _backgroundWorker.ReportProgress(0, _IsDownloading);

                    foreach (var printJob in downloadFiles)
                    {
                        FileInfo dpofFile = new FileInfo(Path.Combine(Path.GetTempPath(), printJob.FILENAME));
                        printJob.TempPath = dpofFile.FullName;

                        // Takes the third '/'-separated piece of SRC as the card folder:
                        // "/DCIM/100ABC/IMG_0001.JPG" splits into "", "DCIM", "100ABC",
                        // "IMG_0001.JPG", giving "100ABC".
                        var filedir = printJob.SRC.Split('/')[2];

                        var cmd = new StringBuilder();
                        cmd.Append(Settings.Url + "/download?fname=");
                        cmd.Append(printJob.FILENAME);//fname
                        cmd.Append(@"&fdir=");
                        cmd.Append(filedir);//fdir
                        cmd.Append(@"&folderFlag=0");

                        var url = new Uri(cmd.ToString());

                        if (await NewDownloadFromCardAsync(url, dpofFile.FullName, printJob.Id.ToString()))
                        {
                            printJob.IsDownloaded = true;

                            // Once the image is in the session folder, its name makes later order
                            // files skip this job.
                            var temp = new FileInfo(printJob.TempPath);
                            if (temp.Exists)
                            {
                                var filename = Path.Combine(_sessionDir.FullName, temp.Name);
                                File.Copy(temp.FullName, filename, true);
                                File.Delete(temp.FullName);
                            }
                        }
                    }

                    // Complete the operation.
                    _backgroundWorker.ReportProgress(100, _IsDownloading);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "NewDownloadPrintJobsAsync()");
            }
        }

        /// <summary>
        /// Writes the response body to filename and returns true; returns false on 404, on any
        /// other non-success status (EnsureSuccessStatusCode throws and is caught) and on any other
        /// exception, logging all but the 404.
        /// </summary>
        private async Task<bool> NewDownloadFromCardAsync(Uri requestUri, string filename, string printJobId)
        {
            try
            {
                _logger.Info("NewDownloadFromCardAsync() " + requestUri?.ToString());

                var response = await _httpClient.GetAsync(requestUri);

                if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                {
                    return false;
                }

                response.EnsureSuccessStatusCode();

                using (var fs = new FileStream(filename, FileMode.Create))
                {
                    await response.Content.CopyToAsync(fs);
                    return true;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, string.Format("ERROR : EzShareService::NewDownloadFromCardAsync({0}, {1}", requestUri, filename));
                return false;
            }
        }

        /// <summary>
        /// Set when StartService runs while a cancellation is still pending, so RunWorkerCompleted
        /// starts a new pass instead of stopping.
        /// </summary>
        private bool _restartService;

        private BackgroundWorker _backgroundWorker;
        private const string _IsConnected = "IsConnected";
        private const string _IsDownloading = "IsDownloading";
        public IWifiCardSettings Settings { get; private set; }
        public IWifiCardStatus Status { get; private set; }

        /// <summary>
        /// On the first call in the process it first awaits loading the saved order file, so jobs
        /// already handled seed the print job state. While a stop is still in progress the restart
        /// is deferred to RunWorkerCompleted, and if the worker is running normally the call does
        /// nothing.
        /// </summary>
        public async void StartService()
        {
            if (_startup)
            {
                _startup = false;
                await LoadPreviouslyDPOFedImages();
            }

            if (_backgroundWorker.CancellationPending)
            {
                _restartService = true;
            }
            else if (!_backgroundWorker.IsBusy)
            {
                _backgroundWorker.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Only requests cancellation; the current pass finishes, and RunWorkerCompleted then stops
        /// rescheduling.
        /// </summary>
        public void StopService()
        {
            _backgroundWorker.CancelAsync();
        }

        /// <summary>
        /// Prefers ./Res/EZShareSettings.json and falls back to EZShareSettings.json, writing a
        /// fallback file to the Res path so later loads and SaveSettings use that copy. Status is
        /// created here with both flags false, and neither property is set when no file exists.
        /// </summary>
        private void LoadSettings()
        {
            var loadDefault = false;
            var resFile = ResourceFileExt.GetResourceFilePath("./Res/EZShareSettings.json");
            if (!File.Exists(resFile))
            {
                resFile = ResourceFileExt.GetResourceFilePath("EZShareSettings.json");
                loadDefault = true;
            }

            if (File.Exists(resFile))
            {
                Settings = JsonConvert.DeserializeObject<EZShareSettings>(File.ReadAllText(resFile));
                Status = new EZShareStatus();
                Status.IsConnected = false;
                Status.IsDownloading = false;
                if (loadDefault)
                {
                    resFile = ResourceFileExt.GetResourceFilePath("./Res/EZShareSettings.json");
                    File.WriteAllText(resFile, JsonConvert.SerializeObject(Settings, Formatting.Indented));
                }
            }
        }

        /// <summary>
        /// Overwrites the Res settings file with ./EZShareSettings.json, then copies only Ssid,
        /// WifiPassword and AutoDownload into the live Settings object; other in-memory values keep
        /// their current values.
        /// </summary>
        public void LoadDefaultSettings()
        {
            var file = ResourceFileExt.GetResourceFilePath("./EZShareSettings.json");

            if (File.Exists(file))
            {
                File.Copy(file, ResourceFileExt.GetResourceFilePath("./Res/EZShareSettings.json"), true);
            }

            var settings = JsonConvert.DeserializeObject<EZShareSettings>(File.ReadAllText(file));
            Settings.Ssid = settings.Ssid;
            Settings.WifiPassword = settings.WifiPassword;
            Settings.AutoDownload = settings.AutoDownload;

        }

        /// <summary>
        /// Parses a DPOF order file and queues download jobs into _printJobs. The file is acted on
        /// only when its [HDR] timestamp is newer than any seen before. It then queues jobs whose
        /// image is not in the session folder and which are new relative to the previous file.
        /// isDownloadedFlag marks queued jobs as already downloaded, recording state without
        /// fetching. Errors are logged by message only.
        /// </summary>
        private async Task ReadPrintJobsFromFile(string filePath, bool isDownloadedFlag = false)
        {
            try
            {
                _logger.Info("Reading DPOF file.");

                bool isNewFile = false;

                //read text file. 
                var text = await ReadTextAsync(filePath);
                var printJobs = new List<PrintJob>();
                List<PrintJob> currentPrintJobs = new List<PrintJob>();

                // Splitting on both CR and LF and dropping empty entries removes blank lines, so
                // the fixed offsets below count non-empty lines only.
                var arr = text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                int x = 0;
                foreach (var line in arr)
                {
                    if (line.Equals("[HDR]"))
                    {
                        // The timestamp comes from the third line after [HDR]: the text after its
                        // last '=' split on ':' into year, month, day, hour, minute and second.
                        var tdArr = arr[x + 3].Split('=').Last().Split(':');
                        var year = Convert.ToInt32(tdArr[0]);
                        var month = Convert.ToInt32(tdArr[1]);
                        var day = Convert.ToInt32(tdArr[2]);
                        var hour = Convert.ToInt32(tdArr[3]);
                        var minute = Convert.ToInt32(tdArr[4]);
                        var second = Convert.ToInt32(tdArr[5]);
                        var fileTimeStamp = new DateTime(year, month, day, hour, minute, second);
                        if (!_lastFileTimeStamp.HasValue)
                        {
                            _lastFileTimeStamp = fileTimeStamp;
                            isNewFile = true;
                        }
                        else
                        {
                            if (_lastFileTimeStamp < fileTimeStamp)
                            {
                                _lastFileTimeStamp = fileTimeStamp;
                                isNewFile = true;
                            }
                        }
                    }

                    if (line.Equals("[JOB]"))
                    {
                        PrintJob job = new PrintJob();
                        job.Id = Guid.NewGuid();
                        job.QTY = "1";
                        job.PID = arr[x + 1].Split('=').Last();

                        // Takes the first '"'-separated piece containing "JPG" (case-sensitive);
                        // with none, the job is left out. Example: ../DCIM/100ABC/IMG_0001.JPG
                        // becomes SRC /DCIM/100ABC/IMG_0001.JPG and FILENAME IMG_0001.JPG.
                        var src = arr[x + 5].Split('"').Where(p => p.Contains("JPG")).FirstOrDefault();
                        if (src != null)
                        {
                            var filename = src.Replace("..", "");
                            job.SRC = filename;
                            var segments = filename.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                            job.FILENAME = segments.Where(p => p.Contains("JPG")).FirstOrDefault();

                            // FILENAME must be a bare file name, because it is later combined with
                            // the temp and session folder paths.
                            if (string.IsNullOrEmpty(job.FILENAME) || !job.FILENAME.Equals(Path.GetFileName(job.FILENAME)))
                            {
                                _logger.Info("Skipping DPOF entry with invalid file name::SRC=" + filename);
                            }
                            else
                            {
                                // The name match is exact; a job already stored locally is not
                                // queued but still counts in currentPrintJobs for the comparison
                                // with the next file.
                                var localFile = _sessionDir.GetFiles().Where(f=>f.Name.Equals(job.FILENAME)).FirstOrDefault();
                                if (localFile == null)
                                    printJobs.Add(job);

                                currentPrintJobs.Add(job);
                            }

                        }
                    }
                    x++;
                }

                if (isNewFile)
                {

                    if (currentPrintJobs.Count==1)
                    {
                        for (int i = 0; i < currentPrintJobs.Count; i++)
                        {
                            var pj= printJobs.Where(p => p.SRC.Equals(currentPrintJobs[i].SRC)).FirstOrDefault();
                            if (pj!=null)
                            {
                                pj.IsDownloaded = isDownloadedFlag;
                                _printJobs.Add(pj);
                            }
                        }
                    }
                    else
                    {
                        // With more than one job, jobs are compared by position with
                        // _lastPrintJobs and queued when the SRC at that index differs or the
                        // index is past the previous file's end. Example: previous [A, B] and
                        // current [A, B, C] queues only C, if C is not local.
                        for (int i = 0; i < currentPrintJobs.Count; i++)
                        {
                            if (_lastPrintJobs.Count > i)
                            {
                                if (!_lastPrintJobs[i].SRC.Equals(currentPrintJobs[i].SRC))
                                {
                                    var pj = printJobs.Where(p => p.SRC.Equals(currentPrintJobs[i].SRC)).FirstOrDefault();
                                    if (pj != null)
                                    {
                                        pj.IsDownloaded = isDownloadedFlag;
                                        _printJobs.Add(pj);
                                    }
                                }
                            }
                            else
                            {
                                var pj = printJobs.Where(p => p.SRC.Equals(currentPrintJobs[i].SRC)).FirstOrDefault();
                                if (pj != null)
                                {
                                    pj.IsDownloaded = isDownloadedFlag;
                                    _printJobs.Add(pj);
                                }
                            }

                        }
                    }


                    _lastPrintJobs.Clear();
                    _lastPrintJobs.AddRange(currentPrintJobs);
                }



            }
            catch (Exception ex)
            {
                _logger.Error(ex.Message);
            }
        }








        /// <summary>
        /// Reads the specified file.
        /// </summary>
        private async Task<string> ReadTextAsync(string filePath)
        {
            using (FileStream sourceStream = new FileStream(filePath,
                FileMode.Open, FileAccess.Read, FileShare.Read,
                4096, useAsync: true))
            {
                StringBuilder sb = new StringBuilder();

                byte[] buffer = new byte[0x1000];
                int numRead;
                while ((numRead = await sourceStream.ReadAsync(buffer, 0, buffer.Length)) != 0)
                {
                    string text = Encoding.UTF8.GetString(buffer, 0, numRead);
                    sb.Append(text);
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Static, so it is shared by every instance: only the first StartService in the process
        /// loads the saved order file.
        /// </summary>
        private static bool _startup = true;
        ///<Summary>
        ///Load DPOF from dowload directory
        ///</Summary>
        public async Task LoadPreviouslyDPOFedImages()
        {
            // Reads the copy CopyDPOF leaves in the session folder, marking its jobs as downloaded
            // so they seed the timestamp and last-job list without being fetched.
            var filename = _sessionDir.FullName + "//autprint.mrk";
            if (File.Exists(filename))
            {
                await ReadPrintJobsFromFile(filename, true);
            }
        }



        private Action<WiFiTestStatus> wifiTestCallback;
        /// <summary>
        /// Reports through callback: NoAccessPoint when no access point name matches, Default when
        /// an exception occurs before the connect starts, otherwise the asynchronous result mapped
        /// by OnConnectComplete.
        /// </summary>
        public void TestWifiConnectionSettings(string ssid, string password, Action<WiFiTestStatus> callback)
        {
            try
            {
                wifiTestCallback = callback;
                //Get access point
                var ap = _wifi.GetAccessPoints().OrderByDescending(x => x.SignalStrength)
                        .FirstOrDefault(x => x.Name.Equals(ssid));

                if (ap == null)
                {
                    callback(WiFiTestStatus.NoAccessPoint);
                }
                else
                {
                    var authRequest = new AuthRequest(ap) { Password = password };
                    ap.ConnectAsync(authRequest, true, OnConnectComplete);
                }
            }
            catch (Exception ex)
            {
                callback(WiFiTestStatus.Default);
                _logger.Error(ex, nameof(TestWifiConnectionSettings));
            }
        }

        /// <summary>
        /// Any failed connection is reported as InvalidPassword, since the boolean result carries
        /// no reason.
        /// </summary>
        private void OnConnectComplete(bool value)
        {
            if (value)
            {
                wifiTestCallback.Invoke(WiFiTestStatus.Connected);
            }
            else
            {
                wifiTestCallback.Invoke(WiFiTestStatus.InvalidPassword);
            }
        }

        /// <summary>
        /// Writes to the Res path that LoadSettings reads first, so saved values take effect on the
        /// next load.
        /// </summary>
        public void SaveSettings()
        {
            var file = ResourceFileExt.GetResourceFilePath("./Res/EZShareSettings.json");
            File.WriteAllText(file, JsonConvert.SerializeObject(Settings, Formatting.Indented));
        }
    }
}
