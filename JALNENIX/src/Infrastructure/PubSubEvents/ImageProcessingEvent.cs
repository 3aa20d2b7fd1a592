/*
 * Prism event whose payload is a single boolean.
 */
using Prism.Events;

namespace JALNENIX.Infrastructure.PubSubEvents
{
    public class ImageProcessingEvent : PubSubEvent<bool> { }
}
