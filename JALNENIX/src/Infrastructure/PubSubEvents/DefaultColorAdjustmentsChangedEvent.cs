using JALNENIX.Interfaces;
using Prism.Events;

namespace JALNENIX.Infrastructure.PubSubEvents
{
    /// <summary>
    /// Default Color Adjustments Changed Event
    /// </summary>
    public class DefaultColorAdjustmentsChangedEvent : PubSubEvent<IColorAdjustments> { }
}
