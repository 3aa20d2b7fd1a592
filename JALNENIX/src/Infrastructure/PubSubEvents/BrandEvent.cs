using Prism.Events;

namespace JALNENIX.Infrastructure.PubSubEvents
{
    /// <summary>
    /// Brand Event
    /// </summary>
    public class BrandEvent : PubSubEvent
    {
    }
}
