/*
 * Holds a replaceable SettingsModel that can be saved or restored, and looks up boolean, integer
 * and visibility values by name.
 */
using JALNENIX.Modules.User.Models;

namespace JALNENIX.Modules.User.Services
{
    public interface ISettingsService
    {
        void SaveSettings();

        SettingsModel SettingsModelValue { get; set; }

        void Restore();
        bool GetBool(string name);
        int GetInt(string name);
        bool IsVisible(string name);
    }
}
