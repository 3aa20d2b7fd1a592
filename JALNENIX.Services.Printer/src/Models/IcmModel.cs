/*
 * Pairs an ICM file name with a printer type and media type.
 */
namespace JALNENIX.Services.Printer.Models
{
    public class IcmModel
    {
        public int PrinterTypes { get; set; }

        public string IcmFile { get; set; }

        public string MediaType { get; set; }
    }
}
