/*
 * Slot view model for additional devices. The slot's sub type, cast to AdditionalDeviceType,
 * supplies the localized type name. Re-initialising parameters also refreshes every public
 * property binding.
 */
using ObreFen.Common;
using System.Windows;

namespace ObreFen.WPF.ViewModel
{
    public class AdditionalSlotViewModel : PhysicalSlotViewModel
    {
        public AdditionalSlotViewModel(ISlotContract slotItem) : base(slotItem)
        {
        }

        public AdditionalDeviceType? AdditionalDeviceType => (AdditionalDeviceType)_sourceSlot.GetSlotSubType();

        public override void InitBaseSlotParameters(bool resetDictionaries = false)
        {
            base.InitBaseSlotParameters(resetDictionaries);
            NotifyPublicPropertiesChanged();
        }

        protected override string GetSlotTypeName()
        {
            return LocalizationHelper.GetEnumDescription(AdditionalDeviceType);
        }
    }
}
