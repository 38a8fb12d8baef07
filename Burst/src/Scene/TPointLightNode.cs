/*
 * Holds a point light's colour and range and writes them, with the node's derived position, into a
 * shader structure parameter.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.Scene
{
    /// <summary>
    /// A point light placed in the scene graph.
    /// </summary>
    public class TPointLightNode : TNode
    {
        private Color mColor;
        private float mRange;

        public TPointLightNode(string name, Color color, float range)
            : base(name)
        {
            mColor = color;
            mRange = range;
        }

        public void BindEffectParameters(EffectParameter element)
        {
            // The parameter must have members named Position, Color and Range. The colour is sent
            // as a Vector3, so its alpha is dropped.
            element.StructureMembers["Position"].SetValue(DerivedPosition);
            element.StructureMembers["Color"].SetValue(mColor.ToVector3());
            element.StructureMembers["Range"].SetValue(mRange);
        }
    }
}
