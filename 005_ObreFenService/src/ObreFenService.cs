/*
 * Serves the application's requests as one facade over two back ends: the device server, which the
 * constructor creates and starts, and the LiteDB database reached through DbManager.Instance.
 * Nearly every public method wraps its work in Task.Run and reports through IResult or a contract
 * object, so most failures come back as failed results, nulls or empty arrays; methods without a
 * try block fault their task instead. InitDbAndApplyMigrations has to run before the methods that
 * open transactions through _db, and it also starts a background fill of the player cache. Player
 * reads go through that cache under one lock, while player writes update the database first and
 * then patch the cache. Game start and stop pass through the session controller, whose current
 * session is what game statistics, fiscal records and session deletes refer to.
 */
using ObreFen.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ObreFen.Server;
using ObreFen.Data.Database.Enities;
using ObreFen.Data;
using ObreFen.Data.Database.Enities.Base;
using ObreFen.Data.Extensions;
using LiteDB;
using ObreFen.Common.Extensions;
using System.Net.NetworkInformation;
using ObreFen.Ble;

namespace ObreFen.Service
{
    public class ObreFenService : IObreFenService
    {
        /// <summary>
        /// Device server created and started in the constructor; every device lookup by address
        /// goes through it, and Dispose and Restart are passed on to it.
        /// </summary>
        ObreFenServer _server;
        /// <summary>
        /// Stays null until InitDbAndApplyMigrations runs; it then holds the same
        /// DbManager.Instance the other methods use directly, so the methods that open transactions
        /// through _db need that call first.
        /// </summary>
        DbManager _db;
        /// <summary>
        /// Tracks the current game session; StartGame, StopGame and FinishCurrentGameSession feed
        /// it, and statistics, fiscal records and session deletes read its current session and id.
        /// </summary>
        readonly GameSessionController _sessionController;
        /// <summary>
        /// Handed to the data contracts built here.
        /// </summary>
        private readonly FileLog _fileLog;
        /// <summary>
        /// Player contracts keyed by database id; null until TryCachePlayers first builds it, and
        /// only read or changed while _cachedPlayersLock is held.
        /// </summary>
        Dictionary<int, IPlayerDataContract> _cachedPlayers;

        /// <summary>
        /// Raised on a thread-pool task rather than on the server's thread; see
        /// ObreFenServerDeviceRegistered.
        /// </summary>
        public event Action<IDeviceContract> DeviceRegistered;
        public event Action<IDeviceContract> DeviceRemoved;

        /// <summary>
        /// The handlers are attached before Run, so a device the server registers as soon as it
        /// runs still raises DeviceRegistered. The database is not touched here;
        /// InitDbAndApplyMigrations does that later.
        /// </summary>
        public ObreFenService(FileLog fileLog)
        {
            _sessionController = new GameSessionController();
            _fileLog = fileLog;

            _server = new ObreFenServer(fileLog);
            _server.DeviceRegistered += ObreFenServerDeviceRegistered;
            _server.DeviceRemoved += ObreFenServerDeviceRemove;
            _server.Run();
        }

        /// <summary>
        /// Stores the DbManager singleton and applies migrations. Only when they succeed is the
        /// player cache filled, in a task nobody awaits, so this call returns without waiting for
        /// the load, and a player read that takes the lock first builds the cache itself.
        /// </summary>
        public IResult InitDbAndApplyMigrations(FileLog log)
        {
            _db = DbManager.Instance;
            var res = _db.ApplyMigrations(log);
            if (res.Ok)
            {
                Task.Run(() =>
                {
                    TryCachePlayers();
                });
            }
            return res;
        }

        /// <summary>
        /// Merges the devices the server holds in its main list with those it sees over Bluetooth,
        /// on a pool thread.
        /// </summary>
        public Task<IDeviceContract[]> GetConnectedDevices()
        {
            return Task.Run<IDeviceContract[]>(() =>
            {
                // A device also found over Bluetooth is listed once, as the screens key devices by address.
                return _server.GetDevices().Concat(_server.GetBleDevices().Where(x => _server.GetDevice(x.MacAddress) == null)).ToArray();
            });
        }

        /// <summary>
        /// Searches only the server's main list, not the Bluetooth one, and keeps just the devices
        /// that implement IPlayableDevice.
        /// </summary>
        public Task<IPlayableDeviceContract[]> GetConnectedAlphaDevices()
        {
            return Task.Run(() =>
            {
                return _server.GetDevices().OfType<IPlayableDeviceContract>().ToArray();
            });
        }

        /// <summary>
        /// The lookup and both checks run on the caller's thread, so a missing or non-Bluetooth
        /// device gives an already completed failed task; only the write itself goes to the pool.
        /// Unlike the other device methods, this one searches the Bluetooth list.
        /// </summary>
        public Task<IResult> DeviceWriteWifiSettings(PhysicalAddress deviceId, string ssid, string password, IProgressNotifyModel progress)
        {
            IDevice device = _server.GetBleDevice(deviceId);
            if (device == null)
            {
                return Task.FromResult((IResult)Result.GenerateFail("Device not found"));
            }
            if (device.ConnectionType != DeviceConnectionType.BLE)
            {
                return Task.FromResult((IResult)Result.GenerateFail("Operation couldn't be processed"));
            }

            // The Bluetooth write runs on a pool thread and its result is awaited and passed
            // through unchanged.
            BluetoothLEDeviceDisplay d = device as BluetoothLEDeviceDisplay;
            return Task.Run(async () =>
            {
                return await d.WriteWifiSettings(ssid, password, progress);
            });

        }

        /// <summary>
        /// Follows the pattern most device methods below share: find the device by address in the
        /// server's main list, fail with "Device not found" if absent, fail with "Operation
        /// couldn't be processed" if it is not an IPlayableDevice, otherwise pass the call on and
        /// return the device's result. Any exception becomes a failed result carrying its message.
        /// </summary>
        public Task<IResult> DeviceWriteFile(PhysicalAddress deviceId, byte[] bytes, uint slotNumber, uint fileId, FileDataType fileDataType, IProgressNotifyModel progress)
        {
            return Task.Run(() =>
            {
                try
                {
                    IDevice device = _server.GetDevice(deviceId);
                    if (device == null)
                    {
                        return Result.GenerateFail("Device not found");
                    }
                    IPlayableDevice d = device as IPlayableDevice;
                    if (d == null)
                    {
                        return Result.GenerateFail("Operation couldn't be processed");
                    }
                    return d.WriteFile(bytes, slotNumber, fileId, fileDataType, progress);
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail(ex.Message);
                }

            });
        }

        /// <summary>
        /// Same lookup pattern as DeviceWriteFile; removes the file with the given id from the
        /// given slot.
        /// </summary>
        public Task<IResult> DeviceDeleteFile(PhysicalAddress deviceId, uint slotNumber, uint fileId)
        {
            return Task.Run(() =>
            {
                try
                {
                    IDevice device = _server.GetDevice(deviceId);
                    if (device == null)
                    {
                        return Result.GenerateFail("Device not found");
                    }
                    IPlayableDevice d = device as IPlayableDevice;
                    if (d == null)
                    {
                        return Result.GenerateFail("Operation couldn't be processed");
                    }
                    return d.DeleteFile(slotNumber, fileId);
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail(ex.Message);
                }

            });
        }

        /// <summary>
        /// Same lookup pattern; the whole parameter array goes to the device in a single
        /// WriteParams call.
        /// </summary>
        public Task<IResult> DeviceWriteParameters(PhysicalAddress deviceId, IParameterContractBase[] parameters)
        {
            return Task.Run(() =>
            {
                try
                {
                    IDevice device = _server.GetDevice(deviceId);
                    if (device == null)
                    {
                        return Result.GenerateFail("Device not found");
                    }
                    IPlayableDevice d = device as IPlayableDevice;
                    if (d == null)
                    {
                        return Result.GenerateFail("Operation couldn't be processed");
                    }
                    return d.WriteParams(parameters);
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail(ex.Message);
                }
            });
        }

        /// <summary>
        /// Batch form: an address that matches no device, or a device that is not playable, is
        /// skipped silently, and each device's own result is discarded, so success only means no
        /// exception was thrown. An exception on one device ends the loop, leaving the devices
        /// before it already switched.
        /// </summary>
        public Task<IResult> DeviceSetServerControl(PhysicalAddress[] deviceIds, bool control)
        {
            return Task.Run<IResult>(() =>
            {
                try
                {
                    foreach (PhysicalAddress deviceId in deviceIds)
                    {
                        IDevice device = _server.GetDevice(deviceId);
                        if (device != null)
                        {
                            IPlayableDevice d = device as IPlayableDevice;
                            if (d != null)
                            {
                                d.SetServerControl(control);
                            }
                        }
                    }
                    return Result.GenerateSuccess();
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail(ex.Message);
                }
            });
        }

        /// <summary>
        /// Single-device form; unlike the other lookups here, a missing device also reports
        /// "Operation couldn't be processed", and the device's own SetServerControl result is
        /// returned.
        /// </summary>
        public Task<IResult> DeviceSetServerControl(PhysicalAddress deviceId, bool control)
        {
            return Task.Run(() =>
            {
                try
                {
                    IDevice device = _server.GetDevice(deviceId);
                    if (device == null)
                    {
                        return Result.GenerateFail("Operation couldn't be processed");
                    }
                    IPlayableDevice d = device as IPlayableDevice;
                    if (d == null)
                    {
                        return Result.GenerateFail("Operation couldn't be processed");
                    }
                    return d.SetServerControl(control);
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail(ex.Message);
                }
            });
        }

        /// <summary>
        /// Same lookup pattern, but whatever Reset returns is not used: success is reported as soon
        /// as the call comes back without an exception.
        /// </summary>
        public Task<IResult> DeviceReset(PhysicalAddress deviceId, uint slotNumber)
        {
            return Task.Run(() =>
            {
                try
                {
                    IDevice device = _server.GetDevice(deviceId);
                    if (device == null)
                    {
                        return (IResult)Result.GenerateFail("Device not found");
                    }
                    IPlayableDevice d = device as IPlayableDevice;
                    if (d == null)
                    {
                        return Result.GenerateFail("Operation couldn't be processed");
                    }
                    d.Reset(slotNumber);
                    return Result.GenerateSuccess();
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail(ex.Message);
                }
            });
        }

        /// <summary>
        /// Returns one entry per file id the device reports for the slot, tagging each with the
        /// slot's weapon type when the slot is a weapon slot. A missing or non-playable device and
        /// any exception all give an empty array, so callers can't tell a failure from a slot with
        /// no files.
        /// </summary>
        public Task<DeviceFileDataContract[]> DeviceGetSlotFiles(PhysicalAddress deviceId, uint slotNumber, IProgressNotifyModel progressModel)
        {
            return Task.Run(() =>
            {
                try
                {
                    List<DeviceFileDataContract> result = new List<DeviceFileDataContract>();
                    IDevice device = _server.GetDevice(deviceId);
                    if (device == null)
                    {
                        return new DeviceFileDataContract[0];
                    }
                    IPlayableDevice d = device as IPlayableDevice;
                    if (d == null)
                    {
                        return new DeviceFileDataContract[0];
                    }
                    // The slot comes from the device's own slot list; the lines below read it
                    // without a null check, so an unknown slot number ends in the catch and an
                    // empty array.
                    ISlotContract slot = d.Slots.FirstOrDefault(x => x.SlotNumber == slotNumber);
                    var rawSlotFilesData = d.GetSlotFiles(slotNumber, progressModel);
                    // The cast gives null when the parameter is missing or not byte-typed; the
                    // value is only read for weapon slots.
                    IParameterContract<byte> weaponTypeParam = slot[PublicParameterId.WeaponType] as IParameterContract<byte>;
                    // Weapon slots only: the byte value is masked with 255, which keeps all eight
                    // bits, and cast to WeaponType, so a stored 2 becomes (WeaponType)2; every
                    // other slot type gets null.
                    WeaponType? weaponType = slot.SlotType == SlotType.Weapon ? ((Common.WeaponType)(weaponTypeParam.Value & 255)) : (WeaponType?)null;
                    
                    foreach (var item in rawSlotFilesData)
                    {
                        uint fileId = item.Key;
                        uint fileCrc = 0;
                        uint fileSize = 0;
                        // A file whose read did not succeed is still listed, with CRC and size
                        // left at 0.
                        if (item.Value.Ok)
                        {
                            fileCrc = item.Value.FileCRC;
                            fileSize = item.Value.FileSize;
                        }

                        // Each entry carries the requested slot number, not one reported back by
                        // the device.
                        DeviceFileDataContract data = new DeviceFileDataContract(fileId,  slotNumber, weaponType, fileCrc, fileSize);

                        result.Add(data);
                    }
                    return result.ToArray();
                }
                catch (Exception ex)
                {
                    return new DeviceFileDataContract[0];
                }
            });
        }

