/*
 * Wraps one Printer instance behind a single lock, so that within this service, status queries,
 * printing and info lookups run one at a time on the device. GetPrinterStatus turns the raw device
 * status and media count into the printer's shared PrinterModelValue object, with localized text
 * from the language service. It returns that same object on every call. GetPrinterInfo reuses
 * GetPrinterStatus to fill in status and remaining media. The other methods pass straight through
 * to the Printer while holding the lock.
 */
using JALNENIX.Services.AppLanguages;
using JALNENIX.Services.Printer.Models;
using System.Drawing;
using System.IO;

namespace JALNENIX.Services.Printer
{
    public class PrinterService : IPrinterService
    {
        private readonly IAppLanguagesService _appLanguagesService;
        private readonly Printer _printer;
        /// <summary>
        /// Every public method locks on this object. GetPrinterInfo re-enters it through
        /// GetPrinterStatus, which a C# lock allows on the same thread.
        /// </summary>
        private readonly object _lockObject = new object();

        public PrinterService(IAppLanguagesService appLanguagesService)
        {
            _appLanguagesService = appLanguagesService;
            _printer = new Printer();
        }

        /// <summary>
        /// lowMedia is the warning threshold: with 5 prints left and lowMedia 5, Status becomes 1.
        /// Callers get the same mutated instance each time, so an earlier result changes on later
        /// calls.
        /// </summary>
        public PrinterModel GetPrinterStatus(int lowMedia)
        {
            lock (_lockObject)
            {
                if (_printer.IsPrinterConnected())
                {
                    var printerStatus = _printer.GetPrinterStatus();
                    // The enum name, such as STATUS_OK, is the text key under the DeviceStatus
                    // group.
                    _printer.PrinterModelValue.StatusText = _appLanguagesService.ViewTextConverter.GetString("DeviceStatus", printerStatus.ToString(), _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
                    _printer.PrinterModelValue.IsPrinting = printerStatus == Printer.PrinterStatus.STATUS_PRINTING;
                    switch (printerStatus)
                    {
                        case Printer.PrinterStatus.STATUS_PAPEROUT:
                            _printer.PrinterModelValue.Status = 2;
                            _printer.PrinterModelValue.PrintsRemaining = 0;
                            break;

                        case Printer.PrinterStatus.STATUS_OK:
                        case Printer.PrinterStatus.STATUS_PRINTING:
                            _printer.PrinterModelValue.Status = 0;
                            _printer.PrinterModelValue.PrintsRemaining = _printer.GetMediaCount();
                            // Zero media while OK or printing is treated like paper out and skips
                            // the low-media check.
                            if (_printer.PrinterModelValue.PrintsRemaining == 0)
                            {
                                _printer.PrinterModelValue.Status = 2;
                                break;
                            }
                            if (_printer.PrinterModelValue.PrintsRemaining <= lowMedia)
                            {
                                _printer.PrinterModelValue.Status = 1;
                            }
                            break;

                        // Any other device status counts as unable to print, but the media count
                        // is still reported.
                        default:
                            _printer.PrinterModelValue.Status = 2;
                            _printer.PrinterModelValue.PrintsRemaining = _printer.GetMediaCount();
                            break;
                    }
                }
                else if (_printer.PrinterModelValue.Status == 99)
                {
                    _printer.PrinterModelValue.StatusText = _appLanguagesService.ViewTextConverter.GetString("DeviceStatus", "InvalidMedia", _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
                    _printer.PrinterModelValue.PrintsRemaining = _printer.GetMediaCount();
                }
                else
                {
                    // Disconnected for any other reason is reported as offline with no prints
                    // left.
                    _printer.PrinterModelValue.Status = 2;
                    _printer.PrinterModelValue.StatusText = _appLanguagesService.ViewTextConverter.GetString("DeviceStatus", Printer.PrinterStatus.STATUS_OFFLINE.ToString(), _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
                    _printer.PrinterModelValue.PrintsRemaining = 0;
                }

                return _printer.PrinterModelValue;
            }
        }

        /// <summary>
        /// Only STATUS_OK counts as ready. STATUS_PRINTING returns false here, although
        /// GetPrinterStatus gives Status 0 for both.
        /// </summary>
        public bool IsPrinterReady()
        {
            lock (_lockObject)
            {
                return _printer.GetPrinterStatus() == Printer.PrinterStatus.STATUS_OK;
            }
        }

        public Printer.PrinterStatus GetStatus()
        {
            lock (_lockObject)
            {
                return _printer.GetPrinterStatus();
            }
        }

        public void Print(Bitmap bitmap, int qty, uint cutterMode, bool includeBleed)
        {
            lock (_lockObject)
            {
                // Holding the lock for the whole send makes status polls wait until this call
                // returns.
                _printer.SendToPrinter(bitmap, qty, cutterMode, includeBleed);
            }
        }

        public PrinterInfoModel GetPrinterInfo()
        {
            lock (_lockObject)
            {
                var printerInfo = _printer.GetPrinterInfo();
                // With lowMedia 0 the low-media state never appears, and only StatusText and
                // PrintsRemaining are copied from the result.
                var printerStatus = GetPrinterStatus(0);
                printerInfo.Status = printerStatus.StatusText;
                printerInfo.MediaRemaining = printerStatus.PrintsRemaining;
                return printerInfo;
            }
        }

        public string GetIccProfile()
        {
            lock (_lockObject)
            {
                string fileName = _printer.GetIcmFile();
                // Strips any directory, so a path like profiles/a.icm yields a.icm. A null or
                // empty name gives an empty string.
                return !string.IsNullOrEmpty(fileName) ? Path.GetFileName(fileName) : string.Empty;
            }
        }

        public int GetMediaType()
        {
            lock (_lockObject)
            {
                return _printer.GetMediaType();
            }
        }
    }
}
