/*
 * Keeps a dictionary of custom print template layouts, keyed by string and stored as indented JSON
 * in a resource file with a backup copy beside it. The constructor loads the dictionary once. Save
 * writes it out, then on a pool thread re-reads the written file and copies it to the backup only
 * if that read parses. Load falls back to the backup when the main file is missing, empty or
 * unreadable, and to an empty dictionary after that. UpdateProducts replaces every Custom-type
 * entry in a caller's product dictionary with products that ConvertToProduct builds from the
 * freshly reloaded templates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JALNENIX.Modules.User.Models;
using JALNENIX.Services.Extensions;
using JALNENIX.Services.Logging;
using JALNENIX.Services.Products.Models;
using Newtonsoft.Json;

namespace JALNENIX.Modules.User.Services
{
    public class CustomTemplatesService : ICustomTemplatesService
    {
        /// <summary>
        /// Resolved once, at construction; the backup path is derived from it through GetBackupFile
        /// wherever it is needed.
        /// </summary>
        private readonly string _filename = "./Res/CustomTemplates.json".GetResourceFilePath();
        private readonly ILoggerFacade _loggerFacade;

        /// <summary>
        /// Replaced wholesale by each UpdateProducts reload. Save writes whatever this holds at the
        /// moment it is called, and writes nothing when it is null.
        /// </summary>
        public Dictionary<string, TemplateLayoutModel> TemplateLayoutModels { get; set; }

        public CustomTemplatesService(ILoggerFacade loggerFacade)
        {
            _loggerFacade = loggerFacade;

            // Passes true so the service starts with a non-null dictionary even when neither file
            // exists.
            TemplateLayoutModels = Load(true);
        }

        public void Save()
        {
            try
            {
                if (TemplateLayoutModels != null)
                {
                    var contents = JsonConvert.SerializeObject(TemplateLayoutModels, Formatting.Indented);

                    if (!string.IsNullOrEmpty(contents))
                    {
                        File.WriteAllText(_filename, contents);

                        // Runs on a pool thread. Save returns before the backup copy exists, and
                        // the catch below does not cover this work, so it logs its own failure.
                        Task.Run(() =>
                        {
                            try
                            {
                                // The just-written file is re-read with defaultValue false, so a
                                // null result means it did not parse. In that case the last good
                                // backup is left as it was.
                                if (Load(false) != null)
                                {
                                    // The overwrite flag is true, so the previous backup is
                                    // replaced.
                                    File.Copy(_filename, _filename.GetBackupFile(), true);
                                }
                            }
                            catch (Exception exception)
                            {
                                _loggerFacade.Error($"{nameof(CustomTemplatesService)}::{nameof(Save)}() backup exception {exception}");
                            }
                        });
                    }
                }
            }
            catch (Exception exception)
            {
                _loggerFacade.Error($"{nameof(CustomTemplatesService)}::{nameof(Save)}() exception {exception}");
            }
        }

        public void UpdateProducts(Dictionary<string, ProductModel> productModels)
        {
            // ToList snapshots the keys first, because removing entries while enumerating the live
            // Keys collection would throw.
            foreach (var key in productModels.Keys.ToList())
            {
                if (productModels[key].ProductTypeValue == ProductType.Custom)
                {
                    productModels.Remove(key);
                }
            }

            // Reloads from disk rather than using the in-memory dictionary, so any changes to
            // TemplateLayoutModels that were not saved are discarded here.
            TemplateLayoutModels = Load(true);

            foreach (var model in TemplateLayoutModels)
            {
                var productModel = ConvertToProduct(model.Value);
                // Add throws if a template key matches a product key still present; Custom entries
                // were removed above, so only non-Custom products can collide.
                productModels.Add(model.Key, productModel);
            }
        }

        private Dictionary<string, TemplateLayoutModel> Load(bool defaultValue)
        {
            var customTemplates = Deserialize(_filename);

            // With defaultValue false, a failed read returns null; Save relies on this to check
            // the file.
            if (customTemplates == null && defaultValue)
            {
                // The backup read can also fail, in which case Deserialize has already logged the
                // error and returns null.
                customTemplates = Deserialize(_filename.GetBackupFile()) ?? new Dictionary<string, TemplateLayoutModel>();
            }

            return customTemplates;
        }

        /// <summary>
        /// Returns null when the file is absent or empty, or when reading or parsing throws (the
        /// exception is logged rather than rethrown).
        /// </summary>
        private Dictionary<string, TemplateLayoutModel> Deserialize(string filename)
        {
            Dictionary<string, TemplateLayoutModel> result = null;

            try
            {
                if (File.Exists(filename))
                {
                    var contents = File.ReadAllText(filename);

                    if (!string.IsNullOrEmpty(contents))
                    {
                        result = JsonConvert.DeserializeObject<Dictionary<string, TemplateLayoutModel>>(contents);
                    }
                }
            }
            catch (Exception exception)
            {
                _loggerFacade.Error($"{nameof(CustomTemplatesService)}::{nameof(Deserialize)}({filename}) exception {exception}");
            }

            return result;
        }

        public ProductModel ConvertToProduct(TemplateLayoutModel model)
        {
            var productModel = new ProductModel
            {
                Id = model.Name,
                ProductTypeValue = ProductType.Custom,
                Copies = 1,
                IconFile = "./Res/Images/CustomTemplate.png".GetResourceFilePath()
            };

            // Pixel sizes come from the template's width and height in its own unit, converted at
            // 300 dpi. The head limits are divided by the template height, so they are expressed
            // relative to it.
            productModel.BiometricsLayoutValue = new BiometricsLayout
            {
                Dpi = 300,
                Width = ConvertToPixels(model.Width, model.MeasurementTypeValue),
                Height = ConvertToPixels(model.Height, model.MeasurementTypeValue),
                MaxHeadTop = model.MaxHeadTop / model.Height,
                MinHeadTop = model.MinHeadTop / model.Height,
                MinHeadBottom = model.MinHeadBottom / model.Height,
                MaxHeadBottom = model.MaxHeadBottom / model.Height,
            };

            productModel.PreviewLayoutValue = new PreviewLayout
            {
                Dpi = 300,
                Width = productModel.BiometricsLayoutValue.Width,
                Height = productModel.BiometricsLayoutValue.Height
            };

            // Every unit other than Millimeter is labelled as inches, matching ConvertToPixels,
            // which treats it the same way.
            var unit = model.MeasurementTypeValue == MeasurementType.Millimeter ? "mm" : "in";

            // The output sheet is fixed at 1800 x 1200 pixels, which is 6 x 4 inches at 300 dpi.
            // PrintSize reads like "35 x 45 mm".
            productModel.OutputLayoutValue = new OutputLayout
            {
                Dpi = 300,
                Width = 1800,
                Height = 1200,
                NumberOfImages = model.LayoutType,
                PrintSize = $"{model.Width} x {model.Height} {unit}"
            };

            return productModel;
        }

        /// <summary>
        /// Millimetres are turned into inches (25.4 mm each), scaled to 300 dpi and truncated: 35
        /// mm gives 35 / 25.4 * 300 = 413.38, so 413, and 2 inches gives 600.
        /// </summary>
        private int ConvertToPixels(double value, MeasurementType measurementType)
        {
            if (measurementType == MeasurementType.Millimeter)
            {
                return (int)(value / 25.4d * 300);
            }

            return (int)(value * 300);
        }
    }
}
