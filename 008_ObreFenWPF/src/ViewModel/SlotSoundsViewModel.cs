/*
 * Lists and writes the sound files of one device weapon slot by merging a local catalogue of .wav
 * files with what the device reports. A static constructor scans the sounds directory once and
 * sorts each file into weapon-type, language or general caches by matching whole folder names in
 * its path; all instances share these static caches. FillDeviceFiles queries the device, gives
 * each file a sync state and publishes the merged list through SoundsFileList, which also drives
 * HasSounds. WriteSoundFiles sends files one by one or in groups, depending on the slot's hardware
 * generation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using ObreFen.Common;
using ObreFen.Common.Extensions;
using static ObreFen.Common.ParametersIdentity;
using ObreFen.Service;
using Microsoft.WindowsAPICodePack.Shell;
using Microsoft.WindowsAPICodePack.Shell.PropertySystem;
using System.IO;

namespace ObreFen.WPF.ViewModel
{
    public class SlotSoundsViewModel : BaseViewModel
    {
        /// <summary>
        /// The local file caches are keyed by SoundFileInfo.Id; in each dictionary the first file
        /// found with a given Id is kept and later ones are skipped.
        /// </summary>
        private static Dictionary<uint, SoundFileInfo> _localSoundFilesGeneral;
        private static Dictionary<WeaponType, Dictionary<uint, SoundFileInfo>> _localSoundFilesByWeaponType;
        /// <summary>
        /// This cache is created only here: FillLocalFiles replaces the other two caches but not
        /// this one, so a repeated scan adds to it.
        /// </summary>
        private static Dictionary<string, Dictionary<uint, SoundFileInfo>> _localSoundFilesByLanguages = new Dictionary<string, Dictionary<uint, SoundFileInfo>>();
        private readonly PhysicalAddress _deviceId;
        
        private readonly WeaponSlotViewModel _slotModel;
        private readonly IObreFenService _service;
        private readonly IProgressNotifyModel _progressModel;

        
        
        private WpfObservableRangeCollection<SoundFileInfo> _soundsFileList;
        private SoundFileInfo _selectedSoundFile;

        /// <summary>
        /// Runs once before the type is first used; an exception from the directory scan, such as a
        /// missing sounds folder, surfaces as TypeInitializationException.
        /// </summary>
        static SlotSoundsViewModel()
        {
            _localSoundFilesGeneral = new Dictionary<uint, SoundFileInfo>();
            _localSoundFilesByWeaponType = new Dictionary<WeaponType, Dictionary<uint, SoundFileInfo>>();
            FillLocalFiles();
        }

        private static void FillLocalFiles()
        {
            _localSoundFilesGeneral = new Dictionary<uint, SoundFileInfo>();
            _localSoundFilesByWeaponType = new Dictionary<WeaponType, Dictionary<uint, SoundFileInfo>>();
            // Subfolders are searched too, so the folders in a file's path decide its category.
            var files = Directory.GetFiles(PathManager.ObrefenSoundsDirectory, "*.wav", SearchOption.AllDirectories);
            var weaponTypes = ((IEnumerable<WeaponType>)Enum.GetValues(typeof (WeaponType))).Cast<WeaponType>().ToArray();
            // Culture names are normalised to match the folder names they are compared with; for
            // example, en-US becomes en_US.
            var languages = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures).Select(x => x.Name.Replace("-", "_")).ToList();
            foreach (var f in files)
            {
                // Any full path containing "Environment", compared case-sensitively, is left out
                // of every cache.
                if (!f.Contains("Environment"))
                {
                    var duration = TimeSpan.Zero;

                    // Использует интерфейс Shell для распознавания длительности файла
                    using (var shell = ShellObject.FromParsingName(f))
                    {
                        // The Shell Duration property counts 100-nanosecond units, the same unit
                        // as TimeSpan ticks; a missing value becomes zero.
                        duration = TimeSpan.FromTicks((long)((ulong?)((IShellProperty<ulong?>)shell.Properties.System.Media.Duration).ValueAsObject).GetValueOrDefault());
                    }

                    // Splitting on backslashes compares whole folder names, so a folder whose name
                    // only contains a weapon or culture name inside a longer name does not match.
                    var fileParts = f.Split('\\');
                    // When several path parts match, the weapon type with the lowest enum value
                    // wins, not the folder nearest the file; null means no weapon folder was
                    // found.
                    var weaponType = weaponTypes.Any(x => fileParts.Any(y => y == x.ToString())) ? weaponTypes.FirstOrDefault(x => fileParts.Any(y => y == x.ToString())) : (WeaponType?) null;
                    var lang = languages.Any(x => fileParts.Any(y => y == x)) ? languages.FirstOrDefault(x => fileParts.Any(y => y == x)) : null;
                    var newSoundFileInfo = new SoundFileInfo(f, duration, weaponType);
                    //Если удалось определить оружие, отправляем к конкретному оружию, иначе - к звукам языка, иначе - к общим звукам
                    if (weaponType != null)
                    {
                        if (!_localSoundFilesByWeaponType.ContainsKey(weaponType.Value))
                        {
                            _localSoundFilesByWeaponType.Add(weaponType.Value, new Dictionary<uint, SoundFileInfo>());
                        }

                        if (!_localSoundFilesByWeaponType[weaponType.Value].ContainsKey(newSoundFileInfo.Id))
                        {
                            _localSoundFilesByWeaponType[weaponType.Value].Add(newSoundFileInfo.Id, newSoundFileInfo);
                        }
                    }
                    else if (!string.IsNullOrEmpty(lang))
                    {
                        if (!_localSoundFilesByLanguages.ContainsKey(lang))
                        {
                            _localSoundFilesByLanguages.Add(lang, new Dictionary<uint, SoundFileInfo>());
                        }

                        if (!_localSoundFilesByLanguages[lang].ContainsKey(newSoundFileInfo.Id))
                        {
                            _localSoundFilesByLanguages[lang].Add(newSoundFileInfo.Id, newSoundFileInfo);
                        }
                    }
                    else
                    {
                        if (!_localSoundFilesGeneral.ContainsKey(newSoundFileInfo.Id))
                        {
                            _localSoundFilesGeneral.Add(newSoundFileInfo.Id, newSoundFileInfo);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Leaves the service and slot model null, so FillDeviceFiles returns at once and
        /// SoundsFileList stays null.
        /// </summary>
        public SlotSoundsViewModel()
        { }

        /// <summary>
        /// Only stores the dependencies; nothing is loaded until FillDeviceFiles is awaited.
        /// </summary>
        public SlotSoundsViewModel(PhysicalAddress deviceId, WeaponSlotViewModel slotModel, IObreFenService service, IProgressNotifyModel progressModel)
        {
            _deviceId = deviceId;
            
            _slotModel = slotModel;
            _service = service;
            _progressModel = progressModel;
        }

        /// <summary>
        /// Builds SoundsFileList by joining device and local files on Id. Local files are chosen
        /// for the slot's weapon type and the current UI language, then topped up from the general
        /// cache. Each Id found on either side then gets one entry, with a state based on comparing
        /// size and CRC.
        /// </summary>
        public async Task FillDeviceFiles()
        {
            
            // Without a slot model or service, the list keeps whatever value it already had.
            if (_slotModel == null || _service == null)
            {
                return;
            }
            // A slot that is not a weapon slot, or is disconnected, gets an empty list without
            // querying the device, so HasSounds becomes false.
            if (_slotModel.SlotType != LogicalSlotType.Weapon || _slotModel.SlotState == SlotState.Disconnected)
            {
                SoundsFileList = new WpfObservableRangeCollection<SoundFileInfo>();
                return;
            }
            // Device files are keyed by Id; two device entries with the same Id make ToDictionary
            // throw.
            var deviceFiles =
                (await
                    _service.DeviceGetSlotFiles(_deviceId, _slotModel.SlotNumber, _progressModel)).ToDictionary(
                        k => k.Id);
            // A slot without a weapon type uses the enum's zero value as its key.
            var weaponType = _slotModel.WeaponType.GetValueOrDefault();
            var lang = LanguageManager.Instance.CurrentLanguage.Name.Replace("-", "_");
            // This list collects weapon files, then language files, then general files, and each
            // step adds only Ids that are not yet present.
            var localFilesSpecificForWeaponType = new List<SoundFileInfo>();
            if (_localSoundFilesByWeaponType.ContainsKey(weaponType))
            {
                localFilesSpecificForWeaponType = _localSoundFilesByWeaponType[weaponType].Values.ToList();

            }
            if (_localSoundFilesByLanguages.ContainsKey(lang))
            {
                localFilesSpecificForWeaponType.AddRange( _localSoundFilesByLanguages[lang].Values.Where(x => localFilesSpecificForWeaponType.All(y => y.Id != x.Id)).ToList());
            }
            var localSpecialIds = localFilesSpecificForWeaponType.Select(x => x.Id);
            // General files fill only the Ids still uncovered, so every Id in the list is unique
            // and the ToDictionary below cannot collide.
            var fileIdsTakeFromGeneral = _localSoundFilesGeneral.Keys.Except(localSpecialIds).ToList();
            var filesFromGeneral = _localSoundFilesGeneral.Values.Where(x => fileIdsTakeFromGeneral.Contains(x.Id));
            localFilesSpecificForWeaponType.AddRange(filesFromGeneral);
            // A weapon file takes precedence over a language file with the same Id.
            var localFiles = localFilesSpecificForWeaponType.ToDictionary(k => k.Id);

            // Takes every Id from either side in ascending order, so the published list is ordered
            // by Id.
            var allFilesIds = deviceFiles.Keys.Union(localFiles.Keys).Distinct().OrderBy(x => x);
            var joinedFiles = new List<SoundFileInfo>();
            foreach (var fileId in allFilesIds)
            {
                var deviceFile = deviceFiles.ContainsKey(fileId) ? deviceFiles[fileId] : null;
                var localFile = localFiles.ContainsKey(fileId) ? localFiles[fileId] : null;
                // A file that exists locally but is missing on the device is NotFound. A file on
                // both sides with a different size or CRC is NotSync; otherwise it is Ok. For
                // example, a local size of 1000 and a device size of 1000 with different CRCs
                // gives NotSync.
                var state = SoundFileState.Undefined;
                if (localFile != null)
                {
                    // The cached entries are shared by every slot, so this slot's state goes on its own copy.
                    localFile = new SoundFileInfo(localFile.LocalPath, localFile.Duration, localFile.WeaponType);
                    if (deviceFile == null)
                    {
                        state = SoundFileState.NotFound;
                    }
                    else if (localFile.LocalFileSize != deviceFile.FileSize || localFile.LocalCrc != deviceFile.Crc)
                    {
                        state = SoundFileState.NotSync;
                    }
                    else
                    {
                        state = SoundFileState.Ok;
                    }
                    localFile.SetState(state);
                    // Zero stands for no device copy.
                    localFile.SetDeviceFileSize(deviceFile?.FileSize ?? 0);
                    joinedFiles.Add(localFile);
                }
                else
                {
                    // This Id came only from the device, so deviceFile is non-null; the entry is
                    // built from the device metadata and no state is set here.
                    var properLocalFile = new SoundFileInfo(deviceFile.Id, deviceFile.SlotNumber, deviceFile.WeaponType,
                        deviceFile.Crc, deviceFile.FileSize);
                    joinedFiles.Add(properLocalFile);
                }
               
            }

            SoundsFileList = new WpfObservableRangeCollection<SoundFileInfo>(joinedFiles);
                // Progress reaches 100 only on this path; the early returns above leave it
                // unchanged.
                _progressModel.SetProgressBarValue(100);
        }

        /// <summary>
        /// Returns only the cached weapon bucket, without language or general files, and an empty
        /// array when the type has none.
        /// </summary>
        public SoundFileInfo[] GetSpecificForByWeaponTypeFiles(WeaponType weaponType)
        {
            
            if (!_localSoundFilesByWeaponType.ContainsKey(weaponType))
            {
                return new SoundFileInfo[0];
            }
            return _localSoundFilesByWeaponType[weaponType].Values.ToArray();
        }

        /// <summary>
        /// A weapon type without a bucket falls back to Unknown. The result is the general files
        /// minus the Ids that the weapon bucket overrides, then the files of every language rather
        /// than only the current one, then the weapon's own files.
        /// </summary>
        public SoundFileInfo[] GetAllDeviceFiles(WeaponType weaponType)
        {
            if (!_localSoundFilesByWeaponType.ContainsKey(weaponType))
            {
                weaponType = WeaponType.Unknown;
            }
            List<SoundFileInfo> files = weaponType == WeaponType.Unknown
                ? _localSoundFilesGeneral.Values.ToList()
                : _localSoundFilesGeneral.Values.Where(x => !_localSoundFilesByWeaponType[weaponType].Keys.Contains(x.Id))
                .ToList();
            files.AddRange(_localSoundFilesByLanguages.Values.SelectMany(x => x.Values));
            List<SoundFileInfo> weaponFiles = _localSoundFilesByWeaponType.ContainsKey(weaponType)
                ? _localSoundFilesByWeaponType[weaponType].Values.ToList()
                : new List<SoundFileInfo>();
            files.AddRange(weaponFiles);
            return files.ToArray();
        }

        /// <summary>
        /// Writes the files to the slot and stops at the first failed write, returning that result;
        /// if nothing is written, the initial success is returned.
        /// </summary>
        public async Task<IResult> WriteSoundFiles(SoundFileInfo[] files, IProgressNotifyModel progress, uint startWithId)
        {
            var progressTemplate = "{0}/{1}";
            IResult result = Result.GenerateSuccess();
            // The offset is added to the caller's value; for example, startWithId 3 becomes
            // 0x10003 (65539). Only the generation 1 branch uses it.
            startWithId = (uint) 0x00010000 + startWithId;
            if (_slotModel.HardwareGeneration == 1)
            {
                int idx = 0;
                foreach (var file in files)
                {
                    ++idx;
                    // Files below the threshold are skipped, but the counter still advances, so
                    // text such as 3/10 counts every file.
                    if (file.Id >= startWithId)
                    {
                        progress.SetProgressBarText(string.Format(progressTemplate, idx, files.Length));
                        result = await
                            _service.DeviceWriteFile(_deviceId, file.FileData, _slotModel.SlotNumber, file.Id, FileDataType.Wav, progress
                                );
                        if (!result.Ok)
                        {
                            return result;
                        }
                        // Thread.Sleep blocks the calling thread for half a second after each
                        // successful write.
                        System.Threading.Thread.Sleep(500);
                    }
                }
            }
            else
            {
                int idx = 0;
                // Other generations get one write per SoundFileGroup, and the group key is passed
                // where generation 1 passes a file Id.
                var filesByWeaponType = files.GroupBy(x => x.SoundFileGroup);
                var cnt = filesByWeaponType.Count();
                foreach (var f in filesByWeaponType)
                {
                    progress.SetProgressBarText(string.Format(progressTemplate, ++idx, cnt));
                    var gen2SoundFileType = f.Key;
                    // Each file becomes a record of its Id and its data length as 16-bit values,
                    // followed by its bytes. The ushort casts keep only the low 16 bits, so Id
                    // 0x10005 is written as 5.
                    var fileData =
                        f.SelectMany(
                            x =>
                                DeviceExtension.ConcatArrays(
                                BitConverterEx.ToBytes((ushort) x.Id), BitConverterEx.ToBytes((ushort) x.FileData.Length),
                                 x.FileData)).ToArray();
                    result = await
                        _service.DeviceWriteFile(_deviceId, fileData, _slotModel.SlotNumber,
                            (uint) gen2SoundFileType, FileDataType.Wav, progress
                            );
                    if (!result.Ok)
                    {
                        return result;
                    }
                    System.Threading.Thread.Sleep(1000);
                }
            }
            return result;
        }

        /// <summary>
        /// SetField is also given HasSounds, because that property is derived from this list.
        /// </summary>
        public WpfObservableRangeCollection<SoundFileInfo> SoundsFileList
        {
            get { return _soundsFileList; }
            private set
            {
                SetField(ref _soundsFileList, value, "SoundsFileList", "HasSounds");
            }
        }

        

        public SoundFileInfo SelectedSoundFile
        {
            get { return _selectedSoundFile; }
            private set
            {
                SetField(ref _selectedSoundFile, value, "SelectedSoundFile");
            }
        }

        public bool HasSounds
        {
            get { return SoundsFileList != null && SoundsFileList.Any(); }
        }
    }
}
