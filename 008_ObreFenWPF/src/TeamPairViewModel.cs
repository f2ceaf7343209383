/*
 * Pairs two team view models, left and right, and gathers their devices into arrays for starting a
 * game. The right team may be null; the methods that collect devices or colors then use only the
 * left team. Device ids and start parameters come from one merged list of both teams' devices.
 * Color and avatar lists are offered here for pickers to bind to, separate from the teams
 * themselves.
 */
using System.Net.NetworkInformation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObreFen.WPF
{
    public class TeamPairViewModel : BaseViewModel
    {
        #region Data members

        public TeamViewModel _leftTeam;
        public TeamViewModel _rightTeam;

        /// <summary>
        /// Avatar choices 0 through 11, twelve entries.
        /// </summary>
        private List<int> _teamAvatarIndices = Enumerable.Range(0, 12).ToList();

        #endregion

        #region Properties

        /// <summary>
        /// The first four TeamValue members in declaration order, the only colors offered for
        /// selection.
        /// </summary>
        public IEnumerable<ObreFen.Common.TeamValue> TeamColors { get; } =
            Enum.GetValues(typeof(ObreFen.Common.TeamValue)).Cast<ObreFen.Common.TeamValue>().Take(4);

        #endregion

        #region Constructors

        /// <summary>
        /// Pair index n maps to team indices 2n-1 and 2n, so pair 1 gives teams 1 and 2, and pair 3
        /// gives teams 5 and 6.
        /// </summary>
        public TeamPairViewModel(int teamPairIndex)
        {
            _leftTeam = new TeamViewModel((teamPairIndex) * 2 - 1);
            _rightTeam = new TeamViewModel((teamPairIndex) * 2);
        }

        public TeamPairViewModel(TeamViewModel leftTeam, TeamViewModel rightTeam)
        {
            _leftTeam = leftTeam;
            _rightTeam = rightTeam;
        }

        #endregion

        #region Accessors

        public TeamViewModel LeftTeam
        {
            get => _leftTeam;

            set { SetField(ref _leftTeam, value); }
        }

        public TeamViewModel RightTeam
        {
            get => _rightTeam;

            set { SetField(ref _rightTeam, value); }
        }

        public List<int> TeamAvatarIndices
        {
            get => _teamAvatarIndices;
            set => SetField(ref _teamAvatarIndices, value);
        }


        /// <summary>
        /// The left team is read directly while the right uses a null check, so a missing right
        /// team yields a null second entry.
        /// </summary>
        public IEnumerable<ObreFen.Common.TeamValue?> CurrentTeamColors =>
            new ObreFen.Common.TeamValue?[] { LeftTeam.TeamColor, RightTeam?.TeamColor };

        public bool HasDevices => (LeftTeam?.HasDevices ?? false) || (RightTeam?.HasDevices ?? false);

        #endregion

        #region Methods

        /// <summary>
        /// Union merges the two device lists and keeps a device only once if it compares equal in
        /// both; an empty collection stands in for a missing right team.
        /// </summary>
        public PhysicalAddress[] GetDevicesIds()
        {
            return
                _leftTeam.DeviceList.Union(_rightTeam?.DeviceList ?? new WpfObservableRangeCollection<DeviceViewModel>(true))
                    .Select(x => x.DeviceUniqueId).ToArray();
        }

        /// <summary>
        /// One color per team present, left first, so the array has one or two entries.
        /// </summary>
        public ObreFen.Common.TeamValue[] GetDevicesTeamColors()
        {
            var teamColors = new List<ObreFen.Common.TeamValue>();
            teamColors.Add(_leftTeam.TeamColor);

            if (_rightTeam != null)
                teamColors.Add(_rightTeam.TeamColor);

            return teamColors.ToArray();
        }

        /// <summary>
        /// Builds one start parameter per device from the same merged list as GetDevicesIds, so
        /// both arrays list devices in the same order.
        /// </summary>
        public ObreFen.Common.DeviceStartGameParameter[] GetDeviceStartGameParameters()
        {
            return _leftTeam.DeviceList
                .Union(_rightTeam?.DeviceList ?? new WpfObservableRangeCollection<DeviceViewModel>(true)).Select(x =>
                    new ObreFen.Common.DeviceStartGameParameter(x.DeviceUniqueId, x.PlayerId, x.TeamColor, x.Role,
                        x.DeviceType, x.PlayerNickName)).ToArray();
        }

        #endregion
    }
}
