/*
 * Carries a single drive string as a navigation parameter.
 */
namespace JALNENIX.Infrastructure.NavParams
{
    public class SdCardNavParam
    {
        public string Drive { get; set; }
    }
}
