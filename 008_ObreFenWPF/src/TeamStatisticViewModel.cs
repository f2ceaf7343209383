/*
 * A team's statistic: live during a game (devices added, replaced and removed as the lobby does,
 * each device's events summed into the team's counts) or read from a stored game. A PDF page gets
 * a copy with one slice of the team's devices; the second slice of one team on a page is marked
 * as a continuation.
 */
using System.Net.NetworkInformation;
using System;
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;

namespace ObreFen.WPF
{
    /// <summary>
    /// Works in two modes: a live team whose counts are summed from its device list, or a stored
    /// team whose counts come from _historical.
    /// </summary>
    public class TeamStatisticViewModel : BaseViewModel, ITeamStatisticDataContract
    {
        /// <summary>
        /// Null for a live team; once set, every count except AlivePlayersCount is read from it
        /// instead of summed.
        /// </summary>
        private readonly ITeamStatisticDataContract _historical;
        private bool _isWinner;
        private ControlLayoutType _layoutType;

        public TeamStatisticViewModel(TeamValue color, string name, int index, int teamAvatarIndex)
        {
            Color = color;
            Name = name;
            Index = index;
            TeamAvatarIndex = teamAvatarIndex;
            // Any add or remove in the device list raises a change for all properties, so the sums
            // and AlivePlayersCount refresh.
            TeamsStatisticList.CollectionChanged += (s, e) => NotifyCounts();
        }

        /// <summary>
        /// Takes every device in one slice, as a page that is not a continuation.
        /// </summary>
        public TeamStatisticViewModel(ITeamStatisticDataContract teamStatistic)
            : this(teamStatistic, 0, int.MaxValue, false)
        {
        }

        /// <summary>
        /// The devices are sorted by RatePoints, highest first, for both the full list and the PDF
        /// slice. For example, skip 10 with take 10 gives the 11th to 20th best. Index stays 0
        /// here.
        /// </summary>
        public TeamStatisticViewModel(ITeamStatisticDataContract teamStatistic, int skip, int take, bool isTeamContinuation)
            : this(teamStatistic.Color, teamStatistic.Name, 0, teamStatistic.TeamAvatarIndex)
        {
            _historical = teamStatistic;
            Id = teamStatistic.Id;
            _isWinner = teamStatistic.IsWinner;
            IsTeamContinuation = isTeamContinuation;
            var devices = teamStatistic.DevicesStatistic.OrderByDescending(d => d.RatePoints).ToList();
            // Each device view model gets this team's color and name.
            TeamsStatisticList.AddRange(devices.Select(d => new DeviceGameStatisticViewModel(Color, Name, d, d.GamePlayerId)));
            DevicesStatisticForPdf = devices.Skip(skip).Take(take).ToList();
        }

        public int Id { get; }
        public int Index { get; }
        public TeamValue Color { get; }
        public string Name { get; }
        public int TeamAvatarIndex { get; }
        public bool IsTeamContinuation { get; }

        public ControlLayoutType LayoutType
        {
            get => _layoutType;
            set => SetField(ref _layoutType, value);
        }

        public bool IsWinner
        {
            get => _isWinner;
            set => SetField(ref _isWinner, value);
        }

        /// <summary>
        /// Built with synchronize = true, so devices added or removed from worker threads are
        /// applied on the dispatcher's thread.
        /// </summary>
        public WpfObservableRangeCollection<DeviceGameStatisticViewModel> TeamsStatisticList { get; } = new WpfObservableRangeCollection<DeviceGameStatisticViewModel>(true);

        /// <summary>
        /// The live list itself, not a snapshot.
        /// </summary>
        public IEnumerable<IDeviceGameStatisticDataContract> DevicesStatistic => TeamsStatisticList;

        private IEnumerable<IDeviceGameStatisticDataContract> _devicesStatisticForPdf;
        public IEnumerable<IDeviceGameStatisticDataContract> DevicesStatisticForPdf
        {
            // Null for a live team, which then exposes its full device list.
            get => _devicesStatisticForPdf ?? TeamsStatisticList;
            private set => _devicesStatisticForPdf = value;
        }

