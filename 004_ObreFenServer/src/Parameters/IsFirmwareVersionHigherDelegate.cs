/*
 * Delegate type asking whether the firmware exceeds a given minimum version.
 */
namespace ObreFen.Server.Parameters
{
    public delegate bool IsFirmwareVersionHigherDelegate(uint minimumRequieredVersion);
}
