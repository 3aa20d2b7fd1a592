/*
 * Exposes six Prism DelegateCommands for the user menu, each created once in the constructor and
 * bound to a private handler. Five handlers navigate the region named by the HomeRegion token to a
 * view named in UserModule. Image selection instead raises a flag on the user service and
 * publishes an event.
 */
using JALNENIX.Infrastructure;
using JALNENIX.Infrastructure.PubSubEvents;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
using System.Collections.Generic;
using System.IO;

namespace JALNENIX.Modules.User.Services
{
    public class UserMenuCommandService : IUserMenuCommandService
    {
        private readonly IRegionManager _regionManager;
        private readonly IEventAggregator _eventAggregator;
        private readonly IUserService _userService;

        public UserMenuCommandService(IRegionManager regionManager, IEventAggregator eventAggregator, IUserService userService)
        {
            this._regionManager = regionManager;
            this._eventAggregator = eventAggregator;
            this._userService = userService;

            // No can-execute check is given, so each command is always enabled; replacing a
            // command through its settable property drops the handler bound here.
            ImageSelectionCommand = new DelegateCommand(OnImageSelectionCommandExecuted);
            PrintQueueCommand = new DelegateCommand(OnPrintQueueCommandExecuted);
            MaintenanceCommand = new DelegateCommand(OnMaintenanceCommandExecuted);
            CustomTemplatesCommand = new DelegateCommand(OnCustomTemplatesCommandExecuted);
            SettingsCommand = new DelegateCommand(OnSettingsCommandExecuted);
            HelpCommand = new DelegateCommand(OnHelpCommandExecuted);
        }

        public DelegateCommand ImageSelectionCommand { get; set; }
        public DelegateCommand PrintQueueCommand { get; set; }
        public DelegateCommand MaintenanceCommand { get; set; }
        public DelegateCommand CustomTemplatesCommand { get; set; }
        public DelegateCommand SettingsCommand { get; set; }
        public DelegateCommand HelpCommand { get; set; }

        private void OnImageSelectionCommandExecuted()
        {
            // The flag is raised before the publish, so any subscriber reacting to the event
            // already sees image selection as active.
            this._userService.IsImageSelectionActive = true;
            // Publishes an empty file list, so receivers get no preselected files.
            this._eventAggregator.GetEvent<ImageSelectionEvent>().Publish(new List<FileInfo>());
        }
        private void OnPrintQueueCommandExecuted()
        {
            // The region is named by the token's string form; the other navigation handlers differ
            // only in their target view.
            this._regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.PrintQueueView);
        }
        private void OnMaintenanceCommandExecuted()
        {
            this._regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.MaintenanceView);
        }
        private void OnCustomTemplatesCommandExecuted()
        {
            this._regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.TemplatesView);
        }
        private void OnSettingsCommandExecuted()
        {
            this._regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.SettingsView);
        }
        private void OnHelpCommandExecuted()
        {
            this._regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.HelpView);
        }
    }
}
