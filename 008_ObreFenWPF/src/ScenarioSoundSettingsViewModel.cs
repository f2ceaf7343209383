/*
 * Edits the sound settings of one scenario. These are a single start sound, taken from the first
 * event-type sound, and an ordered list of background sounds. The background list is shown through
 * a view sorted by Order, so each command keeps both the Order numbers and the collection
 * positions in step. Adding copies the chosen audio files into the environment sounds folder under
 * order-tagged names. Removing deletes the file and the service record, then closes the gap in the
 * numbering. Moving up or down swaps Order with the neighbouring sound.
 */
using ObreFen.Common;
using ObreFen.Service;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;

namespace ObreFen.WPF
{
    internal class ScenarioSoundSettingsViewModel : BaseViewModel
    {
        public RelayCommand AddBackgroundSoundCommand { get; }
        public RelayCommand RemoveBackgroundSoundCommand { get; }

        public RelayCommand MoveUpBackgroundSoundCommand { get; }
        public RelayCommand MoveDownBackgroundSoundCommand { get; }

        private readonly IPlaybackGroup _playback;

        private readonly IObreFenService _service;

        private ICollectionView _backgroundView;

        public IScenarioDataContract Scenario { get; }

        public EnvironmentSoundEditViewModel StartSound { get; }

        public string ImagePath => Scenario.ImagePath;

        private bool _shuffleSounds;
        public bool ShuffleSounds
        {
            get => _shuffleSounds;
            set => SetField(ref _shuffleSounds, value);
        }

        private WpfObservableRangeCollection<EnvironmentSoundEditViewModel> _backgroundSounds;
        public WpfObservableRangeCollection<EnvironmentSoundEditViewModel> BackgroundSounds
        {
            get => _backgroundSounds;
            set => SetField(ref _backgroundSounds, value);
        }

        private EnvironmentSoundEditViewModel _selectedBackgroundSound;

        public EnvironmentSoundEditViewModel SelectedBackgroundSound
        {
            get => _selectedBackgroundSound;
            set => SetField(ref _selectedBackgroundSound, value);
        }
       
        internal ScenarioSoundSettingsViewModel(
            IObreFenService service,
            IScenarioDataContract scenario,
            IPlaybackGroup playback,
            List<ISoundsEnvironmentDataContract> sounds)
        {
            Scenario = scenario;
            _service = service;
            _playback = playback;

            ShuffleSounds = scenario.ShuffleSounds;
            
            // The start sound is removed from the caller's list, so it never also appears as a
            // background sound.
            ISoundsEnvironmentDataContract startSound = sounds.FirstOrDefault(x => x.SoundType == EnvironmentSoundType.Event);

            if (startSound != null)
            {
                sounds.Remove(startSound);
                StartSound = new EnvironmentSoundEditViewModel(startSound, playback);
                // The condition is read as a GeneralEventSoundCondition, and its seconds are
                // truncated to an int, so 90.7 s becomes 90.
                StartSound.ConditionTimeValueSeconds = (int)((startSound.Condition as GeneralEventSoundCondition).TimeBeforeEvent.TotalSeconds);
                // Clears HasChanges after the setup assignments so that the freshly loaded start
                // sound begins unchanged.
                StartSound.HasChanges = false;
            }

            // Only background-type sounds are kept. Sounds of any other type that are left in the
            // list are not shown.
            BackgroundSounds = new WpfObservableRangeCollection<EnvironmentSoundEditViewModel>(sounds.Where(x => x.SoundType == EnvironmentSoundType.Background).Select(x => new EnvironmentSoundEditViewModel(x, _playback)));

            _backgroundView = CollectionViewSource.GetDefaultView(BackgroundSounds);
            // The view orders the sounds by their Order property, not by their index in the
            // collection.
            _backgroundView.SortDescriptions.Add(new SortDescription("Order", ListSortDirection.Ascending));

            AddBackgroundSoundCommand = new RelayCommand(o => AddBackgroundSound());
            // The async removal is awaited inside the lambda so that file or service errors reach
            // this catch and are shown to the user.
            RemoveBackgroundSoundCommand = new RelayCommand(async o =>
            {
                try
                {
                    await RemoveBackgroundSound();
                }
                catch (Exception ex)
                {
                    System.Windows.MessageBox.Show(ex.Message);
                }
            });
            MoveUpBackgroundSoundCommand = new RelayCommand(o => MoveBackgroundSoundUp());
            MoveDownBackgroundSoundCommand = new RelayCommand(o => MoveBackgroundSoundDown());

        }

