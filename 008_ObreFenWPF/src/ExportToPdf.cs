/*
 * Builds the pages of PDF reports as WPF elements and renders them to a PDF file or to images.
 * There are two kinds of report: team cards grouped per tournament, and game or session
 * statistics. A statistics report is made of team pages, player ranking pages, one page per player
 * and an achievements legend. The sheet builders assemble the page list, number from 1 in list
 * order each page whose DataContext is a PdfReportBaseViewModel, and wrap the list with a
 * time-stamped file name in PdfSheets. The Export methods build the sheets on the calling thread,
 * then run RenderToFile on a background task, which asks for a path through the dispatcher,
 * reports progress and opens the file; a continuation shows any fault in a message box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Printing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using ObreFen.Common;
using ObreFen.Common.Extensions;
using ObreFen.WPF.Views.GameReport.Team;
using Microsoft.Win32;
using VisualToPdf.Wpf;

namespace ObreFen.WPF
{
    public class ExportToPdf
    {
        /// <summary>
        /// Page capacities passed by the sheet builders: device rows per team column on a team
        /// page, and players per ranking page.
        /// </summary>
        public const int DevicesPerPage = 10;
        public const int PlayersPerPage = 10;

        /// <summary>
        /// Team card pagination counts rows: 800 / 40 gives 20 rows per page, which
        /// GetTournamentPages fills.
        /// </summary>
        private const int TournamentTeamCardContainerHeight = 800;
        private const int TournamentTeamCardItemHeight = 40;

        public static void ExportTeamCards(IEnumerable<ITeamCardContract> teamCardContracts, Dispatcher dispatcher,
            IProgressNotifyModel progressNotifyModel)
        {
            // Pages are built before the task starts, on the caller's thread. When no tournament
            // has a card with players there is nothing to render and no save dialog appears.
            var sheets = GetTeamCardsSheets(teamCardContracts, DateTime.Now);
            if (sheets == null)
            {
                return;
            }

            // Rendering runs on a thread-pool task and the finished PDF is opened; the
            // continuation fires only when that task faults.
            Task.Factory.StartNew(() => RenderToFile(sheets, dispatcher, progressNotifyModel, openAfterGenerated: true))
                .ContinueWith(t => ShowExportError(t, dispatcher), TaskContinuationOptions.OnlyOnFaulted);
        }


        /// <summary>
        /// Groups cards by tournament so each tournament gets its own run of pages and no page
        /// mixes tournaments; each card is wrapped in a TeamCardViewModel. Returns null rather than
        /// an empty PdfSheets when no pages result.
        /// </summary>
        public static PdfSheets GetTeamCardsSheets(IEnumerable<ITeamCardContract> teamCardContracts,
            DateTime dateTime)
        {
            var sheets = teamCardContracts
                .GroupBy(c => c.Tournament)
                .ToList()
                .SelectMany(g => GetTournamentPages(g.Key, g.Select(c => new TeamCardViewModel(c)).ToList(),
                    dateTime))
                .ToList();

            if (sheets == null || sheets.Count == 0)
            {
                return null;
            }

            // The file name takes the current time, while the dateTime argument is what the page
            // view models receive.
            var fileName = PathManager.GetTournamentsPdfReportFileName(DateTime.Now);
            // Numbers run 1-based across all tournaments; an element whose DataContext is not a
            // PdfReportBaseViewModel still takes a slot in the count but gets no number.
            for (var i = 0; i < sheets.Count; i++)
            {
                if (sheets[i].DataContext is PdfReportBaseViewModel viewModel)
                {
                    viewModel.PageNumber = i + 1;
                }
            }

            return new PdfSheets(fileName, sheets);
        }

        /// <summary>
        /// Packs team cards onto pages of 20 rows, splitting a card across pages when its players
        /// do not fit. A card costs two rows for team and header, one per player container, and one
        /// spacer row after it. playersCount and teamsCount are computed once and passed to every
        /// page of the tournament.
        /// </summary>
        private static List<FrameworkElement> GetTournamentPages(ITournamentDataContract tournament,
            List<TeamCardViewModel> teamCardContracts, DateTime dateTime)
        {
            var result = new List<FrameworkElement>();
            // Cards without players are dropped. The result is a new list, so removing placed
            // cards below leaves the caller's list alone.
            var cardContractsWithPlayers = teamCardContracts.Where(c => c.Players != null && c.PlayerList.Count > 0).ToList();
            if (cardContractsWithPlayers.Count == 0)
            {
                return result;
            }

            var playersCount = cardContractsWithPlayers.Sum(c => c.Players.Length);
            // Distinct teams, so two cards of the same team count once.
            var teamsCount = cardContractsWithPlayers.GroupBy(t => t.Team).Count();

            // Players are numbered 1..n per card before any split. A continuation on the next page
            // holds the same container objects, so it carries on the same numbers.
            foreach (var contract in cardContractsWithPlayers)
            {
                var index = 1;
                foreach (var containers in contract.PlayerContainers)
                {
                    containers.Number = index++;
                }

            }
            var pageAvailableHeight = TournamentTeamCardContainerHeight / TournamentTeamCardItemHeight;
            var currentRowIndex = 0;
            var nextCardsToBePlacedOnPage = new List<TeamCardViewModel>();
            // Each pass takes the first remaining card. A card leaves the list only once its rest
            // fits on the current page, so the loop ends with that card pending and the final
            // CreatePage always gets at least one card.
            while (cardContractsWithPlayers.Count > 0)
            {
                var currentContract = cardContractsWithPlayers.FirstOrDefault();
                if (currentContract == null)
                {
                    break;
                }

                // A continuation of a split card nets one row before its players instead of two:
                // minus one here, plus two below.
                if (currentContract.IsTail)
                {
                    currentRowIndex--;
                }

                currentRowIndex += 2; //team and header
                var firstPlayerOnPageIndex = currentRowIndex;

                currentRowIndex += currentContract.PlayerContainers.Count;

                // Example on an empty page with a 25-player card: the row is 2 after the header,
                // and 27 > 20. So 18 players go to a clone on this page, the page is flushed and 7
                // remain. On the next pass the tail starts at row 1, ends at 8 and is placed, with
                // its spacer at 9.
                if (currentRowIndex > pageAvailableHeight)
                {
                    var itemsOnPage = currentContract.PlayerContainers.Take(pageAvailableHeight - firstPlayerOnPageIndex).ToList();
                    // If no player fits because the header would end at row 20 or later, no clone
                    // is made. The page is flushed as it is and the whole card is retried at the
                    // top of a new page.
                    if (itemsOnPage.Count > 0)
                    {
                        var cardContractsWithPlayersRest = currentContract.Clone();
                        cardContractsWithPlayersRest.PlayerContainers = itemsOnPage;
                        nextCardsToBePlacedOnPage.Add(cardContractsWithPlayersRest);
                        // The clone carries this page's players. The original stays first in the
                        // list, flagged as a tail, and is retried with what is left.
                        currentContract.IsTail = true;
                    }
                    // Flushes the pending cards, including the clone, and resets the row counter
                    // to 0 through ref.
                    CreatePage(tournament, nextCardsToBePlacedOnPage, result, playersCount, teamsCount, dateTime, ref currentRowIndex);
                    if (itemsOnPage.Count > 0)
                    {
                        // The placed containers are taken off the original only after the page has
                        // been built from the clone.
                        currentContract.PlayerContainers.RemoveRange(itemsOnPage);
                    }
                }
                else
                {
                    nextCardsToBePlacedOnPage.Add(currentContract);
                    cardContractsWithPlayers.Remove(currentContract);
                    // Spacer row between consecutive cards on a page.
                    currentRowIndex++;
                }
            }
            // Flushes the last, partly filled page.
            CreatePage(tournament, nextCardsToBePlacedOnPage, result, playersCount, teamsCount, dateTime, ref currentRowIndex);

            return result;
        }

        /// <summary>
        /// Makes one page view from the pending cards and resets the packing state. The view model
        /// gets a copy of the list because the pending list is cleared and refilled right after.
        /// </summary>
        private static void CreatePage(ITournamentDataContract tournament, List<TeamCardViewModel> nextCardsToBePlacedOnPage, List<FrameworkElement> result,
            int playersCount, int teamsCount, DateTime dateTime, ref int currentRowIndex)
        {
            var teamCardsView = new TeamCardsPdfView(new TeamCardsPdfViewModel(tournament, nextCardsToBePlacedOnPage.ToList(), dateTime, playersCount, teamsCount));
            result.Add(teamCardsView);
            nextCardsToBePlacedOnPage.Clear();
            currentRowIndex = 0;
        }

        /// <summary>
        /// Single-game overload that wraps the statistic in a one-item list.
        /// </summary>
        public static void Export(IGameStatisticDataContract gameStatisticDataContracts,
            IEnumerable<IDeviceGameStatisticDataContract> playersStats, GameStatsResultsViewModel gameStatsResultsViewModel,
            Dispatcher dispatcher, IProgressNotifyModel progressNotifyModel = null)
        {
            Export(
                new List<IGameStatisticDataContract> { gameStatisticDataContracts }, playersStats,
                gameStatsResultsViewModel,
                dispatcher, progressNotifyModel);
        }

        /// <summary>
        /// Builds game report sheets on the calling thread, then renders them on a background task
        /// behind a save dialog; failures are shown in a message box.
        /// </summary>
        public static void Export(IEnumerable<IGameStatisticDataContract> gameStatisticDataContracts,
                                                    IEnumerable<IDeviceGameStatisticDataContract> playersStats,
                                GameStatsResultsViewModel gameStatsResultsViewModel,
            Dispatcher dispatcher, IProgressNotifyModel progressNotifyModel = null)
        {
            var pdfSheets = GetSheets(gameStatisticDataContracts, playersStats, gameStatsResultsViewModel);
            var task = Task.Factory.StartNew(() => RenderToFile(pdfSheets, dispatcher, progressNotifyModel))
                .ContinueWith(t => ShowExportError(t, dispatcher), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Same flow for a session result, using the session page layout.
        /// </summary>
        public static void Export(IEnumerable<IGameStatisticDataContract> gameStatisticDataContracts,
            IEnumerable<IDeviceGameStatisticDataContract> playersStats,
            GameSessionResultsViewModel sessionStatsResultsViewModel,
            Dispatcher dispatcher, IProgressNotifyModel progressNotifyModel = null)
        {
            var pdfSheets = GetSheets(gameStatisticDataContracts, playersStats, sessionStatsResultsViewModel);
            var task = Task.Factory.StartNew(() => RenderToFile(pdfSheets, dispatcher, progressNotifyModel))
                .ContinueWith(t => ShowExportError(t, dispatcher), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Builds only the team pages: no ranking, per-player or legend pages. A non-null game view
        /// model selects the game report file name and null selects the session report name; the
        /// view model has no other use here.
        /// </summary>
        public static PdfSheets GetFirstSheets(IEnumerable<IGameStatisticDataContract> gameStatisticDataContracts,
                           GameStatsResultsViewModel gameStatsResultsViewModel)
        {
            var sheets = new List<FrameworkElement>();

            //Add first pages
            var firstPages =
                gameStatisticDataContracts.SelectMany(s => GetFirstPages(s, DevicesPerPage));

            sheets.AddRange(firstPages);

            var fileName = gameStatsResultsViewModel != null
                ? PathManager.GetPdfReportFileName(DateTime.Now)
                : PathManager.GetPdfSessionReportFileName(DateTime.Now);

            for (var i = 0; i < sheets.Count; i++)
            {
                if (sheets[i].DataContext is PdfReportBaseViewModel viewModel)
                {
                    viewModel.PageNumber = i + 1;
                }
            }


            return new PdfSheets(fileName, sheets);
        }

        /// <summary>
        /// Page order is team pages (online games only), player ranking pages, one page per player,
        /// and then the achievements legend, numbered once all are added.
        /// </summary>
        public static PdfSheets GetSheets(IEnumerable<IGameStatisticDataContract> gameStatisticDataContracts,
            IEnumerable<IDeviceGameStatisticDataContract> playersStats,
            GameStatsResultsViewModel gameStatsResultsViewModel)
        {
            var sheets = new List<FrameworkElement>();

            //Add first pages
            if (!gameStatsResultsViewModel.GameStatsModel.IsOffline)
            {
                var firstPages =
                    gameStatisticDataContracts.SelectMany(s => GetFirstPages(s, DevicesPerPage));

                sheets.AddRange(firstPages);
            }

            //Add second pages
            if (playersStats != null && gameStatsResultsViewModel != null)
            {
                // Ranking pages are added only when player statistics are given.
                var secondPages = GetSecondPages(playersStats, gameStatsResultsViewModel, PlayersPerPage);
                sheets.AddRange(secondPages);
            }

            var fileName = String.Empty;
            var thirdPages = new List<FrameworkElement>();
            // Online games take per-player pages from the view model's own PlayersStats, with the
            // grouped flag off plus scenario name and duration. Offline games use the passed
            // playersStats as grouped statistics and get the session file name.
            if (gameStatsResultsViewModel != null && !gameStatsResultsViewModel.GameStatsModel.IsOffline)
            {
                fileName = PathManager.GetPdfReportFileName(DateTime.Now);
                thirdPages = GetThirdPages(gameStatsResultsViewModel, showTopFiveStatistic: false);
            }
            else
            {
                fileName = PathManager.GetPdfSessionReportFileName(DateTime.Now);
                thirdPages = GetThirdPages(playersStats, isGroupedStatistic: true,
                    gameStatsResultsViewModel.GameStatsModel.IsOffline);
            }

            sheets.AddRange(thirdPages);

            // The achievements legend always closes the report.
            sheets.AddRange(GetAchievementLegentPage());

            for (var i = 0; i < sheets.Count; i++)
            {
                if (sheets[i].DataContext is PdfReportBaseViewModel viewModel)
                {
                    viewModel.PageNumber = i + 1;
                }
            }
            return new PdfSheets(fileName, sheets);
        }

        /// <summary>
        /// Session variant: it always uses the session file name and builds grouped per-player
        /// pages from playersStats. Team pages are skipped for offline sessions, and ranking pages
        /// when playersStats is null.
        /// </summary>
        public static PdfSheets GetSheets(IEnumerable<IGameStatisticDataContract> gameStatisticDataContracts,
            IEnumerable<IDeviceGameStatisticDataContract> playersStats,
            GameSessionResultsViewModel sessionStatsResultsViewModel)
        {
            var sheets = new List<FrameworkElement>();

            //Add first pages
            if (!sessionStatsResultsViewModel.SessionStatsModel.IsOffline)
            {
                var firstPages =
                    gameStatisticDataContracts.SelectMany(s => GetFirstPages(s, DevicesPerPage));

                sheets.AddRange(firstPages);
            }

            //Add second pages
            if (playersStats != null)
            {
                var secondPages = GetSecondPages(playersStats, sessionStatsResultsViewModel, PlayersPerPage);
                sheets.AddRange(secondPages);
            }

            var fileName = String.Empty;
            var thirdPages = new List<FrameworkElement>();
            fileName = PathManager.GetPdfSessionReportFileName(DateTime.Now);
            thirdPages = GetThirdPages(playersStats, isGroupedStatistic: true,
                    sessionStatsResultsViewModel.SessionStatsModel.IsOffline);


            sheets.AddRange(thirdPages);
            sheets.AddRange(GetAchievementLegentPage());
            for (var i = 0; i < sheets.Count; i++)
            {
                if (sheets[i].DataContext is PdfReportBaseViewModel viewModel)
                {
                    viewModel.PageNumber = i + 1;
                }
            }
            return new PdfSheets(fileName, sheets);
        }


        /// <summary>
        /// Renders the sheets as landscape images under directory, named from the sheet file name,
        /// and returns the paths PdfReport.ExportToImages gives back.
        /// </summary>
        public static List<string> RenderToImages(PdfSheets sheets, Dispatcher dispatcher, string directory)
        {
            var paths = PdfReport.ExportToImages(Path.Combine(directory, sheets.FileName), sheets.Sheets,
                PageOrientation.Landscape,
                dispatcher);
            return paths;
        }

        /// <summary>
        /// Writes the sheets to a landscape PDF and returns its path. Returns null when the save
        /// dialog is cancelled, in which case nothing is rendered and progress is untouched. A
        /// non-empty directory skips the dialog, and the file goes there under the sheet file name.
        /// </summary>
        public static string RenderToFile(PdfSheets sheets, Dispatcher dispatcher,
                IProgressNotifyModel progressNotifyModel, string directory = null, bool openAfterGenerated = true)
        {
            var desktopPath = PathManager.GetDesktopDirectory();
            // The dialog goes through the dispatcher when one is given, because the Export methods
            // call this from a background task; the desktop is the dialog's starting folder.
            var filePath = String.IsNullOrEmpty(directory)
                ? (dispatcher != null
                    ? dispatcher.Invoke(() => GetFilePath(desktopPath, sheets.FileName))
                    : GetFilePath(desktopPath, sheets.FileName))
                : Path.Combine(directory, sheets.FileName);

            if (filePath != null)
            {
                // PdfReport progress is forwarded to the notifier; progress is set to 0 and the
                // bar shown before the export starts.
                var progressHandler = new PdfReport.ProgressChangedCallback(p => NotifyProgress(progressNotifyModel, p));
                NotifyProgress(progressNotifyModel, 0);
                ShowProgressBar(progressNotifyModel);
                try
                {
                    PdfReport.Export(filePath, sheets.Sheets, PageOrientation.Landscape, dispatcher, progressHandler);
                    NotifyProgress(progressNotifyModel, 100);

                    if (openAfterGenerated)
                    {
                        // UseShellExecute lets the system open the PDF with its associated viewer.
                        Process.Start(new ProcessStartInfo(filePath) { UseShellExecute = true });
                    }
                }
                finally
                {
                    // Runs whether the export succeeded or threw: after a one-second pause
                    // progress is set to 100 again, and any exception still reaches the faulted
                    // continuation.
                    Thread.Sleep(1000);
                    NotifyProgress(progressNotifyModel, 100);
                }
            }

            return filePath;
        }


        /// <summary>
        /// Lays out teams two per page, pairing teams 0 and 1, then 2 and 3, and so on; an odd last
        /// team gets its pages alone. A pair's page count is the larger of the two teams' device
        /// page counts.
        /// </summary>
        private static List<FrameworkElement> GetFirstPages(IGameStatisticDataContract gameStatisticDataContract,
            int devicesPerPage)
        {
            var pages = new List<FrameworkElement>();
            var teamsStatisticsCount = gameStatisticDataContract.TeamsStatistic.Count();

            for (var teamStatisticIndex = 0; teamStatisticIndex < teamsStatisticsCount; teamStatisticIndex += 2)
            {
                var teamStatistic = gameStatisticDataContract.TeamsStatistic.ElementAt(teamStatisticIndex);
                var anotherTeamStatistic =
                    gameStatisticDataContract.TeamsStatistic.Count() > teamStatisticIndex + 1
                        ? gameStatisticDataContract.TeamsStatistic.ElementAt(teamStatisticIndex + 1)
                        : null;

                // A null entry is skipped together with its partner, since the loop advances by
                // two.
                if (teamStatistic == null)
                {
                    continue;
                }

                // With a single team, a page shows two columns of that same team, so it holds
                // twice devicesPerPage devices.
                var hasSameColor = teamsStatisticsCount == 1;
                // Example with devicesPerPage 10: one team of 25 devices gives ceil(25 / 20) = 2
                // pages; teams of 12 and 25 devices give max(2, 3) = 3 pages.
                var firstPages = Math.Ceiling((float)teamStatistic.DevicesStatistic.Count()
                    / (float)(devicesPerPage * (hasSameColor ? 2 : 1))).ToInt();
                var anotherPages = anotherTeamStatistic == null
                    ? 0
                    : Math.Ceiling((float)anotherTeamStatistic.DevicesStatistic.Count() / (float)(devicesPerPage * (hasSameColor ? 2 : 1))).ToInt();
                var pagesCount = Math.Max(firstPages, anotherPages);

                for (var index = 0; index < pagesCount; index++)
                {
                    TeamStatisticViewModel firstTeam = null;
                    TeamStatisticViewModel secondTeam = null;


                    if (hasSameColor)
                    {
                        // Single team: page 1 starts at device 20, and its second column would
                        // start at 30. That column is created only when more than 30 devices
                        // exist, so with 25 devices it stays null.
                        var deviceIndex = index * 2 * devicesPerPage;
                        firstTeam = new TeamStatisticViewModel(teamStatistic, deviceIndex, devicesPerPage, false);
                        if (teamStatistic.DevicesStatistic.Count() > deviceIndex + devicesPerPage)
                        {
                            secondTeam = new TeamStatisticViewModel(teamStatistic, deviceIndex + devicesPerPage,
                                devicesPerPage, true);
                        }
                    }
                    else
                    {
                        // Two teams: both columns show the same device window, index *
                        // devicesPerPage, each of its own team; the last flag is true when the
                        // teams share a color.
                        firstTeam = new TeamStatisticViewModel(teamStatistic, index * devicesPerPage, devicesPerPage, false);
                        if (anotherTeamStatistic != null)
                        {
                            secondTeam = new TeamStatisticViewModel(anotherTeamStatistic, index * devicesPerPage,
                                devicesPerPage, teamStatistic.Color == anotherTeamStatistic.Color);
                        }
                    }

                    // isSingleTeam is set only when the game has exactly one team statistic,
                    // matching the two-column layout above.
                    var allTeamView = new AllTeamsPdfView(new AllTeamsPdfViewModel(gameStatisticDataContract, firstTeam, 
                        secondTeam, isSingleTeam: teamsStatisticsCount == 1));
                    pages.Add(allTeamView);
                }
            }

            return pages;
        }




        /// <summary>
        /// Ranks players by RatePoints descending and splits them into pages of playersPerPage, so
        /// 23 players give pages of 10, 10 and 3. Offline games use the offline player layout.
        /// </summary>
        private static List<FrameworkElement> GetSecondPages(IEnumerable<IDeviceGameStatisticDataContract> playersStats,
                            GameStatsResultsViewModel gameStatsResultsViewModel, int playersPerPage)
        {
            var pages = new List<FrameworkElement>();
            var players = playersStats.OrderByDescending(p => p.RatePoints).ToList();
            var playersCount = players.Count;

            for (var playerIndex = 0; playerIndex < playersCount; playerIndex += playersPerPage)
            {
                var playersStat = players.Skip(playerIndex).Take(playersPerPage);

                FrameworkElement view = null;
                if (gameStatsResultsViewModel.GameStatsModel.IsOffline)
                {
                    view = new OfflinePlayersPdfView(new OfflinePlayersPdfViewModel(gameStatsResultsViewModel,
                        playersStat));
                }
                else
                {
                    view = new AllPlayersPdfView(new AllPlayersPdfViewModel(gameStatsResultsViewModel, playersStat));
                }

                pages.Add(view);
            }

            return pages;
        }

        /// <summary>
        /// Session counterpart. Offline sessions reuse the offline game layout built from the
        /// session's first game statistic; online sessions use the session player layout.
        /// </summary>
        public static List<FrameworkElement> GetSecondPages(IEnumerable<IDeviceGameStatisticDataContract> playersStats,
            GameSessionResultsViewModel gameSessionResultsViewModel, int playersPerPage)
        {
            var pages = new List<FrameworkElement>();
            var players = playersStats.OrderByDescending(p => p.RatePoints).ToList();
            var playersCount = players.Count;

            for (var playerIndex = 0; playerIndex < playersCount; playerIndex += playersPerPage)
            {
                var playersStat = players.Skip(playerIndex).Take(playersPerPage);

                FrameworkElement view = null;
                if (gameSessionResultsViewModel.SessionStatsModel.IsOffline)
                {
                    view = new OfflinePlayersPdfView(new OfflinePlayersPdfViewModel(
                        new GameStatsResultsViewModel(gameSessionResultsViewModel.SessionStatsModel.GameStatistics.ElementAt(0)),
                        playersStat));
                }
                else
                {
                    view = new SessionPlayersPdfView(new SessionPlayersPdfViewModel(gameSessionResultsViewModel,
                        playersStat));
                }

                pages.Add(view);
            }


            return pages;
        }

        /// <summary>
        /// Forwards the view model's players, scenario name and game duration; showTopFiveStatistic
        /// is passed on as isGroupedStatistic.
        /// </summary>
        private static List<FrameworkElement> GetThirdPages(GameStatsResultsViewModel gameStatsResultsViewModel,
            bool showTopFiveStatistic)
        {
            return GetThirdPages(gameStatsResultsViewModel.PlayersStats, showTopFiveStatistic,
                gameStatsResultsViewModel.GameStatsModel.IsOffline, gameStatsResultsViewModel.GameStatsModel.ScenarioName,
                gameStatsResultsViewModel.GameStatsModel.GameDuration);
        }

        /// <summary>
        /// One page per device, ranked by RatePoints descending. Each page gets the whole ranked
        /// list as well as its own entry; an empty input gives no pages.
        /// </summary>
        private static List<FrameworkElement> GetThirdPages(IEnumerable<IDeviceGameStatisticDataContract> deviceGameStatisticDataContracts,
                                                                bool isGroupedStatistic, bool isOffline,
                                        string scenarioName = null, TimeSpan? gameDuration = null)
        {
            var pages = new List<FrameworkElement>();
            var deviceStatistics = deviceGameStatisticDataContracts.OrderByDescending(d => d.RatePoints).ToList();
            var statisticCount = deviceStatistics.Count;

            for (var deviceStatisticIndex = 0; deviceStatisticIndex < statisticCount; deviceStatisticIndex++)
            {
                var view = new SinglePlayerPdfView(new SinglePlayerPdfViewModel(deviceStatistics,
                                                    deviceStatistics[deviceStatisticIndex], isGroupedStatistic, isOffline,
                                                                    scenarioName, gameDuration));
                pages.Add(view);
            }
            return pages;
        }

        /// <summary>
        /// Returns a one-page list so it can be appended like the other page groups.
        /// </summary>
        private static List<FrameworkElement> GetAchievementLegentPage()
        {
            var sheets = new List<FrameworkElement>();
            var achievementLegentPdfView = new AchievementsLegendView(new AchievementsLegendViewModel());
            sheets.Add(achievementLegentPdfView);

            return sheets;
        }

        /// <summary>
        /// Takes game statistics from sessionStatsModel but device statistics from the results view
        /// model's session model, then goes through the session Export overload.
        /// </summary>
        public static void Export(GameSessionStatisticViewModel sessionStatsModel,
            GameSessionResultsViewModel gameSessionResultsViewModel,
            Dispatcher dispatcher, IProgressNotifyModel progressNotifyModel)
        {
            var devicesStats = gameSessionResultsViewModel.SessionStatsModel.DeviceSummaryStatistics;
            Export(sessionStatsModel.GameStatistics, devicesStats,
                gameSessionResultsViewModel, dispatcher, progressNotifyModel);
        }

        /// <summary>
        /// Continuation body, run only for faulted tasks. The message box is raised through the
        /// dispatcher when one is given, as the continuation is not tied to the UI thread.
        /// </summary>
        private static void ShowExportError(Task task, Dispatcher dispatcher)
        {
            // GetBaseException reaches the innermost cause inside the task's AggregateException.
            var message = task.Exception?.GetBaseException().Message;
            if (dispatcher != null)
            {
                dispatcher.Invoke(() => MessageBox.Show(message));
            }
            else
            {
                MessageBox.Show(message);
            }
        }

        /// <summary>
        /// A null notifier means no progress reporting; the call is then ignored.
        /// </summary>
        private static void NotifyProgress(IProgressNotifyModel progressNotifier, int value)
        {
            progressNotifier?.SetProgressBarValue(value);
        }

        private static void ShowProgressBar(IProgressNotifyModel progressNotifier)
        {
            if (progressNotifier == null)
                return;

            progressNotifier.ShowProgressBar(false);
        }

        /// <summary>
        /// Shows a modal save dialog filtered to PDF files, starting in initialDirectory with
        /// fileName suggested. Returns the chosen path, or null when the dialog is cancelled or
        /// closed, since ShowDialog returns a nullable bool.
        /// </summary>
        public static string GetFilePath(string initialDirectory, string fileName)
        {
            var saveFileDialog = new SaveFileDialog
            {
                DefaultExt = ".pdf",
                FileName = fileName,
                InitialDirectory = initialDirectory,
                Filter = "PDF Files (*.pdf)|*.pdf"
            };

            var result = saveFileDialog.ShowDialog();

            if (result != true)
            {
                return null;
            }

            return saveFileDialog.FileName;
        }
    }
}
