/*
 * Prism event that carries one string payload to its subscribers.
 */
using Prism.Events;

namespace JALNENIX.Infrastructure.PubSubEvents
{
    public class UserPhotoDeleteEvent : PubSubEvent<string> { }
}
