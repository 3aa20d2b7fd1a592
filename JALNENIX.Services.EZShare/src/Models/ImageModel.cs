/*
 * Plain data about one card image, passed as lists through the auto-download service.
 */
namespace JALNENIX.Services.EZShare.Models
{
    public class ImageModel
    {
        public string Name { get; set; }
        public string Dir { get; set; }
        public string ImageFilename { get; set; }
        public string ThumbnailFilename { get; set; }
        public string CreatedDate { get; set; }
        public bool NewImage { get; set; }
    }
}
