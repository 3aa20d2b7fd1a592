using System;
using System.Collections.Generic;

namespace JALNENIX.Services.FlashAir.Models
{
    /// <summary>
    /// Pending jobs keyed by their Guid; an entry is removed only once its picture has been copied
    /// to the session folder.
    /// </summary>
    public class PrintOrder
    {
        public PrintOrder()
        {
            Id = Guid.NewGuid();
            PrintJobs = new Dictionary<Guid, PrintJob>();
        }

        public Guid Id { get; }
        public Dictionary<Guid, PrintJob> PrintJobs { get; set; }
    }
}
