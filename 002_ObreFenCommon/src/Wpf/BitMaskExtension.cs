/*
 * The mask of a bit field: Length bits starting at bit Offset of a packed value, e.g. 3.GetMask(4)
 * is 0x70.
 */
namespace ObreFen.Common.Extensions
{
    public static class BitMaskExtension
    {
        public static ulong GetMask(this int length, int offset)
        {
            var bits = length >= 64 ? ulong.MaxValue : (1UL << length) - 1;
            return bits << offset;
        }
    }
}
