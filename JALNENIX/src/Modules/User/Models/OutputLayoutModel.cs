/*
 * Plain auto-property implementation of IOutputLayout that raises no change notifications and does
 * no validation.
 */
using JALNENIX.Interfaces;

namespace JALNENIX.Modules.User.Models
{
    public class OutputLayoutModel : IOutputLayout
    {
        public int Dpi { get; set; }
        
        public int Width { get; set; }
        
        public int Height { get; set; }

        public string PrintSize { get; set; }
        
        public int NumberOfImages { get; set; }
    }
}