        public Task<Tuple<uint, uint>> DeviceGetFileInfo(PhysicalAddress deviceId, uint slotNumber, uint fileId)
        {
            return Task.Run(() =>
            {
                try
                {
                    return new Tuple<uint, uint>(0, 0);
                }
                catch (Exception ex)
                {
                    return null;
                }
            });
        }

        /// <summary>
        /// Same lookup pattern; asks the device to run the file identified by FileName.FindTag on
        /// the slot instead of a caller-chosen file id.
        /// </summary>
        public Task<IResult> DeviceFindWeapon(PhysicalAddress deviceId, uint slotNumber)
        {
            return Task.Run(() =>
            {
                try
                {
                    IDevice device = _server.GetDevice(deviceId);
                    if (device == null)
                    {
                        return Result.GenerateFail("Device not found");
                    }
                    IPlayableDevice d = device as IPlayableDevice;
                    if (d == null)
                    {
                        return Result.GenerateFail("Operation couldn't be processed");
                    }
                    return d.ExecuteFile(slotNumber, (uint)FileName.FindTag);
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail(ex.Message);
                }
            });
        }

        /// <summary>
        /// Server events are re-raised on a pool task so subscriber work doesn't run on the
        /// server's thread. As each event gets its own task, a registration and a removal for the
        /// same device may reach subscribers in either order, and a subscriber's exception stays
        /// inside that task.
        /// </summary>
        void ObreFenServerDeviceRegistered(IDeviceContract obj)
        {
            Task.Run(() => DeviceRegistered?.Invoke(obj));
        }

        void ObreFenServerDeviceRemove(IDeviceContract obj)
        {
            Task.Run(() => DeviceRemoved?.Invoke(obj));
        }

        /// <summary>
        /// Pauses the devices in parallel, skipping unknown and non-playable addresses.
        /// Parallel.ForEach gathers device exceptions into one AggregateException, whose message
        /// becomes the failure; devices already paused stay paused.
        /// </summary>
        public Task<IResult> DevicePause(PhysicalAddress[] deviceId)
        {
            return Task.Run<IResult>(() =>
            {
                try
                {
                    Parallel.ForEach(deviceId, (id) =>
                    {
                        IDevice device = _server.GetDevice(id);
                        if (device == null)
                        {
                            return;
                        }
                        var pd = device as IPlayableDevice;
                        if (pd == null)
                        {
                            return;
                        }
                        pd.SetPause(true);
                    });
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail(ex.Message);
                }
                return Result.GenerateSuccess();
            });
        }

        /// <summary>
        /// Mirror of DevicePause with SetPause(false); the same skipping and error rules apply.
        /// </summary>
        public Task<IResult> DeviceResume(PhysicalAddress[] deviceId)
        {
            return Task.Run<IResult>(() =>
            {
                try
                {
                    Parallel.ForEach(deviceId, (id) =>
                    {
                        IDevice device = _server.GetDevice(id);
                        if (device == null)
                        {
                            return;
                        }
                        var pd = device as IPlayableDevice;
                        if (pd == null)
                        {
                            return;
                        }
                        pd.SetPause(false);
                    });
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail(ex.Message);
                }
                return Result.GenerateSuccess();
            });
        }

        /// <summary>
        /// Takes the first localization row of the scenario whose code equals the requested one or
        /// is "*", so when both exist the stored order decides which texts come back. Any
        /// exception, including from the lookup, gives null.
        /// </summary>
        public Task<IScenarioDataContract> GetScenario(int id, string localizationCode)
        {
            return Task.Run<IScenarioDataContract>(() =>
            {
                try
                {
                    var scenario = DbManager.Instance.ScenarioLocalizationDatas.Include(x => x.Scenario)
                        .First(x => x.Scenario.Id == id && (x.LocalizationCode == localizationCode || x.LocalizationCode == "*"));
                    return new ScenarioDataContract(scenario.Scenario, scenario, _fileLog);
                }
                catch (Exception ex)
                {
                    return null;
                }

            });
        }


        /// <summary>
        /// Needs an exact localization match, with no "*" fallback as in GetScenario. Texts go to
        /// the localization row and the image path to the scenario row; each stored parameter whose
        /// code the contract answers with a non-null value gets the contract's bytes. Stored
        /// parameters the contract lacks keep their value, and contract parameters with no stored
        /// row are not added. The writes are separate and not in a transaction, so an exception
        /// midway leaves the earlier ones saved.
        /// </summary>
        public Task<IResult> ScenarioUpdate(IScenarioDataContract scenario)
        {
            return Task.Run<IResult>(() =>
            {
                try
                {
                    var dbScenario = DbManager.Instance.ScenarioLocalizationDatas.Include(x => x.Scenario)
                        .First(x => x.Scenario.Id == scenario.Id && x.LocalizationCode == scenario.LocalizationCode);
                    dbScenario.Description = scenario.Description;
                    dbScenario.DisplayName = scenario.DisplayName;
                    dbScenario.Scenario.ImagePath = scenario.ImagePath;
                    DbManager.Instance.ScenarioDatas.Update(dbScenario.Scenario);
                    DbManager.Instance.ScenarioLocalizationDatas.Update(dbScenario);
                    foreach (var param in dbScenario.Scenario.Parameters)
                    {
                        var contractParam = scenario[param.Code];
                        if (contractParam != null)
                        {
                            param.Value = contractParam.ToBytes();
                            DbManager.Instance.ScenarioParameterDatas.Update(param);
                        }
                    }
                    return Result.GenerateSuccess();
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail(ex.Message);
                }

            });
        }

        /// <summary>
        /// Removes the scenario's dependents before the scenario itself: its parameters, its
        /// localizations, then for each of its player roles the role's parameters, localizations
        /// and the role row. No transaction wraps this, so a failure partway leaves the rows
        /// deleted so far gone; the result follows only the final delete of the scenario row.
        /// </summary>
        public Task<IResult> ScenarioDelete(int id)
        {
            return Task.Run<IResult>(() =>
            {
                try
                {
                    // An unknown id leaves dbScenario null, the next line throws, and the catch
                    // turns that into a failed result with the exception message.
                    var dbScenario = DbManager.Instance.ScenarioDatas.GetById(id);
                    foreach (var param in dbScenario.Parameters)
                    {
                        DbManager.Instance.ScenarioParameterDatas.Delete(param.Id);
                    }
                    var localizations = DbManager.Instance.ScenarioLocalizationDatas.GetList(x => x.Scenario.Id == id);
                    foreach (var param in localizations)
                    {
                        DbManager.Instance.ScenarioLocalizationDatas.Delete(param.Id);
                    }
                    var roles = DbManager.Instance.PlayerRoleDatas.GetList(x => x.Scenario.Id == id);
                    foreach (var role in roles)
                    {
                        foreach (var parameter in role.Parameters.ToList())
                        {
                            DbManager.Instance.PlayerRoleParameterDatas.Delete(parameter.Id);
                        }
                        var roleId = role.Id;
                        foreach (var localization in DbManager.Instance.PlayerRoleLocalizationDatas.GetList(x => x.PlayerRole.Id == roleId))
                        {
                            DbManager.Instance.PlayerRoleLocalizationDatas.Delete(localization.Id);
                        }
                        DbManager.Instance.PlayerRoleDatas.Delete(role.Id);
                    }
                    if (DbManager.Instance.ScenarioDatas.Delete(id))
                    {
                        return Result.GenerateSuccess();
                    }
                    return Result.GenerateFail("Unable to delete scenario");
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail(ex.Message);
                }

            });
        }

        /// <summary>
        /// CopyCustom makes the copy from the stored scenario; the copy's localization is then read
        /// under the any-language code, so this lookup relies on the copy being stored under that
        /// code. Any exception gives null.
        /// </summary>
        public Task<IScenarioDataContract> ScenarioCopy(IScenarioDataContract scenario)
        {
            return Task.Run<IScenarioDataContract>(() =>
            {
                try
                {
                    var existingScenario = DbManager.Instance.ScenarioLocalizationDatas.Include(x => x.Scenario)
                        .First(x => x.Scenario.Id == scenario.Id && x.LocalizationCode == scenario.LocalizationCode);
                    var copy = existingScenario.Scenario.CopyCustom(scenario.LocalizationCode);
                    var sp = DbManager.Instance.ScenarioLocalizationDatas.First(x => x.Scenario.Id == copy.Id && x.LocalizationCode == LanguageManager.ANY_LANGUAGE_CODE);
                    return new ScenarioDataContract(copy, sp, _fileLog);
                }
                catch (Exception ex)
                {
                    return null;
                }
            });
        }

        /// <summary>
        /// System scenarios that are not read-only, in exactly the requested language.
        /// </summary>
        public Task<IScenarioDataContract[]> GetSystemScenarios(string localizationCode)
        {
            return Task.Run(() =>
            {
                return DbManager.Instance.ScenarioLocalizationDatas.Include(x => x.Scenario)
                    .GetList(x => x.Scenario.IsSystem && !x.Scenario.IsReadOnly && x.LocalizationCode == localizationCode)
                    .Select(x => { return (IScenarioDataContract)new ScenarioDataContract(x.Scenario, x, _fileLog); })
                    .ToArray();
            });
        }

        /// <summary>
        /// Custom scenarios in the requested language plus those stored for any language; a custom
        /// scenario with a row in each appears once per row.
        /// </summary>
        public Task<IScenarioDataContract[]> GetCustomScenarios(string localizationCode)
        {
            return Task.Run(() =>
            {
                return DbManager.Instance.ScenarioLocalizationDatas.Include(x => x.Scenario)
                    .GetList(x => x.Scenario.IsSystem == false && (x.LocalizationCode == localizationCode || x.LocalizationCode == LanguageManager.ANY_LANGUAGE_CODE))
                    .Select(x => { return (IScenarioDataContract)new ScenarioDataContract(x.Scenario, x, _fileLog); })
                    .ToArray();
            });
        }

        /// <summary>
        /// Picks the first system weapon record of the type, comparing the stored type with the
        /// enum converted to int. Texts are built for the default language, not the current one.
        /// There is no try block, so any exception faults the task.
        /// </summary>
        public Task<IWeaponDataContract> GetSystemWeaponDataByType(WeaponType weaponType)
        {
            return Task.Run<IWeaponDataContract>(() =>
            {
                var intWeaponType = (int)weaponType;
                var dbSystemWeaponData = DbManager.Instance.WeaponDatas.Include(x => x.RecommendedRole).First(x => x.WeaponType == intWeaponType && x.IsSystem == true);

                return new WeaponDataContract(dbSystemWeaponData, LanguageManager.Instance.DefaultLanguage.Name, _fileLog);
            });
        }

        /// <summary>
        /// Same as GetSystemWeaponDataByType, for the custom (non-system) record of the type.
        /// </summary>
        public Task<IWeaponDataContract> GetCustomWeaponDataByType(WeaponType weaponType)
        {
            return Task.Run<IWeaponDataContract>(() =>
            {
                var intWeaponType = (int)weaponType;
                var dbCustomWeaponData = DbManager.Instance.WeaponDatas.Include(x => x.RecommendedRole).First(x => x.WeaponType == intWeaponType && x.IsSystem == false);

                return new WeaponDataContract(dbCustomWeaponData, LanguageManager.Instance.DefaultLanguage.Name, _fileLog);
            });
        }

        /// <summary>
        /// Resets the custom weapon record of a type to the system record's parameter values inside
        /// one transaction. Both lookups run before the transaction and outside the try, so an
        /// exception there faults the task instead of giving null.
        /// </summary>
        public Task<IWeaponDataContract> ResetCustomWeaponDataByType(WeaponType weaponType)
        {
            return Task.Run<IWeaponDataContract>(() =>
            {
                var intWeaponType = (int)weaponType;
                var dbSystemWeaponData = DbManager.Instance.WeaponDatas.Include(x => x.RecommendedRole).First(x => x.WeaponType == intWeaponType && x.IsSystem == true);
                var dbCustomWeaponData = DbManager.Instance.WeaponDatas.Include(x => x.RecommendedRole).First(x => x.WeaponType == intWeaponType && x.IsSystem == false);
                _db.Database.BeginTrans();
                try
                {
                    // Despite its name this dictionary holds the system record's parameters keyed
                    // by code; duplicate codes make ToDictionary throw, which rolls back and gives
                    // null.
                    Dictionary<uint, WeaponParameterData> customParametersData =
                        dbSystemWeaponData.Parameters.ToDictionary(x => x.Code);

                    // For each custom parameter, a code the system record also has gets the system
                    // value and a code it lacks is deleted; system codes the custom record lacks
                    // are not added. Example: system codes 1 and 2 with custom codes 1 and 3 leave
                    // custom code 1 with the system value, delete code 3 and add nothing for 2.
                    foreach (var customParamData in dbCustomWeaponData.Parameters.ToDictionary(x => x.Code))
                    {
                        var customParameterData = customParametersData.ContainsKey(customParamData.Key) ? customParametersData[customParamData.Key] : null;
                        if (customParameterData == null)
                        {
                            DbManager.Instance.WeaponParameterDatas.Delete(customParamData.Value.Id);
                        }
                        else
                        {
                            customParamData.Value.Value = customParameterData.Value;
                            DbManager.Instance.WeaponParameterDatas.Update(customParamData.Value);
                        }
                    }
                    _db.Database.Commit();

                    return new WeaponDataContract(dbCustomWeaponData, LanguageManager.Instance.DefaultLanguage.Name, _fileLog);
                }
                catch (Exception ex)
                {
                    _db.Database.Rollback();
                    return null;
                }
            });
        }

