/*
 * Plain data holder pairing display text with text and integer values.
 */
namespace JALNENIX.Modules.User.Models
{
    public class ItemModel
    {
        public string DisplayText { get; set; }
        public string ValueText { get; set; }

        public int Value { get; set; }
    }
}
