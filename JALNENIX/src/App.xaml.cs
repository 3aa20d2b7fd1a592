/*
 * Wires up the Prism/Unity application: RegisterTypes loads the NLog configuration, registers the
 * services as singletons or ready-built instances, and then calls InitializeApp. InitializeApp
 * logs startup, moves the working directory to the executable's folder and kills any other process
 * with the same name. Prism calls RegisterTypes before ConfigureModuleCatalog and before
 * CreateShell. So all of this is done before the two user modules are added and before MainWindow
 * is resolved. Unhandled dispatcher exceptions are logged once and end the application, and the
 * exit handler ends the process with code 0.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using JALNENIX.Modules.User;
using JALNENIX.Modules.User.Services;
using JALNENIX.Modules.UserNotification;
using JALNENIX.Services.AppLanguages;
using JALNENIX.Services.EZShare;
using JALNENIX.Services.FlashAir;
using JALNENIX.Services.ImageProcessing;
using JALNENIX.Services.Logging;
using JALNENIX.Services.Printer;
using JALNENIX.Services.Products;
using JALNENIX.Services.RemoteUpdate;
using NLog;
using NLog.Config;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Unity;

namespace JALNENIX
{
    public partial class App : PrismApplication
    {
        /// <summary>
        /// Resolved once during registration and kept for the exception and exit handlers; the
        /// null-conditional calls skip logging if it was never set.
        /// </summary>
        private ILoggerFacade? _loggerFacade;
        /// <summary>
        /// Set by the first unhandled exception so that any later one skips the logging, Handled
        /// and Shutdown steps.
        /// </summary>
        private bool _errorExit;
        protected override Window CreateShell()
        {
            return Container.Resolve<MainWindow>();
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Built from the base directory rather than a relative path, so the config is found
            // whatever the current directory is at this point.
            LogManager.Configuration = new XmlLoggingConfiguration(AppContext.BaseDirectory + "NLog.config");
            // Lets other types receive the container itself through injection.
            containerRegistry.RegisterInstance(Container);
            
            containerRegistry.Register<ILoggerFacade, NLogLogger>();
            // Resolved straight after registration so the same logger can be passed to
            // ImageProcessing below and used by InitializeApp.
            _loggerFacade = Container.Resolve<ILoggerFacade>();
            containerRegistry.RegisterInstance<IAppLanguagesService>(new AppLanguagesService("./Res/Languages/AppSupportedLangs.json"));

            // Biometrics
            containerRegistry.RegisterSingleton<IBiometricsService, BiometricsService>();
            containerRegistry.RegisterInstance<IImageProcessing>(new ImageProcessing(_loggerFacade));

            containerRegistry.RegisterSingleton<IProductService, ProductService>();
            containerRegistry.RegisterSingleton<IUserSettingsService, UserSettingsService>();
            containerRegistry.RegisterSingleton<ISettingsService, SettingsService>();
            containerRegistry.RegisterSingleton<IPrinterService, PrinterService>();
            containerRegistry.RegisterSingleton<ICustomTemplatesService, CustomTemplatesService>();
            containerRegistry.RegisterSingleton<ISessionImageService, SessionImageService>();
            containerRegistry.RegisterSingleton<ISdCardService, SdCardService>();
            // FlashAir
            containerRegistry.RegisterInstance<IFlashAirSettingsService>(new FlashAirSettingsService("FlashAirSettings.json"));

            // EZCardShare
            containerRegistry.RegisterSingleton<IEzAutoDownloadService, EzAutoDownloadService>();
            containerRegistry.RegisterSingleton<IFlashAirService, FlashAirService>();
            containerRegistry.RegisterSingleton<IEZCardService, EZCardService>();

            containerRegistry.RegisterSingleton<IManagementService, ManagementService>();
            containerRegistry.RegisterSingleton<IRemoteUpdateService, RemoteUpdateService>();
            // Runs inside RegisterTypes, so old instances are killed and the working directory is
            // set before the shell window is created.
            InitializeApp();
        }


        protected override void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
            // WhenAvailable makes Prism initialize both modules at startup instead of waiting for
            // an on-demand load.
            moduleCatalog.AddModule<UserNotificationModule>(nameof(UserNotificationModule), InitializationMode.WhenAvailable);
            moduleCatalog.AddModule<UserModule>(nameof(UserModule), InitializationMode.WhenAvailable);
            base.ConfigureModuleCatalog(moduleCatalog);
        }

        #region Exception


        private void App_OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            if (!_errorExit)
            {
                _errorExit = true;
                _loggerFacade?.Fatal(e.Exception, "Application has error {0}");

                // Marking the exception handled keeps WPF from ending the process itself, so the
                // exit goes through Shutdown and the Exit handler path.
                e.Handled = true;
                Shutdown();
            }
        }

        private void App_OnExit(object sender, ExitEventArgs e)
        {
            _loggerFacade?.Info("Exiting application...");
            // Ends the process with exit code 0 even if foreground threads are still running.
            Environment.Exit(0);
        }
        #endregion

        private void InitializeApp()
        {
            _loggerFacade?.Info("Starting application...");
            _loggerFacade?.Info("System Version: " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
            var p = Process.GetCurrentProcess().MainModule;
            if (p != null)
            {
                // Relative paths used after this point resolve against the executable's folder,
                // whatever folder the app was launched from; a null directory name throws.
                Directory.SetCurrentDirectory(Path.GetDirectoryName(p.FileName) ?? throw new InvalidOperationException());
            }
            KillOldApps();
        }

        private void KillOldApps()
        {
            try
            {
                var curProcess = Process.GetCurrentProcess();
                _loggerFacade?.Info("Look for process " + curProcess.ProcessName + ".exe");
                // Matching is by process name only, so any process with this name counts, wherever
                // its executable lives.
                var processList = Process.GetProcessesByName(curProcess.ProcessName);
                _loggerFacade?.Info("Found " + processList.Length + " processes");

                foreach (var process in processList)
                {
                    if (process.Id != curProcess.Id)
                    {
                        _loggerFacade?.Info(string.Format("Killing process id {0}", process.Id));
                        process.Kill();
                    }
                }
            }
            catch (Exception ex)
            {
                // A failing Kill ends the loop, so processes later in the list are not attempted.
                _loggerFacade?.Warn("Killing existed apps exception " + ex);
            }
        }
    }
}
