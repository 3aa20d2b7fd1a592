using JALNENIX.Services.Products.Models;
using Prism.Events;

namespace JALNENIX.Infrastructure.PubSubEvents
{
    /// <summary>
    /// Current Product Changed Event
    /// </summary>
    public class CurrentProductChangedEvent : PubSubEvent<ProductModel>{}
}
