/*
 * Gives a DeviceTypeIndex value as a short through one explicit cast, for code that needs the
 * device type as a plain number.
 */
namespace ObreFen.Common
{
    /// <summary>
    /// <see cref="DeviceTypeIndex"/> extension methods
    /// </summary>
    public static class DeviceTypeExtension
    {
        /// <summary>
        /// Convert value from <see cref="DeviceTypeIndex"/> to <see cref="short"/>.
        /// </summary>
        /// <param name="index">Data value.</param>
        /// <returns><see cref="short"/> representation of device type.</returns>
        public static short ToShort(this DeviceTypeIndex index)
        {
            // No range check is made; the result is whatever the explicit conversion yields.
            return (short)index;
        }
    }
}
