/*
 * Shows the statistics of a finished game session and exports them in four ways: as a PDF, as
 * rendered page images to Facebook, as images plus a generated PDF to VKontakte, and as an emailed
 * PDF attachment. It also edits the session's fiscal statistics. Navigated takes the session
 * statistics from the navigation arguments and loads the fiscal data from the service. Every other
 * member depends on that state. Each social or email export captures the calling thread's
 * dispatcher and creates a uniquely named temp folder. It then does its work in Task.Run, showing
 * the overlay and indicators of the ModalController singleton. Its finally block deletes the
 * folder and hides the UI, and any exception is shown as a message.
 */
using System;
using System.Collections.Generic;
using ObreFen.Common;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using DotNetKit.Windows.Controls;
using System.IO;
using ObreFen.WPF.Common;
using ObreFen.Common.Models;
using Facebook.Api;
using VKontakte.Api;
using Social.Core;
using System.Windows.Controls;
using System.Windows;
using ObreFen.Service;

namespace ObreFen.WPF
{
    public class GameSessionResultsViewModel : NavigationViewModel
    {
        private readonly IObreFenService _service;
        /// <summary>
        /// This holds null until Navigated has loaded it from the service. EditFiscalStats replaces
        /// it after a successful save.
        /// </summary>
        private IFiscalStatisticDataContract _fiscalStats;
        /// <summary>
        /// These public fields back the HasFieldDevicesInGame and SessionStatsModel properties.
        /// Writing them directly skips change notification.
        /// </summary>
        public bool _hasFieldDevicesInGame;
        public GameSessionStatisticViewModel _sessionStatsModel;

        public RelayCommand ExportPdfCommand
        {
            get;
            set;
        }

        public RelayCommand EditFiscalStatsCommand
        {
            get;
            set;
        }

        public RelayCommand ExportToFacebookCommand
        {
            get;
            set;
        }

        public RelayCommand ExportToVKontakteCommand
        {
            get;
            set;
        }

        public RelayCommand SendEmailCommand
        {
            get;
            set;
        }

        /// <summary>
        /// Только для дезайнера
        /// </summary>
        public GameSessionResultsViewModel() : base(null)
        {
        }

        /// <summary>
        /// Wires each command to its action. The designer constructor leaves all commands null.
        /// </summary>
        public GameSessionResultsViewModel(NavigationController navigationController, IObreFenService service)
            : base(navigationController)
        {
            _service = service;
            ExportPdfCommand = new RelayCommand((x) => ExportPdf());
            EditFiscalStatsCommand = new RelayCommand((x) => EditFiscalStats());
            ExportToFacebookCommand = new RelayCommand((x) => ExportToFacebook());
            ExportToVKontakteCommand = new RelayCommand((x) => ExportToVKontakte());
            SendEmailCommand = new RelayCommand((x) => SendResultsEmail());
        }

        /// <summary>
        /// The dialog returns null when cancelled, and nothing is saved in that case. After a save,
        /// the record is read back from the service so _fiscalStats holds the stored version.
        /// SessionStatsModel must already be set by Navigated.
        /// </summary>
        private async void EditFiscalStats()
        {
            await Task.Run(async () =>
            {
                var updatedFiscalStats = ModalController.Instance.ShowFiscalDataSessionHistory(_fiscalStats);
                if (updatedFiscalStats != null)
                {
                    _fiscalStats = updatedFiscalStats;
                    await _service.SaveFiscalStatistic(_fiscalStats);
                    _fiscalStats = await _service.GetFiscalStatisticForSession(SessionStatsModel.Id);
                }
            });
        }

        /// <summary>
        /// Any other argument type is ignored, and the view keeps its previous state.
        /// </summary>
        public override async void Navigated(INavigationArguments navigationArgs)
        {
            GameSessionStatisticNavigationArguments args = (navigationArgs as GameSessionStatisticNavigationArguments);
            if (args == null)
            {
                return;
            }

            // Геттер этого св-ва создаёт список устройств участников по-новой, поэтому читаем его только один раз
            SessionStatsModel = args.SessionStats;

            // This is true if any game in the session included field devices.
            HasFieldDevicesInGame = SessionStatsModel.GameStatistics.Any(x => x.HasFieldDevices);
            // The fiscal data arrives after this await. Until then, EditFiscalStats works with
            // null.
            _fiscalStats = await _service.GetFiscalStatisticForSession(SessionStatsModel.Id);
        }

