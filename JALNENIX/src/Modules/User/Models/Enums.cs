/*
 * Sets the option values that user settings, barcodes, printing and SD cards use. Most members are
 * numbered explicitly, so their integer values stay fixed if members are reordered or new ones are
 * added.
 */
using Newtonsoft.Json;

namespace JALNENIX.Modules.User.Models
{
    /// <summary>
    /// None is 0, so a BarcodeType that was never assigned reads as None.
    /// </summary>
    public enum BarcodeType
    {
        None = 0,
        Upc11 = 1,
        Ean13 = 2,
        Code39 = 3,
        Code128 = 4
    }

    public enum Biometrics
    {
        Low = 0,
        Medium = 1,
        High = 2
    }

    public enum MeasurementType
    {
        Inch = 0,
        Millimeter = 1
    }

    public enum AutoPrint
    {
        GreenOnly = 0,
        GreenAndYellow = 1,
        Off = 2
    }

    public enum PrintStatus
    {
        Pending = 0,
        Completed = 1,
        Failed = 2
    }

    public enum SDCardType
    {
        FlashAir = 0,
        EZShare = 1
    }
}
