namespace JALNENIX.Interfaces
{
    /// <summary>
    /// Labels and values drawn on the test print.
    /// </summary>
    public interface ITestPrint
    {
        /// <summary>
        /// Each label is followed by its Value. The test print draws Title centred, then these six
        /// pairs as rows in this order.
        /// </summary>
        string Title { get; set; }
        string Device { get; set; }
        string DeviceValue { get; set; }
        string Version { get; set; }
        string VersionValue { get; set; }
        string Firmware { get; set; }
        string FirmwareValue { get; set; }
        string PrintsRemaining { get; set; }
        string PrintsRemainingValue { get; set; }
        string IccProfile { get; set; }
        string IccProfileValue { get; set; }
        string DateTimeText { get; set; }
        string DateTimeValue { get; set; }
    }
}
