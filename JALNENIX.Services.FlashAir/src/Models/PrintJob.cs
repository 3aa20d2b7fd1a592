/*
 * One picture request from the print-order file; FlashAirService fills Id, SRC and FILENAME, and
 * Id is its PrintOrder key.
 */
using System;

namespace JALNENIX.Services.FlashAir.Models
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
    }
}
