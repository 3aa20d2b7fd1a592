/*
 * Exposes the number of images to display straight from the settings service and keeps no copy of
 * its own. The setter writes the value, publishes DisplayNumberImagesEvent with it, saves the
 * settings and then raises change.
 */
using JALNENIX.Infrastructure.PubSubEvents;
using JALNENIX.Modules.User.Services;
using Prism.Events;
using Prism.Mvvm;

namespace JALNENIX.Modules.User.ViewModels
{
    public class DisplayNumberImagesViewModel : BindableBase
    {
        private readonly ISettingsService _settingsService;
        private readonly IEventAggregator _eventAggregator;

        public int DisplayNumberImages
        {
            get { return _settingsService.SettingsModelValue.DisplayNumberImages; }
            set
            {
                // An equal value does nothing: no event is published and nothing is saved.
                if (DisplayNumberImages == value) return;
                _settingsService.SettingsModelValue.DisplayNumberImages = value;
                _eventAggregator.GetEvent<DisplayNumberImagesEvent>().Publish(_settingsService.SettingsModelValue.DisplayNumberImages);
                _settingsService.SaveSettings();
                RaisePropertyChanged(nameof(DisplayNumberImages));
            }
        }

        public DisplayNumberImagesViewModel(ISettingsService settingsService, IEventAggregator eventAggregator)
        {
            _settingsService = settingsService;
            _eventAggregator = eventAggregator;
        }

        /// <summary>
        /// Raises change again for a value altered elsewhere in the settings, since this view model
        /// keeps no copy to compare against.
        /// </summary>
        public void Update()
        {
            RaisePropertyChanged(nameof(DisplayNumberImages));
        }
    }
}
