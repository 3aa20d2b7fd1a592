using Prism.Events;
using System;

namespace JALNENIX.Infrastructure.PubSubEvents
{
    /// <summary>
    /// User Photo Loading Event
    /// </summary>
    public class UserPhotoLoadingEvent : PubSubEvent<Tuple<Guid, bool>> { }
}
