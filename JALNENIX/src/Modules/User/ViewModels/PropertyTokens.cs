/*
 * Template view-model property names kept as constants for change notifications; if a value
 * differs from its property's name, bindings to that property are not refreshed.
 */
namespace JALNENIX.Modules.User.ViewModels
{
    /// <summary>
    /// Property names raised by the template view models; each value is the property's own name.
    /// </summary>
    public static class PropertyTokens
    {
        public const string TemplateLayoutModelValue = "TemplateLayoutModelValue";

        /// <summary>
        /// These values carry the full TextBoxControlViewModel prefix, so the matching properties
        /// must be named with it as well.
        /// </summary>
        public const string TextBoxControlViewModelName = "TextBoxControlViewModelName";
        public const string TextBoxControlViewModelWidth = "TextBoxControlViewModelWidth";
        public const string TextBoxControlViewModelHeight = "TextBoxControlViewModelHeight";
        /// <summary>
        /// The four head-limit names differ only in Max/Min and Top/Bottom, so a swapped constant
        /// raises the wrong limit without any error.
        /// </summary>
        public const string TextBoxControlViewModelMaxTopHead = "TextBoxControlViewModelMaxTopHead";
        public const string TextBoxControlViewModelMinTopHead = "TextBoxControlViewModelMinTopHead";
        public const string TextBoxControlViewModelMinBottomChin = "TextBoxControlViewModelMinBottomChin";
        public const string TextBoxControlViewModelMaxBottomChin = "TextBoxControlViewModelMaxBottomChin";
        public const string CurrentTemplateLayoutModel = "CurrentTemplateLayoutModel";
        public const string TemplateOverlayViewModel = "TemplateOverlayViewModel";
        public const string AddNewTemplate = "AddNewTemplate";
        public const string LayoutTypes = "LayoutTypes";
        public const string MeasurementTypes = "MeasurementTypes";
        public const string LayoutTypeSelected = "LayoutTypeSelected";
        public const string MeasurementTypeSelected = "MeasurementTypeSelected";
    }
}
