using System;

namespace JALNENIX.Infrastructure.NavParams
{
    /// <summary>
    /// Holds the ObjectId of a photo, not the photo itself; the target looks the photo up by it.
    /// </summary>
    public class UserPhotoNavParam
    {
        public UserPhotoNavParam(Guid objectId)
        {
            ObjectId = objectId;
        }

        public Guid ObjectId { get; set; }
    }
}
