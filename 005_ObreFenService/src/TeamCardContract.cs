/*
 * Exposes a TeamCardData entity as a contract. Tournament, category, team and Id are read from the
 * entity on each access. Players are converted once, in the constructor.
 */
namespace ObreFen.Service
{
	using System.Linq;

	using ObreFen.Common;
	using ObreFen.Data.Database.Enities;

	public class TeamCardContract : ITeamCardContract
	{
		private readonly TeamCardData _teamData;

		public TeamCardContract(TeamCardData teamData)
		{
			_teamData = teamData;

			// A null or empty player collection gives an empty array, so Players is never null.
			if (teamData.Players == null || teamData.Players.Count == 0)
			{
				Players = new IPlayerDataContract[0];
				return;
			}

			// Each player entity is wrapped in a PlayerDataContract; the array is fixed after
			// construction.
			var players = teamData.Players.Select(x => new PlayerDataContract(x)).ToArray();
			Players = players;
		}

		#region Implementation of ITeamCardContract

		public ITournamentDataContract Tournament
		{
			get
			{
				return _teamData.Tournament;
			}
		}

		public ICategoryDataContract Category
		{
			get
			{
				return _teamData.Category;
			}
		}

		public ITeamDataContract Team
		{
			get
			{
				return _teamData.Team;
			}
		}

		public IPlayerDataContract[] Players { get; private set; }

		#endregion

		#region Implementation of IDbDataContract

		public int Id
		{
			get
			{
				return _teamData.Id;
			}
		}

		#endregion
	}
}