        /// <summary>
        /// Writes caller-supplied bytes into the custom weapon record of a type within one
        /// transaction; the record lookup runs before it and outside the try, so an exception there
        /// faults the task.
        /// </summary>
        public Task<IWeaponDataContract> SaveCustomWeaponDataByType(WeaponType weaponType, Dictionary<uint, byte[]> values)
        {
            return Task.Run<IWeaponDataContract>(() =>
            {
                var intWeaponType = (int)weaponType;
                var dbCustomWeaponData = DbManager.Instance.WeaponDatas.Include(x => x.RecommendedRole).First(x => x.WeaponType == intWeaponType && x.IsSystem == false);
                _db.Database.BeginTrans();
                try
                {
                    // Only existing custom parameters change: a code missing from values, or
                    // mapped to null, keeps its stored bytes, and keys with no matching parameter
                    // are ignored. Example: parameters 5 and 6 with values {5: [1], 9: [2]} update
                    // only parameter 5.
                    foreach (var customParamData in dbCustomWeaponData.Parameters.ToDictionary(x => x.Code))
                    {
                        var customParameterValue = values.ContainsKey(customParamData.Key) ? values[customParamData.Key] : null;
                        if (customParameterValue != null)
                        {
                            customParamData.Value.Value = customParameterValue;
                            DbManager.Instance.WeaponParameterDatas.Update(customParamData.Value);
                        }
                    }
                    _db.Database.Commit();
                    return new WeaponDataContract(dbCustomWeaponData, LanguageManager.Instance.DefaultLanguage.Name, _fileLog);
                }
                catch (Exception ex)
                {
                    _db.Database.Rollback();
                    return null;
                }
            });
        }

        /// <summary>
        /// Replaces the roles of the edited scenario with copies of the roles of the system
        /// scenario that has the same Code, inside one transaction; any exception rolls it back and
        /// gives null.
        /// </summary>
        public Task<IScenarioDataContract> ResetScenarioRoles(IScenarioDataContract scenario)
        {
            return Task.Run<IScenarioDataContract>(() =>
            {
                _db.Database.BeginTrans();
                try
                {

                    var systemScenarioData = DbManager.Instance.ScenarioDatas.First(x => x.IsSystem == true && x.Code == scenario.Code);
                    var editingScenario = DbManager.Instance.ScenarioDatas.GetById(scenario.Id);

                    // The old roles and their parameters are deleted first, so the copies added
                    // below do not sit beside them.
                    foreach (var role in editingScenario.Roles)
                    {
                        foreach (var param in role.Parameters)
                        {
                            DbManager.Instance.PlayerRoleParameterDatas.Delete(param.Id);
                        }
                        DbManager.Instance.PlayerRoleDatas.Delete(role.Id);
                    }
                    foreach (var role in systemScenarioData.Roles)
                    {
                        // Copy ties the new role to the edited scenario; the system role's display
                        // name is set on it again before it is saved.
                        var copyRole = role.Copy(editingScenario);
                        copyRole.DisplayName = role.DisplayName;
                        DbManager.Instance.PlayerRoleDatas.Update(copyRole);
                        // A custom scenario's roles are localized for any language, with the texts of the current one.
                        foreach (var local in copyRole.Localizations.Where(x => string.Equals(x.LocalizationCode, LanguageManager.Instance.CurrentLanguage.Name, StringComparison.OrdinalIgnoreCase)))
                        {
                            local.LocalizationCode = LanguageManager.ANY_LANGUAGE_CODE;
                            DbManager.Instance.PlayerRoleLocalizationDatas.Update(local);
                        }
                    }
                    // The contract is built from a fresh read after the commit, in the caller's
                    // localization.
                    _db.Database.Commit();
                    var sp = DbManager.Instance.ScenarioLocalizationDatas.Include(x => x.Scenario)
                    .First(x => x.Scenario.Id == scenario.Id && x.LocalizationCode == scenario.LocalizationCode);
                    return new ScenarioDataContract(sp.Scenario, sp, _fileLog);
                }
                catch (Exception ex)
                {
                    _db.Database.Rollback();
                    return null;
                }
            });
        }

        /// <summary>
        /// Updates one localization row of a role with the contract's texts, then the role's
        /// parameters the way ScenarioUpdate does: stored codes the contract answers with a
        /// non-null value get its bytes, the rest stay. Each write is separate, with no
        /// transaction.
        /// </summary>
        public Task<IResult> PlayerRoleUpdate(IPlayerRoleDataContract role)
        {
            return Task.Run<IResult>(() =>
            {
                try
                {
                    var dbRole = DbManager.Instance.PlayerRoleLocalizationDatas.Include(x => x.PlayerRole)
                       .First(x => x.PlayerRole.Id == role.Id && x.LocalizationCode == role.LocalizationCode);
                    // This branch is reached only if First gives null on no match; if it throws
                    // instead, the catch returns the exception message.
                    if(dbRole == null)
                    {
                        return Result.GenerateFail("Role not found");
                    }
                    dbRole.Description = role.Description;
                    dbRole.DisplayName = role.DisplayName;
                    DbManager.Instance.PlayerRoleLocalizationDatas.Update(dbRole);

                    foreach (var param in dbRole.PlayerRole.Parameters)
                    {
                        var contractParam = role[param.Code];
                        if (contractParam != null)
                        {
                            param.Value = contractParam.ToBytes();
                            DbManager.Instance.PlayerRoleParameterDatas.Update(param);
                        }
                    }

                    return Result.GenerateSuccess();
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail(ex.Message);
                }

            });
        }

        /// <summary>
        /// A role still named as a weapon's recommended role, or linked from any device game
        /// statistic, is only flagged IsDeleted and saved, so those links keep pointing at a
        /// record; otherwise its parameters, localizations and the role row are removed. Example: a
        /// role used in one past game's statistic is kept and flagged, and the call still reports
        /// success.
        /// </summary>
        public Task<IResult> PlayerRoleDelete(int id)
        {
            return Task.Run<IResult>(() =>
            {
                try
                {
                    var dbRole = DbManager.Instance.PlayerRoleDatas.GetById(id);
                    var isRecommendedForWeapon = DbManager.Instance.WeaponDatas.Any(x => x.RecommendedRole.Id == dbRole.Id);
                    var hasLastVisitRole = DbManager.Instance.DeviceGameStatisticDatas.Any(x => x.PlayerRole.Id == dbRole.Id);
                    if (isRecommendedForWeapon || hasLastVisitRole)
                    {
                        dbRole.IsDeleted = true;
                        DbManager.Instance.PlayerRoleDatas.Update(dbRole);
                        return Result.GenerateSuccess();
                    }

                    foreach (var param in dbRole.Parameters)
                    {
                        DbManager.Instance.PlayerRoleParameterDatas.Delete(param.Id);
                    }

                    foreach (var localization in DbManager.Instance.PlayerRoleLocalizationDatas.GetList(x => x.PlayerRole.Id == id))
                    {
                        DbManager.Instance.PlayerRoleLocalizationDatas.Delete(localization.Id);
                    }

                    if (DbManager.Instance.PlayerRoleDatas.Delete(id))
                    {
                        return Result.GenerateSuccess();
                    }
                    return Result.GenerateFail("Unable to delete player role");
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail(ex.Message);
                }
            });
        }

        /// <summary>
        /// Copies the role found by id and localization code; the copy's contract is built for the
        /// any-language code, the same code ScenarioCopy reads copies under. Any exception gives
        /// null.
        /// </summary>
        public Task<IPlayerRoleDataContract> PlayerRoleCopy(IPlayerRoleDataContract role)
        {
            return Task.Run<IPlayerRoleDataContract>(() =>
            {
                try
                {
                    var sp = DbManager.Instance.PlayerRoleLocalizationDatas.Include(x => x.PlayerRole)
                        .First(x => x.PlayerRole.Id == role.Id && x.LocalizationCode == role.LocalizationCode);
                    return new PlayerRoleDataContract(sp.PlayerRole.CopyCustom(role.LocalizationCode), LanguageManager.ANY_LANGUAGE_CODE, _fileLog);
                }
                catch (Exception ex)
                {
                    return null;
                }
            });
        }

        /// <summary>
        /// Maps every stored user to a contract; there is no try, so a database exception faults
        /// the task.
        /// </summary>
        public Task<IUserDataContract[]> GetUsers()
        {
            return Task.Run(() =>
            {
                return DbManager.Instance.UserDatas.GetList().Select(x => { return (IUserDataContract)new UserDataContract(x); }).ToArray();
            });
        }

        public Task<IUserRoleDataContract[]> GetUserRoles()
        {
            return Task.Run(() =>
            {
                return DbManager.Instance.UserRoleDatas.GetList().Select(x => { return (IUserRoleDataContract)new UserRoleDataContract(x); }).ToArray();
            });
        }

        /// <summary>
        /// The password arrives already hashed and is stored as given. The role record is looked up
        /// by the contract's id, and the result follows Insert's boolean; an exception faults the
        /// task.
        /// </summary>
        public Task<IResult> AddUser(string login, string passwordHash, string phoneNumber, IUserRoleDataContract role)
        {
            return Task.Run<IResult>(() =>
            {
                var dbRole = DbManager.Instance.UserRoleDatas.GetById(role.Id);
                if (DbManager.Instance.UserDatas.Insert(new UserData()
                {
                    Login = login,
                    PasswordHash = passwordHash,
                    PhoneNumber = phoneNumber,
                    Role = dbRole
                }))
                {
                    return Result.GenerateSuccess();
                }
                return Result.GenerateFail("Unable to add user");
            });
        }

        public Task<bool> HasAnyUsers()
        {
            return Task.Run(() =>
            {
                return DbManager.Instance.UserDatas.Count() > 0;
            });
        }




        /// <summary>
        /// Same lookup pattern; the preset is applied for the given player id and team color.
        /// </summary>
        public Task<IResult> SetDeviceGamePreset(PhysicalAddress deviceId, ushort playerId, TeamValue teamColor, IParameterContractBase[] scenarioPreset, bool forceResetRoleSettings)
        {
            return Task.Run(() =>
            {
                try
                {
                    IDevice device = _server.GetDevice(deviceId);
                    if (device == null)
                    {
                        return Result.GenerateFail("Device not found");
                    }
                    IPlayableDevice pd = device as IPlayableDevice;
                    if (pd == null)
                    {
                        return Result.GenerateFail("Operation couldn't be processed");
                    }
                    return pd.SetGamePreset(playerId, teamColor, scenarioPreset, forceResetRoleSettings);
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail(ex.Message);
                }
            });
        }

        /// <summary>
        /// Applies the preset and then the device name; the name is written whatever the preset
        /// result, and the preset's result is the one returned.
        /// </summary>
        public Task<IResult> SetDeviceGamePreset(PhysicalAddress deviceId, ushort playerId, string deviceName, TeamValue teamColor, IParameterContractBase[] scenarioPreset, bool forceResetRoleSettings)
        {
            return Task.Run(() =>
            {
                try
                {
                    IDevice device = _server.GetDevice(deviceId);
                    if (device == null)
                    {
                        return Result.GenerateFail("Device not found");
                    }
                    IPlayableDevice pd = device as IPlayableDevice;
                    if (pd == null)
                    {
                        return Result.GenerateFail("Operation couldn't be processed");
                    }
                    var result = pd.SetGamePreset(playerId, teamColor, scenarioPreset, forceResetRoleSettings);
                    pd.SetDeviceName(deviceName);
                    return result;
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail(ex.Message);
                }
            });
        }

        /// <summary>
        /// Starts the game on the server, then hands the result, failed or not, to the session
        /// controller, which returns the session record. When the result is a GameStartResult, that
        /// session is attached to it as a contract with an empty games list.
        /// </summary>
        public Task<IResult> StartGame(StartGameParameters parameters)
        {
            return Task.Run(() =>
            {
                IResult res = _server.StartGame(parameters);
                GameSessionStatisticData session =  _sessionController.SubmitStartGame(res, parameters);
                (res as GameStartResult)?.Session = new GameSessionStatisticDataContract(session, new List<GameStatisticData>(), _fileLog);
                return res;
            });
        }

