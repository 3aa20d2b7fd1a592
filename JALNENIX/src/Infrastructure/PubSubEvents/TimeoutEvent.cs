/*
 * Prism event with no payload; subscribers only learn that it fired.
 */
using Prism.Events;

namespace JALNENIX.Infrastructure.PubSubEvents
{
    public class TimeoutEvent : PubSubEvent { }
}
