using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using JALNENIX.Services.Extensions;
using JALNENIX.Services.Printer.Models;
using Newtonsoft.Json;

namespace JALNENIX.Services.Printer
{
    /// <summary>
    /// Drives the DNP dye-sublimation printer: state and counters from its status library CspStat,
    /// pages through its Windows print queue. Every library call is guarded, so with no library or
    /// no printer it reports offline and never throws.
    /// </summary>
    public class Printer
    {
        /// <summary>
        /// Device states; each name is a key of the [DeviceStatus] section of the I18N files.
        /// </summary>
        public enum PrinterStatus
        {
            STATUS_OK,
            STATUS_PRINTING,
            STATUS_STANDSTILL,
            STATUS_PAPEROUT,
            STATUS_RIBBONOUT,
            STATUS_COVEROPEN,
            STATUS_PAPERJAM,
            STATUS_RIBBONERROR,
            STATUS_PAPERERROR,
            STATUS_DATAERROR,
            STATUS_SCRAPBOXERROR,
            STATUS_HARDWAREERROR,
            STATUS_SYSTEMERROR,
            STATUS_ERROR,
            STATUS_OFFLINE
        }

        /// <summary>
        /// Values are the printer type IDs the status library reports.
        /// </summary>
        public enum PrinterTypes
        {
            RX1HS = 5,
            DS620 = 20,
            QW410 = 35
        }

        #region DLLImport
        private const string CspStat = "CspStat";

        [StructLayout(LayoutKind.Sequential)]
        private struct PortInfo
        {
            public int PortNum;
            public int PrinterType;
        }

        private delegate int TextCall(int port, StringBuilder buffer, ref int length);

