using Prism.Events;

namespace JALNENIX.Infrastructure.PubSubEvents
{
    /// <summary>
    /// Language Changed Event
    /// </summary>
    public class LanguageChangedEvent : PubSubEvent{}
}
