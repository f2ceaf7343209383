/*
 * Represents one sound file in the view model, either read from a local WAV file or described by
 * the device's id, slot and size. The local constructor parses the file's audio data, computes its
 * size and CRC32 and wires commands to play it, show it in Explorer or replace it. Ids come from
 * the number in the file name plus 65536, and fixed id ranges sort each file into a sound group.
 * State changes go through SetState, which also notifies the UI that NeedSync changed.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using ObreFen.WPF;
using ObreFen.Common;
using Color = System.Windows.Media.Color;
using Brushes = System.Windows.Media.Brushes;
using System.Windows.Media;

namespace ObreFen.WPF.ViewModel
{
    public enum SoundFileState
    {
        [Description("Undefined")]
        Undefined,
        [Description("Not Found")]
        NotFound,
        [Description("Not Sync")]
        NotSync,
        [Description("OK")]
        Ok,
    }
    
    public class SoundFileInfo : BaseViewModel
    {
        public RelayCommand PlaySoundCommand { get; set; }
        public RelayCommand OpenFolderCommand { get; set; }
        public RelayCommand ReplaceFileCommand { get; set; }

        public uint Id { get; }

        // ID.wav
        public string FileName { get; }

        public string LocalPath { get; private set; }

        public SoundFileState State { get; private set; }

        // 00:00:00.770
        public TimeSpan Duration { get; }

        public uint SlotNumber { get; }

        public WeaponType? WeaponType { get; }

        public uint LocalCrc { get; private set; }
        public uint LocalFileSize { get; private set; }

        /// <summary>
        /// Size is shown in kilobytes with one decimal, e.g. 2048 bytes gives "2.0Kb" (the decimal
        /// separator follows the current culture).
        /// </summary>
        public string InfoDisplay => $"{LocalizationHelper.GetTitleByKey("FileSize")}: {(decimal)LocalFileSize / 1024:F1}Kb; {Id}";
        public uint DeviceFileSize { get; private set; }

        public WavFileFormat FileFormat { get; private set; }
        public byte[] FileData { get; private set; }

        public Gen2SoundFileType SoundFileGroup { get; private set; }
        /// <summary>
        /// Derived from State, so SetState has to raise a change notification for it too.
        /// </summary>
        public bool NeedSync => State == SoundFileState.NotFound || State == SoundFileState.NotSync;


        public SoundFileInfo(string filePath, TimeSpan duration, WeaponType? weaponType)
        {
            LocalPath = filePath;
            Duration = duration;
            FileName = Path.GetFileName(filePath);
            Id = GetIdFromName(FileName);
            WeaponType = weaponType;

            State = SoundFileState.Undefined;
            SoundFileGroup = GetFileGroupById(Id);

            OpenFolderCommand = new RelayCommand(x => OpenFolder(), null);
            PlaySoundCommand = new RelayCommand(x => PlaySound(), null);
            ReplaceFileCommand = new RelayCommand(x => ReplaceFileWith(), null);
            FillData();

        }

        private void FillData()
        {
            // Size and CRC cover only the parsed audio data, not the whole file with its header.
            var result = SoundFileHelper.ParseSoundFile(File.ReadAllBytes(LocalPath), 1024);

            FileData = result.AudioData;
            LocalFileSize = (uint) result.AudioData.Length;
            LocalCrc = SoundFileHelper.Crc32(FileData);
            FileFormat = result.FileFormat;
        }

        /// <summary>
        /// Describes a file reported by the device; no local data is read, so LocalPath, FileData
        /// and LocalCrc stay unset.
        /// </summary>
        public SoundFileInfo(uint id, uint slotNumber, WeaponType? weaponType, uint crc, uint size)
        {
            Id = id;
            SlotNumber = slotNumber;
            WeaponType = weaponType;
            DeviceFileSize = size;
            FileName = $"{id - 2}";
            State = SoundFileState.Undefined;
            SoundFileGroup = GetFileGroupById(id);
        }

        public static uint GetIdFromName(string fileName)
        {
            // A name that starts with a non-digit leaves an empty first element, e.g. "a5.wav",
            // so the first non-empty element is the one parsed.
            var nums = Regex.Split(fileName, @"\D+");

            if (nums.All(x => string.IsNullOrWhiteSpace(x)))
            {
                return 0;
            }

            // The first number in the name is offset by 65536, e.g. "12.wav" gives 65548;
            // uint.Parse throws OverflowException when the digits exceed the uint range.
            return 65536 + uint.Parse(nums.First(x => !string.IsNullOrWhiteSpace(x)));
        }

        /// <summary>
        /// The bounds are inclusive and checked in ascending order: e.g. 65548 is Weapon, 65549 is
        /// Effects, 65700 is VoiceRu and 65729 is VoiceAlternative. An id of 0, from a name without
        /// digits, falls in Weapon.
        /// </summary>
        public static Gen2SoundFileType GetFileGroupById(uint id)
        {
            if (id <= 65548)
            {
                return Gen2SoundFileType.Weapon;
            }

            if (id <= 65664)
            {
                return Gen2SoundFileType.Effects;
            }

            if (id <= 65728)
            {
                return Gen2SoundFileType.VoiceRu;
            }

            return Gen2SoundFileType.VoiceAlternative;
        }

        /// <summary>
        /// NeedSync is notified along with State because it is computed from State.
        /// </summary>
        public void SetState(SoundFileState state)
        {
            State = state;
            OnPropertyChanged(nameof(State));
            OnPropertyChanged(nameof(NeedSync));
        }


        public void SetDeviceFileSize(uint fileSize)
        {
            DeviceFileSize = fileSize;
        }

        void PlaySound()
        {
            if (string.IsNullOrEmpty(LocalPath)) return;

            var mp = new MediaPlayer();
            mp.Open(new Uri(LocalPath, UriKind.RelativeOrAbsolute));
            mp.Play();
        }

        void OpenFolder()
        {
            var p = new Process();
            p.StartInfo.FileName = "explorer.exe";
            // The /select switch opens the folder with the file highlighted.
            p.StartInfo.Arguments = "/select,\"" + LocalPath + "\"";
            p.Start();
            p.Dispose();
        }

        /// <summary>
        /// Заменить файл на выбранный в проводнике,  сохраняя оригинальное имя
        /// </summary>
        void ReplaceFileWith()
        {
            var filePath = ChooseDirectory();

            // A cancelled dialog returns an empty string, for which File.Exists is false, so
            // nothing is replaced.
            if (!File.Exists(filePath)) return;

            try
            {
                // The chosen file overwrites the file at the current LocalPath, which keeps its
                // original name.
                File.Copy(filePath, LocalPath, true);
                FillData();

                // A file that was in sync now differs from the device copy and becomes NotSync;
                // other states are kept.
                var state = State == SoundFileState.Ok ? SoundFileState.NotSync : State;
                SetState(state);
            }
            catch
            {
                //Где-то файл еще занят
            }
        }

        string ChooseDirectory()
        {
            using (var dlg = new OpenFileDialog())
            {
                dlg.Filter = "WAV|*.wav";

                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    return dlg.FileName;
                }

                return "";
            }
        }



    }
}
