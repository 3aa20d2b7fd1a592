using System.Collections.Generic;

namespace JALNENIX.Interfaces
{
    /// <summary>
    /// What is printed beside the photos on a sheet or receipt.
    /// </summary>
    public interface IPrintSettings
    {
        bool PrintFilename { get; set; }
        bool CropMarks { get; set; }
        string BarcodeType { get; set; }
        string Barcode { get; set; }
        string ProductId { get; set; }
        string ProductName { get; set; }
        string DateTimeValue { get; set; }
        string PrintSize { get; set; }
        string CertificationTitle { get; set; }
        string CertificationText { get; set; }
        string Order { get; set; }
        Dictionary<string, List<string>> BiometricResults { get; set; }
    }
}
