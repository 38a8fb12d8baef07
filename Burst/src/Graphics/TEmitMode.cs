/*
 * Names five emit modes, with values 0 to 4 in order.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Burst.Graphics;

namespace Burst.Graphics
{
    public enum TEmitMode
    {
        PointMode, SphereMode,
        DiskMode,
        RingMode, RingSpreadMode
    }
}
