/*
 * Keeps a list of position-colour vertices and draws them as a line list through a vertex-colour
 * BasicEffect. The world matrix is identity, and the caller supplies the view and projection. Each
 * draw copies the list into an array.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.Graphics
{
    /// <summary>
    /// Draws the debug lines it holds over a camera's scene.
    /// </summary>
    public class TLineManager
    {
        private GraphicsDevice mDevice;
        private BasicEffect mEffect;
        private VertexDeclaration mVertexDeclaration;
        private List<VertexPositionColor> mVertices = new List<VertexPositionColor>();

        public TLineManager(GraphicsDevice device)
        {
            mDevice = device;
            mEffect = new BasicEffect(device, null);
            mEffect.VertexColorEnabled = true;
            mVertexDeclaration = new VertexDeclaration(device, VertexPositionColor.VertexElements);
        }

        public void Draw(ref Matrix view, ref Matrix projection)
        {
            // Fewer than two vertices make no whole line, so nothing is drawn.
            if (mVertices.Count < 2)
            {
                return;
            }

            mEffect.World = Matrix.Identity;
            mEffect.View = view;
            mEffect.Projection = projection;
            mDevice.VertexDeclaration = mVertexDeclaration;

            // The effect and its first pass must both be begun before the draw and ended after it,
            // in reverse order.
            mEffect.Begin();
            mEffect.CurrentTechnique.Passes[0].Begin();
            // Each pair of vertices is one line, so 5 vertices give 2 lines and the odd last
            // vertex is ignored.
            mDevice.DrawUserPrimitives(PrimitiveType.LineList, mVertices.ToArray(), 0, mVertices.Count / 2);
            mEffect.CurrentTechnique.Passes[0].End();
            mEffect.End();
        }
    }
}
