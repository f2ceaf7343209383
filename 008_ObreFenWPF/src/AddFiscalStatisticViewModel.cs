/*
 * Holds editable fiscal figures for one game session in a modal dialog and checks them when the
 * dialog closes. One constructor copies an existing record and the other starts a new one from
 * session data. Both cap later Duration edits at the duration they were given. Closing through any
 * base command runs BeforeClose, which stores the validation outcome in EditFiscalResult before
 * the base class raises OnClose.
 */
using ObreFen.Common;
using System;
using System.Globalization;

namespace ObreFen.WPF
{
	public class AddFiscalStatisticViewModel : BaseModalViewModel, IFiscalStatisticDataContract
	{
		private string _mainTitle;
		private int _playersCount;
		private int _equipmentCount;
		private int _gamesCount;
		/// <summary>
		/// Upper bound for Duration edits; zero minutes means there is no bound.
		/// </summary>
		private TimeSpan _initialDuration;
		private TimeSpan _duration;
		private decimal _cost;
		private string _notes;
		private string _clientName;
		private string _clientPhone;


		public AddFiscalStatisticViewModel(IFiscalStatisticDataContract contract, string title)
		{
			// DbDataContract.
			GameSessionId = contract.GameSessionId;
			Id = contract.Id;

			// FiscalStatisticDataContract.
			PlayersCount = contract.PlayersCount;
			EquipmentCount = contract.EquipmentCount;
			GamesCount = contract.GamesCount;
			// Duration is set before _initialDuration, which is still zero here, so this first
			// assignment is never rejected.
			Duration = contract.Duration;

			_initialDuration = contract.Duration;

			// Written to the field directly, so no text parsing happens for a copied record.
			_cost = contract.Cost;
			Notes = contract.Notes;
			ClientName = contract.ClientName;
			ClientPhone = contract.ClientPhone;

			MainTitle = title;
		}

		public AddFiscalStatisticViewModel(string title, DateTime sessionStartDate, int playersCount, TimeSpan duration, int gamesCount)
		{
			// Equipment count starts equal to the player count, and Id and GameSessionId stay 0.
			PlayersCount = EquipmentCount = playersCount;
			GamesCount = gamesCount;
			Duration = duration;
			_initialDuration = duration;
			MainTitle = title;

			SessionStartDate = sessionStartDate;
		}

        #region - - - - - - Properties - - - - - -

        public int Id { get; set; }

		public int GameSessionId { get; set; }

		public DateTime SessionStartDate { get; set; }

		public string MainTitle
		{
			get => _mainTitle;
			set => this.SetField(ref _mainTitle, value);
		}

		public int PlayersCount
		{
			get => _playersCount;
			set => this.SetField(ref _playersCount, value);
		}

		public int EquipmentCount
		{
			get => _equipmentCount;
			set => this.SetField(ref _equipmentCount, value);
		}

		public int GamesCount
		{
			get => _gamesCount;
			set => this.SetField(ref _gamesCount, value);
		}

		public TimeSpan Duration
		{
			get => _duration;
			set
			{
				// Example: with 90 initial minutes, 120 is dropped silently and the old value is
				// kept, while 60 is accepted.
				if (_initialDuration.TotalMinutes != 0 && value > _initialDuration) return;
				this.SetField(ref _duration, value);
			}
		}

		public decimal Cost => _cost;

		public string CostText
		{
			get => _cost.ToString();
			set
			{
				// Parsed with the current culture; text that doesn't parse makes Parse throw and
				// leaves _cost unchanged.
				var cost = Decimal.Parse(value, CultureInfo.CurrentCulture);
				this.SetField(ref _cost, cost, nameof(CostText));
			}
		}

		public string Notes
		{
			get => _notes;
			set => this.SetField(ref _notes, value);
		}

		public string ClientName
		{
			get => _clientName;
			set => this.SetField(ref _clientName, value);
		}

		public string ClientPhone
		{
			get => _clientPhone;
			set => this.SetField(ref _clientPhone, value);
		}

		public IResult EditFiscalResult { get; private set; }

		#endregion

		#region - - - - - - Base methods - - - - - -

		protected override void BeforeClose(object commandParameter)
		{
			// Runs on every close, cancel included, so the result reflects the data even when the
			// user cancels.
			EditFiscalResult = ValidateData();
		}

		#endregion

		#region - - - - - - Validation methods - - - - - -

		private IResult ValidateData()
		{
			// When fiscal stats are not required, every value passes, zeros included.
			if (!SettingsModel.Instance.IsFiscalStatsRequired) return Result.GenerateSuccess();

			// Checks run in order and the first failing one decides the message: a Cost of 0.5
			// fails the last check, and only an exactly zero Duration fails the third.
			if (PlayersCount < 1) return Result.GenerateFail(
							LocalizationHelper.GetMessageByKey("FiscalPlayersError"));
			if (EquipmentCount < 1) return Result.GenerateFail(
							LocalizationHelper.GetMessageByKey("FiscalEquipmentError"));
			if (Duration == TimeSpan.Zero) return Result.GenerateFail(
							LocalizationHelper.GetMessageByKey("FiscalGameDurationError"));
			if (Cost < 1) return Result.GenerateFail(
							LocalizationHelper.GetMessageByKey("FiscalPaymentError"));

			return Result.GenerateSuccess();
		}

		#endregion
	}
}
