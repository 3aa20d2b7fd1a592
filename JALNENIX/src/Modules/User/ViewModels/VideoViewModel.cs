/*
 * Plays a help video chosen elsewhere: on navigation it turns the HelpFileNavParam's file name
 * into a resource path under ./Res/Help, which the view binds to. Back returns the home region to
 * the help videos list. ResetTimeout stores the current time as the user settings timeout.
 */
using System;
using System.Linq;
using JALNENIX.Infrastructure;
using JALNENIX.Infrastructure.NavParams;
using JALNENIX.Modules.User.Services;
using JALNENIX.Services.Extensions;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace JALNENIX.Modules.User.ViewModels
{
    public class VideoViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private readonly IUserSettingsService _userSettingsService;

        private string _videoFile;

        public string VideoFile
        {
            get => _videoFile;
            set
            {
                if (string.Equals(_videoFile, value, StringComparison.Ordinal))
                {
                    return;
                }

                _videoFile = value;
                OnPropertyChanged();
            }
        }

        public DelegateCommand BackCommand { get; }

        public VideoViewModel(
            IRegionManager regionManager,
            IUserSettingsService userSettingsService)
        {
            _regionManager = regionManager;

            _userSettingsService = userSettingsService;

            BackCommand = new DelegateCommand(OnBack);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Takes the first parameter whatever its key; First throws when there are none. A
            // first parameter of any other type leaves VideoFile as it was from the previous
            // visit.
            var helpFileNavParam = navigationContext.Parameters.First();

            if (helpFileNavParam.Value is HelpFileNavParam model)
            {
                VideoFile = $"./Res/Help/{model.HelpFile}".GetResourceFilePath();
            }
        }

        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        private void OnBack()
        {
            _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.HelpVideosView);
        }

        public void ResetTimeout()
        {
            // Stores the local time of the call, not UTC.
            _userSettingsService.Timeout = DateTime.Now;
        }
    }
}
