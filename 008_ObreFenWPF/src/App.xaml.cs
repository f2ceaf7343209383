/*
 * Starts the application as a single instance: a named mutex stops a second copy. A splash window
 * reports progress while a background task sets up language, telemetry, updates and the database,
 * and the main window replaces the splash once the service is ready. Unhandled exceptions from
 * every source go to telemetry and the file log. On exit a global cancellation token is cancelled
 * and the logs are disposed.
 */
using ObreFen.Common;
using ObreFen.Service;
using ObreFen.Telemetry.Core;
using System;
using System.Diagnostics;
using System.Runtime;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace ObreFen.WPF
{
    /// <summary>
    /// Логика взаимодействия для App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Fixed system-wide mutex name shared by every running copy.
        /// </summary>
        private const string MutexName = "ObreFen.WPF.UI-265dc714-ae85-4f03-be67-aab329e7553a";
        /// <summary>
        /// The static field keeps the mutex referenced for the process lifetime, so the instance
        /// check holds while the first copy runs.
        /// </summary>
        private static Mutex _mutex;
        private static StringBuilder _logInMemory;
        private static CancellationTokenSource _cancellationTokenSource;

        /// <summary>
        /// Created lazily on first access.
        /// </summary>
        public static StringBuilder LogInMemory
        {
            get {

                return _logInMemory ?? (_logInMemory = new StringBuilder());
            }
        }

        /// <summary>
        /// Cancelled in App_Exit, letting long-running work stop on shutdown.
        /// </summary>
        public static CancellationToken GlobalCancellationToken
        {
            get
            {
                return _cancellationTokenSource.Token;
            }
        }

        static App()
        {
            _cancellationTokenSource = new CancellationTokenSource();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {            
            // With initial ownership requested, isNewInstance false means another copy already
            // holds the name, so this copy shuts down before any window appears.
            _mutex = new Mutex(true, MutexName, out bool isNewInstance);
            if (!isNewInstance)
            {
                Shutdown();
                return;
            }
            // The saved language is applied before the first localized text.
            LanguageManager.Instance.ApplySavedLanguage(SettingsModel.Instance.Language);
            SplashScreenWindow splashScreen = new SplashScreenWindow();
            // The splash becomes MainWindow before the exception handlers are attached, because
            // they read MainWindow.Dispatcher.
            MainWindow = splashScreen;
            splashScreen.Show();
            Exit += App_Exit;
            splashScreen.ProgressMessage = LocalizationHelper.GetMessageByKey("Splash.InitLogs");
            ServerLog log = LogManager.ServerLog;

            splashScreen.ProgressMessage = LocalizationHelper.GetMessageByKey("Splash.ExceptionHandling");
            SubcribeUnhandledExceptions(log);
                        
            Task.Run(() => {
                // Touching the instance sets up languages before the first localized progress
                // message.
                var _ = LanguageManager.Instance;
                splashScreen.ProgressMessage = LocalizationHelper.GetMessageByKey("Splash.InitTelemetry");
                TelemetryProvider.InitializeTelemetry();
                
                splashScreen.ProgressMessage = LocalizationHelper.GetMessageByKey("Splash.RunUpdateService");
                ApplicationUpdater.Run();
                splashScreen.ProgressMessage = LocalizationHelper.GetMessageByKey("Splash.UpdateDatabase");

                IResult result;

                IObreFenService service;
                // UseDebugService swaps in the mock service; either one must pass migrations
                // before the main window is built.
                if (!SettingsModel.Instance.UseDebugService)
                {
                    service = new ObreFenService(log);
                }                
                else
                {
                    service = new ObreFenMockSevice();
                }

                var alphaService = service;

                result = alphaService.InitDbAndApplyMigrations(log);

                // A failed migration shows its message on the splash and in a message box, then
                // closes the splash without creating the main window.
                if (!result.Ok)
                {
                    splashScreen.ProgressMessage = result.Message;
                    Dispatcher.Invoke(() => {
                        MessageBox.Show(splashScreen, result.Message);
                        splashScreen.Close();
                    });

                    return;
                }

                splashScreen.ProgressMessage = LocalizationHelper.GetMessageByKey("Splash.Starting");
                // The main window is created on the UI thread, while the 4-second wait runs on the
                // thread pool so the UI stays responsive with the splash up. The main window is
                // shown before the splash closes, so a window stays open throughout.
                Dispatcher.Invoke(async () => {
                    MainWindow window = new MainWindow(log, alphaService);
                    MainWindow = window;
                    await Task.Run(() => 
                    {
                        Thread.Sleep(4000);
                    });
                    window.Show();
                    splashScreen.Close();
                });
            });
        }

        private void App_Exit(object sender, ExitEventArgs e)
        {
            _cancellationTokenSource.Cancel();
            // Settings changed on the settings screen are kept when the app is closed from it.
            SettingsModel.Instance.SaveChanges();
            LogManager.DisposeLogs();
        }

        /// <summary>
        /// Dispatcher handlers mark exceptions handled so the UI keeps running, and unobserved task
        /// exceptions are marked observed. The AppDomain handler only reports, as that event cannot
        /// stop the process from terminating.
        /// </summary>
        private void SubcribeUnhandledExceptions(FileLog log)
        {
            AppDomain.CurrentDomain.UnhandledException +=
                (s, e) => HandleException(log, e.ExceptionObject as Exception);

            MainWindow.Dispatcher.UnhandledException +=
                (s, e) =>
                {
                    HandleException(log, e.Exception);
                    e.Handled = true;
                };

            Current.DispatcherUnhandledException +=
                (s, e) =>
                {
                    HandleException(log, e.Exception);
                    e.Handled = true;
                };

            TaskScheduler.UnobservedTaskException +=
                (s, e) => {
                    HandleException(log, e.Exception);
                    e.SetObserved();
                };
        }

        /// <summary>
        /// If reporting or logging throws, both the original and the new exception are written to
        /// the Windows event log instead.
        /// </summary>
        private void HandleException(FileLog log, Exception ex)
        {
            try
            {
                TelemetryProvider.ReportException(ex);
                log.Exception(ex);
                log.Flush();
            }
            catch(Exception e)
            {
                EventLog.WriteEntry("Obrefen Server", ExceptionMessageHelper.GetFullExceptionMessageWithStackTrace(ex), EventLogEntryType.Error);
                EventLog.WriteEntry("Obrefen Server", ExceptionMessageHelper.GetFullExceptionMessageWithStackTrace(e), EventLogEntryType.Error);
            }
            
        }
    }
}
