/*
 * Checks PrinterService against the CspStat library, which reads the printer's state from the file
 * named in the CSPSTAT_STATE variable. Each test writes that file, then asks the service for
 * status, media type, ICC profile or info. It compares the answers with texts from the
 * DeviceStatus section of the English language files, so the expected strings follow whatever
 * those files hold.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using JALNENIX.Services.AppLanguages;
using JALNENIX.Services.Printer;
using JALNENIX.Services.Printer.Models;
using Xunit;

namespace JALNENIX.Tests.Printer
{
    /// <summary>
    /// PrinterService over the CspStat stand-in, whose state file each test writes. The variable
    /// naming that file is process-wide, so these tests share one collection and never overlap.
    /// </summary>
    [CollectionDefinition("CspStat", DisableParallelization = true)]
    public class CspStatCollection
    {
    }

    [Collection("CspStat")]
    public class PrinterServiceTests : IDisposable
    {
        // .NET keeps its own copy of the environment on Linux; the stand-in reads the C library's.
        [DllImport("libc", EntryPoint = "setenv")]
        private static extern int SetEnv(string name, string value, int overwrite);

        [DllImport("libc", EntryPoint = "unsetenv")]
        private static extern int UnsetEnv(string name);

        /// <summary>
        /// A new GUID folder for each test instance, so the state files of different tests never
        /// share a path.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        private readonly string _stateFile;
        private readonly AppLanguagesService _appLanguagesService;
        private readonly PrinterService _printerService;

        public PrinterServiceTests()
        {
            Directory.CreateDirectory(_folder);
            _stateFile = Path.Combine(_folder, "state.txt");
            // Points the library at this test's file before the service exists; the file itself is
            // written only inside each test.
            SetEnv("CSPSTAT_STATE", _stateFile, 1);
            _appLanguagesService = new AppLanguagesService(null);
            // English is selected so that the service's status texts and Text() read from the same
            // culture.
            _appLanguagesService.SetCurrentLanguage("en-US");
            _printerService = new PrinterService(_appLanguagesService);
        }

        public void Dispose()
        {
            UnsetEnv("CSPSTAT_STATE");
            // Clears the variable and removes the folder with its state file, so nothing of this
            // test remains for the next one.
            Directory.Delete(_folder, true);
        }

        private void WriteState(int type, uint status, int remaining, string media)
        {
            // Writes one key=value per line; the status goes in hex, for example 0x80020001, and
            // the firmware is always 1.05.
            File.WriteAllLines(_stateFile, new[] { $"type={type}", $"status=0x{status:X}", $"remaining={remaining}", $"media={media}", "firmware=1.05" });
        }

        private string Text(string key)
        {
            // Looks up a key in the DeviceStatus section for the current culture, the same text
            // the service is expected to put in StatusText or Status.
            return _appLanguagesService.ViewTextConverter.GetString("DeviceStatus", key, _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
        }

        [Theory]
        [InlineData(0x10001u, 120, "PC", 0, "STATUS_OK", 120)]
        [InlineData(0x10001u, 50, "PC", 1, "STATUS_OK", 50)]                        // at the low-media count
        [InlineData(0x10002u, 0, "PC", 2, "STATUS_PRINTING", 0)]                    // no prints left
        [InlineData(0x10008u, 30, "PC", 2, "STATUS_PAPEROUT", 0)]
        [InlineData(0x80020001u, 30, "PC", 2, "STATUS_COVEROPEN", 30)]              // error of the setting group
        [InlineData(0x80040002u, 30, "PC", 2, "STATUS_HARDWAREERROR", 30)]          // any hardware error
        [InlineData(0x10001u, 30, "8X10", 99, "InvalidMedia", 30)]                  // media the program does not print on
        public void GetPrinterStatus_FollowsTheDevice(uint status, int remaining, string media, int expectedStatus, string expectedKey, int expectedRemaining)
        {
            WriteState(20, status, remaining, media);

            // 50 is the low-media count: 50 prints left reads 1, 120 reads 0.
            PrinterModel printerModel = _printerService.GetPrinterStatus(50);

            Assert.NotEmpty(printerModel.StatusText);
            // The expected remaining count differs from the file only for paper out, which reads
            // as 0, and type 20 gives the same printer type in every row.
            Assert.Equal((expectedStatus, Text(expectedKey), expectedRemaining, "DS620"),
                (printerModel.Status, printerModel.StatusText, printerModel.PrintsRemaining, printerModel.PrinterType));
        }

        [Fact]
        public void GetPrinterStatus_WithoutPrinter_IsOfflineEvenAfterInvalidMedia()
        {
            WriteState(20, 0x10001u, 30, "8X10");
            // Invalid media first reports 99.
            Assert.Equal(99, _printerService.GetPrinterStatus(50).Status);

            File.Delete(_stateFile);
            // With the state file gone the service must report offline, status 2, no prints and no
            // type, instead of keeping the earlier 99.
            PrinterModel printerModel = _printerService.GetPrinterStatus(50);

            Assert.NotEmpty(printerModel.StatusText);
            Assert.Equal((2, Text("STATUS_OFFLINE"), 0, string.Empty),
                (printerModel.Status, printerModel.StatusText, printerModel.PrintsRemaining, printerModel.PrinterType));
        }

        [Theory]
        [InlineData("PC", true)]
        [InlineData("8X10", false)]                                                   // media the program does not print on
        public void IsPrinterReady_OnlyWithMediaItPrintsOn(string media, bool expected)
        {
            WriteState(20, 0x10001u, 30, media);

            Assert.Equal(expected, _printerService.IsPrinterReady());
        }

        [Fact]
        public void GetPrinterInfo_FillsStatusAndMediaRemaining()
        {
            WriteState(35, 0x10001u, 12, "4x6");

            PrinterInfoModel printerInfo = _printerService.GetPrinterInfo();

            // The name follows type 35; the media and firmware come from the file as written.
            Assert.Equal(("QW410", "4x6", "1.05", Text("STATUS_OK"), 12),
                (printerInfo.Name, printerInfo.MediaType, printerInfo.FirmwareVersion, printerInfo.Status, printerInfo.MediaRemaining));
        }

        [Theory]
        [InlineData(35, "4P5x6", 58)]
        [InlineData(0, "PC", 0)]                                                      // no printer
        public void GetMediaType_GivesThePaperTypesCode(int type, string media, int expected)
        {
            WriteState(type, 0x10001u, 30, media);

            // With type 0 the service answers 0.
            Assert.Equal(expected, _printerService.GetMediaType());
        }

        [Theory]
        [InlineData(35, "4P5x6", "QW410_4P5x6.icm")]
        [InlineData(20, "4P5x6", "")]                                                 // none listed for this printer and media
        [InlineData(0, "PC", "")]                                                     // no printer
        public void GetIccProfile_GivesTheFileNameOrEmpty(int type, string media, string expected)
        {
            WriteState(type, 0x10001u, 30, media);

            // The expected file name joins the printer's name and the media with an underscore; an
            // empty string means no profile.
            Assert.Equal(expected, _printerService.GetIccProfile());
        }

        [Fact]
        public void Print_NullBitmap_DoesNothing()
        {
            WriteState(20, 0x10001u, 30, "PC");

            // Passes if Print returns without throwing for a null bitmap.
            _printerService.Print(null, 1, 1u, true);
        }
    }
}
