using Prism.Events;
using System;

namespace JALNENIX.Infrastructure.PubSubEvents
{
    /// <summary>
    /// User Photo Editable Event
    /// </summary>
    public class UserPhotoEditableEvent : PubSubEvent<Tuple<Guid, bool>> { }
}
