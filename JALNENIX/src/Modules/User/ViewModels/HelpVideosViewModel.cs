/*
 * Backs the help screen that lists tutorial videos and opens one in the home region. Each video
 * command passes a fixed video file name to VideoView. VideoView wraps the name in a
 * HelpFileNavParam and navigates to the video view with it. Back returns to the help menu. The
 * preview image paths are resolved once, in the constructor. On every navigation in,
 * IsFlashAirSelected is recomputed from the user's stored SD card model.
 */
using JALNENIX.Infrastructure;
using JALNENIX.Infrastructure.NavParams;
using JALNENIX.Modules.User.Services;
using JALNENIX.Services.Extensions;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using System.Windows;

namespace JALNENIX.Modules.User.ViewModels
{
    public class HelpVideosViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private readonly IUserSettingsService _userSettings;

        /// <summary>
        /// Each command is created once in the constructor and never replaced, so bindings to these
        /// get-only properties stay valid.
        /// </summary>
        public DelegateCommand BackCommand { get; }
        public DelegateCommand SetupCommand { get; }
        public DelegateCommand ConnectingCommand { get; }
        public DelegateCommand CardSetFlashAirCommand { get; }
        public DelegateCommand CardSetEzShareCommand { get; }
        public DelegateCommand PhotoStepsCommand { get; }

        /// <summary>
        /// These hold the paths that GetResourceFilePath returns for the relative "./Res/Help"
        /// images. They are set once per instance.
        /// </summary>
        public string SetupImage { get; }
        public string ConnectingImage { get; }
        public string CardSetFlashAirImage { get; }
        public string CardSetEzShareImage { get; }
        public string PhotoStepsImage { get; }

        private bool _isFlashAirSelected;
        public bool IsFlashAirSelected
        {
            get { return _isFlashAirSelected; }
            set
            {
                // Returning early on an unchanged value means PropertyChanged is raised only on a
                // real change.
                if (_isFlashAirSelected == value)
                {
                    return;
                }

                _isFlashAirSelected = value;
                OnPropertyChanged(() => IsFlashAirSelected);
            }
        }

        public HelpVideosViewModel(IRegionManager regionManager, IUserSettingsService userSettings)
        {
            _regionManager = regionManager;
            _userSettings = userSettings;
            BackCommand = new DelegateCommand(OnBack);
            SetupCommand = new DelegateCommand(OnSetup);
            ConnectingCommand = new DelegateCommand(OnConnecting);
            CardSetFlashAirCommand = new DelegateCommand(OnCardSetFlashAir);
            CardSetEzShareCommand = new DelegateCommand(OnCardSetEzShare);
            PhotoStepsCommand = new DelegateCommand(OnPhotoSteps);
            
            SetupImage = "./Res/Help/Setup.png".GetResourceFilePath();
            ConnectingImage = "./Res/Help/Connecting.png".GetResourceFilePath();
            CardSetFlashAirImage = "./Res/Help/CardSetFlashAir.png".GetResourceFilePath();
            CardSetEzShareImage = "./Res/Help/CardSetEzShare.png".GetResourceFilePath();
            PhotoStepsImage = "./Res/Help/PhotoSteps.png".GetResourceFilePath();
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // True only when the stored SD card type is FlashAir. Any other card type gives false.
            IsFlashAirSelected = (_userSettings.SDCardModelValue.SDCard == Models.SDCardType.FlashAir);
            // The setter stays silent when the value is unchanged. This explicit raise makes
            // bindings re-read the flag on every visit, even when the value is the same as before.
            RaisePropertyChanged(nameof(IsFlashAirSelected));
        }

        /// <summary>
        /// Returning true lets Prism reuse this existing instance whenever the view is navigated to
        /// again. Because of that, OnNavigatedTo, not the constructor, is where per-visit state is
        /// refreshed.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext) => true;

        public void OnNavigatedFrom(NavigationContext navigationContext) { }

        private void OnBack()
        {
            // Goes back one level to the help menu, not to the home screen.
            _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.HelpView);
        }

        private void OnSetup()
        {
            VideoView("Setup.mp4");
        }

        private void OnConnecting()
        {
            VideoView("Connecting.mp4");
        }

        private void OnCardSetFlashAir()
        {
            VideoView("CardSetFlashAir.mp4");
        }

        private void OnCardSetEzShare()
        {
            VideoView("CardSetEzShare.mp4");
        }

        private void OnPhotoSteps()
        {
            VideoView("PhotoSteps.mp4");
        }

        /// <summary>
        /// The file argument is only a bare name such as "Setup.mp4". Turning it into a playable
        /// path is left to the video view that receives it.
        /// </summary>
        private void VideoView(string file)
        {
            // The key is the full type name of HelpFileNavParam. A receiver that looks the
            // parameter up by key must use the same string.
            var navigationParameters = new NavigationParameters
            {
                {
                    typeof(HelpFileNavParam).ToString(),
                    new HelpFileNavParam
                    {
                        HelpFile = file
                    }
                }
            };
            // Switches the home region to the video view and carries the parameter set built
            // above.
            _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.VideoView, navigationParameters);
        }
    }
}
