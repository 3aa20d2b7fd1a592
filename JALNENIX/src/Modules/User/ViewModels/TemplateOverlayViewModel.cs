using JALNENIX.Modules.User.Models;
using Prism.Mvvm;

namespace JALNENIX.Modules.User.ViewModels
{
    /// <summary>
    /// Holds the template shown as an overlay for the template being edited.
    /// </summary>
    public class TemplateOverlayViewModel : BindableBase
    {
        TemplateLayoutModel _templateLayoutModel;
        public TemplateLayoutModel TemplateLayoutModelValue
        {
            get { return _templateLayoutModel; }
            set
            {
                if (Equals(_templateLayoutModel, value)) return;
                _templateLayoutModel = value;
                OnPropertyChanged(PropertyTokens.TemplateLayoutModelValue);
            }
        }

        /// <summary>
        /// The edited template is changed in place, so the overlay gets a new pixel copy each
        /// time; the same instance again would raise no change.
        /// </summary>
        public void UpdateTemplate(TemplateLayoutModel model)
        {
            TemplateLayoutModelValue = model.ConvertToPixels();
        }
    }
}
