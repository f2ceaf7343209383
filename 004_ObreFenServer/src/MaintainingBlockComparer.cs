/*
 * Orders maintaining blocks by descending Priority, so sorting puts higher priorities first; equal
 * priorities compare as equal.
 */
using System.Collections.Generic;

namespace ObreFen.Server
{
    public class MaintainingBlockComparer : IComparer<IDeviceMantainingBlock>
    {
        public int Compare(IDeviceMantainingBlock x, IDeviceMantainingBlock y)
        {
            if (x.Priority == y.Priority)
                return 0;
            return x.Priority < y.Priority ? 1 : -1;
        }
    }
}
