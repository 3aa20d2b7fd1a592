using Prism.Events;

namespace JALNENIX.Infrastructure.PubSubEvents
{
    /// <summary>
    /// Display Number of images Event
    /// </summary>
    internal class DisplayNumberImagesEvent : PubSubEvent<int> {}
}
