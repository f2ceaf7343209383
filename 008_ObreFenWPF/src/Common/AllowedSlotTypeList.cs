/*
 * Decides whether two slot view models may be paired, using a fixed table that puts each known
 * logical slot type into a match group. IsMatch looks up both slots' types in the table. It fails
 * if either type is missing or if the groups differ. For field and additional devices it also
 * compares the nearest physical parent of each slot's device type. Contains reports whether a slot
 * type appears in the table at all.
 */
using System.Collections.Generic;
using System.Linq;
using ObreFen.Common;

namespace ObreFen.WPF.Common
{
    public static class AllowedSlotTypeList
    {
        private static List<AllowedSlotTypeModel> _slotTypeModels;

        static AllowedSlotTypeList()
        {
            // Master and Sensor share group 0, so they match each other. Every other type has a
            // group of its own and matches only its own type.
            _slotTypeModels = new List<AllowedSlotTypeModel>
            {
                new AllowedSlotTypeModel( LogicalSlotType.Master, 0 ),
                new AllowedSlotTypeModel( LogicalSlotType.Sensor, 0 ),
                new AllowedSlotTypeModel( LogicalSlotType.Weapon, 1 ),
                new AllowedSlotTypeModel( LogicalSlotType.Player, 2 ),
                new AllowedSlotTypeModel( LogicalSlotType.FieldDevice, 3 ),
                new AllowedSlotTypeModel( LogicalSlotType.AdditionalDevice, 4 )
            };
        }

        public static bool IsMatch( SlotViewModel first, SlotViewModel second )
        {
            AllowedSlotTypeModel firstSlotType = _slotTypeModels.FirstOrDefault( s => s.SlotType == first.SlotType );
            AllowedSlotTypeModel secondSlotType = _slotTypeModels.FirstOrDefault( s => s.SlotType == second.SlotType );
            
            // A slot type absent from the table never matches, not even the same type on the other
            // side.
            if ( firstSlotType == null || secondSlotType == null )
            {
                return false;
            }

            if ( firstSlotType.MatchIndex != secondSlotType.MatchIndex )
            {
                return false;
            }

            // Testing only the first slot is enough: groups 3 and 4 each hold a single type, so
            // equal groups mean the second slot has the same type.
            if ( firstSlotType.SlotType == LogicalSlotType.FieldDevice || 
                 firstSlotType.SlotType == LogicalSlotType.AdditionalDevice )
            {
                // Two field devices match only when both device types resolve to the same nearest
                // physical parent. Two different logical device types under one physical parent
                // still pass.
                DeviceType firstPhysicalDeviceType = first.DeviceType.GetNearestPhysicalParent();
                DeviceType secondPhysicalDeviceType = second.DeviceType.GetNearestPhysicalParent();

                return firstPhysicalDeviceType == secondPhysicalDeviceType;
            }

            return true;
        }

        public static bool Contains( LogicalSlotType slotType )
        {
            bool result = _slotTypeModels.Any( s => s.SlotType == slotType );
            return result;
        }

        /// <summary>
        /// One table row: a slot type and the group number that IsMatch compares.
        /// </summary>
        private class AllowedSlotTypeModel
        {
            public AllowedSlotTypeModel( LogicalSlotType slotType, int matchIndex )
            {
                SlotType = slotType;
                MatchIndex = matchIndex;
            }

            public LogicalSlotType SlotType { get; }

            public int MatchIndex { get; }
        }
    }
}
