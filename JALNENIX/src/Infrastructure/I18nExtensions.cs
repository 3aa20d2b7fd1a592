using CommonServiceLocator;
using IXVONO.I18N;
using JALNENIX.Services.AppLanguages;
using MarkupExtensions;

namespace JALNENIX.Infrastructure
{
    /// <summary>
    /// Screen texts in XAML, e.g. {infrastructure:ViewText Section=Home, Key=Title}; they follow a
    /// language change.
    /// </summary>
    public class ViewTextExtension : I18nBaseExtension
    {
        protected override I18NConverter Converter { get; set; } = ServiceLocator.Current.GetInstance<IAppLanguagesService>().ViewTextConverter;
        protected override SupportedLangs SupportedLangs { get; set; } = ServiceLocator.Current.GetInstance<IAppLanguagesService>().SupportedLangs;
    }

    /// <summary>
    /// Product names in XAML, e.g. {infrastructure:ProductText Section=Products, Key=Id, KeyIsProperty=True}.
    /// </summary>
    public class ProductTextExtension : I18nBaseExtension
    {
        protected override I18NConverter Converter { get; set; } = ServiceLocator.Current.GetInstance<IAppLanguagesService>().ProductTextConverter;
        protected override SupportedLangs SupportedLangs { get; set; } = ServiceLocator.Current.GetInstance<IAppLanguagesService>().SupportedLangs;
    }
}
