// Stand-in for XNA Framework 3.x: the blank placeholders that stand for missing art.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    internal static class Placeholder
    {
        /// <summary>The blank placeholder of the type asked, or null for a type that has none.</summary>
        internal static object Create(Type type, GraphicsDevice device)
        {
            if (type == typeof(Texture2D) || type == typeof(Texture))
            {
                Texture2D texture = new Texture2D(device, 1, 1, 1, TextureUsage.None, SurfaceFormat.Color);
                texture.SetData(new[] { Color.White });
                return texture;
            }
            if (type == typeof(TextureCube))
                return new TextureCube(device, 1, 1, TextureUsage.None, SurfaceFormat.Color);
            if (type == typeof(SpriteFont))
                return new SpriteFont();
            if (type == typeof(Effect))
                return new Effect(device);
            if (type == typeof(Model))
                return CreateCube(device);
            return null;
        }

        /// <summary>One bone and one mesh of one part: a unit cube drawn by a BasicEffect.</summary>
        private static Model CreateCube(GraphicsDevice device)
        {
            VertexPositionNormalTexture[] vertices = new VertexPositionNormalTexture[8];
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f);
                vertices[i] = new VertexPositionNormalTexture(corner, Vector3.Normalize(corner), Vector2.Zero);
            }
            short[] indices =
            {
                0, 2, 1, 1, 2, 3,  4, 5, 6, 5, 7, 6,  0, 1, 4, 1, 5, 4,
                2, 6, 3, 3, 6, 7,  0, 4, 2, 2, 4, 6,  1, 3, 5, 3, 7, 5
            };
            int stride = VertexPositionNormalTexture.SizeInBytes;
            VertexBuffer vertexBuffer = new VertexBuffer(device, vertices.Length * stride, BufferUsage.None);
            vertexBuffer.SetData(vertices);
            IndexBuffer indexBuffer = new IndexBuffer(device, indices.Length * sizeof(short), BufferUsage.None, IndexElementSize.SixteenBits);
            indexBuffer.SetData(indices);

            ModelBone root = new ModelBone("Root", 0, Matrix.Identity, null);
            ModelMeshPart part = new ModelMeshPart(0, 0, vertices.Length, 0, indices.Length / 3, stride,
                new VertexDeclaration(device, VertexPositionNormalTexture.VertexElements), new BasicEffect(device, null));
            ModelMesh mesh = new ModelMesh(root, new BoundingSphere(Vector3.Zero, (float)Math.Sqrt(0.75)),
                vertexBuffer, indexBuffer, new[] { part });
            return new Model(new[] { root }, new[] { mesh });
        }
    }
}
