/*
 * Displays a help PDF chosen through navigation and goes back to the help view on Back.
 * OnNavigatedTo reads the file named by the HelpFileNavParam from the Res/Help folder. It wraps
 * the file's bytes in a memory stream and loads them into a Telerik PdfDocumentSource, which the
 * view binds to. A load failure is logged and leaves the previous document in place. Back clears
 * the document and then navigates the home region to the help view.
 */
using System;
using System.IO;
using System.Linq;
using JALNENIX.Infrastructure;
using JALNENIX.Infrastructure.NavParams;
using JALNENIX.Services.Extensions;
using JALNENIX.Services.Logging;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Regions;
using Telerik.Windows.Documents.Fixed;
using Telerik.Windows.Documents.Fixed.FormatProviders;

namespace JALNENIX.Modules.User.ViewModels
{
    public class PdfViewModel : BindableBase, INavigationAware
    {
        private readonly IRegionManager _regionManager;
        private readonly ILoggerFacade _loggerFacade;
        public DelegateCommand BackCommand { get; }

        private PdfDocumentSource _pdfDocument;
        public PdfDocumentSource PdfDocument
        {
            get => _pdfDocument;
            set
            {
                if (Equals(_pdfDocument, value)) return;
                _pdfDocument = value;
                RaisePropertyChanged();
            }
        }

        public PdfViewModel(IRegionManager regionManager, ILoggerFacade loggerFacade)
        {
            _regionManager = regionManager;
            _loggerFacade = loggerFacade;
            BackCommand = new DelegateCommand(OnBack);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            var parameters = navigationContext.Parameters.First();
            if (parameters.Value is HelpFileNavParam helpFileNavParam)
            {
                try
                {
                    // Reading all the bytes first means the document does not keep the file open;
                    // the relative path is resolved through GetResourceFilePath.
                    MemoryStream ms = new(File.ReadAllBytes($"./Res/Help/{helpFileNavParam.HelpFile}".GetResourceFilePath()));
                    // AllAtOnce parses the whole document on load instead of page by page when
                    // pages are needed.
                    FormatProviderSettings settings = new(ReadingMode.AllAtOnce);
                    PdfDocument = new PdfDocumentSource(ms, settings);
                }
                catch (Exception e)
                {
                    // A missing file or an unreadable PDF ends up here, and PdfDocument keeps its
                    // earlier value.
                    _loggerFacade.Error(e, "Unable to load PDF file");
                }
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
            PdfDocument = null;
            _regionManager.RequestNavigate(RegionTokens.HomeRegion.ToString(), UserModule.HelpView);
        }
    }
}
