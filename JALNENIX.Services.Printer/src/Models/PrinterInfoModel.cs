/*
 * Carries device details for JSON through Newtonsoft, with lower-camel-case property names set by
 * JsonProperty.
 */
using Newtonsoft.Json;

namespace JALNENIX.Services.Printer.Models
{
    public class PrinterInfoModel
    {
        [JsonProperty("name")] 
        public string Name { get; set; }

        /// <summary>
        /// PrinterService.GetPrinterInfo replaces this with the localized status text from
        /// GetPrinterStatus.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// PrinterService.GetPrinterInfo fills this with PrintsRemaining from GetPrinterStatus, so
        /// it is 0 when disconnected or out of paper.
        /// </summary>
        [JsonProperty("mediaRemaining")]
        public int MediaRemaining { get; set; }

        [JsonProperty("mediaType")]
        public string MediaType { get; set; }

        [JsonProperty("paperType")]
        public string PaperType { get; set; }

        [JsonProperty("lifeCount")]
        public int LifeCount { get; set; }

        [JsonProperty("firmwareVersion")]
        public string FirmwareVersion { get; set; }

        [JsonProperty("serialNumber")]
        public string SerialNumber { get; set; }

        [JsonProperty("colorDataVersion")]
        public string ColorDataVersion { get; set; }
    }
}
