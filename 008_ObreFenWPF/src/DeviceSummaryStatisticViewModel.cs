/*
 * Adds per-device game statistics into one summary row. The constructor copies player, nickname,
 * weapons and device type from the first record, then passes it to SubmitDeviceStats. Each later
 * SubmitDeviceStats call adds another record's counters and achievements to the running totals.
 * Counters sit behind protected setters that go through SetField, while Accuracy and
 * ShotsCountDisplay are computed from them on each read. Several interface members return fixed
 * placeholder values, and PlayerRole is always a DefaultPlayerRole.
 */
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;

namespace ObreFen.WPF
{
    public class DeviceSummaryStatisticViewModel : BaseViewModel, IDeviceGameStatisticDataContract, IAnimatedItemsControlVisibilityControllable
    {
        #region Fields

        private ushort _deathsCount;
        private ushort _deviceCapturingsCount;
        private ushort _fragsCount;
        private int _hitsCount;
        private int _ratePoints;
        private ushort _RevivalsCount;
        private int _shotsCount;
        private ushort _teammateKillsCount;
        private ushort _treatmentsCount;
        private int _woundsCount;
        /// <summary>
        /// Grows by AddRange on every SubmitDeviceStats call; an achievement present in several
        /// records is kept once per record.
        /// </summary>
        private List<AchievementType> _achievementsList = new List<AchievementType>();
        /// <summary>
        /// Starts true, so a new row counts as visible until something sets it false.
        /// </summary>
        private bool _isVisibleInAnimatedItemsControl = true;

        #endregion

        #region Properties

        /// <summary>
        /// Пустой объект для обхода Null.
        /// </summary>
        public string PlayerGameName { get; } = "";

        /// <summary>
        /// Пустой объект для обхода Null.
        /// </summary>
        public string PlayerPhoneNumber { get; } = "";

        /// <summary>
        /// Пустой объект для обхода Null.
        /// </summary>
        public string PlayerGameImagePath { get; } = "";

        /// <summary>
        /// Пустой объект для обхода Null.
        /// </summary>
        public IEnumerable<string> Achievements { get; } = new List<string>();

        #endregion

        #region Constructors

        public DeviceSummaryStatisticViewModel(IDeviceGameStatisticDataContract deviceStats)
        {
            Player = deviceStats.Player;

            // With a linked Player the nickname comes from the player profile; otherwise the
            // record's own game nickname is used.
            PlayerGameNickName = deviceStats.Player != null
                ? deviceStats.Player.NickName
                : deviceStats.PlayerGameNickName;

            // Runs before Weapons is assigned, so the merge inside is skipped here and the first
            // record's weapons arrive through the assignment just below.
            SubmitDeviceStats(deviceStats);

            Weapons = deviceStats.Weapons;
            DeviceTypeIndex = deviceStats.DeviceTypeIndex;

            PlayerRole = new DefaultPlayerRole();
        }

        #endregion

        #region Methods

        public void SubmitDeviceStats(IDeviceGameStatisticDataContract deviceStats)
        {
            // Each counter is added to its running total; the ushort ones use compound assignment,
            // which wraps past 65535 in an unchecked context.
            RatePoints += deviceStats.RatePoints;
            WoundsCount += deviceStats.WoundsCount;
            ShotsCount += deviceStats.ShotsCount;
            RevivalsCount += deviceStats.RevivalsCount;
            DeathsCount += deviceStats.DeathsCount;
            FragsCount += deviceStats.FragsCount;
            DeviceCapturingsCount += deviceStats.DeviceCapturingsCount;
            TeammateKillsCount += deviceStats.TeammateKillsCount;
            HitsCount += deviceStats.HitsCount;
            TreatmentsCount += deviceStats.TreatmentsCount;

            _achievementsList.AddRange(deviceStats.AchievementsList);

            if (Weapons != null)
            {
                // Concat then Distinct gives the union of weapon types across records, so a weapon
                // seen in two records appears once; the LINQ chain is lazy and is re-evaluated on
                // every enumeration.
                Weapons = Weapons.Concat(deviceStats.Weapons).Distinct();
            }
        }

        #endregion

        #region Interface implementations


        /// <summary>
        /// Пустой объект для обхода Null.
        /// </summary>
        public int Id => -1;

        public short DeviceTypeIndex { get; }

