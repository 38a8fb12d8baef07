/*
 * Draws one model mesh part by part, keeping for each part an effect and a material assigned
 * through SetEffectAndMaterial, plus cached handles to that effect's World and DiffuseColor
 * parameters. Callers queue instances each frame with AddInstanceInfo and start a new frame with
 * ClearInstances. Each instance has one world matrix shared by every part and one diffuse color
 * per part. The DrawAllInstances family draws only the parts whose material type matches the
 * request, either with one draw per instance or in shader batches of up to MaxShaderMatrices
 * instances. Every part needs an effect and material set before any draw method runs.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.Graphics
{
    public class TMaterialRenderer
    {
        /// <summary>
        /// Each value except TypeCount names a row of mEffectParameters, and TypeCount sizes that
        /// outer array, so a new parameter kind has to be added before TypeCount.
        /// </summary>
        private enum TEffectParamType { World, DiffuseColor, TypeCount };
        /// <summary>
        /// Number of instances queued since the last ClearInstances; the draw methods read only
        /// this many entries, even when the lists hold more.
        /// </summary>
        private int mInstanceIndex = 0;
        /// <summary>
        /// Batch size for shader instancing and the length of the two temporary arrays that carry
        /// each batch to the effect.
        /// </summary>
        private const int MaxShaderMatrices = 6;

        private GraphicsDevice mGraphicsDevice;
        private ModelMesh mMesh;
        private Effect[] mEffects;
        private TMaterial[] mMaterials;

        /// <summary>
        /// Indexed first by TEffectParamType and then by mesh part, so the World handle for part 2
        /// is mEffectParameters[(int)TEffectParamType.World][2].
        /// </summary>
        EffectParameter[][] mEffectParameters = new EffectParameter[(int)TEffectParamType.TypeCount][];
        /// <summary>
        /// One matrix per queued instance, shared by all mesh parts; entries are overwritten rather
        /// than removed between frames.
        /// </summary>
        List<Matrix> mWorldMatrices = new List<Matrix>();

        /// <summary>
        /// One list per mesh part, each holding that part's color for every queued instance, in the
        /// same order as mWorldMatrices.
        /// </summary>
        List<Vector3>[] mDiffuseColors;

        /// <summary>
        /// Reused for every shader-instancing batch, so no array is allocated per draw.
        /// </summary>
        Matrix[] mTempMatrices = new Matrix[MaxShaderMatrices];
        Vector3[] mTempColors = new Vector3[MaxShaderMatrices];

        public TMaterialRenderer(GraphicsDevice graphicsDevice, ModelMesh mesh)
        {
            mGraphicsDevice = graphicsDevice;
            SetMesh(mesh);
        }

        /// <summary>
        /// Sizes every per-part array to the mesh's part count; the effect and material slots stay
        /// null until SetEffectAndMaterial fills them.
        /// </summary>
        private void SetMesh(ModelMesh mesh)
        {
            mMesh = mesh;

            int meshPartCount = mMesh.MeshParts.Count;
            mEffects = new Effect[meshPartCount];

            mMaterials = new TMaterial[meshPartCount];

            const int TypeCount = (int)TEffectParamType.TypeCount;
            for (int i = 0; i < TypeCount; ++i)
            {
                mEffectParameters[i] = new EffectParameter[meshPartCount];
            }

            mDiffuseColors = new List<Vector3>[meshPartCount];
            for (int i = 0; i < meshPartCount; ++i)
            {
                mDiffuseColors[i] = new List<Vector3>();
            }
        }

        /// <summary>
        /// index is the mesh part position. Looking the two parameters up by name here, once, keeps
        /// string lookups out of the per-instance loops, which use the cached handles.
        /// </summary>
        public void SetEffectAndMaterial(int index, Effect effect, TMaterial material)
        {
            mEffects[index] = effect;
            mMaterials[index] = material;

            mEffectParameters[(int)TEffectParamType.World][index] = effect.Parameters["World"];
            mEffectParameters[(int)TEffectParamType.DiffuseColor][index] = effect.Parameters["DiffuseColor"];
        }

        public Effect GetEffect(int effectIndex)
        {
            return mEffects[effectIndex];
        }

        public TMaterial GetMaterial(int index)
        {
            return mMaterials[index];
        }

        /// <summary>
        /// world goes to mWorldMatrices and colors[i] to part i's color list. Slots below the
        /// lists' length are overwritten and later ones appended, so lists are reused after
        /// ClearInstances: 3 instances in one frame and 2 in the next leave 3 entries, the first 2
        /// overwritten and the third ignored because mInstanceIndex is 2.
        /// </summary>
        public void AddInstanceInfo(ref Matrix world, Vector3[] colors)
        {
            if (mInstanceIndex >= mWorldMatrices.Count)
            {
                mWorldMatrices.Add(world);

                for (int i = 0; i < colors.Length; ++i)
                {
                    mDiffuseColors[i].Add(colors[i]);
                }
            }
            else
            {
                mWorldMatrices[mInstanceIndex] = world;

                for (int i = 0; i < colors.Length; ++i)
                {
                    mDiffuseColors[i][mInstanceIndex] = colors[i];
                }
            }

            ++mInstanceIndex;
        }

        /// <summary>
        /// Only rewinds the counter; the stored matrices and colors remain and are overwritten by
        /// the next AddInstanceInfo calls.
        /// </summary>
        public void ClearInstances()
        {
            mInstanceIndex = 0;
        }

        // Draw only one instance with world matrix
        public void Draw(ref Matrix world)
        {
            // Each part is drawn once with its own effect; only World is set, so DiffuseColor
            // keeps whatever value that effect last held.
            mGraphicsDevice.Indices = mMesh.IndexBuffer;

            for (int i = 0; i < mMesh.MeshParts.Count; ++i)
            {
                ModelMeshPart part = mMesh.MeshParts[i];
                mGraphicsDevice.Vertices[0].SetSource(mMesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                mGraphicsDevice.VertexDeclaration = part.VertexDeclaration;

                Effect effect = mEffects[i];

                // Set before effect.Begin, so the value is in place when the passes start without
                // a CommitChanges call.
                mEffectParameters[(int)TEffectParamType.World][i].SetValue(world);

                EffectPassCollection passes = effect.CurrentTechnique.Passes;
                effect.Begin();

                for (int p = 0; p < passes.Count; ++p)
                {
                    passes[p].Begin();

                    mGraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);

                    passes[p].End();
                }
                effect.End();
            }
        }


        /// <summary>
        /// Equals the mesh part count, because SetMesh sizes mMaterials from it.
        /// </summary>
        public int MaterialCount { get { return mMaterials.Length; } }


        /// <summary>
        /// Both overloads route to the per-instance path; the shader-instancing methods are not
        /// reached through this entry point.
        /// </summary>
        public void DrawAllInstances(TMaterialType materialType)
        {
            DrawAllInstances_NoInstancing(materialType);
        }

        public void DrawAllInstances(TMaterialType materialType, Effect effect)
        {
            DrawAllInstances_NoInstancing(materialType, effect);
        }

        public void DrawAllInstances_NoInstancing(TMaterialType materialType)
        {
            // Nothing queued, so no device state is touched.
            if (mInstanceIndex == 0)
                return;

            mGraphicsDevice.Indices = mMesh.IndexBuffer;

            for (int i = 0; i < mMesh.MeshParts.Count; ++i)
            {
                // A part is drawn when its material type equals the request, or when None is
                // requested and the part is not Alpha; None thus draws every non-Alpha part and
                // Alpha draws only Alpha parts.
                if (mMaterials[i].MaterialType != materialType && !(materialType == TMaterialType.None && mMaterials[i].MaterialType != TMaterialType.Alpha))
                    continue;

                ModelMeshPart part = mMesh.MeshParts[i];
                mGraphicsDevice.Vertices[0].SetSource(mMesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                mGraphicsDevice.VertexDeclaration = part.VertexDeclaration;

                Effect effect = mEffects[i];

                EffectPassCollection passes = effect.CurrentTechnique.Passes;
                effect.Begin();

                for (int p = 0; p < passes.Count; ++p)
                {
                    passes[p].Begin();

                    // Instances are the innermost loop, so each pass draws all instances before
                    // the next pass; a part with 2 passes and 5 instances issues 10 draws.
                    for (int f = 0; f < mInstanceIndex; ++f)
                    {
                        mEffectParameters[(int)TEffectParamType.World][i].SetValue(mWorldMatrices[f]);
                        mEffectParameters[(int)TEffectParamType.DiffuseColor][i].SetValue(mDiffuseColors[i][f]);

                        // Parameter changes made after Begin reach the device only through
                        // CommitChanges, so it runs before every draw.
                        effect.CommitChanges();

                        mGraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                    }

                    passes[p].End();
                }
                effect.End();
            }
        }



        /// <summary>
        /// Draws the matching parts with one caller-supplied effect instead of each part's own;
        /// only World is set per instance, so the per-part colors are not used.
        /// </summary>
        public void DrawAllInstances_NoInstancing(TMaterialType materialType, Effect effect)
        {
            // Looked up once outside the loops, since the same effect serves every part.
            EffectParameter worldParam = effect.Parameters["World"];

            mGraphicsDevice.Indices = mMesh.IndexBuffer;
            ModelMeshPartCollection meshParts = mMesh.MeshParts;

            int meshPartCount = meshParts.Count;
            for (int i = 0; i < meshPartCount; ++i)
            {
                if (mMaterials[i].MaterialType != materialType && !(materialType == TMaterialType.None && mMaterials[i].MaterialType != TMaterialType.Alpha))
                    continue;

                ModelMeshPart part = meshParts[i];
                mGraphicsDevice.VertexDeclaration = part.VertexDeclaration;
                mGraphicsDevice.Vertices[0].SetSource(mMesh.VertexBuffer, part.StreamOffset, part.VertexStride);

                EffectPassCollection passes = effect.CurrentTechnique.Passes;
                effect.Begin();

                for (int p = 0; p < passes.Count; ++p)
                {
                    passes[p].Begin();

                    for (int f = 0; f < mInstanceIndex; ++f)
                    {
                        worldParam.SetValue(mWorldMatrices[f]);
                        effect.CommitChanges();

                        mGraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex, 0, part.NumVertices, part.StartIndex, part.PrimitiveCount);
                    }

                    passes[p].End();
                }
                effect.End();
            }
        }


        /// <summary>
        /// Sends instance matrices and colors to each part's own effect as arrays. Parameters are
        /// set before effect.Begin, so no CommitChanges is needed, and the effect is begun and
        /// ended once per batch.
        /// </summary>
        public void DrawAllInstances_ShaderInstancing(TMaterialType materialType)
        {
            if (mInstanceIndex == 0)
                return;

            mGraphicsDevice.Indices = mMesh.IndexBuffer;
            for (int i = 0; i < mMesh.MeshParts.Count; ++i)
            {
                if (mMaterials[i].MaterialType != materialType && !(materialType == TMaterialType.None && mMaterials[i].MaterialType != TMaterialType.Alpha))
                    continue;

                ModelMeshPart part = mMesh.MeshParts[i];
                mGraphicsDevice.Vertices[0].SetSource(mMesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                mGraphicsDevice.VertexDeclaration = part.VertexDeclaration;

                Effect effect = mEffects[i];

                EffectPassCollection passes = effect.CurrentTechnique.Passes;

                // Batch starts step by MaxShaderMatrices: with 14 instances the batches start at
                // 0, 6 and 12 and hold 6, 6 and 2 instances.
                for (int f = 0; f < mInstanceIndex; f += MaxShaderMatrices)
                {
                    // The last batch is clamped to the instances that remain.
                    int instanceCount = mInstanceIndex - f;
                    if (instanceCount > MaxShaderMatrices)
                        instanceCount = MaxShaderMatrices;

                    for (int j = 0; j < instanceCount; ++j)
                    {
                        int index = f + j;
                        mTempMatrices[j] = mWorldMatrices[index];
                        mTempColors[j] = mDiffuseColors[i][index];
                    }

                    effect.Parameters["VertexCount"].SetValue(part.NumVertices);
                    effect.Parameters["InstanceTransforms"].SetValue(mTempMatrices);
                    effect.Parameters["InstanceColors"].SetValue(mTempColors);

                    effect.Begin();
                    for (int p = 0; p < passes.Count; ++p)
                    {
                        passes[p].Begin();

                        // One call draws instanceCount times the part's vertex and primitive
                        // counts from the same base vertex and start index; 6 instances of a
                        // 100-triangle part make 600 primitives.
                        mGraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex,
                                                              0, instanceCount * part.NumVertices,
                                                              part.StartIndex, instanceCount * part.PrimitiveCount);

                        passes[p].End();
                    }
                    effect.End();
                }
            }
        }

        /// <summary>
        /// Same batching with a caller-supplied effect, but the effect is begun once per part and
        /// the batches run inside each pass, so every batch ends with CommitChanges; the parameter
        /// handles are looked up once before the loop.
        /// </summary>
        public void DrawAllInstances_ShaderInstancing(TMaterialType materialType, Effect effect)
        {
            if (mInstanceIndex == 0)
                return;

            mGraphicsDevice.Indices = mMesh.IndexBuffer;

            EffectParameter instanceTransformParam = effect.Parameters["InstanceTransforms"];
            EffectParameter instanceColorsParam = effect.Parameters["InstanceColors"];
            EffectParameter vertexCountParam = effect.Parameters["VertexCount"];

            for (int i = 0; i < mMesh.MeshParts.Count; ++i)
            {
                if (mMaterials[i].MaterialType != materialType && !(materialType == TMaterialType.None && mMaterials[i].MaterialType != TMaterialType.Alpha))
                    continue;

                ModelMeshPart part = mMesh.MeshParts[i];
                mGraphicsDevice.Vertices[0].SetSource(mMesh.VertexBuffer, part.StreamOffset, part.VertexStride);
                mGraphicsDevice.VertexDeclaration = part.VertexDeclaration;

                EffectPassCollection passes = effect.CurrentTechnique.Passes;

                effect.Begin();

                for (int p = 0; p < passes.Count; ++p)
                {
                    passes[p].Begin();

                    for (int f = 0; f < mInstanceIndex; f += MaxShaderMatrices)
                    {
                        int instanceCount = mInstanceIndex - f;
                        if (instanceCount > MaxShaderMatrices)
                            instanceCount = MaxShaderMatrices;

                        for (int j = 0; j < instanceCount; ++j)
                        {
                            int index = f + j;
                            mTempMatrices[j] = mWorldMatrices[index];
                            // Colors still come from the part's own list, even though the effect
                            // is shared by all parts.
                            mTempColors[j] = mDiffuseColors[i][index];
                        }
                        vertexCountParam.SetValue(part.NumVertices);

                        instanceTransformParam.SetValue(mTempMatrices);
                        instanceColorsParam.SetValue(mTempColors);

                        effect.CommitChanges();

                        mGraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, part.BaseVertex,
                                                              0, instanceCount * part.NumVertices,
                                                              part.StartIndex, instanceCount * part.PrimitiveCount);
                    }
                    passes[p].End();
                }
                effect.End();
            }
        }
    }
}
