/*
 * One job parsed from the card's print order file; SRC and FILENAME locate the image, and
 * IsDownloaded marks whether it still needs fetching.
 */
using System;

namespace JALNENIX.Services.EZShare.Models
{
    public class PrintJob
    {
        public Guid Id { get; set; }

        public string PID { get; set; }

        public string TYPE { get; set; }

        public string QTY { get; set; }

        public string FMT { get; set; }

        public string SRC { get; set; }

        public string FILENAME { get; set; }

        public bool IsDownloaded { get; set;}

        public string TempPath { get; set; }
    }
}