        /// <summary>
        /// Passes both addresses straight to the server on a pool thread and returns its result.
        /// </summary>
        public Task<IResult> ReplaceDevice(PhysicalAddress oldDeviceId, PhysicalAddress newDeviceId)
        {
            return Task.Run(() =>
            {
                IResult res = _server.ReplaceDevice(oldDeviceId, newDeviceId);
                return res;
            });
        }

        /// <summary>
        /// Passes the address list straight to the server and returns its result.
        /// </summary>
        public Task<IResult> AddDeviceToGame(PhysicalAddress[] deviceIds)
        {
            return Task.Run(() =>
            {
                return _server.AddDeviceToGame(deviceIds);
            });
        }



        /// <summary>
        /// Stops the game on the server and reports the devices still in the game to the session
        /// controller. The result is read as a GameStopResult for its DevicesInGame; any other
        /// result type throws inside the task and faults it.
        /// </summary>
        public Task<IResult> StopGame()
        {
            return Task.Run(() =>
            {
                IResult res = _server.StopGame();
                _sessionController.SubmitFinishGame((res as GameStopResult).DevicesInGame);
                return res;
            });
        }

        public Task<IResult> StopReadGameStatistic()
        {
            return Task.Run(() =>
            {
                return _server.StopReadGameStatistic();
            });
        }

        /// <summary>
        /// Returns the session controller itself, not a copy, so the caller sees its state change
        /// as games start and stop.
        /// </summary>
        public Task<IGameSessionInfoProvider> GetCurrentGameSessionInfo()
        {
            return Task.Run(() =>
            {
                return (IGameSessionInfoProvider)_sessionController;
            });
        }

        /// <summary>
        /// Closes the current session in the controller first; then, when fiscal figures are given,
        /// stores them with the controller's start time cut to its date and its current session,
        /// both read after FinishCurrentSession has run. Without fiscal figures only the session is
        /// closed.
        /// </summary>
        public Task<IResult> FinishCurrentGameSession(IFiscalStatisticDataContract fiscalStatistic)
        {
            return Task.Run<IResult>(() =>
            {
                _sessionController.FinishCurrentSession();
                if (fiscalStatistic != null)
                {
                    DbManager.Instance.FiscalStatisticDatas.Insert(new FiscalStatisticData()
                    {
                        SessionStartDate = _sessionController.GameSessionStartTime.Date,
                        GameSession = _sessionController.CurrentGameSession,
                        PlayersCount = fiscalStatistic.PlayersCount,
                        EquipmentCount = fiscalStatistic.EquipmentCount,
                        GamesCount = fiscalStatistic.GamesCount,
                        Cost = fiscalStatistic.Cost,
                        Duration = fiscalStatistic.Duration,
                        ClientName = fiscalStatistic.ClientName,
                        ClientPhone = fiscalStatistic.ClientPhone,
                        Notes = fiscalStatistic.Notes
                    });
                }
                return Result.GenerateSuccess();
            });
        }

        // A cache that is not built yet is left alone: TryCachePlayers builds it from the database.
        void InsertPlayerToCache(IPlayerDataContract playerDataContract)
        {
            lock (_cachedPlayersLock)
            {
                if (_cachedPlayers != null)
                {
                    _cachedPlayers[playerDataContract.Id] = playerDataContract;
                }
            }
        }

        /// <summary>
        /// Replaces an already cached player with a contract built from the saved record; a player
        /// not in the cache is not added here and is left for a full rebuild in TryCachePlayers to
        /// pick up.
        /// </summary>
        void UpdatePlayerInCache(PlayerData playerData)
        {
            lock (_cachedPlayersLock)
            {
                if (_cachedPlayers != null && _cachedPlayers.ContainsKey(playerData.Id))
                {
                    var oldPlayerContarct = _cachedPlayers[playerData.Id];
                    _cachedPlayers[oldPlayerContarct.Id] = new PlayerDataContract(playerData);
                }
            }
        }

