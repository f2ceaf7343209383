/*
 * Supplies a team-cards PDF report with the tournament, the team cards, the player and team
 * counts, and a formatted date and time. The counts, Date and Time are fixed in the constructor;
 * the parameterless constructor leaves them zero or null.
 */
using ObreFen.Common;

using System;
using System.Collections.Generic;

namespace ObreFen.WPF
{
	public class TeamCardsPdfViewModel : PdfReportBaseViewModel
	{
		#region Fields

		private ITournamentDataContract _tournament;
		private List<TeamCardViewModel> _teamCards;

		#endregion
		#region Constructor

		public TeamCardsPdfViewModel() { }

		public TeamCardsPdfViewModel(ITournamentDataContract tournament, List<TeamCardViewModel> teamCards, DateTime dateTime, int playersCount, int teamCount) 
		{
			_tournament = tournament;
			this._teamCards = teamCards;
			this.PlayersCount = playersCount;
			this.TeamsCount = teamCount;

			// Date is a two-digit day and month and a four-digit year joined by dots. Time uses
			// 24-hour hours and minutes.
			Date = dateTime.ToString("dd.MM.yyyy");
			Time = dateTime.ToString("HH:mm");
			// Hides the base report's game duration and date-time titles.
			GameDurationTitleVisible = false; 
			GameDateTimeTitleVisible = false; 
		}

		#endregion

		public int PlayersCount { get; }
		public int TeamsCount { get; }
		public string Date { get; }
		public string Time { get; }

		public ITournamentDataContract Tournament { get => _tournament; set => SetField(ref _tournament, value); }
		public List<TeamCardViewModel> TeamCards { get => _teamCards; set => SetField(ref _teamCards, value); }
	}
}
