/*
 * Status codes set by PrinterService: 0 normal, 1 low media, 2 unable to print; 99 is also
 * checked.
 */
namespace JALNENIX.Services.Printer.Models
{
    public class PrinterModel
    {
        public int Status { get; set; }

        public string StatusText { get; set; }

        public int PrintsRemaining { get; set; }

        public bool IsPrinting { get; set; }

        public string PrinterType { get; set; }
    }
}
