/*
 * Runs the maintenance screen's update check against a remote service that reports version 99.1.
 * It records the popup the screen opens through the region manager and checks that a version of
 * two parts is offered for install.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using JALNENIX.Infrastructure.NavParams;
using JALNENIX.Modules.User.ViewModels;
using JALNENIX.Services.AppLanguages;
using JALNENIX.Services.Logging;
using JALNENIX.Services.RemoteUpdate;
using JALNENIX.Tests.Program.Settings;
using Prism.Events;
using Prism.Regions;
using Xunit;

namespace JALNENIX.Tests.Program.Maintenance
{
    public class MaintenanceViewModelTests
    {
        [Fact]
        public void CheckUpdates_AVersionOfMajorAndMinorOnly_IsOfferedForInstall()
        {
            var appLanguagesService = new AppLanguagesService(null);
            appLanguagesService.SetCurrentLanguage("en-US");
            var regionManager = new PopupRecorder();
            // Records the user-service calls in its own list; the test does not check them.
            var userService = new SettingsViewModelTests.UserServiceRecorder { Calls = new List<string>() };
            // The other dependencies are passed as null.
            var viewModel = new MaintenanceViewModel(regionManager, null, userService, appLanguagesService, new NLogLogger(), null, new EventAggregator(), null, new RemoteVersion());

            viewModel.CheckUpdatesCommand.Execute(null);

            // Assert.Single also requires exactly one popup, not a second one for an error.
            Assert.StartsWith("Version 99.1 is available", Assert.Single(regionManager.Messages));
        }

        /// <summary>
        /// Answers the update check with a version of two parts.
        /// </summary>
        private class RemoteVersion : IRemoteUpdateService
        {
            /// <summary>
            /// Returns its own name, which GetLatestVersion never returns here.
            /// </summary>
            public string NoInternetConnection => nameof(NoInternetConnection);
            public Task<string> GetLatestVersion() => Task.FromResult("99.1");
            /// <summary>
            /// Throwing makes the test fail if the screen starts or cancels a download.
            /// </summary>
            public bool Download(string filename, Action downloadCompletedCallback) => throw new NotImplementedException();
            public void CancelDownload() => throw new NotImplementedException();
        }

        /// <summary>
        /// Records the messages of the popups the screen opens.
        /// </summary>
        private class PopupRecorder : IRegionManager
        {
            public List<string> Messages { get; } = new List<string>();

            public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters)
            {
                // The popup's first navigation parameter must be a ConfirmationMessageNavParam;
                // otherwise the cast throws and the test fails.
                Messages.Add(((ConfirmationMessageNavParam)navigationParameters.First().Value).Message);
            }

            /// <summary>
            /// Any other use of the region manager throws.
            /// </summary>
            public IReadOnlyDictionary<string, IRegion> Regions => throw new NotImplementedException();
            public void RequestNavigate(string regionName, string source) => throw new NotImplementedException();
            public IRegionManager RegisterViewWithRegion(string regionName, Type viewType) => throw new NotImplementedException();
        }
    }
}
