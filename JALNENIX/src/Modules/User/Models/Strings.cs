/*
 * Property-name constants in two groups, face-guide geometry first and printer state second; each
 * value must match its property's name exactly, or change notifications miss their bindings.
 */
namespace JALNENIX.Modules.User.Models
{
    /// <summary>
    /// Property names raised by the models; each value is the property's own name.
    /// </summary>
    public static class Strings
    {
        /// <summary>
        /// These match the PhotoOverlaySettings members that UserPhotoModel.InitOverlay sets, where
        /// Face is the outer head box and MinFace the inner one.
        /// </summary>
        public const string ShowOverlay = "ShowOverlay";
        public const string FaceHeight = "FaceHeight";
        public const string FaceWidth = "FaceWidth";
        public const string FaceY = "FaceY";
        public const string FaceX = "FaceX";
        public const string MinFaceHeight = "MinFaceHeight";
        public const string MinFaceWidth = "MinFaceWidth";
        public const string MinFaceY = "MinFaceY";
        public const string MinFaceX = "MinFaceX";

        /// <summary>
        /// Printer and print-job state names, raised like the face group above.
        /// </summary>
        public const string PrinterName = "PrinterName";
        public const string MediaType = "MediaType";
        public const string PrintsRemaining = "PrintsRemaining";
        public const string Status = "Status";
        public const string StatusText = "StatusText";
        public const string PrinterIcon = "PrinterIcon";
        public const string PrintingStatus = "PrintingStatus";
        public const string IsOnline = "IsOnline";
    }
}
