using Prism.Events;

namespace JALNENIX.Infrastructure.PubSubEvents
{
    /// <summary>
    /// User Photo Selected Event
    /// </summary>
    public class UserPhotoSelectedEvent : PubSubEvent<string>{}
}
