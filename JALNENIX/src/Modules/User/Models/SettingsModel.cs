/*
 * Carries application settings as plain auto-properties with no validation, defaults or change
 * notification, so unset flags read false, numbers 0 and strings null.
 */
namespace JALNENIX.Modules.User.Models
{
    public class SettingsModel
    {
		/// <summary>
		/// Three settings are enum-typed (AutoPrintValue, BiometricsValue, BarcodeTypeValue), so an
		/// unset one reads as that enum's value 0.
		/// </summary>
		public AutoPrint AutoPrintValue { get; set; }
		public Biometrics BiometricsValue { get; set; }
		public int AcceptTimeout { get; set; }
		public int PrintCopies { get; set; }
		public bool ImageDeletion { get; set; }
		public bool CropMarks { get; set; }
        public bool FilenameOnPrint { get; set; }
        public bool ReceiptPage { get; set; }
		public bool TestPrint { get; set; }
		public bool IdTypeVisa { get; set; }
		public bool IdTypeResident { get; set; }
		public bool IdTypeCitizenship { get; set; }
		public bool IdTypeState { get; set; }
		public bool IdTypeGeneric { get; set; }
		public bool IdTypeCustom { get; set; }
		public bool Sound { get; set; }
		public BarcodeType BarcodeTypeValue { get; set; }
		public string Barcode { get; set; }
        public string LanguageName { get; set; }
		public string ProductId { get; set; }
		/// <summary>
		/// LowMedia, Scale and the image counts are plain ints with no range checks, so negative or
		/// zero values pass through unchanged.
		/// </summary>
		public int LowMedia { get; set; }
        public bool TonalAdjustment { get; set; }
        public bool BrightnessContrast { get; set; }
        public bool DisplayProcessingResults { get; set; }
        public int ScreenBrightness { get; set; }
        public int Scale { get; set; }
        public int MaxNumberDownloadImages { get; set; }
        public bool AutoProcess { get; set; }
        public bool BlackAndWhite { get; set; }
        public int DisplayNumberImages { get; set; }
    }
}
