/*
 * Describes one brand: its name, two logo image paths, and whether it is the default and enabled.
 */
namespace JALNENIX.Modules.User.Models
{
    public class BrandModel
    {
        public string Name { get; set; }

        public string Logo { get; set; }

        public string HomeScreenLogo { get; set; }

        public bool IsDefault { get; set; }
        public bool IsEnabled { get; set; }
    }
}
