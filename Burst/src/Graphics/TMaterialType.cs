/*
 * Names the material kinds; TypeCount has the value 3, the number of members before it.
 */
#region Using Statements

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
#endregion

namespace Burst.Graphics
{
    public enum TMaterialType
    {
        Opaque,
        Alpha,
        Emissive,
        TypeCount,
        None
    }
}
