/*
 * Prism event that publishes a list of FileInfo objects to its subscribers.
 */
using Prism.Events;
using System.Collections.Generic;
using System.IO;

namespace JALNENIX.Infrastructure.PubSubEvents
{
    public class ImageSelectionEvent : PubSubEvent<List<FileInfo>> { }
}
