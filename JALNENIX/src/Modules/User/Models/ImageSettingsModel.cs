/*
 * Holds the working state of one image as a bindable object: a chain of file paths, several
 * bitmaps, crop, rotation, sizes, colour options and a collection of biometric results. Every
 * setter follows the same pattern. It compares the new value with the stored one and returns early
 * when they are equal. Otherwise it stores the value and raises PropertyChanged through Prism's
 * BindableBase with the property's name. Nothing here validates, clamps or links values, so any
 * ordering or consistency between properties is up to the callers.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Media.Imaging;
using JALNENIX.Interfaces;
using Prism.Mvvm;

namespace JALNENIX.Modules.User.Models
{
    /// <summary>
    /// Exposed to other code through IImageSettings, while change notifications come from
    /// BindableBase.
    /// </summary>
    public class ImageSettingsModel : BindableBase, IImageSettings
    {
        private string originalFile;

        public string OriginalFile
        {
            get => this.originalFile;
            set
            {
                // string.Equals(string, string) is ordinal and case-sensitive, and it treats two
                // nulls as equal. Re-assigning the same path, or null over null, raises nothing,
                // but "A.png" replacing "a.png" does notify.
                if (string.Equals(this.originalFile, value))
                {
                    return;
                }

                this.originalFile = value;
                // Bindings match on the name carried by these event arguments, so it must equal
                // the property name exactly; nameof keeps it in step with renames.
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.OriginalFile)));
            }
        }

        private string originalCroppedFile;

        public string OriginalCroppedFile
        {
            get => this.originalCroppedFile;
            set
            {
                if (string.Equals(this.originalCroppedFile, value))
                {
                    return;
                }

                this.originalCroppedFile = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.OriginalCroppedFile)));
            }
        }

        private string preProcessedFile;

        public string PreProcessedFile
        {
            get => this.preProcessedFile;
            set
            {
                if (string.Equals(this.preProcessedFile, value))
                {
                    return;
                }

                // Setting one stage's path leaves the other path properties untouched, so paths
                // from an earlier image remain until each is assigned again.
                this.preProcessedFile = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.PreProcessedFile)));
            }
        }

        private string userEditedFile;

        public string UserEditedFile
        {
            get => this.userEditedFile;
            set
            {
                if (string.Equals(this.userEditedFile, value))
                {
                    return;
                }

                this.userEditedFile = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.UserEditedFile)));
            }
        }


        private string finalFile;

        public string FinalFile
        {
            get => this.finalFile;
            set
            {
                if (string.Equals(this.finalFile, value))
                {
                    return;
                }

                this.finalFile = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.FinalFile)));
            }
        }


        private BitmapSource originalBitmapSource;

        public BitmapSource OriginalBitmapSource
        {
            get => this.originalBitmapSource;
            set
            {
                // Static object.Equals returns true when both are null or are the same reference,
                // and otherwise defers to the first object's Equals. Two separately created
                // bitmaps therefore notify unless that override treats them as equal.
                if (Equals(this.originalBitmapSource, value))
                {
                    return;
                }

                this.originalBitmapSource = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.OriginalBitmapSource)));
            }
        }

        private BitmapSource currentBitmapSource;

        public BitmapSource CurrentBitmapSource
        {
            get => this.currentBitmapSource;
            set
            {
                if (Equals(this.currentBitmapSource, value))
                {
                    return;
                }

                this.currentBitmapSource = value;
                // The reference is stored as given, so later changes made inside the same bitmap
                // object raise no notification for this property.
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.CurrentBitmapSource)));
            }
        }

        private BitmapSource previewBitmapSource;

        public BitmapSource PreviewBitmapSource
        {
            get => this.previewBitmapSource;
            set
            {
                if (Equals(this.previewBitmapSource, value))
                {
                    return;
                }

                this.previewBitmapSource = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.PreviewBitmapSource)));
            }
        }

        private BitmapSource certificationBitmapSource;
        public BitmapSource CertificationBitmapSource
        {
            get => this.certificationBitmapSource;
            set
            {
                if (Equals(this.certificationBitmapSource, value))
                {
                    return;
                }

                this.certificationBitmapSource = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.CertificationBitmapSource)));
            }
        }

        private ObservableCollection<IBiometricResult> biometricResults;

        public ObservableCollection<IBiometricResult> BiometricResults
        {
            get => this.biometricResults;
            set
            {
                // Reads through the getter, which returns the same field, so the check behaves
                // like the other setters.
                if (Equals(this.BiometricResults, value))
                {
                    return;
                }

                this.biometricResults = value;
                // Only replacing the whole collection raises this event. Adding or removing
                // results is reported by the ObservableCollection's own CollectionChanged, and
                // null is accepted.
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.BiometricResults)));
            }
        }

        private Rectangle croppedRectangle;

        public Rectangle CroppedRectangle
        {
            get => this.croppedRectangle;
            set
            {
                // System.Drawing.Rectangle equality compares X, Y, Width and Height. The field
                // starts as (0,0,0,0), so assigning an empty rectangle to a fresh model raises
                // nothing, while moving (10,10,50,50) to (11,10,50,50) does.
                if (this.croppedRectangle == value)
                {
                    return;
                }

                this.croppedRectangle = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.CroppedRectangle)));
            }
        }

        /// <summary>
        /// Starts as a new instance, so readers get an object before anything is assigned, although
        /// the setter still accepts null. Edits inside the existing instance are not reported by
        /// this class.
        /// </summary>
        private IColorAdjustments colorAdjustmentsModel = new ColorAdjustmentsModel();
        public IColorAdjustments ColorAdjustmentsModel
        {
            get => this.colorAdjustmentsModel;
            set
            {
                if (Equals(this.colorAdjustmentsModel, value))
                {
                    return;
                }

                this.colorAdjustmentsModel = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.ColorAdjustmentsModel)));
            }
        }

        /// <summary>
        /// These integer dimensions are kept apart from the double Width and Height below, and no
        /// setter keeps the two pairs consistent.
        /// </summary>
        private int originalImageWidth;
        public int OriginalImageWidth
        {
            get => this.originalImageWidth;
            set
            {
                if (this.originalImageWidth == value)
                {
                    return;
                }

                this.originalImageWidth = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.OriginalImageWidth)));
            }
        }

        private int originalImageHeight;

        public int OriginalImageHeight
        {
            get => this.originalImageHeight;
            set
            {
                if (this.originalImageHeight == value)
                {
                    return;
                }

                this.originalImageHeight = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.OriginalImageHeight)));
            }
        }

        private double width;
        public double Width
        {
            get => this.width;
            set
            {
                // Uses exact double comparison: assigning 100.0 over 100.0 is skipped, but NaN
                // never equals itself, so assigning NaN notifies every time.
                if (this.width == value)
                {
                    return;
                }

                this.width = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Width)));
            }
        }

        private double height;
        public double Height
        {
            get => this.height;
            set
            {
                if (this.height == value)
                {
                    return;
                }

                this.height = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Height)));
            }
        }

        private int rotateAngle;

        public int RotateAngle
        {
            get => this.rotateAngle;
            set
            {
                // The angle is stored unnormalized, so 90 and 450 count as different values and
                // both notify, and negative values pass through unchanged.
                if (this.rotateAngle == value)
                {
                    return;
                }

                this.rotateAngle = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.RotateAngle)));
            }
        }



        private bool tonalAdjustment;

        public bool TonalAdjustment
        {
            get => this.tonalAdjustment;
            set
            {
                if (this.tonalAdjustment == value)
                {
                    return;
                }

                this.tonalAdjustment = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.TonalAdjustment)));
            }
        }

        private bool brightnessContrast;

        public bool BrightnessContrast
        {
            get => this.brightnessContrast;
            set
            {
                if (this.brightnessContrast == value)
                {
                    return;
                }

                this.brightnessContrast = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.BrightnessContrast)));
            }
        }

        private int rgb;

        public int Rgb
        {
            get => this.rgb;
            set
            {
                // Any int is accepted; no range is enforced here.
                if (this.rgb == value)
                {
                    return;
                }

                this.rgb = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Rgb)));
            }
        }

        private int biometricsLevel;

        public int BiometricsLevel
        {
            get => this.biometricsLevel;
            set
            {
                if (this.biometricsLevel == value)
                {
                    return;
                }

                this.biometricsLevel = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.BiometricsLevel)));
            }
        }

        private bool blackAndWhite;

        public bool BlackAndWhite
        {
            get => this.blackAndWhite;
            set
            {
                if (this.blackAndWhite == value)
                {
                    return;
                }

                // Like the other flags, setting this changes no bitmap or path property, so code
                // that must react has to listen for PropertyChanged.
                this.blackAndWhite = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.BlackAndWhite)));
            }
        }
    }
}
