/*
 * Collects device sound files for the groups a user has selected: a weapon sound named after the
 * weapon type, one shared effects file, and a voice file for the current UI language. Each file
 * found is read completely into a SoundFileData, whose Id comes from the digits in its file name.
 * Missing files are left out without being reported.
 */
using ObreFen.Common;
using ObreFen.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace ObreFen.WPF.ViewModel
{
    /// <summary>
    /// One selectable sound category, titled with the enum description of its group type.
    /// </summary>
    public class SoundFileGroup : BaseViewModel
    {
        private bool _isSelected;

        public string Title { get; set; }

        public SoundFileGroupType GroupType { get; set; }

        public bool IsSelected
        {
            get => this._isSelected;
            set => this.SetField(ref this._isSelected, value);
        }

        public SoundFileGroup(SoundFileGroupType groupType)
        {
            this.Title = groupType.GetEnumDescription();
            this.GroupType = groupType;
        }
    }

    public class WeaponSoundViewModel : BaseViewModel
    {
        private WpfObservableRangeCollection<SoundFileGroup> _soundsFileList;

        public WpfObservableRangeCollection<SoundFileGroup> SoundsFileList
        {
            get => this._soundsFileList;
            private set => this.SetField(ref this._soundsFileList, value);
        }

        public WeaponSoundViewModel()
        {
            // Every instance starts with the Weapon, Effects and Voice groups, none of them
            // selected.
            this.SoundsFileList = new WpfObservableRangeCollection<SoundFileGroup>
            {
                new SoundFileGroup(SoundFileGroupType.Weapon),
                new SoundFileGroup(SoundFileGroupType.Effects),
                new SoundFileGroup(SoundFileGroupType.Voice),
            };
        }

        /// <summary>
        /// Walks the groups in list order and adds at most one file per selected group. The result
        /// is empty when nothing is selected or no matching files exist.
        /// </summary>
        public List<ISoundFileData> GetSelectedSounds(WeaponType weaponType)
        {
            var result = new List<ISoundFileData>();

            foreach (var soundGrp in this.SoundsFileList)
            {
                if (!soundGrp.IsSelected)
                    continue;

                switch (soundGrp.GroupType)
                {
                    case SoundFileGroupType.Weapon:
                        var weaponSound = this.GetSpecificForByWeaponTypeFiles(weaponType);
                        if (weaponSound != null)
                            result.Add(weaponSound);
                        break;

                    case SoundFileGroupType.Effects:
                        // The path is <sounds>\Device\Effects.dat.
                        var effectFilePath = Path.Combine(PathManager.ObrefenSoundsDirectory, "Device") + @"\Effects.dat";

                        // Inside this switch, continue moves on to the next group, which has the
                        // same outcome as break.
                        if (!File.Exists(effectFilePath))
                            continue;

                        result.Add(new SoundFileData(effectFilePath, SoundFileGroupType.Effects, null, null));
                        break;

                    case SoundFileGroupType.Voice:
                        var voiceSound = this.GetSpecificForLocalization();
                        if (voiceSound != null)
                            result.Add(voiceSound);
                        break;
                }
            }

            return result;
        }

        public ISoundFileData GetSpecificForByWeaponTypeFiles(WeaponType weaponType)
        {
            // The path is <sounds>\Device\Weapon\<enum name>.dat, so each weapon type needs a file
            // named exactly after its enum member.
            var path = Path.Combine(PathManager.ObrefenSoundsDirectory, "Device", "Weapon") + @"\" + weaponType.ToString() + ".dat";

            if (!File.Exists(path))
                return null;

            return new SoundFileData(path, SoundFileGroupType.Weapon, weaponType, null);
        }

        public ISoundFileData GetSpecificForLocalization()
        {
            // Culture names are converted to underscores, so ru-RU looks for ru_RU.dat in the
            // Voice folder.
            var langName = LanguageManager.Instance.CurrentLanguage.Name.Replace(@"-", @"_");

            var dir = Path.Combine(PathManager.ObrefenSoundsDirectory, "Device", "Voice") + @"\" + langName + @".dat";
            if (!File.Exists(dir))
                return null;

            // Only ru_RU yields the ru language type; any other file that is found gets tagged en.
            LanguageType langType = langName == @"ru_RU" ? LanguageType.ru : LanguageType.en;
            return new SoundFileData(dir, SoundFileGroupType.Voice, null, langType);
        }

        public class SoundFileData : BaseViewModel, ISoundFileData
        {
            private readonly string _localFilePath;

            public uint Id { get; }

            public WeaponType? WeaponType { get; }

            public LanguageType? LanguageType { get; private set; }

            public uint LocalFileSize { get; private set; }

            public byte[] FileData { get; private set; }

            public SoundFileGroupType GroupType { get; private set; }

            /// <summary>
            /// Reads the whole file during construction, so if the file is removed after the
            /// existence check, File.ReadAllBytes throws here.
            /// </summary>
            public SoundFileData(string filePath, SoundFileGroupType groupType, WeaponType? weaponType, LanguageType? lang)
            {
                this._localFilePath = filePath;

                var file = Path.GetFileName(filePath);

                this.Id = GetIdFromName(file);
                this.WeaponType = weaponType;
                this.LanguageType = lang;
                this.GroupType = groupType;

                this.FillData();
            }
            
            private void FillData()
            {
                var fileBytes = File.ReadAllBytes(this._localFilePath);
                this.FileData = fileBytes;
                // The size is the byte count of the data already read, not a separate file query.
                this.LocalFileSize = (uint)fileBytes.Length;
            }

            /// <summary>
            /// Splits on runs of non-digits, parses the first digit run and adds 0x010000. Example:
            /// "track12.dat" yields "12", so the Id is 65536 + 12 = 65548. A name without digits,
            /// such as Effects.dat, gives 0, and a digit run beyond the uint range makes uint.Parse
            /// throw.
            /// </summary>
            public static uint GetIdFromName(string fileName)
            {
                var num = Regex.Split(fileName, @"\D+");

                if (!num.Any(x => !string.IsNullOrWhiteSpace(x)))
                {
                    return 0;
                }

                return 0x010000u + uint.Parse(num.First(x => !string.IsNullOrWhiteSpace(x)));
            }
        }
    }
}
