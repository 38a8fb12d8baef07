/*
 * Flattens every mesh part of a Model into positions appended to a caller's list, plus triangle
 * indices that point into that list. Each part's vertices are read from its mesh's vertex buffer
 * and moved by the absolute transform of the mesh's parent bone. Its indices are rebased by the
 * list's earlier length, for both 16-bit and 32-bit index buffers. A triangle is kept only if none
 * of its three edge vectors IsZeroLength, and kept triangles are written in reverse vertex order.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Zalsato.Xna.Framework
{
    /// <summary>
    /// Provides extension methods for the Model type.
    /// </summary>
    public static class ModelExtension
    {
        /// <summary>
        /// Extracts all vertices of a Model and the index list that form
        /// the triangles.
        /// </summary>
        /// <remarks>
        /// Triangles with coincident vertices are left out of the index list.
        /// </remarks>
        /// <param name="model">The Model to extract vertices and indices from.</param>
        /// <param name="positions">The returned position vertices.</param>
        /// <param name="indices">The returned index list forming the triangles.</param>
        public static void Extract(this Model model, List<Vector3> positions, List<int> indices)
        {
            // Absolute bone transforms fold in every ancestor bone, so each part's vertices end up
            // in the model's own space.
            Matrix[] transforms = new Matrix[model.Bones.Count];
            model.CopyAbsoluteBoneTransformsTo(transforms);
            foreach (ModelMesh mesh in model.Meshes)
            {
                Matrix transform = transforms[mesh.ParentBone.Index];
                foreach (ModelMeshPart part in mesh.MeshParts)
                {
                    // offset is the position count before this part's vertices are appended, so
                    // local index i maps to positions[offset + i]; for example, with 100 positions
                    // already present, local index 5 becomes 105.
                    int offset = positions.Count;
                    var stride = part.VertexStride;
                    var verts = new Vector3[part.NumVertices];
                    // The start byte is StreamOffset plus BaseVertex strides, and one Vector3 is
                    // read from the start of each stride. The position element must therefore come
                    // first in the vertex layout.
                    mesh.VertexBuffer.GetData(part.StreamOffset + part.BaseVertex * stride, verts, 0, part.NumVertices, stride);
                    // The transform is applied in place on the array before it is appended.
                    Vector3.Transform(verts, ref transform, verts);
                    positions.AddRange(verts);

                    switch (mesh.IndexBuffer.IndexElementSize)
                    {
                        case IndexElementSize.SixteenBits:
                            ushort[] shortIndices = new ushort[part.PrimitiveCount * 3];
                            // The index buffer offset is in bytes, so StartIndex is scaled by the
                            // two-byte element size.
                            mesh.IndexBuffer.GetData(part.StartIndex * sizeof(ushort), shortIndices, 0, part.PrimitiveCount * 3);
                            for (int i = 0; i < part.PrimitiveCount; i++)
                            {
                                int baseIndex = i * 3;
                                int v3 = shortIndices[baseIndex + 2] + offset;
                                int v2 = shortIndices[baseIndex + 1] + offset;
                                int v1 = shortIndices[baseIndex + 0] + offset;

                                if (!((positions[v1] - positions[v2]).IsZeroLength()) &&
                                    !((positions[v2] - positions[v3]).IsZeroLength()) &&
                                    !((positions[v3] - positions[v1]).IsZeroLength()))
                                {
                                    // Writing v3, v2, v1 reverses each triangle's vertex order
                                    // compared with the index buffer.
                                    indices.Add(v3);
                                    indices.Add(v2);
                                    indices.Add(v1);
                                }
                            }
                            break;
                        case IndexElementSize.ThirtyTwoBits:
                            int[] intIndices = new int[part.PrimitiveCount * 3];
                            // This mirrors the 16-bit case, with four-byte elements.
                            mesh.IndexBuffer.GetData(part.StartIndex * sizeof(int), intIndices, 0, part.PrimitiveCount * 3);
                            for (int i = 0; i < part.PrimitiveCount; i++)
                            {
                                int baseIndex = i * 3;
                                int v3 = intIndices[baseIndex + 2] + offset;
                                int v2 = intIndices[baseIndex + 1] + offset;
                                int v1 = intIndices[baseIndex + 0] + offset;

                                if (!((positions[v1] - positions[v2]).IsZeroLength()) &&
                                    !((positions[v2] - positions[v3]).IsZeroLength()) &&
                                    !((positions[v3] - positions[v1]).IsZeroLength()))
                                {
                                    indices.Add(v3);
                                    indices.Add(v2);
                                    indices.Add(v1);
                                }
                            }
                            break;
                    }
                }
            }
        }
    }
}
