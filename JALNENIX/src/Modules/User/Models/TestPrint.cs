/*
 * Carries label and value strings for a test print in pairs such as Device and DeviceValue, plus a
 * Title, with no logic beyond plain auto-properties.
 */
using JALNENIX.Interfaces;

namespace JALNENIX.Modules.User.Models
{
	public class TestPrint : ITestPrint
	{
        public string Title { get; set; }
		public string Device { get; set; }
		public string DeviceValue { get; set; }
		public string Version { get; set; }
		public string VersionValue { get; set; }
		public string Firmware { get; set; }
		public string FirmwareValue { get; set; }
		public string PrintsRemaining { get; set; }
		public string PrintsRemainingValue { get; set; }
		public string IccProfile { get; set; }
		public string IccProfileValue { get; set; }
		public string DateTimeText { get; set; }
		public string DateTimeValue { get; set; }
    }
}
