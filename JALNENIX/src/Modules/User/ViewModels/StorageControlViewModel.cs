using JALNENIX.Services.AppLanguages;
using Prism.Mvvm;

namespace JALNENIX.Modules.User.ViewModels
{
    /// <summary>
    /// One storage gauge of the maintenance screen. The values are assigned first, then Update
    /// refreshes the view.
    /// </summary>
    public class StorageControlViewModel : BindableBase
    {
        private readonly IAppLanguagesService _appLanguagesService;

        /// <summary>
        /// Capacity and free space in GiB.
        /// </summary>
        public double Capacity { get; set; }
        public double FreeSpace { get; set; }
        /// <summary>
        /// Key of the gauge's label in section Storage.
        /// </summary>
        public string KeyValue { get; set; }
        public bool IsCameraConnected { get; set; }

        public string Title => KeyValue == null ? null : _appLanguagesService.ViewTextConverter.GetString("Storage", KeyValue, _appLanguagesService.CurrentAppSupportedLang.CultureInfo);
        public double UsedSpace => Capacity - FreeSpace;

        public StorageControlViewModel(IAppLanguagesService appLanguagesService)
        {
            _appLanguagesService = appLanguagesService;
        }

        /// <summary>
        /// An empty name tells the view that every property changed, the label included.
        /// </summary>
        public void Update()
        {
            RaisePropertyChanged(string.Empty);
        }
    }
}
