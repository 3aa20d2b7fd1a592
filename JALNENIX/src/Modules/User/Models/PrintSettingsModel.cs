using System.Collections.Generic;
using JALNENIX.Interfaces;

namespace JALNENIX.Modules.User.Models
{
	/// <summary>
	/// Per-print details with no validation or defaults.
	/// </summary>
	public class PrintSettingsModel : IPrintSettings
	{
        public bool PrintFilename { get; set; }

		/// <summary>
		/// Indicates whether crop marks should be printed or not.
		/// </summary>
		public bool CropMarks { get; set; }

		/// <summary>
		/// Barcode type to print.
		/// </summary>
		public string BarcodeType { get; set; }

		public string Barcode { get; set; }

		/// <summary>
		/// Product Id for printing.
		/// </summary>
		public string ProductId { get; set; }

        /// <summary>
        /// Product Name for printing.
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Held as text, so whoever sets it decides the date format.
        /// </summary>
        public string DateTimeValue { get; set; }

		public string PrintSize { get; set; }

		public string CertificationTitle { get; set; }
		public string CertificationText { get; set; }

		public string Order { get; set; }

        /// <summary>
        /// Not initialised: stays null until assigned.
        /// </summary>
        public Dictionary<string, List<string>> BiometricResults { get; set; }
    }
}
