/*
 * Drives a clock screen: a 500 ms System.Timers.Timer, started in the constructor, reads the local
 * time on each tick and writes it into bindable properties as an "HH:mm" string, hour and minute
 * strings, single digits, a localized month-and-day text and the year. Each setter goes through
 * the base class's SetField with its own property name. The same tick toggles the colon's
 * visibility so it blinks. A relay command forwards to the navigation controller's settings page,
 * and the update indicator is re-read whenever ApplicationUpdater reports an update.
 */
using System;
using System.Timers;
using System.Windows;
using ObreFen.Common;
using ObreFen.Service;
using ObreFen.UpdateProvider.Core;
using ObreFen.WPF.Common;

namespace ObreFen.WPF {
	public class DateTimeClockViewModel : NavigationViewModel {
		public DateTimeClockViewModel( NavigationController navigationController )
			: base( navigationController ) {
			// Application Settings
			NavigateApplicationSettingsCommand = new RelayCommand( o => {
				this._navigationController.NavigateApplicationSettings();
			}, null );

			// UpdateAvailableVisibility has no setter, so raising its change notification here is
			// what makes bindings re-read ApplicationUpdater.IsUpdateAvailable.
			ApplicationUpdater.UpdateReceived += update => OnPropertyChanged( "UpdateAvailableVisibility" );

			// Enabled = true starts it at once, but the first values appear only after the first
			// 500 ms tick; with no SynchronizingObject set, Elapsed runs on a thread-pool thread.
			Timer timer = new Timer { Interval = (500), Enabled = true };
			timer.Elapsed += ( s, e ) => {
				var currentDate = DateTime.Now;
				TimeString = currentDate.ToString( "HH:mm" );
				// Flips on every tick, so the colon shows for 500 ms and then hides for 500 ms.
				ColonVisibility = ColonVisibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;
				// Splits the time into digits: 14:07 gives 1, 4, 0, 7, then HourString "14" and
				// MinutesString "07".
				HourLeftPart = currentDate.Hour / 10;
				HourRightPart = currentDate.Hour % 10;
				MinuteLeftPart = currentDate.Minute / 10;
				MinuteRightPart = currentDate.Minute % 10;
				HourString = string.Format( "{0}{1}", HourLeftPart, HourRightPart );
				MinutesString = string.Format( "{0}{1}", MinuteLeftPart, MinuteRightPart );
				// "M" is the month/day pattern of the current language's culture.
				MonthAndDate = DateTime.Now.ToString( "M", LanguageManager.Instance.CurrentLanguage );
				Year = currentDate.Year;
			};
		}

		public RelayCommand NavigateApplicationSettingsCommand { get; set; }

		private string _timeString;
		public string TimeString {
			get {
				return _timeString;
			}
			set {
				SetField( ref this._timeString, value, "TimeString" );
			}
		}

		private string _hourString;
		public string HourString {
			get {
				return _hourString;
			}
			set {
				SetField( ref this._hourString, value, "HourString" );
			}
		}

		private string _minutesString;
		public string MinutesString {
			get {
				return _minutesString;
			}
			set {
				SetField( ref this._minutesString, value, "MinutesString" );
			}
		}

		private Visibility _colonVisibility;
		public Visibility ColonVisibility {
			get {
				return _colonVisibility;
			}
			set {
				SetField( ref this._colonVisibility, value, "ColonVisibility" );
			}
		}

		private int _hourLeftPart;
		public int HourLeftPart {
			get {
				return _hourLeftPart;
			}
			set {
				SetField( ref this._hourLeftPart, value, "HourLeftPart" );
			}
		}

		private int _hourRightPart;
		public int HourRightPart {
			get {
				return _hourRightPart;
			}
			set {
				SetField( ref this._hourRightPart, value, "HourRightPart" );
			}
		}

		private int _minuteLeftPart;
		public int MinuteLeftPart {
			get {
				return _minuteLeftPart;
			}
			set {
				SetField( ref this._minuteLeftPart, value, "MinuteLeftPart" );
			}
		}

		private int _minuteRightPart;
		public int MinuteRightPart {
			get {
				return _minuteRightPart;
			}
			set {
				SetField( ref this._minuteRightPart, value, "MinuteRightPart" );
			}
		}

		private string _monthAndDate;
		public string MonthAndDate {
			get {
				return _monthAndDate;
			}
			set {
				SetField( ref this._monthAndDate, value, "MonthAndDate" );
			}
		}

		private int _year;
		public int Year {
			get {
				return _year;
			}
			set {
				SetField( ref this._year, value, "Year" );
			}
		}

		private Visibility _updateAvailableVisibility
			=> ApplicationUpdater.IsUpdateAvailable ? Visibility.Visible : Visibility.Collapsed;

		public Visibility UpdateAvailableVisibility => _updateAvailableVisibility;

		public override void Navigated( INavigationArguments navigationArguments ) {
		}

		public override void NavigatedFrom() {

		}
	}
}
