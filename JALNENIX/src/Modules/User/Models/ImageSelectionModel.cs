/*
 * Pairs an image file with its thumbnail, a selection flag, and its name and creation date as
 * display strings.
 */
using System.IO;
using System.Windows.Media.Imaging;

namespace JALNENIX.Modules.User.Models
{
    public class ImageSelectionModel
    {
        public FileInfo ImageFile { get; set; }
        public BitmapSource Thumbnail { get; set; }
        public bool IsSelected { get; set; }

        public string Filename { get; set; }
        public string CreatedDate { get; set; }
    }
}
