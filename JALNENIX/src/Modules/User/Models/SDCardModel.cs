/*
 * Wraps a single SDCardType value in a settable property, nothing more.
 */
namespace JALNENIX.Modules.User.Models
{
	public class SDCardModel
	{
		public SDCardType SDCard { get; set; }
    }
}