        /// <summary>
        /// Casts the stored index straight to the enum with no range check, so an unknown index
        /// yields an unnamed DeviceType value.
        /// </summary>
        public DeviceType DeviceType => (DeviceType)DeviceTypeIndex;


        /// <summary>
        /// Hits over shots as a decimal fraction, e.g. 5 hits and 10 shots give 0.5; a shot count
        /// of zero is replaced by 1, so the division never throws.
        /// </summary>
        public decimal Accuracy => (decimal)HitsCount / (decimal)(ShotsCount == 0 ? 1 : ShotsCount);

        public ushort DeathsCount
        {
            get { return _deathsCount; }
            protected set { SetField(ref _deathsCount, value, () => DeathsCount); }
        }

        public ushort DeviceCapturingsCount
        {
            get { return _deviceCapturingsCount; }
            protected set { SetField(ref _deviceCapturingsCount, value, () => DeviceCapturingsCount); }
        }

        public ushort FragsCount
        {
            get { return _fragsCount; }
            protected set { SetField(ref _fragsCount, value, () => FragsCount); }
        }

        public int HitsCount
        {
            get { return _hitsCount; }
            protected set { SetField(ref _hitsCount, value, () => Accuracy); }
        }

        public int RatePoints
        {
            get { return _ratePoints; }
            protected set { SetField(ref _ratePoints, value, () => RatePoints); }
        }

        public ushort RevivalsCount
        {
            get { return _RevivalsCount; }
            protected set { SetField(ref _RevivalsCount, value, () => RevivalsCount); }
        }

        public int ShotsCount
        {
            get { return _shotsCount; }
            // Passes the names ShotsCountDisplay and Accuracy along with ShotsCount, since both
            // are computed from it.
            protected set { SetField(ref _shotsCount, value, nameof(ShotsCount), nameof(ShotsCountDisplay), nameof(Accuracy)); }
        }

        public string ShotsCountDisplay
        {
            get
            {
                // Devices of the Colibri physical type show a dash; all others format the count
                // with no decimals, e.g. 42 becomes "42".
                if (DeviceType.IsOfPhysicalType(DeviceType.Colibri))
                {
                    return "-";
                }

                return ShotsCount.ToString("F0");
            }
        }

        public ushort TeammateKillsCount
        {
            get { return _teammateKillsCount; }
            protected set { SetField(ref _teammateKillsCount, value, () => TeammateKillsCount); }
        }

        public ushort TreatmentsCount
        {
            get { return _treatmentsCount; }
            protected set { SetField(ref _treatmentsCount, value, () => TreatmentsCount); }
        }

        public int WoundsCount
        {
            get { return _woundsCount; }
            protected set { SetField(ref _woundsCount, value, () => WoundsCount); }
        }

        public bool IsPlayerAlive
        {
            get
            {
                // Fixed at true for the summary row.
                return true;
            }
        }

        public IEnumerable<AchievementType> AchievementsList
        {
            get { return _achievementsList; }
            // The incoming sequence is cast to List<AchievementType>, so any other sequence type
            // throws InvalidCastException.
            set { SetField(ref _achievementsList, (List<AchievementType>) value, () => AchievementsList); }
        }

        public bool IsVisibleInAnimatedItemsControl
        {
            get
            {
                return _isVisibleInAnimatedItemsControl;
            }
            set
            {
                SetField(ref _isVisibleInAnimatedItemsControl, value, () => IsVisibleInAnimatedItemsControl);
            }
        }

        /// <summary>
        /// Пустой объект для обхода Null.
        /// </summary>
        public ushort GamePlayerId => 0;

        /// <summary>
        /// Пустой объект для обхода Null.
        /// </summary>
        public ushort MaxFragSeries => 0;

        public IPlayerDataContract Player { get; }

        public string PlayerGameNickName { get; }

        /// <summary>
        /// The private setter is used only by the constructor and by the merge in
        /// SubmitDeviceStats.
        /// </summary>
        public IEnumerable<WeaponType> Weapons { get; private set; }

        /// <summary>
        /// Set once in the constructor, whatever roles the submitted records carry.
        /// </summary>
        public IPlayerRoleDataContract PlayerRole { get; }

        public Dictionary<ushort, int> KillsStats { get; }

        /// <summary>
        /// Пустой объект для обхода Null.
        /// </summary>
        public TeamValue TeamColor => TeamValue.White;
        #endregion
    }
}
