/*
 * Declares the printer operations the application uses: status checks, printing a bitmap with
 * quantity, cutter mode and bleed, device info, ICC profile and media type.
 */
using JALNENIX.Services.Printer.Models;
using System.Drawing;

namespace JALNENIX.Services.Printer
{
    public interface IPrinterService
    {
        PrinterModel GetPrinterStatus(int lowMedia);

        bool IsPrinterReady();

        Printer.PrinterStatus GetStatus();

        void Print(Bitmap bitmap, int qty, uint cutterMode, bool includeBleed);

        PrinterInfoModel GetPrinterInfo();

        string GetIccProfile();

        int GetMediaType();
    }
}