        private void AddBackgroundSound()
        {
            using (OpenFileDialog ofd = new OpenFileDialog()
            {
                Filter = "Audio files|*.mp3;*.wav|All files (*.*)|*.*",
                Multiselect = true
            })
            {
                if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    foreach (var fileName in ofd.FileNames)
                    {
                        // Selected paths that no longer exist are skipped.
                        if (File.Exists(fileName))
                        {
                            // The new sound takes the next order after the highest one, or 1 if
                            // the list is empty. Orders 1, 2 and 3 give 4. The maximum is
                            // recomputed for each file, so several files selected at once get
                            // consecutive orders.
                            var maxOrder = BackgroundSounds.Any() ? BackgroundSounds.Max(x => x.Order) : 0;
                            var newFileName = $"{Scenario.Id}_{maxOrder + 1}_{Path.GetFileName(fileName)}";

                            var targetPath = Path.Combine(PathManager.ObrefenSoundsDirectory, "Environment", newFileName);

                            // An existing file with the same target name is overwritten.
                            File.Copy(fileName, targetPath, overwrite: true);

                            var model = new EnvironmentSoundEditViewModel(targetPath, Scenario.Id, isOn: true, maxOrder + 1, isBackground: true, _playback);

                            BackgroundSounds.Add(model);
                        }
                    }
                }
            }
        }

        private async Task RemoveBackgroundSound()
        {
            if (SelectedBackgroundSound == null) return;

            File.Delete(SelectedBackgroundSound.FilePath);

            // If the sound has no Id, the Id type's default value is passed.
            await _service.DeleteBackgroundSoundSettings(SelectedBackgroundSound.Id.GetValueOrDefault());

            // Closes the gap in the numbering. Removing order 2 from 1, 2, 3, 4 turns 3 into 2 and
            // 4 into 3.
            foreach (var sound in BackgroundSounds.Where(x => x.Order > SelectedBackgroundSound.Order))
            {
                sound.Order--;
            }

            BackgroundSounds.Remove(SelectedBackgroundSound);

            // Selection moves to the first remaining sound, or to null when none are left.
            SelectedBackgroundSound = BackgroundSounds.FirstOrDefault();
        }

        private void MoveBackgroundSoundUp()
        {
            if (SelectedBackgroundSound == null) return;

            var selected = SelectedBackgroundSound;

            var previous = BackgroundSounds.FirstOrDefault(x => x.Order == selected.Order-1);

            // The first sound has no neighbour with Order one lower, so nothing moves.
            if (previous == null) return;

            previous.Order++;
            selected.Order--;

            // The selected sound is reinserted at the neighbour's old index, which puts it
            // directly before the neighbour in the collection as well as by Order.
            var selectedIndex = BackgroundSounds.IndexOf(previous);

            BackgroundSounds.Remove(selected);
            BackgroundSounds.Insert(selectedIndex, selected);

            SelectedBackgroundSound = selected;
        }

        private void MoveBackgroundSoundDown()
        {
            if (SelectedBackgroundSound == null) return;

            var selected = SelectedBackgroundSound;

            var next = BackgroundSounds.FirstOrDefault(x => x.Order == selected.Order + 1);

            if (next == null) return;

            // The next sound's index is taken before the removal. Once the selected sound is
            // removed, the next sound moves down one place, so inserting at this index puts the
            // selected sound right after it. Example: selected at 1 and next at 2 end up as next
            // at 1 and selected at 2.
            var previousIndex = BackgroundSounds.IndexOf(next);

            next.Order--;
            selected.Order++;

            BackgroundSounds.Remove(selected);
            BackgroundSounds.Insert(previousIndex, selected);

            SelectedBackgroundSound = selected;
        }
    }
}