        /// <summary>
        /// This view holds nothing that needs releasing on leave.
        /// </summary>
        public override void NavigatedFrom()
        {
        }

        public bool HasFieldDevicesInGame
        {
            get { return _hasFieldDevicesInGame; }
            set { SetField(ref _hasFieldDevicesInGame, value); }
        }

        public GameSessionStatisticViewModel SessionStatsModel
        {
            get { return _sessionStatsModel; }
            set { SetField(ref _sessionStatsModel, value); }
        }

        private void ExportPdf()
        {
            // The current thread's dispatcher is passed on for rendering.
            Dispatcher resultDispatcher = Dispatcher.CurrentDispatcher;
            var mvm = ModalController.Instance;
            ExportToPdf.Export(SessionStatsModel, this, resultDispatcher, mvm);
        }


        /// <summary>
        /// Publishes only the first sheets, as images, to Facebook. If there is no ModalController,
        /// it returns silently.
        /// </summary>
        public void ExportToFacebook()
        {
            ModalController mvm = ModalController.Instance;
            if (mvm == null)
            {
                return;
            }

            ISocialProgressNotifier progressNotifier = mvm;

            string tempLocation = Path.GetTempPath();
            // The "N" GUID format gives 32 hex digits, so each export gets its own folder. The
            // finally block deletes it recursively.
            string tempDirectory = Path.Combine(tempLocation, "renvilix_temp_" + Guid.NewGuid().ToString("N"));
            if (!Directory.Exists(tempDirectory))
            {
                Directory.CreateDirectory(tempDirectory);
            }

            // Captured before Task.Run. Dispatcher.CurrentDispatcher called on a pool thread would
            // return that thread's own dispatcher instead.
            Dispatcher resultDispatcher = Dispatcher.CurrentDispatcher;
            WpfObservableRangeCollection<DeviceSummaryStatisticViewModel> deviceStats = SessionStatsModel.DeviceSummaryStatistics;
            PdfSheets mainSheet = ExportToPdf.GetSheets(SessionStatsModel.GameStatistics, deviceStats, this);
            PdfSheets firstSheets = ExportToPdf.GetFirstSheets(SessionStatsModel.GameStatistics, null);

            Task.Run(async () =>
            {
                try
                {
                    mvm.ShowModalOverlay();
                    progressNotifier.ShowUploadingIndicator();

                    string pubishToVKontakteTitle = LocalizationHelper.GetTitleByKey("Social.PubishToFacebook");
                    string okMessage = LocalizationHelper.GetMessageByKey("Social.PublishOk");
                    string errorMessage = LocalizationHelper.GetMessageByKey("Social.PublishError");

                    SettingsModel appSettings = SettingsModel.Instance;
                    // The ModalController instance supplies every UI callback the publisher needs.
                    SocialPublishRequestParameters requestParameters = new SocialPublishRequestParameters(mvm, mvm, mvm, mvm, mvm, appSettings, mvm, mvm);
                    List<string> imageFilePaths = ExportToPdf.RenderToImages(firstSheets, resultDispatcher, tempDirectory);
                    WebBrowser webBrowser = ModalController.Instance.WebBrowser;

                    FacebookPublisher facebookPublisher = new FacebookPublisher(new SocialPublishRequest(null, null, imageFilePaths), requestParameters, webBrowser);

                    // The loading indicator is hidden before publishing starts. The finally block
                    // hides it again, which also covers the exception path.
                    progressNotifier.HideLoadingIndicator();
                    SocialPublishResponse result = await facebookPublisher.PublishAsync(null, Application.Current.Dispatcher);

                    // Results other than Success and Error show no message.
                    if (result.Result == SocialPublishResult.Success)
                    {
                        mvm.ShowOkMessage(pubishToVKontakteTitle, okMessage);
                    }

                    if (result.Result == SocialPublishResult.Error)
                    {
                        mvm.ShowOkMessage(pubishToVKontakteTitle, errorMessage);
                    }
                }
                catch (Exception ex)
                {
                    mvm.ShowOkMessage(LocalizationHelper.ErrorTitle, ex.Message);
                }
                finally
                {
                    Directory.Delete(tempDirectory, true);
                    progressNotifier.HideLoadingIndicator();
                    mvm.HideModalOverlay();
                }
            });
        }

