/*
 * Slot view model for sensor slots. It exposes the slot's RSSI and master sub type and takes its
 * type name from the master sub type on master slots. It adds no parameter dependencies.
 */
using ObreFen.Common;
using System.Windows;

namespace ObreFen.WPF.ViewModel
{
    public class SensorSlotViewModel : PhysicalSlotViewModel
    {
        public SensorSlotViewModel(ISlotContract slotItem) : base(slotItem)
        {
        }

        public override sbyte Rssi => SourceSlot.Rssi;

        /// <summary>
        /// Yields null when the slot's sub type is not a MasterType.
        /// </summary>
        public override MasterType? MasterType => SourceSlot.GetSlotSubType() as MasterType?;

        public override void InitBaseSlotParameters(bool resetDictionaries = false)
        {
            base.InitBaseSlotParameters(resetDictionaries);
            NotifyPublicPropertiesChanged();
        }

        protected override string GetSlotTypeName()
        {
            return SlotType != LogicalSlotType.Master ? LocalizationHelper.GetEnumDescription(SlotType) : LocalizationHelper.GetEnumDescription(MasterType);
        }

        protected override void AddParametersDependencies()
        {
        }
    }
}