        /// <summary>
        /// Drops the entry if present; an unknown id or an unbuilt cache makes this a no-op.
        /// </summary>
        void DeletePlayerFromCache(int id)
        {
            lock (_cachedPlayersLock)
            {
                if (_cachedPlayers != null && _cachedPlayers.ContainsKey(id))
                {
                    _cachedPlayers.Remove(id);
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole cache from the database when there is none yet or when the player
        /// collection's LastChangesTime is later than the stamp taken at the last rebuild;
        /// otherwise leaves it alone. The Monitor lock is re-entrant, so callers that already hold
        /// _cachedPlayersLock can call this without deadlocking.
        /// </summary>
        void TryCachePlayers()
        {
            lock (_cachedPlayersLock)
            {
                // Example: after a rebuild stamped 10:00 with no later change, reads reuse the
                // dictionary; a change stamped 10:05 makes the next read reload every player.
                if (_cachedPlayers == null || _cachedPlayersUpdateTime < DbManager.Instance.PlayerDatas.LastChangesTime)
                {
                    _cachedPlayers = DbManager.Instance.PlayerDatas.GetList().ToDictionary(k => k.Id, v => (IPlayerDataContract)new PlayerDataContract(v));
                    _cachedPlayersUpdateTime = DbManager.Instance.PlayerDatas.LastChangesTime;
                }
            }
        }

        /// <summary>
        /// Holds the lock across the refresh and the read so a concurrent rebuild can't swap the
        /// dictionary in between. An unknown id throws KeyNotFoundException from the indexer and
        /// faults the task.
        /// </summary>
        public Task<IPlayerDataContract> GetPlayer(int playerId)
        {
            return Task.Run(() =>
            {
                lock (_cachedPlayersLock)
                {
                    TryCachePlayers();
                    return _cachedPlayers[playerId];
                }
            });
        }

        /// <summary>
        /// Synchronous form of GetPlayers, run on the caller's thread; the array is a snapshot of
        /// the cached values at that moment.
        /// </summary>
        public IPlayerDataContract[] GetPlayersSync()
        {
            lock (_cachedPlayersLock)
            {
                TryCachePlayers();
                return _cachedPlayers.Values.ToArray();
            }
        }

        /// <summary>
        /// Pool-thread form of GetPlayersSync, returning the same kind of snapshot.
        /// </summary>
        public Task<IPlayerDataContract[]> GetPlayers()
        {
            return Task.Run(() =>
            {
                lock (_cachedPlayersLock)
                {
                    TryCachePlayers();
                    return _cachedPlayers.Values.ToArray();
                }
            });
        }

        /// <summary>
        /// Filters the cached players by a substring of the stored phone, using string.Contains,
        /// which is ordinal and case-sensitive; players without a phone are skipped. Example: "123"
        /// matches "5551234"; an empty string matches every player with a phone, and a null one
        /// throws and faults the task.
        /// </summary>
        public Task<IPlayerDataContract[]> GetPlayersByPhone(string phone)
        {
            return Task.Run(async () =>
            {
                var players = await this.GetPlayers();
                return players.Where(p => p.PhoneNumber != null && p.PhoneNumber.Contains(phone)).ToArray();
            });
        }

        /// <summary>
        /// Saves a new player from the contract with the image path in relative form, and adds the
        /// resulting contract to the cache when the cache exists. A false Insert or any exception
        /// gives null.
        /// </summary>
        public Task<IPlayerDataContract> PlayerAdd(IPlayerDataContract playerData)
        {
            return Task.Run(() =>
            {
                try
                {
                    var dbPlayer = new PlayerData()
                    {
                        BirthDate = playerData.BirthDate,
                        City = playerData.City,
                        Email = playerData.Email,
                        Gender = playerData.Gender,
                        Name = playerData.Name,
                        NickName = playerData.NickName,
                        PhoneNumber = playerData.PhoneNumber,
                        Address = playerData.Address,
                        Passport = playerData.Passport,
                        ImagePath = PlayerAvatarHelper.Instance.ToRelativePath(playerData.ImagePath)
                    };
                    if (!DbManager.Instance.PlayerDatas.Insert(dbPlayer))
                    {
                        return null;
                    }
                    var cachingResult = new PlayerDataContract(dbPlayer);
                    InsertPlayerToCache(cachingResult);
                    return (IPlayerDataContract)cachingResult;
                }
                catch (Exception ex)
                {
                    return null;
                }
            });
        }

        private void Create100500Players()
        {
            DbManager.Instance.PlayerDatas.DeleteAll();
            DbManager.Instance.PlayerDatas.ShrinkDatabase();
            for (int i = 0; i < 1000; i++)
            {
                var nickName = RandomProvider.GetNickName();
                var dbPlayer = new PlayerData()
                {
                    BirthDate = RandomProvider.GetDateTime(DateTime.Now.AddYears(-50), DateTime.Now.AddYears(-20)),
                    City = RandomProvider.GetCity(),
                    Email = RandomProvider.GetEmail(nickName),
                    Gender = RandomProvider.GetInt(0, 3),
                    Name = nickName,
                    NickName = nickName,
                    PhoneNumber = RandomProvider.GetPhoneNumberDigitsOnly(),
                };
                DbManager.Instance.PlayerDatas.Insert(dbPlayer);
            }
        }

        /// <summary>
        /// Short add with only names, phone and picture: gender is 0, birth date is the local
        /// current time and last visit the UTC current time. A false Insert or any exception gives
        /// null.
        /// </summary>
        public Task<IPlayerDataContract> PlayerAdd(string phoneNumber, string fullName, string nickName, string imagePath)
        {
            return Task.Run(() =>
            {
                try
                {
                    var dbPlayer = new PlayerData()
                    {
                        Name = fullName,
                        NickName = nickName,
                        PhoneNumber = phoneNumber,
                        Gender = 0,
                        BirthDate = DateTime.Now,
                        ImagePath = PlayerAvatarHelper.Instance.ToRelativePath(imagePath),
                        LastVisitDate = DateTime.UtcNow
                    };
                    if (!DbManager.Instance.PlayerDatas.Insert(dbPlayer))
                    {
                        return null;
                    }
                    var cachingResult = new PlayerDataContract(dbPlayer);
                    InsertPlayerToCache(cachingResult);
                    return (IPlayerDataContract)cachingResult;
                }
                catch
                {
                    return null;
                }
            });
        }

        /// <summary>
        /// Overwrites every editable field, last visit included, from the contract; the cache is
        /// patched only after the database update reports success.
        /// </summary>
        public Task<IResult> PlayerUpdate(IPlayerDataContract playerData)
        {
            return Task.Run<IResult>(() =>
            {
                try
                {
                    PlayerData dbPlayerData = DbManager.Instance.PlayerDatas.GetById(playerData.Id);
                    if (dbPlayerData == null)
                    {
                        return Result.GenerateFail("Player not found");
                    }

                    dbPlayerData.BirthDate = playerData.BirthDate;
                    dbPlayerData.City = playerData.City;
                    dbPlayerData.Email = playerData.Email;
                    dbPlayerData.Gender = playerData.Gender;
                    dbPlayerData.Name = playerData.Name;
                    dbPlayerData.NickName = playerData.NickName;
                    dbPlayerData.PhoneNumber = playerData.PhoneNumber;
                    dbPlayerData.Address = playerData.Address;
                    dbPlayerData.Passport = playerData.Passport;
                    dbPlayerData.ImagePath = PlayerAvatarHelper.Instance.ToRelativePath(playerData.ImagePath);
                    dbPlayerData.LastVisitDate = playerData.LastVisitDate;
                    if (!DbManager.Instance.PlayerDatas.Update(dbPlayerData))
                    {
                        return Result.GenerateFail("Unable to update player");
                    }
                    UpdatePlayerInCache(dbPlayerData);
                    return Result.GenerateSuccess();
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail(ex.Message);
                }
            });
        }

        /// <summary>
        /// Updates whoever a device is assigned to, trying the cases below in order and stopping at
        /// the first that applies; any exception becomes a failed result with its message.
        /// </summary>
        public Task<IResult> PlayerUpdate(PhysicalAddress deviceId, int? playerId, string fullName, string nickName, string phoneNumber, string imagePath, DateTime? lastVisitDate)
        {
            return Task.Run<IResult>(async () =>
            {
                try
                {

                    var device = _server.GetDevice(deviceId);
                    if (device == null)
                    {
                        return Result.GenerateFail("Device not found");
                    }

                    var assignedDevice = device as IPlayerAssignedDevice;
                    if (assignedDevice == null)
                    {
                        return Result.GenerateFail("Operation couldn't be processed");
                    }
                    // A mobile-player assignment takes only the full name, image and last visit;
                    // nickname and phone are not passed on.
                    if (assignedDevice.HasAssignmentToMobilePlayer)
                    {
                        assignedDevice.Player.UpdatePlayerData(fullName, imagePath, lastVisitDate);
                        return Result.GenerateSuccess();
                    }

                    // The device already holds the requested database player, so the assignment
                    // updates that player.
                    if (assignedDevice.HasAssignment && assignedDevice.Player.PlayerDbId == playerId)
                    {
                        assignedDevice.Player.UpdatePlayerData(fullName, nickName, phoneNumber, imagePath, lastVisitDate);
                        return Result.GenerateSuccess();
                    }
                    // Another existing player: the record is rewritten, with last visit defaulting
                    // to UTC now, the cache patched and the player assigned to the device. An
                    // unknown id leaves the record null and the first assignment throws into the
                    // catch.
                    if (playerId != null)
                    {
                        var dbPlayerData = DbManager.Instance.PlayerDatas.GetById(playerId.Value);
                        dbPlayerData.Name = fullName;
                        dbPlayerData.NickName = nickName;
                        dbPlayerData.PhoneNumber = phoneNumber;
                        dbPlayerData.LastVisitDate = lastVisitDate ?? DateTime.UtcNow;
                        dbPlayerData.ImagePath = PlayerAvatarHelper.Instance.ToRelativePath(imagePath);
                        DbManager.Instance.PlayerDatas.Update(dbPlayerData);
                        UpdatePlayerInCache(dbPlayerData);
                        var assignment = new PlayerAssignment(dbPlayerData);
                        assignedDevice.AssignPlayer(assignment);
                        return Result.GenerateSuccess();
                    }
                    // No id but a phone: a new player is added, read back by its id and assigned;
                    // if PlayerAdd returns null, reading its Id throws into the catch.
                    if (!string.IsNullOrEmpty(phoneNumber))
                    {
                        var pl = new PlayerAssignment(DbManager.Instance.PlayerDatas.GetById((await PlayerAdd(phoneNumber, fullName, nickName, imagePath)).Id));
                        assignedDevice.AssignPlayer(pl);
                        return Result.GenerateSuccess();
                    }
                    // Neither id nor phone: the data of the device's current player are updated in
                    // place.
                    assignedDevice.Player.UpdatePlayerData(fullName, nickName, phoneNumber, imagePath, lastVisitDate);
                    return Result.GenerateSuccess();
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail(ex.Message);
                }
            });
        }

        /// <summary>
        /// Rewrites only name, nickname and phone; the cache is patched whatever Update returns.
        /// </summary>
        public Task<IResult> PlayerUpdate(int playerId, string fullName, string nickName, string phoneNumber)
        {
            return Task.Run<IResult>(() =>
            {
                try
                {

                    var dbPlayerData = DbManager.Instance.PlayerDatas.GetById(playerId);
                    if (dbPlayerData == null)
                    {
                        return Result.GenerateFail("Player not found");
                    }

                    dbPlayerData.Name = fullName;
                    dbPlayerData.NickName = nickName;
                    dbPlayerData.PhoneNumber = phoneNumber;
                    DbManager.Instance.PlayerDatas.Update(dbPlayerData);
                    UpdatePlayerInCache(dbPlayerData);
                    return Result.GenerateSuccess();
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail(ex.Message);
                }
            });
        }

        /// <summary>
        /// Deletes the record and its cache entry; success is reported whatever Delete returns, and
        /// statistics that link to the player are not touched here.
        /// </summary>
        public Task<IResult> PlayerDelete(int id)
        {
            return Task.Run<IResult>(() =>
            {
                try
                {
                    DbManager.Instance.PlayerDatas.Delete(id);
                    DeletePlayerFromCache(id);
                    return Result.GenerateSuccess();
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail(ex.Message);
                }
            });
        }

        /// <summary>
        /// Looks up a game by its Guid; a null lookup gives null. There is no try, so an exception
        /// faults the task.
        /// </summary>
        public Task<IGameStatisticDataContract> GetGameStatistic(Guid gameId)
        {
            return Task.Run<IGameStatisticDataContract>(() =>
            {
                GameStatisticData res = DbManager.Instance.GameStatistics.First(x => x.GameId == gameId);
                if (res == null)
                {
                    return null;
                }
                return new GameStatisticDataContract(res, _fileLog, null);
            });
        }

        public Task<string[]> GetDeviceGamesList(PhysicalAddress deviceId)
        {
            return Task.Run(() =>
            {
                try
                {
                    return new string[0] { };
                }
                catch (Exception ex)
                {
                    return new string[0] { };
                }
            });
        }

        /// <summary>
        /// Reads each requested device's local statistics in turn, passing the cancellation token
        /// to every read. Addresses are matched against a dictionary of the server's current
        /// devices; PhysicalAddress compares by its bytes, so equal addresses match as keys. One
        /// unknown or non-playable address makes the whole call return an empty array, dropping
        /// stats already read, and duplicate addresses in the server list make ToDictionary throw
        /// into the catch, also giving an empty array.
        /// </summary>
        public Task<LocalGameStatisticResult[]> GetDeviceRawLocalGamesStatistic(IEnumerable<PhysicalAddress> deviceIds, System.Threading.CancellationToken cancellationToken = default)
        {
            return Task.Run(() =>
            {
                try
                {
                    List<LocalGameStatisticResult> stats = new List<LocalGameStatisticResult>();
                    Dictionary<PhysicalAddress, IDevice> devices =
                        _server.GetDevices().ToDictionary(k => k.MacAddress);
                    foreach (var deviceId in deviceIds)
                    {
                        var device = devices.ContainsKey(deviceId) ? devices[deviceId] : null;
                        if (device == null)
                        {
                            return new LocalGameStatisticResult[0];
                        }
                        var pd = device as IPlayableDevice;
                        if (pd == null)
                        {
                            return new LocalGameStatisticResult[0];
                        }
                        var stat = pd.GetLocalGamesStats(cancellationToken);
                        stats.Add(stat);
                    }
                    return stats.ToArray();
                }
                catch (Exception ex)
                {
                    return new LocalGameStatisticResult[0];
                }
            });
        }

        /// <summary>
        /// Unlike the raw form, unknown and non-playable addresses are skipped and the reads take
        /// no cancellation token. The collected results are built into one game, saved by the
        /// builder and returned as a contract; any exception gives null.
        /// </summary>
        public Task<IGameStatisticDataContract> GetDeviceLocalGamesStatistic(IEnumerable<PhysicalAddress> deviceIds, Dictionary<GameEventType, int> eventPoints)
        {
            return Task.Run<IGameStatisticDataContract>(() =>
            {
                try
                {
                    List<LocalGameStatisticResult> stats = new List<LocalGameStatisticResult>();
                    Dictionary<PhysicalAddress, IDevice> devices =
                        _server.GetDevices().ToDictionary(k => k.MacAddress);
                    foreach (var deviceId in deviceIds)
                    {
                        var device = devices.ContainsKey(deviceId) ? devices[deviceId] : null;
                        if (device == null)
                        {
                            continue;
                        }
                        var pd = device as IPlayableDevice;
                        if (pd == null)
                        {
                            continue;
                        }
                        var stat = pd.GetLocalGamesStats();
                        stats.Add(stat);
                    }
                    return new GameStatisticDataContract(new OfflineStatisticBuilder().BuildAndSaveStats(stats, eventPoints), _fileLog, null);
                }
                catch (Exception ex)
                {
                    return null;
                }
            });
        }

        /// <summary>
        /// Same lookup pattern; clears the statistics stored on the device.
        /// </summary>
        public Task<IResult> CleanDeviceStatistic(PhysicalAddress deviceId)
        {
            return Task.Run(() =>
            {
                try
                {
                    IDevice device = _server.GetDevice(deviceId);
                    if (device == null)
                    {
                        return Result.GenerateFail("Device not found");
                    }
                    IPlayableDevice pd = device as IPlayableDevice;
                    if (pd == null)
                    {
                        return Result.GenerateFail("Operation couldn't be processed");
                    }
                    return pd.CleanStatistic();
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail(ex.Message);
                }
            });
        }

        /// <summary>
        /// Stores a finished game with its teams, devices and per-device kill counts in one
        /// transaction on the shared database, linked to the controller's current session. Any
        /// exception rolls back every insert and returns the message.
        /// </summary>
        public Task<IResult> AddGameStatistic(IGameStatisticDataContract gameStatistic)
        {
            return Task.Run<IResult>(() =>
            {
                DbManager.Instance.Database.BeginTrans();
                try
                {
                    GameSessionStatisticData dbSession = _sessionController.CurrentGameSession;
                    // A missing finish time is taken as the current UTC time, and team colors are
                    // stored as their ToString text.
                    var dbGameStatData = new GameStatisticData()
                    {
                        GameSession = dbSession,
                        GameId = gameStatistic.GameId,
                        GameStartTime = gameStatistic.GameStartTime,
                        GameFinishTime = gameStatistic.GameFinishTime ?? DateTime.UtcNow,
                        GameDuration = gameStatistic.GameDuration,
                        IsCustomScenario = gameStatistic.IsCustomScenario,
                        ScenarioName = gameStatistic.ScenarioName,
                        ScenarioType = gameStatistic.ScenarioTypeName,
                        TournamentName = gameStatistic.TournamentName,

                        VampireMode = gameStatistic.VampireMode,
                        IRSensorMode = gameStatistic.IRSensorMode,
                        BackgroundBrightness = gameStatistic.BackgroundBrightness,
                        DamageGlowColor = gameStatistic.DamageGlowColor,
                        RestoreCatridgesOnRespawn = gameStatistic.RestoreCatridgesOnRespawn,

                        HasFieldDevices = gameStatistic.HasFieldDevices,
                        FriendlyFireMode = gameStatistic.FriendlyFireMode,
                        DeathPoints = gameStatistic.DeathPoints,
                        FragPoints = gameStatistic.FragPoints,
                        RevivePoints = gameStatistic.RevivePoints,
                        HitPoints = gameStatistic.HitPoints,
                        KillTeammatePoints = gameStatistic.KillTeammatePoints,
                        FlagSetPoints = gameStatistic.FlagSetPoints,
                        DeviceCapturingPoints = gameStatistic.DeviceCapturingPoints,
                        DeviceDestroyPoints = gameStatistic.DeviceDestroyPoints,
                        DeviceKeepingPoints = gameStatistic.DeviceKeepingPoints,
                        DeviceExplosionPoints = gameStatistic.DeviceExplosionPoints,
                        GameFinishCondition = gameStatistic.GameFinishCondition,

                        TeamsCount = gameStatistic.TeamsCount,
                        TeamsColors = gameStatistic.TeamsColors.Select(x => x.ToString()).ToArray(),

                        PlayersCount = gameStatistic.PlayersCount,
                        LeaderTeamColor = gameStatistic.LeaderTeamColor,
                    };

                    // The game is inserted before its teams, each team before its devices and each
                    // device before its kill rows, so every child refers to a parent already
                    // written in this transaction.
                    DbManager.Instance.GameStatistics.Insert(dbGameStatData);


                    foreach (var teamStat in gameStatistic.TeamsStatistic)
                    {
                        var dbTeamStat = new TeamStatisticData()
                        {
                            GameStatistic = dbGameStatData,
                            Color = teamStat.Color,
                            TeamAvatarIndex = teamStat.TeamAvatarIndex,
                            Name = teamStat.Name,
                            IsWinner = teamStat.IsWinner,
                            DeathsCount = teamStat.DeathsCount,
                            DeviceCapturingsCount = teamStat.DeviceCapturingsCount,
                            FragsCount = teamStat.FragsCount,
                            HitsCount = teamStat.HitsCount,
                            RevivalsCount = teamStat.RevivalsCount,
                            ShotsCount = teamStat.ShotsCount,
                            TeammateKillsCount = teamStat.TeammateKillsCount,
                            TreatmentsCount = teamStat.TreatmentsCount,
                            WoundsCount = teamStat.WoundsCount,
                            RatePoints = teamStat.RatePoints,
                        };

                        DbManager.Instance.TeamStatistics.Insert(dbTeamStat);
                        var devicesStatData = new List<DeviceGameStatisticData>();
                        foreach (var deviceStat in teamStat.DevicesStatistic)
                        {
                            PlayerData player = null;
                            // A linked player gets its last visit set to the game's start time; an
                            // unknown player id makes GetById null, the next line throws and
                            // everything is rolled back.
                            if (deviceStat.Player != null)
                            {
                                player = DbManager.Instance.PlayerDatas.GetById(deviceStat.Player.Id);
                                player.LastVisitDate = gameStatistic.GameStartTime;
                                DbManager.Instance.PlayerDatas.Update(player);
                            }
                            // Hits and wounds are cast to ushort; in the default unchecked context
                            // a count above 65535 wraps, so 70000 is stored as 4464.
                            var dbDeviceStat = new DeviceGameStatisticData()
                            {
                                TeamStatistic = dbTeamStat,
                                GamePlayerId = deviceStat.GamePlayerId,
                                DeviceTypeIndex = deviceStat.DeviceTypeIndex,
                                Accuracy = deviceStat.Accuracy,
                                DeathsCount = deviceStat.DeathsCount,
                                DeviceCapturingsCount = deviceStat.DeviceCapturingsCount,
                                FragsCount = deviceStat.FragsCount,
                                HitsCount = (ushort)deviceStat.HitsCount,
                                MaxFragSeries = deviceStat.MaxFragSeries,
                                RatePoints = deviceStat.RatePoints,
                                RevivalsCount = deviceStat.RevivalsCount,
                                ShotsCount = deviceStat.ShotsCount,
                                TeammateKillsCount = deviceStat.TeammateKillsCount,
                                TreatmentsCount = deviceStat.TreatmentsCount,
                                WeaponsName = deviceStat.Weapons.Select(x => x.ToString()).ToArray(),
                                WoundsCount = (ushort)deviceStat.WoundsCount,
                                PlayerGameName = deviceStat.PlayerGameName,
                                PlayerGameNickName = deviceStat.PlayerGameNickName,
                                PlayerPhoneNumber = deviceStat.PlayerPhoneNumber,
                                PlayerGameImagePath = deviceStat.PlayerGameImagePath,
                                Player = player,
                                Achievements = deviceStat.AchievementsList.Select(x => x.ToString())
                            };
                            // Only a role with a positive id is linked; zero or a negative id
                            // leaves the statistic without a role.
                            if (deviceStat.PlayerRole.Id > 0)
                            {
                                var playerRoleData = DbManager.Instance.PlayerRoleDatas.GetById(deviceStat.PlayerRole.Id);
                                dbDeviceStat.PlayerRole = playerRoleData;
                            }



                            DbManager.Instance.DeviceGameStatisticDatas.Insert(dbDeviceStat);

                            // Each key/count pair in KillsStats becomes one row tied to this
                            // device's statistic, keyed by in-game player id.
                            foreach (var s in deviceStat.KillsStats)
                            {
                                DbManager.Instance.DeviceGameStatisticKillsStatsDatas.Insert(new DeviceGameStatisticKillsStatsData()
                                {
                                    DeviceGameStatistic = dbDeviceStat,
                                    GamePlayerId = s.Key,
                                    KillsCount = s.Value
                                });
                            }
                        }
                    }
                    DbManager.Instance.Database.Commit();
                    return Result.GenerateSuccess();
                }
                catch (Exception ex)
                {
                    DbManager.Instance.Database.Rollback();
                    return Result.GenerateFail(ex.Message);
                }
            });
        }

        /// <summary>
        /// Finds the game by Guid and deletes only that game's own record; a null lookup reports
        /// the failure message.
        /// </summary>
        public Task<IResult> DeleteGameStatistic(Guid gameId)
        {
            return Task.Run<IResult>(() =>
            {
                try
                {
                    GameStatisticData res = DbManager.Instance.GameStatistics.First(x => x.GameId == gameId);
                    if (res == null)
                    {
                        return Result.GenerateFail("Unable to find statistic with required id");
                    }
                    DbManager.Instance.GameStatistics.Delete(res.Id);
                    return Result.GenerateSuccess();
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail(ex.Message);
                }
            });
        }

        /// <summary>
        /// The range comes from session start times, not game start times; with no sessions it is
        /// (now, now) in local time.
        /// </summary>
        public Task<Tuple<DateTime, DateTime>> GetGameStatisticDatesRange()
        {
            return Task.Run(() =>
            {
                if (DbManager.Instance.GameSessionStatistics.Count() == 0)
                {
                    return new Tuple<DateTime, DateTime>(DateTime.Now, DateTime.Now);
                }

                var minDate = DbManager.Instance.GameSessionStatistics.Min(x => x.SessionStartTime);
                var maxDate = DbManager.Instance.GameSessionStatistics.Max(x => x.SessionStartTime);

                return new Tuple<DateTime, DateTime>(minDate, maxDate);

            });
        }

        /// <summary>
        /// Selects games whose start time lies in the half-open range [from, to), with their
        /// sessions loaded. Example: a range from one midnight to the next includes a game at 23:59
        /// but not one starting at the second midnight.
        /// </summary>
        public Task<IGameStatisticDataShortContract[]> GetGameStatisticShortDataList(DateTime from, DateTime to)
        {
            return Task.Run(() =>
            {
                return DbManager.Instance.GameStatistics.Include(x => x.GameSession)
                    .GetList(Query.And(Query.GTE("GameStartTime", new BsonValue(from)), Query.LT("GameStartTime", new BsonValue(to))))
                    .Select(x => { return (IGameStatisticDataShortContract)new GameStatisticDataShortContract(x, _fileLog, null); })
                    .ToArray();
            });
        }

        /// <summary>
        /// FindById with the session included; an unknown id passes null to the contract
        /// constructor.
        /// </summary>
        public Task<IGameStatisticDataContract> GetGameStatistic(int id)
        {
            return Task.Run<IGameStatisticDataContract>(() =>
            {
                return new GameStatisticDataContract(
                    DbManager.Instance.GameStatistics.Include(x => x.GameSession).FindById(id),
                    _fileLog, null);
            });
        }

        /// <summary>
        /// Builds a session contract with every game linked to that session id.
        /// </summary>
        public Task<IGameSessionStatisticDataContract> GetGameSession(int id)
        {
            return Task.Run<IGameSessionStatisticDataContract>(() =>
            {
                var session = DbManager.Instance.GameSessionStatistics.GetById(id);
                var games = DbManager.Instance.GameStatistics.GetList(x => x.GameSession.Id == id);
                return new GameSessionStatisticDataContract(session, games, _fileLog);
            });
        }

        /// <summary>
        /// Same half-open range rule as the game list, applied to the fiscal record's session start
        /// date.
        /// </summary>
        public Task<IFiscalStatisticDataContract[]> GetFiscalStatistic(DateTime from, DateTime to)
        {
            return Task.Run(() =>
            {
                return DbManager.Instance.FiscalStatisticDatas.GetList(Query.And(Query.GTE("SessionStartDate", new BsonValue(from)), Query.LT("SessionStartDate", new BsonValue(to)))).
                    Select(x => { return (IFiscalStatisticDataContract)new FiscalStatisticDataContract(x); }).ToArray();
            });
        }

        /// <summary>
        /// With no stored record for the session, an unsaved record holding only the session is
        /// returned, so the screen has something to fill; SaveFiscalStatistic later inserts it when
        /// its id finds nothing.
        /// </summary>
        public Task<IFiscalStatisticDataContract> GetFiscalStatisticForSession(int sessionId)
        {
            return Task.Run(() =>
            {
                var res = DbManager.Instance.FiscalStatisticDatas.First(x => x.GameSession.Id == sessionId);
                if (res == null)
                {
                    var session = DbManager.Instance.GameSessionStatistics.GetById(sessionId);
                    res = new FiscalStatisticData() { GameSession = session };
                }
                return (IFiscalStatisticDataContract)new FiscalStatisticDataContract(res);
            });
        }

        /// <summary>
        /// Updates the record with the contract's id or, when none exists, creates one for the
        /// contract's session dated by the session's start day, inserts it and then updates it with
        /// the figures. An unknown session throws on reading its start time, and the failure
        /// carries that message.
        /// </summary>
        public Task<IResult> SaveFiscalStatistic(IFiscalStatisticDataContract fiscalStatisticData)
        {
            return Task.Run<IResult>(() =>
            {
                try
                {
                    var res = DbManager.Instance.FiscalStatisticDatas.GetById(fiscalStatisticData.Id);
                    if (res == null)
                    {
                        var session = DbManager.Instance.GameSessionStatistics.GetById(fiscalStatisticData.GameSessionId);
                        res = new FiscalStatisticData() { GameSession = session };
                        res.SessionStartDate = session.SessionStartTime.Date;
                        DbManager.Instance.FiscalStatisticDatas.Insert(res);
                    }

                    res.ClientName = fiscalStatisticData.ClientName;
                    res.ClientPhone = fiscalStatisticData.ClientPhone;
                    res.PlayersCount = fiscalStatisticData.PlayersCount;
                    res.GamesCount = fiscalStatisticData.GamesCount;
                    res.EquipmentCount = fiscalStatisticData.EquipmentCount;
                    res.Cost = fiscalStatisticData.Cost;
                    res.Duration = fiscalStatisticData.Duration;
                    res.Notes = fiscalStatisticData.Notes;
                    DbManager.Instance.FiscalStatisticDatas.Update(res);
                    return Result.GenerateSuccess();
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail("Error while saving fiscal stats: " + ex.Message);
                }
            });
        }

        /// <summary>
        /// Finds the latest start time and then the first game with exactly that time; when two
        /// games share it, the stored order decides.
        /// </summary>
        public Task<IGameStatisticDataContract> GetLastGameStatistic()
        {
            return Task.Run<IGameStatisticDataContract>(() =>
            {
                if (DbManager.Instance.GameStatistics.Count() == 0)
                {
                    return null;
                }

                var maxDate = DbManager.Instance.GameStatistics.Max(x => x.GameStartTime);
                var res = DbManager.Instance.GameStatistics.First(x => x.GameStartTime == maxDate);
                if (res == null)
                {
                    return null;
                }
                return new GameStatisticDataContract(res, _fileLog, null);
            });
        }

        /// <summary>
        /// Null when there are no sessions at all or the id is unknown; the game list is read
        /// before the null check.
        /// </summary>
        public Task<IGameSessionStatisticDataContract> GetSessionStatistic(int id)
        {
            return Task.Run<IGameSessionStatisticDataContract>(() =>
            {
                if (DbManager.Instance.GameSessionStatistics.Count() == 0)
                {
                    return null;
                }

                var session = DbManager.Instance.GameSessionStatistics.GetById(id);
                var games = DbManager.Instance.GameStatistics.GetList(x => x.GameSession.Id == id);
                if (session == null)
                {
                    return null;
                }
                return new GameSessionStatisticDataContract(session, games, _fileLog);
            });
        }

        /// <summary>
        /// Builds a device statistic contract in the current language, or null for an unknown id.
        /// </summary>
        public Task<IDeviceGameStatisticDataContract> GetDeviceStatistic(int id)
        {
            return Task.Run<IDeviceGameStatisticDataContract>(() =>
            {
                var res = DbManager.Instance.DeviceGameStatisticDatas.GetById(id);
                if (res == null)
                {
                    return null;
                }
                return new DeviceGameStatisticDataContract(res, LanguageManager.Instance.CurrentLanguage.Name, _fileLog);
            });
        }

        /// <summary>
        /// The time is stored as UTC; a value of unspecified kind is treated as local by
        /// ToUniversalTime.
        /// </summary>
        public Task<IResult> SaveGameStatisticExportTime(Guid gameId, DateTime time)
        {
            return Task.Run<IResult>(() =>
            {
                var res = DbManager.Instance.GameStatistics.First(x => x.GameId == gameId);
                if (res == null)
                {
                    return Result.GenerateFail("Unable to find statistic with required id");
                }
                res.LastGameServerExportTime = time.ToUniversalTime();
                DbManager.Instance.GameStatistics.Update(res);
                return Result.GenerateSuccess();
            });
        }

        /// <summary>
        /// When the server remembers a last game scenario, any localization row of it is used and
        /// the requested language is ignored; otherwise the first system, non-read-only scenario in
        /// the requested language is returned.
        /// </summary>
        public Task<IScenarioDataContract> GetLastOrDefaultScenario(string localizationCode)
        {
            return Task.Run<IScenarioDataContract>(() =>
            {
                var scenario = _server.GetLastGameScenario();
                if (scenario != null)
                {
                    var scaenarioLocal = DbManager.Instance.ScenarioLocalizationDatas.Include(x => x.Scenario)
                        .First(x => x.Scenario.Id == scenario.Id);

                    return new ScenarioDataContract(scaenarioLocal.Scenario, scaenarioLocal, _fileLog);
                }
                var systemScenario = DbManager.Instance.ScenarioLocalizationDatas.Include(x => x.Scenario)
                    .First(x => x.Scenario.IsSystem && !x.Scenario.IsReadOnly && x.LocalizationCode == localizationCode);
                return new ScenarioDataContract(systemScenario.Scenario, systemScenario, _fileLog);

            });
        }


        /// <summary>
        /// Overwrites the names and phone stored with one device's game statistic and links it to
        /// the given player, or unlinks it when the id is null.
        /// </summary>
        public Task<IResult> UpdateDeviceGameStatistic(int statsId, string nickName, string name, string phoneNumber, int? playerId)
        {
            return Task.Run<IResult>(() =>
            {
                var res = DbManager.Instance.DeviceGameStatisticDatas.GetById(statsId);
                if (res == null)
                {
                    return Result.GenerateFail("Stats not found");
                }
                res.PlayerGameNickName = nickName;
                res.PlayerGameName = name;
                res.PlayerPhoneNumber = phoneNumber;
                if (playerId != null)
                {
                    res.Player = DbManager.Instance.PlayerDatas.GetById(playerId.Value);
                }
                else
                {
                    res.Player = null;
                }
                DbManager.Instance.DeviceGameStatisticDatas.Update(res);
                return Result.GenerateSuccess();
            });
        }

        /// <summary>
        /// A contract for the controller's current session with an empty games list, or null when
        /// there is none.
        /// </summary>
        public Task<IGameSessionStatisticDataContract> GetCurrentGameSessionStatistic()
        {
            return Task.Run<IGameSessionStatisticDataContract>(() =>
            {
                if (_sessionController?.CurrentGameSession != null)
                {
                    return new GameSessionStatisticDataContract(_sessionController.CurrentGameSession,
                        new List<GameStatisticData>(), _fileLog);
                }
                else
                {
                    return null;
                }
            });
        }

        /// <summary>
        /// Walks the references in three queries: games of the session, team statistics of those
        /// games, then device statistics of those teams, loading each device row's player and role.
        /// The $id paths match the stored database references rather than whole documents.
        /// </summary>
        public Task<IDeviceGameStatisticDataContract[]> GetSessionDevicesStatistic(int sessionId)
        {
            return Task.Run(() =>
            {
                var gamesIds = DbManager.Instance.GameStatistics.GetList(Query.EQ("GameSession.$id", sessionId)).Select(x => (BsonValue)x.Id).ToList();
                var teamStatIds = DbManager.Instance.TeamStatistics.GetList(Query.In("GameStatistic.$id", new BsonArray(gamesIds))).Select(x => (BsonValue)x.Id).ToList();
                return DbManager.Instance.DeviceGameStatisticDatas.Include(x => x.Player).Include(x => x.PlayerRole).GetList(Query.In("TeamStatistic.$id", new BsonArray(teamStatIds))).
                    Select(x => (IDeviceGameStatisticDataContract)new DeviceGameStatisticDataContract(x, LanguageManager.Instance.CurrentLanguage.Name, _fileLog)).ToArray();
            });
        }

        /// <summary>
        /// The two-step form for one game: its team statistics, then their device statistics.
        /// </summary>
        public Task<IDeviceGameStatisticDataContract[]> GetGameDevicesStatistic(int gameId)
        {
            return Task.Run(() =>
            {
                var teamStatIds = DbManager.Instance.TeamStatistics.GetList(Query.EQ("GameStatistic.$id", gameId)).Select(x => (BsonValue)x.Id).ToList();
                return DbManager.Instance.DeviceGameStatisticDatas.Include(x => x.Player).Include(x => x.PlayerRole).GetList(Query.In("TeamStatistic.$id", new BsonArray(teamStatIds))).
                    Select(x => (IDeviceGameStatisticDataContract)new DeviceGameStatisticDataContract(x, LanguageManager.Instance.CurrentLanguage.Name, _fileLog)).ToArray();
            });
        }

        /// <summary>
        /// The stored entities are cast straight to the contract interface, so the entity type has
        /// to implement it or the cast throws.
        /// </summary>
        public Task<ITournamentDataContract[]> GetTournaments()
        {
            return Task.Run(() =>
            {
                return DbManager.Instance.TournamentDatas.GetList().Cast<ITournamentDataContract>().ToArray();
            });
        }

        /// <summary>
        /// The inserted entity is returned inside the success result, so the caller gets it back as
        /// stored.
        /// </summary>
        public Task<IResult> AddTournament(ITournamentDataContract tournament)
        {
            return Task.Run<IResult>(() =>
            {
                try
                {
                    var dbTournament = new TournamentData() { TournamentName = tournament.TournamentName };
                    DbManager.Instance.TournamentDatas.Insert(dbTournament);
                    return ObjectResult.GenerateSuccess(dbTournament);
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail("Error occured while inserting Tournament: " + ex.Message);
                }
            });
        }

        /// <summary>
        /// An unknown id makes GetById null and the assignment throws into the catch, giving a
        /// failed result.
        /// </summary>
        public Task<IResult> EditTournament(ITournamentDataContract tournament)
        {
            return Task.Run<IResult>(() =>
            {
                try
                {
                    TournamentData dbTournament = DbManager.Instance.TournamentDatas.GetById(tournament.Id);
                    dbTournament.TournamentName = tournament.TournamentName;
                    DbManager.Instance.TournamentDatas.Update(dbTournament);
                    return Result.GenerateSuccess();
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail("Error occured while updating Tournament: " + ex.Message);
                }
            });
        }

        public Task<IResult> DeleteTournament(ITournamentDataContract tournament)
        {
            return Task.Run<IResult>(() =>
            {
                try
                {
                    DbManager.Instance.TournamentDatas.Delete(tournament.Id);
                    return Result.GenerateSuccess();
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail("Error occured while deleting Tournament: " + ex.Message);
                }
            });
        }

        /// <summary>
        /// Same direct cast of entities to the contract interface as GetTournaments.
        /// </summary>
        public Task<ITeamDataContract[]> GetTeams()
        {
            return Task.Run(() =>
            {
                return DbManager.Instance.TeamDatas.GetList().Cast<ITeamDataContract>().ToArray();
            });
        }

        /// <summary>
        /// Same as AddTournament, for teams: the stored entity comes back in the success result.
        /// </summary>
        public Task<IResult> AddTeam(ITeamDataContract team)
        {
            return Task.Run<IResult>(() =>
            {
                try
                {
                    var dbTeam = new TeamData() { TeamName = team.TeamName };
                    DbManager.Instance.TeamDatas.Insert(dbTeam);
                    return ObjectResult.GenerateSuccess(dbTeam);
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail("Error occured while inserting Team: " + ex.Message);
                }
            });
        }

        /// <summary>
        /// Same rules as EditTournament, for teams.
        /// </summary>
        public Task<IResult> EditTeam(ITeamDataContract team)
        {
            return Task.Run<IResult>(() =>
            {
                try
                {
                    TeamData dbTeam = DbManager.Instance.TeamDatas.GetById(team.Id);
                    dbTeam.TeamName = team.TeamName;
                    DbManager.Instance.TeamDatas.Update(dbTeam);
                    return Result.GenerateSuccess();
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail("Error occured while updating Team: " + ex.Message);
                }
            });
        }

        public Task<IResult> DeleteTeam(ITeamDataContract team)
        {
            return Task.Run<IResult>(() =>
            {
                try
                {
                    DbManager.Instance.TeamDatas.Delete(team.Id);
                    return Result.GenerateSuccess();
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail("Error occured while deleting Team: " + ex.Message);
                }
            });
        }

        /// <summary>
        /// Same direct cast of entities to the contract interface as GetTournaments.
        /// </summary>
        public Task<ICategoryDataContract[]> GetCategories()
        {
            return Task.Run(() =>
            {
                return DbManager.Instance.CategoryDatas.GetList().Cast<ICategoryDataContract>().ToArray();
            });
        }

        /// <summary>
        /// Same as AddTournament, for categories.
        /// </summary>
        public Task<IResult> AddCategory(ICategoryDataContract category)
        {
            return Task.Run<IResult>(() =>
            {
                try
                {
                    var dbCategory = new CategoryData() { CategoryName = category.CategoryName };
                    DbManager.Instance.CategoryDatas.Insert(dbCategory);
                    return ObjectResult.GenerateSuccess(dbCategory);
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail("Error occured while inserting Category: " + ex.Message);
                }
            });
        }

        /// <summary>
        /// Same rules as EditTournament, for categories.
        /// </summary>
        public Task<IResult> EditCategory(ICategoryDataContract category)
        {
            return Task.Run<IResult>(() =>
            {
                try
                {
                    CategoryData dbCategoy = DbManager.Instance.CategoryDatas.GetById(category.Id);
                    dbCategoy.CategoryName = category.CategoryName;
                    DbManager.Instance.CategoryDatas.Update(dbCategoy);
                    return Result.GenerateSuccess();
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail("Error occured while updating Team: " + ex.Message);
                }
            });
        }

        public Task<IResult> DeleteCategory(ICategoryDataContract category)
        {
            return Task.Run<IResult>(() =>
            {
                try
                {
                    DbManager.Instance.CategoryDatas.Delete(category.Id);
                    return Result.GenerateSuccess();
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail("Error occured while deleting Team: " + ex.Message);
                }
            });
        }

        /// <summary>
        /// Loads each card with its category, team and tournament before wrapping it in a contract.
        /// </summary>
        public Task<ITeamCardContract[]> GetTeamCards()
        {
            return Task.Run(() =>
            {
                return DbManager.Instance.TeamCardDatas.Include(x => x.Category).Include(x => x.Team).Include(x => x.Tournament)
                    .GetList().Select(x => new TeamCardContract(x)).Cast<ITeamCardContract>().ToArray();
            });
        }

        /// <summary>
        /// Tournament and team are looked up by the card's ids; the category is optional and only
        /// linked when given. The success result carries the new card as a contract.
        /// </summary>
        public Task<IResult> AddTeamCard(ITeamCardContract teamCard)
        {
            return Task.Run<IResult>(() =>
            {
                try
                {
                    var tournament = DbManager.Instance.TournamentDatas.GetById(teamCard.Tournament.Id);
                    var team = DbManager.Instance.TeamDatas.GetById(teamCard.Team.Id);
                    var dbTeamCard = new TeamCardData();
                    dbTeamCard.Team = team;
                    dbTeamCard.Tournament = tournament;
                    if (teamCard.Category != null)
                    {
                        var category = DbManager.Instance.CategoryDatas.GetById(teamCard.Category.Id);
                        dbTeamCard.Category = category;
                    }
                    DbManager.Instance.TeamCardDatas.Insert(dbTeamCard);
                    return ObjectResult.GenerateSuccess(new TeamCardContract(dbTeamCard));
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail("Error occured while inserting TeamCard: " + ex.Message);
                }
            });
        }

        /// <summary>
        /// Removes the card's player links and then the card in one transaction, so a failure rolls
        /// both back.
        /// </summary>
        public Task<IResult> DeleteTeamCard(ITeamCardContract teamCard)
        {
            return Task.Run<IResult>(() =>
            {
                try
                {
                    _db.Database.BeginTrans();
                    foreach (var item in DbManager.Instance.TeamCardPlayerDatas.GetList(x => x.TeamCard.Id == teamCard.Id))
                    {
                        DbManager.Instance.TeamCardPlayerDatas.Delete(item.Id);
                    }
                    DbManager.Instance.TeamCardDatas.Delete(teamCard.Id);
                    _db.Database.Commit();
                    return Result.GenerateSuccess();
                }
                catch (Exception ex)
                {
                    _db.Database.Rollback();
                    return Result.GenerateFail("Error occured while deleting TeamCard: " + ex.Message);
                }
            });
        }

        /// <summary>
        /// Adds a link row without checking for an existing one, so the same player can be on a
        /// card twice.
        /// </summary>
        public Task<IResult> AddPlayerToTeamCard(ITeamCardContract teamCard, IPlayerDataContract player)
        {
            return Task.Run<IResult>(() =>
            {
                try
                {
                    var dbTeamCard = DbManager.Instance.TeamCardDatas.GetById(teamCard.Id);
                    var dbPlayer = DbManager.Instance.PlayerDatas.GetById(player.Id);
                    DbManager.Instance.TeamCardPlayerDatas.Insert(new TeamCardPlayerData()
                    {
                        Player = dbPlayer,
                        TeamCard = dbTeamCard
                    });
                    return Result.GenerateSuccess();
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail("Error occured while adding Player to TeamCard: " + ex.Message);
                }
            });
        }

        /// <summary>
        /// Removes the first link row matching both card and player; when the player was added
        /// twice, the other row stays.
        /// </summary>
        public Task<IResult> RemovePlayerFromTeamCard(ITeamCardContract teamCard, IPlayerDataContract player)
        {
            return Task.Run<IResult>(() =>
            {
                try
                {
                    var playerData = DbManager.Instance.TeamCardPlayerDatas.First(x => x.TeamCard.Id == teamCard.Id && x.Player.Id == player.Id);
                    if (playerData == null)
                    {
                        return Result.GenerateFail("Couldn't delete player from card: record not found");
                    }
                    DbManager.Instance.TeamCardPlayerDatas.Delete(playerData.Id);
                    return Result.GenerateSuccess();
                }
                catch (Exception ex)
                {
                    return Result.GenerateFail("Error occured while deleting Player from TeamCard: " + ex.Message);
                }
            });
        }

        public void Restart()
        {
            _server.Restart();
        }

        /// <summary>
        /// Stamp of the last full cache rebuild, compared with the player collection's
        /// LastChangesTime in TryCachePlayers.
        /// </summary>
        DateTime _cachedPlayersUpdateTime = DateTime.MinValue;
        /// <summary>
        /// Guards _cachedPlayers and _cachedPlayersUpdateTime; every cache read and change above
        /// takes it.
        /// </summary>
        readonly object _cachedPlayersLock = new object();

        #region Jobs of the WPF app (scenario freshness, history clean-up, offline statistics, device files and bonuses, venue sounds)

        public bool IsMock => false;

        /// <summary>
        /// Disposes only the device server; the database singleton is not disposed here.
        /// </summary>
        public void Dispose() => _server.Dispose();

        /// <summary>Whether the stored scenario changed after the given time (the database keeps whole milliseconds).</summary>
        public Task<bool> CheckScenarioUpdated(int id, DateTime updatedAt)
        {
            // False for an unknown id. Both times are converted to UTC before subtracting, so a
            // local and a UTC stamp of the same moment compare equal. Example: stored
            // 12:00:00.0015 and given 12:00:00.0004 differ by 1.1 ms, giving true; a given time
            // later than the stored one gives a negative difference and false.
            return Task.Run(() => DbManager.Instance.ScenarioDatas.GetById(id) is ScenarioData scenario
                && (scenario.UpdateDatetime.ToUniversalTime() - updatedAt.ToUniversalTime()).TotalMilliseconds >= 1);
        }

        /// <summary>
        /// Refuses an unknown id and the controller's current session; otherwise deletes the
        /// session's game records one by one and then the session row.
        /// </summary>
        public Task<IResult> DeleteGameSession(int id)
        {
            return Task.Run<IResult>(() =>
            {
                if (DbManager.Instance.GameSessionStatistics.GetById(id) == null)
                    return Result.GenerateFail("Unable to find the game session");
                // Compared with the controller's id, so the session still in use keeps its record.
                if (id == _sessionController.GameSessionId)
                    return Result.GenerateFail("The current game session can't be deleted");
                foreach (var game in DbManager.Instance.GameStatistics.GetList(x => x.GameSession.Id == id))
                    DbManager.Instance.GameStatistics.Delete(game.Id);
                return DbManager.Instance.GameSessionStatistics.Delete(id) ? Result.GenerateSuccess() : Result.GenerateFail("Unable to delete the game session");
            });
        }

        /// <summary>Deletes every game's statistics and every session but the current one.</summary>
        public Task<IResult> ClearGameStatistic()
        {
            return Task.Run<IResult>(() =>
            {
                var db = DbManager.Instance;
                // Uses & rather than && so all four DeleteAll calls run even when one reports
                // false; cleared is false if any of them did.
                var cleared = db.DeviceGameStatisticKillsStatsDatas.DeleteAll() & db.DeviceGameStatisticDatas.DeleteAll() & db.TeamStatistics.DeleteAll() & db.GameStatistics.DeleteAll();
                // The current session is spared so later games still have a session to attach to.
                foreach (var session in db.GameSessionStatistics.GetList().Where(x => x.Id != _sessionController.GameSessionId))
                    cleared &= db.GameSessionStatistics.Delete(session.Id);
                return cleared ? Result.GenerateSuccess() : Result.GenerateFail("Unable to clear the game statistic");
            });
        }

        /// <summary>Builds and saves one game from the local statistics already read from the devices.</summary>
        public Task<IResult> BuildOfflineGamesStatistic(IList<LocalGameStatisticResult> statistics, Dictionary<GameEventType, int> eventPoints)
        {
            return Task.Run<IResult>(() =>
            {
                // A null or empty list fails before the builder is called; a null game from the
                // builder is also reported as a failure.
                if (statistics == null || statistics.Count == 0)
                    return Result.GenerateFail("No device statistic has been read");
                var game = new OfflineStatisticBuilder().BuildAndSaveStats(statistics, eventPoints);
                return game == null ? Result.GenerateFail("Unable to build the offline statistic") : ObjectResult.GenerateSuccess(new GameStatisticDataContract(game, _fileLog, null));
            });
        }

        /// <summary>A file fits a slot the device has connected; an unreadable (all zero) file header fits none.</summary>
        public Task<IResult> DeviceCheckFileCompatibility(PhysicalAddress deviceId, byte[] fileHeader, long fileSize, uint slotNumber, uint fileId, FileDataType fileDataType)
        {
            return Task.Run<IResult>(() =>
            {
                // A missing device, a non-playable one and an unknown slot all leave slot null and
                // share one failure.
                var slot = (_server.GetDevice(deviceId) as IPlayableDevice)?.Slots.FirstOrDefault(x => x.SlotNumber == slotNumber);
                if (slot == null || slot.State == SlotState.Disconnected)
                    return Result.GenerateFail("The device has no such slot connected");
                // An empty header counts as unreadable too, since All is true for an empty array.
                return fileHeader == null || fileHeader.All(x => x == 0) ? Result.GenerateFail("The file can't be read") : Result.GenerateSuccess();
            });
        }

        public Task<IResult> DeviceApplyWeaponType(PhysicalAddress deviceId, uint slotNumber, WeaponType weaponType, ObreFen.Common.Interfaces.ISoundFileData[] soundFiles, IProgressNotifyModel progress)
        {
            return Task.Run(() =>
            {
                var device = _server.GetDevice(deviceId) as IPlayableDevice;
                // The pattern fails on a missing device, an unknown slot or a weapon type
                // parameter that is not a ParameterBase, all with one message.
                if (!(device?.Slots.FirstOrDefault(x => x.SlotNumber == slotNumber)?[ParametersIdentity.Parameters.WeaponType] is ObreFen.Server.Parameters.ParameterBase parameter))
                    return Result.GenerateFail("The slot has no weapon type");
                // A clone of the slot's weapon type parameter carrying the single byte of the new
                // type is written; the sounds are only written when that succeeds, and its failure
                // is returned otherwise. soundFiles must not be null here, as WriteSoundFiles
                // enumerates it.
                var result = device.WriteParams(new[] { parameter.CloneWithValue(new[] { (byte)weaponType }) });
                return result.Ok ? WriteSoundFiles(device, slotNumber, soundFiles, progress) : result;
            });
        }

        public Task<IResult> DeviceWriteSoundFiles(PhysicalAddress deviceId, uint slotNumber, ObreFen.Common.Interfaces.ISoundFileData[] soundFiles, IProgressNotifyModel progress)
        {
            // At least one non-null sound is required, and comparing with true treats a null array
            // as none. A missing or non-playable device reaches WriteSoundFiles as null and gets
            // "Device not found".
            return Task.Run(() => soundFiles?.Any(x => x != null) == true
                ? WriteSoundFiles(_server.GetDevice(deviceId) as IPlayableDevice, slotNumber, soundFiles, progress)
                : Result.GenerateFail("No sound files to write"));
        }

        /// <summary>
        /// Writes the non-null sounds one at a time, each under its own id as a sound file; the
        /// first failure stops the loop and is returned, leaving the files before it already on the
        /// device.
        /// </summary>
        private static IResult WriteSoundFiles(IPlayableDevice device, uint slotNumber, IEnumerable<ObreFen.Common.Interfaces.ISoundFileData> soundFiles, IProgressNotifyModel progress)
        {
            if (device == null)
                return Result.GenerateFail("Device not found");
            foreach (var sound in soundFiles.Where(x => x != null))
            {
                var result = device.WriteFile(sound.FileData, slotNumber, sound.Id, FileDataType.Sound, progress);
                if (!result.Ok)
                    return result;
            }
            return Result.GenerateSuccess();
        }

        /// <summary>The device's network game bonus parameters (armor, reload, damage, bullets, health).</summary>
        public Task<IResult> GetNetworkBonusParameters(PhysicalAddress deviceId)
        {
            return Task.Run<IResult>(() =>
            {
                var bonuses = new[] { ParametersIdentity.Parameters.ArmorBonus, ParametersIdentity.Parameters.ReloadWeaponBonus, ParametersIdentity.Parameters.DamageBonus, ParametersIdentity.Parameters.BulletsBonus, ParametersIdentity.Parameters.HealthBonus };
                // Gathers the matching parameters from every slot; a missing device leaves
                // parameters null, and null > 0 is false, so that case gets the same failure as a
                // device with no bonuses.
                var parameters = (_server.GetDevice(deviceId) as IPlayableDevice)?.Slots.SelectMany(x => x.Parameters).Where(x => bonuses.Contains(x.ParameterType)).ToArray();
                return parameters?.Length > 0 ? ObjectResult.GenerateSuccess(parameters) : Result.GenerateFail("The device has no network bonuses");
            });
        }

        public Task<IResult> SaveScenarioShuffleSettings(Dictionary<int, bool> shuffleByScenarioId)
        {
            return Task.Run<IResult>(() =>
            {
                // Scenarios are updated in dictionary order and unchanged values are not written;
                // an unknown id stops the loop with a failure after the earlier ones were saved.
                foreach (var pair in shuffleByScenarioId)
                {
                    var scenario = DbManager.Instance.ScenarioDatas.GetById(pair.Key);
                    if (scenario == null)
                        return Result.GenerateFail($"Scenario {pair.Key} not found");
                    if (scenario.ShuffleSounds != pair.Value)
                    {
                        scenario.ShuffleSounds = pair.Value;
                        DbManager.Instance.ScenarioDatas.Update(scenario);
                    }
                }
                return Result.GenerateSuccess();
            });
        }

        public Task<ISoundSettingsGeneralDataContract> GetGeneralSoundSettings()
        {
            // The first stored settings record, or a new default one that is not saved.
            return Task.Run<ISoundSettingsGeneralDataContract>(() => DbManager.Instance.SoundSettingsGeneralDatas.First(x => true) ?? new SoundSettingsGeneralData());
        }

        public Task<List<ISoundsEnvironmentDataContract>> GetEnvironmentSoundsAll()
        {
            // All environment sounds ordered by PlayOrder, cast straight to the contract
            // interface.
            return Task.Run(() => DbManager.Instance.SoundsEnvironmentDatas.GetList().OrderBy(x => x.PlayOrder).Cast<ISoundsEnvironmentDataContract>().ToList());
        }

        public Task<IResult> SaveGeneralSoundSettings(decimal generalVolume, decimal backVolume, bool isOn, bool isEventsOn, bool isBackOn, string outputDevice)
        {
            return Task.Run<IResult>(() =>
            {
                // One settings record is kept: the first stored one is edited, or a new one is
                // made, whose Id of 0 then picks Insert instead of Update.
                var settings = DbManager.Instance.SoundSettingsGeneralDatas.First(x => true) ?? new SoundSettingsGeneralData();
                settings.VolumeGeneral = generalVolume;
                settings.VolumeBackOnEvent = backVolume;
                settings.SoundsOn = isOn;
                settings.EventSoudsOn = isEventsOn;
                settings.BackgroundSoundsOn = isBackOn;
                settings.OutputDeviceId = outputDevice;
                var saved = settings.Id == 0 ? DbManager.Instance.SoundSettingsGeneralDatas.Insert(settings) : DbManager.Instance.SoundSettingsGeneralDatas.Update(settings);
                return saved ? Result.GenerateSuccess() : Result.GenerateFail("Unable to save the sound settings");
            });
        }

        /// <summary>New sounds (no id) are a scenario's background or event sounds as the setting says, kept by file name under the environment sounds folder; the UI sets the time of a scenario's start sound only.</summary>
        public Task<IResult> SaveEnvironmentSoundSettings(IList<IEnvironmentSoundEditViewModel> settings)
        {
            return Task.Run<IResult>(() =>
            {
                foreach (var setting in settings)
                {
                    // An existing sound keeps its scenario, type and file; a new one stores only
                    // the file name, so a path ending in \sounds\start.wav is kept as start.wav.
                    var sound = setting.Id.HasValue ? DbManager.Instance.SoundsEnvironmentDatas.GetById(setting.Id.Value) : new SoundsEnvironmentData
                    {
                        ScenarioId = setting.ScenarioId,
                        FilePath = System.IO.Path.GetFileName(setting.FilePath),
                        SoundType = setting.IsBackSound ? EnvironmentSoundType.Background : EnvironmentSoundType.Event
                    };
                    // An unknown id stops the loop; the sounds saved before it stay saved.
                    if (sound == null)
                        return Result.GenerateFail($"Sound {setting.Id} not found");
                    sound.IsOn = setting.IsOn;
                    sound.PlayOrder = setting.Order;
                    // The trigger time is taken only for scenario event sounds; background sounds
                    // and sounds with no scenario keep theirs.
                    if (sound.ScenarioId != null && sound.SoundType == EnvironmentSoundType.Event)
                        sound.ConditionTimeSeconds = setting.ConditionTimeValueSeconds;
                    if (!(sound.Id == 0 ? DbManager.Instance.SoundsEnvironmentDatas.Insert(sound) : DbManager.Instance.SoundsEnvironmentDatas.Update(sound)))
                        return Result.GenerateFail($"Unable to save the sound {setting.FilePath}");
                }
                return Result.GenerateSuccess();
            });
        }

        public Task<IResult> DeleteBackgroundSoundSettings(int id)
        {
            return Task.Run<IResult>(() =>
            {
                var sound = DbManager.Instance.SoundsEnvironmentDatas.GetById(id);
                // Only background sounds can be deleted here; an event sound's id gets the same
                // failure as an unknown one.
                if (sound == null || sound.SoundType != EnvironmentSoundType.Background)
                    return Result.GenerateFail("No such background sound");
                return DbManager.Instance.SoundsEnvironmentDatas.Delete(id) ? Result.GenerateSuccess() : Result.GenerateFail("Unable to delete the sound");
            });
        }

        #endregion
    }
}