        /// <summary>
        /// Works like ExportToFacebook, with one difference. The request is built inside a callback
        /// passed to PublishAsync, which renders the full main sheet to a PDF in the temp folder.
        /// If the file was not produced, the callback shows a message and returns null instead of a
        /// request.
        /// </summary>
        public void ExportToVKontakte()
        {
            ModalController mvm = ModalController.Instance;
            if (mvm == null)
            {
                return;
            }

            ISocialProgressNotifier progressNotifier = mvm;

            string tempLocation = Path.GetTempPath();
            string tempDirectory = Path.Combine(tempLocation, "renvilix_temp_" + Guid.NewGuid().ToString("N"));
            if (!Directory.Exists(tempDirectory))
            {
                Directory.CreateDirectory(tempDirectory);
            }

            Dispatcher resultDispatcher = Dispatcher.CurrentDispatcher;
            WpfObservableRangeCollection<DeviceSummaryStatisticViewModel> deviceStats = SessionStatsModel.DeviceSummaryStatistics;
            PdfSheets mainSheet = ExportToPdf.GetSheets(SessionStatsModel.GameStatistics, deviceStats, this);
            PdfSheets firstSheets = ExportToPdf.GetFirstSheets(SessionStatsModel.GameStatistics, null);

            Task.Run(async () =>
            {
                try
                {
                    mvm.ShowModalOverlay();
                    progressNotifier.ShowUploadingIndicator();

                    string pubishToVKontakteTitle = LocalizationHelper.GetTitleByKey("Social.PubishToVkontakte");
                    string okMessage = LocalizationHelper.GetMessageByKey("Social.PublishOk");
                    string errorMessage = LocalizationHelper.GetMessageByKey("Social.PublishError");

                    SettingsModel appSettings = SettingsModel.Instance;
                    SocialPublishRequestParameters requestParameters = new SocialPublishRequestParameters(mvm, mvm, mvm, mvm, mvm, appSettings, mvm, mvm);
                    WebBrowser webBrowser = ModalController.Instance.WebBrowser;
                    VKontaktePublisher vkontaktePublisher = new VKontaktePublisher(null, requestParameters, webBrowser);
                    // The first sheets are rendered to images before publishing. They are reused
                    // in the request that the callback returns.
                    List<string> imageFilePaths = ExportToPdf.RenderToImages(firstSheets, resultDispatcher, tempDirectory);

                    progressNotifier.HideLoadingIndicator();

                    SocialPublishResponse result = await vkontaktePublisher.PublishAsync(() =>
                    {
                        string file = ExportToPdf.RenderToFile(mainSheet, resultDispatcher, mvm, tempDirectory, openAfterGenerated: false);
                        if (!File.Exists(file))
                        {
                            string pubishToVKontakteTitleInner = LocalizationHelper.GetTitleByKey("Social.PubishToVkontakte");
                            string msgCannotGenerateFile = LocalizationHelper.GetTitleByKey("Social.CannotGenerateFile");
                            mvm.ShowOkMessage(pubishToVKontakteTitle, msgCannotGenerateFile);
                            return null;
                        }

                        return new SocialPublishRequest(Path.GetFileName(file), file, imageFilePaths);
                    }, Application.Current.Dispatcher);

                    if (result.Result == SocialPublishResult.Success)
                    {
                        mvm.ShowOkMessage(pubishToVKontakteTitle, okMessage);
                    }

                    if (result.Result == SocialPublishResult.Error)
                    {
                        mvm.ShowOkMessage(pubishToVKontakteTitle, errorMessage);
                    }
                }
                catch (Exception ex)
                {
                    mvm.ShowOkMessage(LocalizationHelper.ErrorTitle, ex.Message);
                }
                finally
                {
                    Directory.Delete(tempDirectory, true);
                    progressNotifier.HideLoadingIndicator();
                    mvm.HideModalOverlay();
                }
            });
        }

