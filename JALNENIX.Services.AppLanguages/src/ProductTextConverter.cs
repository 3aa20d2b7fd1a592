/*
 * Text converter for product translations, built on the Res resource directory with the name
 * I18N_Products. Instance lazily creates one shared converter with a double-checked lock on a
 * volatile field, so concurrent first calls still get the same object; AppLanguagesService takes
 * its converter from there.
 */
using IXVONO.I18N;
using JALNENIX.Services.Extensions;

namespace JALNENIX.Services.AppLanguages
{
    public class ProductTextConverter : I18NConverter
    {
        private static volatile ProductTextConverter _instance;
        public static ProductTextConverter Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new ProductTextConverter();
                        }
                    }
                }

                return _instance;
            }
        }

        private static readonly object SyncRoot = new object();

        public ProductTextConverter() : base("Res".GetResourceDirectoryInfo(), "I18N_Products")
        {
        }
    }
}
