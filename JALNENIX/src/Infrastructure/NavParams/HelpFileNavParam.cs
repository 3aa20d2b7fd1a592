/*
 * Carries a single help-file string as a navigation parameter.
 */
namespace JALNENIX.Infrastructure.NavParams
{
    public class HelpFileNavParam
    {
        public string HelpFile { get; set; }
    }
}
