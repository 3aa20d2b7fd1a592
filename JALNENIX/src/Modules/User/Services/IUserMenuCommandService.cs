/*
 * Exposes the user menu's four Prism DelegateCommands as settable properties, so another component
 * can assign them.
 */
using Prism.Commands;

namespace JALNENIX.Modules.User.Services
{
    public interface IUserMenuCommandService
    {
        DelegateCommand PrintQueueCommand { get; set; }
        DelegateCommand MaintenanceCommand { get; set; }
        DelegateCommand SettingsCommand { get; set; }
        DelegateCommand HelpCommand { get; set; }
    }
}
