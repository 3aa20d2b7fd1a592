/*
 * Lists print jobs in three collections, completed, pending and failed, taken from the user
 * service's print-queue dictionary keyed by PrintStatus. Each navigation to the view and each
 * Refresh command copies the current lists into new ObservableCollections. Those replace the bound
 * properties, so the view rebinds to a fresh snapshot. Back navigates the home region to the home
 * view.
 */
using System.Collections.ObjectModel;
using IXVONO.I18N;
using JALNENIX.Infrastructure;
using JALNENIX.Modules.User.Models;
using JALNENIX.Modules.User.Services;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;

namespace JALNENIX.Modules.User.ViewModels
{
    public class PrintQueueViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private readonly IUserService _userService;

        private ObservableCollection<PrintQueueModel> _completedPrintQueueModels;
        public ObservableCollection<PrintQueueModel> CompletedPrintQueueModels
        {
            get => _completedPrintQueueModels;
            set
            {
                // Equality here is by reference, and each refresh builds a new collection, so
                // every refresh raises PropertyChanged.
                if (Equals(CompletedPrintQueueModels, value)) return;
                _completedPrintQueueModels = value;
                RaisePropertyChanged();
            }
        }

        private ObservableCollection<PrintQueueModel> _pendingPrintQueueModels;
        public ObservableCollection<PrintQueueModel> PendingPrintQueueModels
        {
            get => _pendingPrintQueueModels;
            set
            {
                if (Equals(PendingPrintQueueModels, value)) return;
                _pendingPrintQueueModels = value;
                RaisePropertyChanged();
            }
        }

        private ObservableCollection<PrintQueueModel> _failedPrintQueueModels;
        public ObservableCollection<PrintQueueModel> FailedPrintQueueModels
        {
            get => _failedPrintQueueModels;
            set
            {
                if (Equals(FailedPrintQueueModels, value)) return;
                _failedPrintQueueModels = value;
                RaisePropertyChanged();
            }
        }

        public DelegateCommand BackCommand { get; }
        public DelegateCommand RefreshCommand { get; }


        public PrintQueueViewModel(IRegionManager regionManager, IUserService userService)
        {
            _regionManager = regionManager;
            _userService = userService;
            BackCommand = new DelegateCommand(OnBack);
            RefreshCommand = new DelegateCommand(OnRefresh);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Refreshing on every navigation keeps the reused instance up to date.
            OnRefresh();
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
            _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.HomeView);
        }

        private void OnRefresh()
        {
            // A status missing from the dictionary leaves its collection unchanged, which means
            // null until that status first appears.
            if (_userService.PrintQueueModels.ContainsKey(PrintStatus.Completed))
            {
                // The new collection is a snapshot: later changes to the service's list do not
                // show until the next refresh.
                CompletedPrintQueueModels = new ObservableCollection<PrintQueueModel>(_userService.PrintQueueModels[PrintStatus.Completed]);
            }

            if (_userService.PrintQueueModels.ContainsKey(PrintStatus.Pending))
            {
                PendingPrintQueueModels = new ObservableCollection<PrintQueueModel>(_userService.PrintQueueModels[PrintStatus.Pending]);
            }

            if (_userService.PrintQueueModels.ContainsKey(PrintStatus.Failed))
            {
                FailedPrintQueueModels = new ObservableCollection<PrintQueueModel>(_userService.PrintQueueModels[PrintStatus.Failed]);
            }
        }
    }
}
