/*
 * Holds a source device and a selected device and turns two commands into callbacks.
 * ReplaceDeviceCommand reports SourceDevice through DeviceSelected, while
 * CancelReplaceDeviceCommand fires SelectingCancelled. The owner learns the outcome only through
 * the delegates it assigns.
 */
using System;
using ObreFen.Common;

namespace ObreFen.WPF
{
    public class HighLightedDeviceListBoxViewModel : BaseViewModel
    {
        private DeviceViewModel _selectedDeviceViewModel;
        #region Properties

        public DeviceViewModel SourceDevice { get; set; }

        public DeviceViewModel SelectedDeviceViewModel
        {
            get { return _selectedDeviceViewModel; }
            set { SetField(ref _selectedDeviceViewModel, value, () => SelectedDeviceViewModel); }
        }
        #endregion


        #region Commands

        public RelayCommand ReplaceDeviceCommand { get; set; }
        public RelayCommand CancelReplaceDeviceCommand { get; set; }

        #endregion

        #region Events
        /// <summary>
        /// Public delegate fields rather than events, so an owner assigns or combines handlers
        /// directly; unassigned ones are skipped by the null-conditional invoke.
        /// </summary>
        public Action<DeviceViewModel> DeviceSelected;
        public Action SelectingCancelled;
        #endregion

        #region Constructors commands

        public HighLightedDeviceListBoxViewModel()
        {
            ReplaceDeviceCommand = new RelayCommand(o => ReplaceDevice());
            CancelReplaceDeviceCommand = new RelayCommand(o => CancelReplaceDevice());

        }
        #endregion

        private void ReplaceDevice()
        {
            if (SourceDevice == null)
                return;

            // Passes SourceDevice, not SelectedDeviceViewModel; with no SourceDevice nothing is
            // raised.
            DeviceSelected?.Invoke(SourceDevice);
        }

        private void CancelReplaceDevice()
        {
            SelectingCancelled?.Invoke();
        }
    }
}
