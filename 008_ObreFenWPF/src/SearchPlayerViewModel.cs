/*
 * Lets the user find a player by name or phone number through auto-complete lists, or add a new
 * one. The service constructor loads all players synchronously into the static Players list, and
 * picking a player fills Name and PhoneNumber. AddNewPlayer opens the player edit dialog on a
 * background task. If the service stores the new player, it is selected and this dialog closes
 * with it.
 */
using ObreFen.Common;
using ObreFen.Service;

using DotNetKit.Windows.Controls;

using System;
using System.Threading.Tasks;

namespace ObreFen.WPF
{
	public class SearchPlayerViewModel : BaseModalViewModel
	{
		#region Properties and Fields

		private readonly IObreFenService _service;
		private string _name;
		private string _phoneNumber;
		public static IPlayerDataContract[] Players { get; set; }
		private IPlayerDataContract _selectedPlayer;

		public RelayCommand AddNewPlayerCommand { get; set; }

		#endregion

		/// <summary>
		/// Leaves the service, the command and Players unset.
		/// </summary>
		public SearchPlayerViewModel() { }

		public SearchPlayerViewModel(IObreFenService service)
		{
			_service = service;

			Players = _service.GetPlayersSync();
			AddNewPlayerCommand = new RelayCommand((o) => AddNewPlayer());
		}

		/// <summary>
		/// Returns at once. A null dialog result means the user cancelled and nothing is added. A
		/// null from PlayerAdd shows a localized error and keeps this dialog open.
		/// </summary>
		private void AddNewPlayer()
		{
			Task.Run(async () =>
			{
				var playerEditViewModel = new PlayerViewModel(_service);
				PlayerViewModel result = ModalController.Instance.ShowPlayerEditTournamentDialog(playerEditViewModel, true);

				if (result == null) return;

				var addedPlayer = await _service.PlayerAdd(result);

				if (addedPlayer != null)
				{
					SelectedPlayer = addedPlayer;
					Close(addedPlayer, true);
				}
				else
				{
					ModalController.Instance.ShowOkMessage(LocalizationHelper.ErrorTitle, LocalizationHelper.GetMessageByKey("PlayerAddError"));
				}
			});
		}

		#region IEditPlayerDialogViewModel

		public IResult EditPlayerResult { get; private set; }

		/// <summary>
		/// Closing always reports success; no field is validated.
		/// </summary>
		protected override void BeforeClose(object commandParameter)
		{
			EditPlayerResult = Result.GenerateSuccess();
		}
		#endregion

		private void OnPlayerDataChanged(IPlayerAssignment assignment)
		{
		}

		public string Name { get => _name; set => SetField(ref _name, value); }
		public string PhoneNumber { get => _phoneNumber; set => SetField(ref _phoneNumber, value); }

		public IPlayerDataContract SelectedPlayer
		{
			get { return _selectedPlayer; }
			set
			{
				SetField(ref _selectedPlayer, value);
				if (value != null)
				{
					Name = value.Name;
					PhoneNumber = value.PhoneNumber;
				}
			}
		}

		public static PlayersNameAutoCompleteComboBoxSettings PlayersNameSettings { get; set; } = new PlayersNameAutoCompleteComboBoxSettings();

		/// <summary>
		/// The name and phone settings differ only in the property they match. Each uses a
		/// case-insensitive substring test that rejects players whose value is null or empty, with
		/// unlimited suggestions.
		/// </summary>
		public class PlayersNameAutoCompleteComboBoxSettings : AutoCompleteComboBoxSetting
		{
			#region Properties

			public override int MaxSuggestionCount => int.MaxValue;

			#endregion

			public override Predicate<object> GetFilter(string query, Func<object, string> stringFromItem)
			{
				return item =>
				{
					var text = ((IPlayerDataContract)item)?.Name;
					if (String.IsNullOrEmpty(text)) return false;
					return text.IndexOf(query, StringComparison.InvariantCultureIgnoreCase) >= 0;
				};
			}
		}

		public static PlayersPhoneAutoCompleteComboBoxSettings PlayersPhoneSettings { get; set; } = new PlayersPhoneAutoCompleteComboBoxSettings();

		public class PlayersPhoneAutoCompleteComboBoxSettings : AutoCompleteComboBoxSetting
		{
			#region Properties

			public override int MaxSuggestionCount => int.MaxValue;

			#endregion

			public override Predicate<object> GetFilter(string query, Func<object, string> stringFromItem)
			{
				return item =>
				{
					var text = ((IPlayerDataContract)item)?.PhoneNumber;
					if (String.IsNullOrEmpty(text)) return false;
					return text.IndexOf(query, StringComparison.InvariantCultureIgnoreCase) >= 0;
				};
			}
		}
	}
}
