using JALNENIX.Infrastructure.Models;
using Prism.Events;

namespace JALNENIX.Infrastructure.PubSubEvents
{
    /// <summary>
    /// Drive Inserted Event
    /// </summary>
    public class DriveInsertedEvent : PubSubEvent<UsbDrive>
    {
    }
}
