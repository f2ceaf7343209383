/*
 * What every page of a PDF report shows in its header and footer: the page number, the report
 * date, the game's duration and whether the game was read offline. A page built for a session or
 * for team cards hides the duration or date title.
 */
using System;

namespace ObreFen.WPF
{
    public abstract class PdfReportBaseViewModel : BaseViewModel
    {
        private int _pageNumber;
        private TimeSpan? _gameDuration;
        private bool _gameDurationTitleVisible = true;
        private bool _gameDateTimeTitleVisible = true;
        private bool _isOffline;

        public int PageNumber { get => _pageNumber; set => SetField(ref _pageNumber, value); }
        public DateTime ReportDateTime { get; } = DateTime.Now;

        public TimeSpan? GameDuration
        {
            get => _gameDuration;
            set => SetField(ref _gameDuration, value, nameof(GameDuration), nameof(GameDurationDisplay));
        }

        public string GameDurationDisplay => GameDuration?.ToString(@"hh\:mm\:ss");
        public bool GameDurationTitleVisible { get => _gameDurationTitleVisible; set => SetField(ref _gameDurationTitleVisible, value); }
        public bool GameDateTimeTitleVisible { get => _gameDateTimeTitleVisible; set => SetField(ref _gameDateTimeTitleVisible, value); }
        public bool IsOffline { get => _isOffline; set => SetField(ref _isOffline, value); }
    }
}