        /// <summary>
        /// Fills ports with the printers found and returns how many there are.
        /// </summary>
        [DllImport(CspStat, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetPrinterPortNum([In, Out] PortInfo[] ports);

        [DllImport(CspStat, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetStatus(int port);

        [DllImport(CspStat, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetMediaCounter(int port);

        [DllImport(CspStat, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetCounterL(int port);

        [DllImport(CspStat, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern int GetMedia(int port, StringBuilder buffer, ref int length);

        [DllImport(CspStat, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern int GetFirmwVersion(int port, StringBuilder buffer, ref int length);

        [DllImport(CspStat, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern int GetSerialNo(int port, StringBuilder buffer, ref int length);

        [DllImport(CspStat, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        private static extern int GetColorDataVersion(int port, StringBuilder buffer, ref int length);

        /// <summary>
        /// Mode 0 cuts as standard, 1 leaves no scrap.
        /// </summary>
        [DllImport(CspStat, CallingConvention = CallingConvention.StdCall)]
        private static extern int SetCutterMode(int port, int mode);

        [DllImport(CspStat, CallingConvention = CallingConvention.StdCall)]
        private static extern int SetPQTY(int port, int qty);
        #endregion

        /// <summary>
        /// Print and bleed areas by PaperTypes code, in hundredths of an inch; only this media is
        /// printed on.
        /// </summary>
        private readonly Dictionary<int, PrintSizeModel> _printSizes;
        private readonly List<IcmModel> _icmModels;

        public PrinterModel PrinterModelValue { get; } = new PrinterModel();

        public Printer()
        {
            _printSizes = ReadResource<Dictionary<int, PrintSizeModel>>("./Res/PrintSizes.json") ?? new Dictionary<int, PrintSizeModel>();
            _icmModels = ReadResource<List<IcmModel>>("./Res/ICM/IcmProfiles.json") ?? new List<IcmModel>();
        }

        /// <summary>
        /// False with no printer, and with media the program does not print on, which sets Status
        /// 99; 99 gives way again when the printer is gone.
        /// </summary>
        public bool IsPrinterConnected()
        {
            int port = FindPort();
            if (port < 0)
            {
                if (PrinterModelValue.Status == 99)
                {
                    PrinterModelValue.Status = 2;
                }
                return false;
            }
            if (!_printSizes.ContainsKey(ToPaperType(ReadText(GetMedia, port))))
            {
                PrinterModelValue.Status = 99;
                return false;
            }
            return true;
        }

        public PrinterStatus GetPrinterStatus()
        {
            int port = FindPort();
            if (port < 0)
            {
                return PrinterStatus.STATUS_OFFLINE;
            }
            // Media with no print size is not printed on.
            if (!_printSizes.ContainsKey(ToPaperType(ReadText(GetMedia, port))))
            {
                return PrinterStatus.STATUS_PAPERERROR;
            }

            // The top bit only flags an error; the group and state bits below it tell which.
            int code = Call(() => GetStatus(port), 0) & 0x7FFFFFFF;
            switch (code)
            {
                case 0x10001:
                    return PrinterStatus.STATUS_OK;
                // Cooling holds up a job that is still going, so it counts as printing.
                case 0x10002:
                case 0x10020:
                case 0x10040:
                    return PrinterStatus.STATUS_PRINTING;
                case 0x10004:
                    return PrinterStatus.STATUS_STANDSTILL;
                case 0x10008:
                    return PrinterStatus.STATUS_PAPEROUT;
                case 0x10010:
                    return PrinterStatus.STATUS_RIBBONOUT;
                case 0x20001:
                    return PrinterStatus.STATUS_COVEROPEN;
                case 0x20002:
                    return PrinterStatus.STATUS_PAPERJAM;
                case 0x20004:
                    return PrinterStatus.STATUS_RIBBONERROR;
                case 0x20008:
                    return PrinterStatus.STATUS_PAPERERROR;
                case 0x20010:
                    return PrinterStatus.STATUS_DATAERROR;
                case 0x20020:
                    return PrinterStatus.STATUS_SCRAPBOXERROR;
            }
            if ((code & 0x40000) != 0)
            {
                return PrinterStatus.STATUS_HARDWAREERROR;
            }
            if ((code & 0x80000) != 0)
            {
                return PrinterStatus.STATUS_SYSTEMERROR;
            }
            return PrinterStatus.STATUS_ERROR;
        }

        /// <summary>
        /// Prints remaining, 0 with no printer.
        /// </summary>
        public int GetMediaCount()
        {
            int port = FindPort();
            return port < 0 ? 0 : Call(() => GetMediaCounter(port), 0);
        }

        /// <summary>
        /// The loaded media as a PaperTypes code, 0 when unknown or with no printer.
        /// </summary>
        public int GetMediaType()
        {
            return ToPaperType(ReadText(GetMedia, FindPort()));
        }

        public PrinterInfoModel GetPrinterInfo()
        {
            int port = FindPort();
            string media = ReadText(GetMedia, port);
            return new PrinterInfoModel
            {
                Name = PrinterModelValue.PrinterType,
                MediaType = media,
                PaperType = ToPaperType(media).ToString(),
                LifeCount = port < 0 ? 0 : Call(() => GetCounterL(port), 0),
                FirmwareVersion = ReadText(GetFirmwVersion, port),
                SerialNumber = ReadText(GetSerialNo, port),
                ColorDataVersion = ReadText(GetColorDataVersion, port)
            };
        }

        /// <summary>
        /// Full path of the profile listed for this printer type and media, or empty; the file
        /// itself may be absent, which ICMHelper allows for.
        /// </summary>
        public string GetIcmFile()
        {
            int port = FindPort();
            string media = ReadText(GetMedia, port);
            IcmModel icmModel = _icmModels.FirstOrDefault(x => ((PrinterTypes)x.PrinterTypes).ToString() == PrinterModelValue.PrinterType && x.MediaType == media);
            return icmModel == null ? string.Empty : ("./Res/ICM/" + icmModel.IcmFile).GetResourceFilePath();
        }

        /// <summary>
        /// Prints the bitmap qty times on the printer's Windows queue, drawn into the bleed or print
        /// area of the loaded media, and returns once the job is spooled. A null bitmap, no printer
        /// or media with no print size prints nothing.
        /// </summary>
        public void SendToPrinter(Bitmap bitmap, int qty, uint cutterMode, bool includeBleed)
        {
            if (bitmap == null)
            {
                return;
            }
            int port = FindPort();
            PrintSizeModel printSize;
            if (port < 0 || !_printSizes.TryGetValue(ToPaperType(ReadText(GetMedia, port)), out printSize))
            {
                return;
            }
            // The RX1HS's queue is named after the RX1.
            string model = PrinterModelValue.PrinterType.Replace("HS", string.Empty);
            string printerName = PrinterSettings.InstalledPrinters.Cast<string>().FirstOrDefault(x => x.Contains(model));
            if (printerName == null)
            {
                return;
            }

            // ICMHelper is handed 24-bit pixels, which it reads as 3-byte triplets, so other formats
            // are converted first.
            Bitmap page = bitmap.PixelFormat == PixelFormat.Format24bppRgb ? bitmap : bitmap.Clone(new Rectangle(0, 0, bitmap.Width, bitmap.Height), PixelFormat.Format24bppRgb);
            new ICMHelper().ApplyIcm(ref page, GetIcmFile());

            Call(() => SetCutterMode(port, (int)cutterMode), 0);
            Call(() => SetPQTY(port, qty), 0);

            SizeModel area = includeBleed ? printSize.BleedSize : printSize.PrintSize;
            using (PrintDocument printDocument = new PrintDocument())
            {
                printDocument.PrinterSettings.PrinterName = printerName;
                printDocument.PrintController = new StandardPrintController();
                printDocument.PrintPage += (sender, e) =>
                {
                    e.Graphics.DrawImage(page, (float)area.X, (float)area.Y, (float)area.Width, (float)area.Height);
                    e.HasMorePages = false;
                };
                printDocument.Print();
            }
            if (page != bitmap)
            {
                page.Dispose();
            }
        }

        /// <summary>
        /// Port of the first printer found, or -1; sets PrinterType to its PrinterTypes name, or
        /// empty when there is none.
        /// </summary>
        private int FindPort()
        {
            // Room for more printers than a kiosk has; the first one is used.
            PortInfo[] ports = new PortInfo[8];
            if (Call(() => GetPrinterPortNum(ports), 0) <= 0)
            {
                PrinterModelValue.PrinterType = string.Empty;
                return -1;
            }
            PrinterModelValue.PrinterType = ((PrinterTypes)ports[0].PrinterType).ToString();
            return ports[0].PortNum;
        }

        /// <summary>
        /// The PaperTypes code named "CSP_" and the media name the printer reports, e.g. "4P5x6"
        /// gives 58; 0 for any other name.
        /// </summary>
        private static int ToPaperType(string media)
        {
            return typeof(PaperTypes).GetField("CSP_" + media)?.GetRawConstantValue() as int? ?? 0;
        }

        /// <summary>
        /// Text the library writes into a buffer; empty with no printer or when the call fails.
        /// </summary>
        private static string ReadText(TextCall call, int port)
        {
            if (port < 0)
            {
                return string.Empty;
            }
            StringBuilder buffer = new StringBuilder(256);
            int length = buffer.Capacity;
            return Call(() => call(port, buffer, ref length), 0) != 0 ? buffer.ToString() : string.Empty;
        }

        /// <summary>
        /// Runs a library call; a missing library or entry point, or any other failure, gives the
        /// fallback.
        /// </summary>
        private static T Call<T>(Func<T> call, T fallback)
        {
            try
            {
                return call();
            }
            catch (Exception)
            {
                return fallback;
            }
        }

        private static T ReadResource<T>(string path) where T : class
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(File.ReadAllText(path.GetResourceFilePath()));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
