/*
 * Holds pending print jobs keyed by job Id in a concurrent dictionary, since the service adds and
 * removes them from different threads.
 */
using System;
using System.Collections.Concurrent;

namespace JALNENIX.Services.FlashAir.Models
{
    public class PrintOrder
    {
        public PrintOrder()
        {
            Id = Guid.NewGuid();
            PrintJobs = new ConcurrentDictionary<Guid, PrintJob>();
        }

        public Guid Id { get; }
        public ConcurrentDictionary<Guid, PrintJob> PrintJobs { get; set; }
    }
}
