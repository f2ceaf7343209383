/*
 * Tracks a field device's game configuration in a server-side preset dictionary (_gamePreset),
 * keyed by parameter type id and layered over the values held by the device's master GPIO slot.
 * SetGamePreset merges the game type, external parameters, player id and team into that preset. It
 * then retries taking server control, stopping a running game and writing the whole preset until
 * the write succeeds or the attempt limit is hit. The player, team, scenario and state getters
 * read preset values while the device is under server control and fall back to the master slot
 * otherwise. After parameters are read from the device, its type is re-chosen from the current
 * game type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using ObreFen.Common;
using ObreFen.Server.Parameters;

namespace ObreFen.Server
{
    internal class FieldDevice : ObreFenDevice
    {
        public FieldDevice(ICommunicationDataFactory dataFactory, UdpPipeline udpPipeline, uint deviceID, PhysicalAddress macAddress, DeviceType deviceType, IPEndPoint endPoint, ProtocolVersion version, FileLog serverLog, ulong uniqueId) 
            : base(dataFactory, udpPipeline, deviceID, macAddress, deviceType, endPoint, version, serverLog, uniqueId)
        {
        }

        
        public override bool IsLegacyDevice
        {
            get
            {
                // только в digital устройствах до 11.2.3.0 была возможность изменения времени игры
                if (!Type.IsOfPhysicalType(DeviceType.DigitalFlag))
                {
                    return false;
                }

                var slot = Slots.FirstOrDefault(x => x.SlotType == ParametersIdentity.SlotContainerType.GpioSlot);

                // The `== true` comparison turns a missing GPIO slot into "not higher", so a
                // digital device without that slot also counts as legacy.
                return !(slot?.IsFirmwareHigher("11.2.3.0") == true);
            }
        }

        public override IResult SetGamePreset(ushort playerId, TeamValue teamColor, IParameterContractBase[] parameters, bool forceReset)
        {
            // The game type comes from the passed parameters first, then from the stored preset,
            // then from the master slot.
            var gameType = (IParameterContract<byte>)parameters.FirstOrDefault(x => x.ParameterType == ParametersIdentity.Parameters.GameType);
            if (gameType == null)
            {
                gameType = _gamePreset.ContainsKey((uint)ParametersIdentity.Parameters.GameType)
                               ? (IParameterContract<byte>)_gamePreset[(uint)ParametersIdentity.Parameters.GameType]
                               : (IParameterContract<byte>)Master[ParametersIdentity.Parameters.GameType];
            }
            var nearestDevice = Type.GetNearestPhysicalParent();

            // Team groups are matched by DeviceType.Index minus one, so a game type value of 0
            // selects the group whose index is 1.
            var parametesGroup = Master[ParametersIdentity.ParametersGroupContainerType.Team].FirstOrDefault(x => x.DeviceType.Index - 1 == gameType.Value);

            var currGameType = _gamePreset.ContainsKey((uint)ParametersIdentity.Parameters.GameType) ? _gamePreset[(uint)ParametersIdentity.Parameters.GameType] : null;
            var resetPreset = false;
            var gameTypeBytes = gameType.ToBytes();
            // A stored preset whose game type differs from the new one is cleared entirely, so
            // values belonging to the previous game are not written along with the new one.
            if (currGameType != null && !currGameType.IsValueEquals(gameTypeBytes, gameTypeBytes.Length))
            {
                // если идет смена игры, то сбрасываем сохраненный пресет
                resetPreset = true;
                _gamePreset.Clear();
            }

            // paramList limits which new parameters may enter the preset: the matched team group's
            // parameters, or every slot's parameters when no group matched.
            var paramList = parametesGroup == null
                                ? Slots.SelectMany(s => s.Parameters).ToList()
                                : parametesGroup.Parameters.ToList();

            if (!_gamePreset.ContainsKey((uint)ParametersIdentity.Parameters.GameType))
            {
                // Preset entries are value-less clones of the device's definitions, so setting
                // them does not change the values read from the device.
                var gt = ((ParameterBase)Master[ParametersIdentity.Parameters.GameType]).CloneWithoutValue();
                _gamePreset.Add(gt.TypeDescr.Id, gt);
            }
            _gamePreset[(uint)ParametersIdentity.Parameters.GameType].SetValue(gameTypeBytes, gameTypeBytes.Length);

            // --- значения из внешних настроек
            foreach (var prm in parameters)
            {
                if (prm == null)
                {
                    continue;
                }
                // Parameters whose type id is 0x81000001 or above are never copied into the
                // preset.
                if ((uint)prm.ParameterType >= 0x81000001u)
                {
                    continue;
                }

                // A parameter not yet in the preset is added only if paramList defines its type. A
                // parameter already in the preset is overwritten even when paramList lacks it.
                if (!_gamePreset.ContainsKey(prm.TypeDescr.Id))
                {
                    var innerDefinedParam = paramList.FirstOrDefault(x => x.ParameterType == prm.ParameterType) as ParameterBase;
                    if (innerDefinedParam == null)
                    {
                        continue;
                    }
                    var newParam = innerDefinedParam.CloneWithoutValue();
                    _gamePreset.Add(newParam.TypeDescr.Id, newParam);
                }
                
                var bytes = prm.ToBytes();
                _gamePreset[prm.TypeDescr.Id].SetValue(bytes, bytes.Length);
            }

            // Id игрока дублируется со значением в устройстве
            if (!_gamePreset.ContainsKey((uint)ParametersIdentity.Parameters.DevicePlayerId))
            {
                var id = ((ParameterBase)Master[ParametersIdentity.Parameters.DevicePlayerId]).CloneWithoutValue();
                _gamePreset.Add(id.TypeDescr.Id, id);
            }
            // playerId is applied after the external parameters, so it overrides any
            // DevicePlayerId passed in parameters.
            var idBytes = BitConverterEx.ToBytes(playerId);
            _gamePreset[(uint)ParametersIdentity.Parameters.DevicePlayerId].SetValue(idBytes, idBytes.Length);

            // Игрок в команде, параметр устанавливается отдельно
            if (paramList.Any(x => x.ParameterType == ParametersIdentity.Parameters.GamePlayerTeam))
            {
                // The team is stored only when the selected parameter list contains
                // GamePlayerTeam, and like the player id it overrides an externally passed value.
                if (!_gamePreset.ContainsKey((uint)ParametersIdentity.Parameters.GamePlayerTeam))
                {
                    var gt = ((ParameterBase)paramList.FirstOrDefault(x => x.ParameterType == ParametersIdentity.Parameters.GamePlayerTeam)).CloneWithoutValue();
                    _gamePreset.Add(gt.TypeDescr.Id, gt);
                }

                var teamBytes = BitConverterEx.ToBytes((byte)teamColor);
                _gamePreset[(uint)ParametersIdentity.Parameters.GamePlayerTeam].SetValue(teamBytes, teamBytes.Length);
            }

            // This notification for GamePlayerTeam on the master slot is raised even when the team
            // was not stored.
            RaiseDeviceUpdate(new DeviceParametersValueUpdateArguments(new List<(uint, ParametersIdentity.Parameters)>
                {
                    (Master.SlotNumber, ParametersIdentity.Parameters.GamePlayerTeam),
                })
            );

            // rst starts as a failure so the loop runs at least once. Every failed step counts as
            // an attempt via continue. For example, with a limit of 3 and server control failing
            // each time, SetServerControl is called three times and its last failure is returned.
            var attempt = 0;
            var rst = DeviceOperationResult.GenerateFail();
            while (!rst.Ok && attempt < PRESET_UPDATING_MAX_ATTEMPTS)
            {
                attempt++;
                if (!IsUnderServerControl)
                {
                    rst = SetServerControl(true);
                    if (!rst.Ok)
                    {
                        continue;
                    }
                }

                // A started game is stopped before the write on each attempt.
                if (DeviceState == DeviceStateEnum.Started)
                {
                    rst = StopGame();
                    if (!rst.Ok)
                    {                        
                        continue;
                    }
                }

                // The whole accumulated preset is written, not just the parameters passed in.
                parameters = _gamePreset.Values.ToArray();
                rst = WriteParamsToDevice(parameters);
            }

            // Listeners receive the final result, whether it succeeded or not.
            RaiseDeviceUpdate(new DeviceSetGamePresetUpdateArguments(rst));
            return rst;
        }

        protected override ISlotContract GetMaster()
        {
            // Returns null when the device has no GPIO slot.
            return Slots.FirstOrDefault(s => s.SlotType == ParametersIdentity.SlotContainerType.GpioSlot);
        }

        public override int GetWeaponsBulletsCount() => 0;

        public override string ToString()
        {
            return $"{ConnectionType} {Version} mac-address: {MacAddress}, name: {DeviceName}, end-point: {EndPoint}";
        }

        public override ushort GetCurrentPlayerId()
        {
            // While under server control the preset value wins, since it is the one last written
            // to the device.
            var dd = IsUnderServerControl && _gamePreset.ContainsKey((uint)ParametersIdentity.Parameters.DevicePlayerId)
                         ? (Parameter<ushort>)_gamePreset[(uint)ParametersIdentity.Parameters.DevicePlayerId]
                         : (Parameter<ushort>)Master[ParametersIdentity.Parameters.DevicePlayerId];

            return dd.Value;
        }

        public override TeamValue GetCurrentTeam()
        {
            var teamList = Master[ParametersIdentity.ParametersGroupContainerType.Team];
            var currDeviceIdx = GetCurrentScenario();
            // A game type at or above the largest team group index falls back to scenario 0. For
            // example, with groups indexed 1 to 3, game type 3 becomes 0 and selects group 1,
            // while game type 2 selects group 3.
            if (currDeviceIdx >= teamList.Max(x => x.DeviceType.Index))
            {
                currDeviceIdx = 0;
            }
            var prmList = teamList.FirstOrDefault(x => x.DeviceType.Index - 1 == currDeviceIdx);
            // A team is reported only when the selected group defines GamePlayerTeam; otherwise
            // NONE is returned.
            if (prmList.Parameters.Any(x => x.ParameterType == ParametersIdentity.Parameters.GamePlayerTeam))
            {
                var dd = IsUnderServerControl && _gamePreset.ContainsKey((uint)ParametersIdentity.Parameters.GamePlayerTeam)
                             ? (Parameter<byte>)_gamePreset[(uint)ParametersIdentity.Parameters.GamePlayerTeam]
                             : (Parameter<byte>)Master[ParametersIdentity.Parameters.GamePlayerTeam];
                return (TeamValue)dd.Value;
            }

            return TeamValue.NONE;
        }

        public byte GetCurrentScenario()
        {
            // Without a master slot there is nothing to read, and the scenario is 0.
            if (Master == null)
            {
                return 0;
            }
            // The game type doubles as the scenario index used by the team and device-type
            // lookups.
            var paramGameType = IsUnderServerControl && _gamePreset.ContainsKey((uint)ParametersIdentity.Parameters.GameType)
                             ? (Parameter<byte>)_gamePreset[(uint)ParametersIdentity.Parameters.GameType]
                             : (Parameter<byte>)Master[ParametersIdentity.Parameters.GameType];

            return paramGameType?.Value ?? 0;
        }

        private void RefreshDeviceType()
        {
            // Does nothing when the nearest physical parent type has no logical devices.
            var nearestDevice = Type.GetNearestPhysicalParent();
            if (!nearestDevice.LogicalDevices.Any())
                return;

            var logicalDevices = nearestDevice.LogicalDevices;
            var currDeviceIdx = GetCurrentScenario();
            // Picks the logical device whose Index minus one equals the game type. When none
            // matches, the result is Undefined and the current Type is kept.
            var new_type = logicalDevices.Any(x => x.Index - 1 == currDeviceIdx) ? logicalDevices.FirstOrDefault(x => x.Index - 1 == currDeviceIdx) : DeviceType.Undefined;

            if (Type != new_type && new_type != DeviceType.Undefined)
            {
                // try to set right device type
                Type = new_type;
            }
        }

        protected override void ReadParamsPostAction()
        {
            // после считывания параметров, при необходимости установим правильный тип устройства 
            RefreshDeviceType();
        }

        public override IDeviceCurrentStateData GetCurrentState()
        {
            var teamList = Master[ParametersIdentity.ParametersGroupContainerType.Team];
            var currDeviceIdx = GetCurrentScenario();
            // Applies the same clamp to scenario 0 as GetCurrentTeam.
            if (currDeviceIdx >= teamList.Max(x => x.DeviceType.Index))
            {
                currDeviceIdx = 0;
            }
            var prmList = teamList.FirstOrDefault(x => x.DeviceType.Index - 1 == currDeviceIdx);
            ushort scenarioId = 0;
            // The game id is read from the preset or the master slot only when the selected group
            // defines GameId; otherwise it stays 0.
            if (prmList.Parameters.Any(x => x.ParameterType == ParametersIdentity.Parameters.GameId))
            {
                var dd = IsUnderServerControl && _gamePreset.ContainsKey((uint)ParametersIdentity.Parameters.GameId)
                             ? (Parameter<ushort>)_gamePreset[(uint)ParametersIdentity.Parameters.GameId]
                             : (Parameter<ushort>)Master[ParametersIdentity.Parameters.GameId];
                scenarioId = dd.Value;
            }
            
            
            var gameId = scenarioId;

            // The same value is passed as both game id and scenario id, with team NONE and the
            // remaining counters zero.
            return new DeviceCurrentStateData(MacAddress, TeamValue.NONE, gameId, scenarioId, 0, 0, 0, 0);
        }
    }
}
