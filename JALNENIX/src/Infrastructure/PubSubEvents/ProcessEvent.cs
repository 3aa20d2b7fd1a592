using Prism.Events;

namespace JALNENIX.Infrastructure.PubSubEvents
{
    /// <summary>
    /// Process Event
    /// </summary>
    public class ProcessEvent : PubSubEvent<bool>
    {
    }
}
