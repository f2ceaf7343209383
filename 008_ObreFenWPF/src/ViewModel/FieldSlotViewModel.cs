/*
 * Slot view model for field devices. It takes its type name from the nearest physical parent
 * device type and labels only logical-device parameter groups.
 */
using ObreFen.Common;
using System.Windows;

namespace ObreFen.WPF.ViewModel
{
    public class FieldSlotViewModel : PhysicalSlotViewModel
    {
        public FieldSlotViewModel(ISlotContract slotItem, IProgressNotifyModel progressModel) : base(slotItem)
        {
        }

        /// <summary>
        /// Finds the parameter's index for this device type and returns that view model's value;
        /// when no view model exists at that index, default(T) is returned, for example 0 for int.
        /// </summary>
        public T GetLogicalGroupParameterValue<T>(DeviceType deviceType, ParameterIdentification type)
        {
            var i = _sourceSlot.IndexOfParam(type, deviceType);
            var p = _slotParametersViewModelByIndex.ContainsKey(i) ? _slotParametersViewModelByIndex[i] : null;
            if (p == null)
            {
                return default(T);
            }
            return (p as IParameterViewModelBase<T>).Value;
        }

        protected override string GetParametersGroupLabel(IParametersGroupContract group)
        {
            // Groups of any other type get an empty label.
            return group.GroupType == SlotParametersGroupType.LogicalDevice ? string.Format(LocalizationHelper.GetTitleByKey("LogicalScenario"), group.DeviceType.GetLocalizedName()) : "";
        }

        protected override string GetSlotTypeName()
        {
            return _sourceSlot.DeviceType.GetNearestPhysicalParent().GetLocalizedName();
        }
    }
}
