/*
 * Bounding box helpers. Empty is the start of a bounds merge: its minimum lies at +MaxValue and its
 * maximum at -MaxValue, so the first point merged in becomes both.
 */
using Microsoft.Xna.Framework;

namespace Zalsato.Xna.Framework
{
    /// <summary>
    /// Provides static extension methods for the BoundingBox type.
    /// </summary>
    public static class BoundingBoxExtension
    {
        public static readonly BoundingBox Empty = new BoundingBox(
            new Vector3(float.MaxValue, float.MaxValue, float.MaxValue),
            new Vector3(-float.MaxValue, -float.MaxValue, -float.MaxValue));
    }
}
