/*
 * Simulates a running game by raising IStatisticUpdateContract events on a background task until
 * Stop is called. The full constructor stores the players' start parameters and immediately calls
 * Start. Start waits five seconds, announces StartGame for every player, then loops every 200 ms,
 * raising one random combat event per pass plus periodic achievements and field-device state
 * changes. Stop only clears the flag the loop polls; when the loop exits, each player is revived
 * after a random delay. All events are raised on thread-pool threads, so subscribers that touch
 * WPF controls must marshal to the dispatcher.
 */
using ObreFen.Common;
using ObreFen.Common.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace ObreFen.WPF
{
    public class MockGameEventHub : IGameEventHub
    {
        bool _isStarted;
        ObreFen.Service.IObreFenService _service;
        /// <summary>
        /// Fills in default timings and the first scenario but never calls Start, so Parameters
        /// stays null and no events are raised.
        /// </summary>
        public MockGameEventHub()
        {
            GameId = Guid.NewGuid();
            GameDelay = TimeSpan.FromMinutes(1);
            Duration = TimeSpan.FromMinutes(1);
            Scenario = MockDataProvider.AllScenarios[0];
            StartTime = DateTime.Now;
            EndTime = StartTime + Duration;
        }

        public MockGameEventHub(TimeSpan gameDelay, TimeSpan duration, IScenarioDataContract scenario, DeviceStartGameParameter[] parameters, ObreFen.Service.IObreFenService service)
        {
            GameId = Guid.NewGuid();
            GameDelay = gameDelay;
            Duration = duration;
            Scenario = scenario;
            Parameters = parameters;
            StartTime = DateTime.Now;
            EndTime = StartTime + Duration;
            _service = service;
            // Start runs last because the background task reads Parameters and _service, which
            // must already be assigned.
            Start();
        }

        public DeviceStartGameParameter[] Parameters { get; set; }

        public Guid GameId { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime? EndTime { get; set; }

        public TimeSpan Duration { get; set; }

        public TimeSpan GameDelay { get; set; }

        public IScenarioDataContract Scenario { get; set; }

        public event Action<IDeviceStatisticUpdateContract> EventNotification;

        private void Start()
        {
            _isStarted = true;
            Task.Factory.StartNew(() =>
            {
                // With no players there is nothing to simulate; _isStarted is cleared, so a later
                // Stop returns immediately.
                if (Parameters.Length == 0)
                {
                    _isStarted = false;
                    return;
                }
                var events = new[]
                {
                    GameEventType.Frag, 
                    GameEventType.Death,
                    GameEventType.Hit,
                    GameEventType.Shooting, 
                    GameEventType.Wounding,
                };
                // First throws InvalidOperationException unless every DeviceId matches the MAC of
                // a device in MockDataProvider.Devices, and that ends the task before any event is
                // raised.
                var groups = Parameters
                    .Select(p => new StartGameDetailParameter(
                        p.DeviceId, 
                        p.PlayerId, 
                        p.TeamColor, 
                        MockDataProvider.Devices.First(d => ServerPhysicalAddressComparer.Default.Equals(d.MacAddress, p.DeviceId)),
                        _service,
                        null))
                    .ToList()
                    .GroupBy(p => p.TeamColor);

                // i counts events toward the next achievement; j counts passes toward the next
                // field-device update.
                int i = 0;
                int j = 0;
                // The initial five-second pause happens before StartGame is announced.
                Thread.Sleep(5000);
                Parameters.ForEach(x =>
                {
                    var args = new MockDeviceStatisticUpdateContract(x.DeviceId, GameEventType.StartGame, x.PlayerId);
                    EventNotification?.Invoke(args);
                });
                // The loop body runs at least once; after Stop it ends only after the current pass
                // and its 200 ms sleep.
                do
                {
                    var playerParameter = Parameters.GetRandomItemFromList();
                    // Prefers an opponent from another team. If none is picked, any other player
                    // is used. With a single player, that player is its own opponent.
                    var enemyParameter = Parameters.Where(p => p.TeamColor != playerParameter.TeamColor).GetRandomItemFromList();
                    if (enemyParameter == null)
                    {
                        enemyParameter = Parameters.Except(new[] { playerParameter }).GetRandomItemFromList();
                    }
                    if (enemyParameter == null)
                    {
                        enemyParameter = playerParameter;
                    }
                    var deviceId = playerParameter.DeviceId;
                    var gameEventType = events.GetRandomItemFromList();
                    var playerId = playerParameter.PlayerId;
                    var opponentId = enemyParameter.PlayerId;
                    var playerTeam = playerParameter.TeamColor;
                    var opponentTeam = enemyParameter.TeamColor;
                    var rm = RandomProvider.GetInt(0, 2);
                    var rtc = RandomProvider.GetUshort(10);
                    var ra = RandomProvider.GetInt(0, 1);
                    var rr = RandomProvider.GetUshort(5);
                    var rsc = RandomProvider.GetUshort(5);
                    var rtc2 = RandomProvider.GetUshort(5);
                    var rnh = RandomProvider.GetInt(0, 2);
                    var dt = DateTime.Now;
                    var rec = RandomProvider.GetUshort(5);
                    var opn = RandomProvider.GetNickName();
                    var pn = RandomProvider.GetNickName();
                    List<AchievementType> achievements = null;
                    // Every 30th event carries one random achievement; all others pass null.
                    i++;
                    if (i == 30)
                    {
                        achievements = new List<AchievementType> { RandomProvider.GetEnum<AchievementType>() };
                        i = 0;
                    }
                    
                    // The random values map in order to ratePoints, revivalsCount, shotsCount,
                    // woundsCount, deathsCount and fragsCount; then come ammunitionCount,
                    // eventTime, hitsCount and the two nicknames.
                    var args = new MockDeviceStatisticUpdateContract(
                        deviceId, 
                        gameEventType, 
                        opponentId, 
                        playerId, 
                        opponentTeam, 
                        playerTeam, 
                        rm, 
                        rtc, 
                        ra, 
                        rr, 
                        rsc,
                        rtc2,
                        achievements, 
                        rnh, 
                        dt, 
                        rec,
                        opn,
                        pn);
                    EventNotification?.Invoke(args);
                    j++;
                    // At 200 ms per pass, this branch fires roughly every 30 × 200 ms = 6 s.
                    if (j == 30)
                    {
                        // Only field-type devices that are also in Parameters can have their state
                        // changed.
                        var device = MockDataProvider
                            .Devices
                            .Where(d => d.Type.IsOfPhysicalType(DeviceType.FieldDevice))
                            .Select(d => new { Device = d, Parameter = Parameters.FirstOrDefault(p => p?.DeviceId.Equals(d?.MacAddress) == true) })
                            .Where(d => d.Parameter != null)
                            .ToList();
                        if (device.Count > 0)
                        {
                            var selected = device.GetRandomItemFromList();
                            var eventType = new[] {GameEventType.DeviceSet, GameEventType.DeviceCapturing}.GetRandomItemFromList();
                            var deviceState = RandomProvider.GetEnum<FieldDeviceState>();
                            // Sends the chosen device's MAC with a random FieldDeviceState. It
                            // reuses this pass's random counters and opponent data, and sends no
                            // achievements.
                            var deviceInfo = new MockDeviceStatisticUpdateContract(
                                selected.Device.MacAddress,
                                GameEventType.UpdateFieldDeviceState,
                                opponentId,
                                playerId,
                                opponentTeam,
                                playerTeam,
                                rm,
                                rtc,
                                ra,
                                rr,
                                rsc,
                                rtc2,
                                null,
                                rnh,
                                dt,
                                rec,
                                opn,
                                pn,
                                deviceState);
                            EventNotification?.Invoke(deviceInfo);
                        }
                        j = 0;
                    }
                    Thread.Sleep(200);
                } while (_isStarted);

                // Each revive runs on its own task with its own 1–10 s delay, so the Revives
                // events arrive in random order.
                foreach (var parameter in Parameters)
                {
                    Task.Factory.StartNew(() =>
                    {
                        var revivesInterval = RandomProvider.GetInt(1000, 10000);
                        var revivesArgs = new MockDeviceStatisticUpdateContract(
                            parameter.DeviceId,
                            GameEventType.Revives,
                            parameter.PlayerId);
                        Thread.Sleep(revivesInterval);
                        EventNotification?.Invoke(revivesArgs);

                    });
                }
            });
        }
        
        public void Stop()
        {
            // Returns early when the loop never started or was already stopped.
            if (!_isStarted)
            {
                return;
            }
            // Only signals the loop; it does not wait for it to finish or for the revive events.
            _isStarted = false;
        }
        
        /// <summary>
        /// Accepts submitted events and discards them; the simulated stream is unaffected.
        /// </summary>
        public void SubmitEvent(IDeviceEvent deviceEvent, ushort playerId, TeamValue playerTeamColor)
        {
        }
    }

    /// <summary>
    /// Pairs a start parameter with its device contract and a view model built from it.
    /// </summary>
    public class StartGameDetailParameter : DeviceStartGameParameter
    {
        /// <summary>
        /// device must be non-null, because its Type and Name are read while calling the base
        /// constructor.
        /// </summary>
        public StartGameDetailParameter(PhysicalAddress deviceId, ushort playerId, TeamValue teamColor, IPlayableDeviceContract device, ObreFen.Service.IObreFenService service, IPlayerRoleDataContract role)
            : base(deviceId, playerId, teamColor, role, device.Type, device.DeviceName)
        {
            Device = device;
            // Only the device and the service are passed; every other view-model dependency is
            // null.
            DeviceViewModel = new DeviceViewModel(device, ParametersSourceType.Network, service, null, null, null);
        }

        public IPlayableDeviceContract Device { get; set; }

        public DeviceViewModel DeviceViewModel { get; set; }
    }
}