        public int RatePoints => _historical?.RatePoints ?? TeamsStatisticList.Sum(x => x.RatePoints);
        /// <summary>
        /// Hits over shots, capped at 1. For example, 30 hits and 120 shots give 0.25. With zero
        /// shots the divisor becomes 1, so zero hits give 0 and any hit gives 1.
        /// </summary>
        public decimal Accuracy => Math.Min((decimal)HitsCount / (ShotsCount == 0 ? 1 : ShotsCount), 1m);
        /// <summary>
        /// The int sum is cast to ushort; under C#'s default unchecked arithmetic a sum above 65535
        /// wraps modulo 65536.
        /// </summary>
        public ushort DeathsCount => _historical?.DeathsCount ?? (ushort)TeamsStatisticList.Sum(x => x.DeathsCount);
        public ushort DeviceCapturingsCount => _historical?.DeviceCapturingsCount ?? (ushort)TeamsStatisticList.Sum(x => x.DeviceCapturingsCount);
        public ushort FragsCount => _historical?.FragsCount ?? (ushort)TeamsStatisticList.Sum(x => x.FragsCount);
        public int HitsCount => _historical?.HitsCount ?? TeamsStatisticList.Sum(x => x.HitsCount);
        public ushort RevivalsCount => _historical?.RevivalsCount ?? (ushort)TeamsStatisticList.Sum(x => x.RevivalsCount);
        public int ShotsCount => _historical?.ShotsCount ?? TeamsStatisticList.Sum(x => x.ShotsCount);
        public ushort TeammateKillsCount => _historical?.TeammateKillsCount ?? (ushort)TeamsStatisticList.Sum(x => x.TeammateKillsCount);
        public ushort TreatmentsCount => _historical?.TreatmentsCount ?? (ushort)TeamsStatisticList.Sum(x => x.TreatmentsCount);
        public int WoundsCount => _historical?.WoundsCount ?? TeamsStatisticList.Sum(x => x.WoundsCount);
        /// <summary>
        /// Always counted from the live list, even for a stored team.
        /// </summary>
        public int AlivePlayersCount => TeamsStatisticList.Count(x => x.IsPlayerAlive);

        /// <summary>
        /// Matches by PhysicalAddress.Equals, which compares the address bytes.
        /// </summary>
        public bool HasDevice(PhysicalAddress deviceId) => TeamsStatisticList.Any(x => x.DeviceId.Equals(deviceId));

        public DeviceGameStatisticViewModel AddDevice(DeviceViewModel device) => AddDevice(new DeviceGameStatisticViewModel(device));

        public DeviceGameStatisticViewModel AddDevice(DeviceGameStatisticViewModel deviceStatistic)
        {
            TeamsStatisticList.Add(deviceStatistic);
            return deviceStatistic;
        }

        public void RemoveDevice(DeviceViewModel device) => RemoveDevice(device.DeviceUniqueId);

        /// <summary>
        /// Only the first matching entry is removed; an unknown id does nothing.
        /// </summary>
        public void RemoveDevice(PhysicalAddress deviceId)
        {
            var deviceStatistic = TeamsStatisticList.FirstOrDefault(x => x.DeviceId.Equals(deviceId));
            if (deviceStatistic != null)
            {
                TeamsStatisticList.Remove(deviceStatistic);
            }
        }

        /// <summary>
        /// Keeps the entry and its statistic and swaps only the device model. Returns null,
        /// changing nothing, when the previous id is absent.
        /// </summary>
        public DeviceGameStatisticViewModel ReplaceDevice(PhysicalAddress previousDeviceId, DeviceViewModel device)
        {
            var deviceStatistic = TeamsStatisticList.FirstOrDefault(x => x.DeviceId.Equals(previousDeviceId));
            deviceStatistic?.ReplaceDeviceModel(device);
            return deviceStatistic;
        }

        /// <summary>
        /// Refreshes the sums even when no device matches; the caller gets null in that case.
        /// </summary>
        public DeviceGameStatisticViewModel SubmitEventUpdate(IDeviceStatisticUpdateContract update)
        {
            var deviceStatistic = TeamsStatisticList.FirstOrDefault(x => x.DeviceId.Equals(update.DeviceId));
            deviceStatistic?.SubmitEventUpdate(update);
            NotifyCounts();
            return deviceStatistic;
        }

        private void NotifyCounts()
        {
            // A null name refreshes every binding, so all sums follow the devices.
            OnPropertyChanged(null);
        }
    }
}
