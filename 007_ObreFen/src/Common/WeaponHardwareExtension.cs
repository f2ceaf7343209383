/*
 * Sorts weapon hardware types into ordinary and other: only STM and SST count as ordinary, and
 * every other value returns false.
 */
namespace ObreFen.Common
{
    public static class WeaponHardwareExtension
    {
        public static bool IsOrdinaryWeaponHardwareType(this WeaponHardwareType input)
        {
            if (input == WeaponHardwareType.STM || input == WeaponHardwareType.SST)
                return true;
            else
                return false;
        }
    }
}