        /// <summary>
        /// Asks for recipients, renders the full statistics to a PDF, and mails it with a
        /// language-specific HTML template as the body. The address dialog is seeded with the
        /// players taken from the device rows that have one.
        /// </summary>
        private void SendResultsEmail()
        {
            ModalController mvm = ModalController.Instance;
            if (mvm == null)
            {
                return;
            }

            ISocialProgressNotifier progressNotifier = mvm;

            string tempLocation = Path.GetTempPath();
            // This folder is created only after recipients are chosen. That is why the finally
            // block checks that it exists before deleting it.
            string tempDirectory = Path.Combine(tempLocation, "renvilix_temp_" + Guid.NewGuid().ToString("N"));

            Dispatcher resultDispatcher = Dispatcher.CurrentDispatcher;
            WpfObservableRangeCollection<DeviceSummaryStatisticViewModel> deviceStats = SessionStatsModel.DeviceSummaryStatistics;
            List<IPlayerDataContract> players = deviceStats.Where(x => x.Player != null).Select(x => x.Player).ToList();

            PdfSheets mainSheet = ExportToPdf.GetSheets(SessionStatsModel.GameStatistics, deviceStats, this);

            Task.Run(async () =>
            {
                try
                {
                    List<string> destinationEmails = mvm.ShowEditEmailsListDialog(new EditEmailsListViewModel(players));
                    // A cancelled dialog or an empty list ends the export without sending anything
                    // or showing an error.
                    if (destinationEmails == null || destinationEmails.Count == 0)
                    {
                        return;
                    }

                    // All recipients go into one address string, separated by semicolons.
                    string emails = string.Join(";", destinationEmails);

                    if (!Directory.Exists(tempDirectory))
                    {
                        Directory.CreateDirectory(tempDirectory);
                    }

                    mvm.ShowModalOverlay();
                    mvm.ShowLoadingIndicator();

                    string file = ExportToPdf.RenderToFile(mainSheet, resultDispatcher, mvm, tempDirectory, openAfterGenerated: false);
                    // A missing PDF aborts the send with a localized error.
                    if (!File.Exists(file))
                    {
                        string msgCannotGenerateFile = LocalizationHelper.GetTitleByKey("Social.CannotGenerateFile");
                        mvm.ShowOkMessage(LocalizationHelper.ErrorTitle, msgCannotGenerateFile);
                        return;
                    }

                    // Example: the culture name "en-US" becomes "en_us", which selects
                    // gamestatisticemailtemplate_en_us.html. If there is no template for the
                    // current language, the send is aborted.
                    var language = LanguageManager.Instance.CurrentLanguage.Name.Replace('-', '_').ToLowerInvariant();
                    var templateFile = Path.Combine(PathManagerVariables.ObrefenTemplatesDirectory, $"gamestatisticemailtemplate_{language}.html");
                    if (!File.Exists(templateFile))
                    {
                        string msgCannotGenerateFile = LocalizationHelper.GetTitleByKey("Social.CannotGenerateFile");
                        mvm.ShowOkMessage(LocalizationHelper.ErrorTitle, msgCannotGenerateFile);
                        return;
                    }

                    string htmlTemplate = File.ReadAllText(templateFile);
                    // The subject is a localized format filled with today's date in the short date
                    // pattern.
                    string subject = string.Format(LocalizationHelper.GetTitleByKey("StatsGameResultsEmailSubjectSession"), DateTime.Now.ToString("d"));
                    // The template text is sent unchanged as the body, with the generated PDF as
                    // the only attachment.
                    Email.SendMail(emails, subject, htmlTemplate, "", new[] { file });
                }
                catch (Exception ex)
                {
                    mvm.ShowOkMessage(LocalizationHelper.ErrorTitle, ex.Message);
                }
                finally
                {
                    // The folder is deleted only if it exists. An early return may come before it
                    // is created.
                    if (Directory.Exists(tempDirectory))
                    {
                        Directory.Delete(tempDirectory, true);
                    }
                    progressNotifier.HideLoadingIndicator();
                    mvm.HideModalOverlay();
                }
            });
        }
    }
}
