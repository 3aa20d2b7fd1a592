/*
 * One named setting value for a brand, with a visibility flag.
 */
namespace JALNENIX.Modules.User.Models
{
    public class BrandSettingsModel
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public bool IsVisible { get; set; }
    }
}
