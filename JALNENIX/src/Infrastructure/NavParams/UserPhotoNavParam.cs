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
            UserPhotoModel = objectId;
        }

        public Guid UserPhotoModel { get; set; }
    }
}
