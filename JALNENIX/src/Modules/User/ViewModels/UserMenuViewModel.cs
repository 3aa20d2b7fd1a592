/*
 * Holds the user menu's display state: whether the custom templates and image selection entries
 * show, and how many columns the menu uses. OnBrand fills all three from the settings service and
 * the card service, at construction and on each BrandEvent. The column count is derived from the
 * two flags, so they are set first. Commands come from the injected command service and are
 * exposed as they are.
 */
using JALNENIX.Infrastructure.PubSubEvents;
using JALNENIX.Modules.User.Services;
using JALNENIX.Services.EZShare;
using Prism.Events;
using Prism.Mvvm;

namespace JALNENIX.Modules.User.ViewModels
{
    /// <summary>
    /// Menu whose column count follows two optional entries: custom templates, and image selection
    /// driven by the card's AutoDownload setting.
    /// </summary>
    public class UserMenuViewModel : BindableBase
    {
        private readonly ISettingsService _settingsService;
        private readonly IEZCardService _eZCardService;
        private bool _customTemplates;
        private int _columnValue;
        private bool _showImageSelection;

        public IUserMenuCommandService UserMenuCommands { get; }

        /// <summary>
        /// The setter is public, but OnBrand overwrites any value set from outside at the next
        /// BrandEvent.
        /// </summary>
        public bool CustomTemplates
        {
            get => _customTemplates;
            set
            {
                // An equal value returns early, with no change notification.
                if (_customTemplates == value)
                {
                    return;
                }

                _customTemplates = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// OnBrand sets it only from the two flags, so there it is always 4, 5 or 6.
        /// </summary>
        public int ColumnValue
        {
            get => _columnValue;
            set
            {
                if (_columnValue == value)
                {
                    return;
                }

                _columnValue = value;
                OnPropertyChanged();
            }
        }

        public bool ShowImageSelection
        {
            get => _showImageSelection;
            set
            {
                if (_showImageSelection == value)
                {
                    return;
                }

                _showImageSelection = value;
                OnPropertyChanged();
            }
        }

        public UserMenuViewModel(
            IUserMenuCommandService userMenuCommandService,
            IEventAggregator eventAggregator,
            ISettingsService settingsService,
            IEZCardService eZCardService)
        {
            _settingsService = settingsService;
            _eZCardService = eZCardService;
            UserMenuCommands = userMenuCommandService;

            // Recomputed on every BrandEvent. It is also called once here, so the values are set
            // before any event arrives.
            eventAggregator.GetEvent<BrandEvent>().Subscribe(OnBrand);
            OnBrand();
        }

        private void OnBrand()
        {
            CustomTemplates = _settingsService.GetBool("CustomTemplates");

            // Read only in OnBrand, so a changed AutoDownload setting shows in the menu only after
            // the next BrandEvent.
            ShowImageSelection = _eZCardService.Settings.AutoDownload;

            // Four base columns plus one per enabled entry. Both enabled gives 6, one gives 5,
            // none gives 4.
            if (CustomTemplates && ShowImageSelection)
            {
                ColumnValue = 6;
            }
            else if (CustomTemplates || ShowImageSelection)
            {
                ColumnValue = 5;
            }
            else
            {
                ColumnValue = 4;
            }

            // Raised even when the setters skipped notification for unchanged values, so bound
            // views re-read all three on every BrandEvent.
            RaisePropertyChanged(nameof(CustomTemplates));
            RaisePropertyChanged(nameof(ColumnValue));
            RaisePropertyChanged(nameof(ShowImageSelection));
        }
    }
}
