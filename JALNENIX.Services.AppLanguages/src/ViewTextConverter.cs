/*
 * Text converter for view texts, built on the Res resource directory with the name I18N.
 */
using IXVONO.I18N;
using JALNENIX.Services.Extensions;

namespace JALNENIX.Services.AppLanguages
{
    public class ViewTextConverter : I18NConverter
    {
        public ViewTextConverter() : base("Res".GetResourceDirectoryInfo(), "I18N")
        {
        }
    }
}
