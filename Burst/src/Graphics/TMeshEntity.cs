/*
 * Wraps an XNA Model as a scene entity that either draws itself with the model's own effects or,
 * once materials are attached, submits per-frame instances to its first material. Whenever the
 * model changes, the bounding volumes are recomputed: a sphere merged from the meshes and an
 * axis-aligned box scanned from raw vertex data. The parent node is then asked to refresh its own
 * bounds. PreDraw feeds the material path each frame using the parent node's world transform.
 * UpdateCachedTransform and AddCachedTransformInstance offer a second path driven by a transform
 * supplied from outside.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Burst.Scene;
using XNAnimation.Controllers;

namespace Burst.Graphics
{
    public class TMeshEntity:TEntity {
        private Model mModel;
        /// <summary>
        /// When SetMaterial(manager, ...) fills this list, the materials follow the mesh-part order
        /// of the first mesh; an empty list selects the direct-draw path in Draw.
        /// </summary>
        private List<TMaterial> mMaterials = new List<TMaterial>{};
        /// <summary>
        /// Holds the per-material diffuse colours sent with each instance; it starts with one entry
        /// and UpdateColors resizes it to match the material count.
        /// </summary>
        private Vector3[] mColors = new Vector3[]{Vector3.Zero};

        private bool mIsVisible = true;
        /// <summary>
        /// AddCachedTransformInstance and TransformVector use this world transform instead of the
        /// one derived from the parent node.
        /// </summary>
        public Matrix CachedTransform;


        public Model Model {
            get { return mModel; }
            // Assigning recomputes the sphere and the box and propagates to the parent node, so
            // replacing the model keeps the bounds in step.
            set { mModel = value; UpdateBoundingSphere();}
        }

        public int MaterialCount
        {
            get { return mMaterials.Count; }
        }

        public bool IsVisible
        {
            get { return mIsVisible; }
            set { mIsVisible = value;}
        }

        public TMeshEntity(string name, Model model):base(name) {
            mModel = model;
            UpdateBoundingSphere ();
        }
        /// <summary>
        /// Calls the base's parameterless constructor, so the entity's name stays empty.
        /// </summary>
        public TMeshEntity (Model model) {
            mModel = model;
            UpdateBoundingSphere ();
        }

        /// <summary>
        /// Draws directly only when no materials are attached; with materials the entity is
        /// rendered through AddRenderInstances instead. The parent node must be set, because the
        /// world matrix is built from it, and every mesh effect must be a BasicEffect or the cast
        /// in the loop throws.
        /// </summary>
        public override void Draw(ref Matrix view, ref Matrix projection) {
            if(mMaterials.Count == 0 && mModel != null) {
                // Row-vector order: the local transform applies first, then the parent's world
                // transform.
                Matrix world = mLocalTransform * mParentNode.WorldTransform;
                foreach (ModelMesh mesh in mModel.Meshes) {
                    foreach (BasicEffect effect in mesh.Effects) {
                        effect.EnableDefaultLighting ();
                        effect.View = view;
                        effect.Projection = projection;
                        effect.World = world;
                    }
                    mesh.Draw ();
                }
            }
        }

        public override void PreDraw() {
            AddRenderInstances();
        }


        private void UpdateBoundingSphere() {
            // Leaves both volumes unchanged when there is no model.
            if(mModel == null) {
                return;
            }
            // Look up the bounding sphere that was calculated at export time.
            mBoundingSphere = new BoundingSphere();
            // Merging starts from a zero-radius sphere at the origin, so the result encloses the
            // origin as well as each mesh's sphere.
            foreach (ModelMesh mesh in mModel.Meshes) {
                mBoundingSphere = BoundingSphere.CreateMerged (mBoundingSphere, mesh.BoundingSphere);
            }
            mAABB = GetmodelBB(mModel);
            if(mParentNode != null) {
                mParentNode.UpdateBoundingSphere();
            }
        }

        /// <summary>
        /// Replaces all materials with one per mesh part of the first mesh only, fetched from the
        /// manager by part index; the model must be set and have at least one mesh.
        /// </summary>
        public void SetMaterial(TMaterialManager materialManager, string materialName, string effectFileID) {
            mMaterials.Clear();
            for(int i = 0; i < mModel.Meshes[0].MeshParts.Count; i ++) {
                TMaterial mat = materialManager.GetMaterial(materialName, mModel, i, effectFileID);
                mMaterials.Add(mat);
            }
        }

        /// <summary>
        /// The index must already exist; this overwrites an entry but never grows the list, unlike
        /// AddMaterial.
        /// </summary>
        public void SetMaterial(int index, TMaterial material) {
            mMaterials[index] = material;
        }

        public void AddMaterial(TMaterial material) {
            mMaterials.Add(material);
        }

        /// <summary>
        /// Emissive materials keep their type; every other material takes the new one.
        /// </summary>
        public void SetMaterialType(TMaterialType materialType) {
            for(int i = 0; i < mMaterials.Count; i ++) {
                TMaterial mat = mMaterials[i];

                if(mat.MaterialType != TMaterialType.Emissive) {
                    mat.MaterialType = materialType;
                }
            }
        }

        public void SetAlpha(float alpha) {
            for(int i = 0; i < mMaterials.Count; i ++) {
                TMaterial mat = mMaterials[i];
                if(mat.MaterialType != TMaterialType.Emissive) {
                    mat.Alpha = alpha;
                }
            }
        }

        /// <summary>
        /// techniqueIndex must exist in every non-emissive material's effect, or the Techniques
        /// lookup fails.
        /// </summary>
        public void SetTechnique(int techniqueIndex) {
            for(int i = 0; i < mMaterials.Count; i ++) {
                TMaterial material = mMaterials[i];

                if(material.MaterialType != TMaterialType.Emissive) {
                    material.EffectInstance.CurrentTechnique = material.EffectInstance.Techniques[techniqueIndex];
                }
            }
        }


        /// <summary>
        /// Submits a single instance to the first material only, carrying the colours of all
        /// materials; with no materials or no parent, nothing is submitted.
        /// </summary>
        public void AddRenderInstances() {
            if(mMaterials.Count > 0 && mParentNode != null) {
                Matrix transform = mLocalTransform * mParentNode.WorldTransform;
                UpdateColors();
                mMaterials[0].AddInstance(ref transform, mColors);
            }
        }

        /// <summary>
        /// Example: with three materials and a one-entry array, the array is resized to three and
        /// filled with each material's VDiffuseColor in list order.
        /// </summary>
        private void UpdateColors() {
            if(mColors.Length != mMaterials.Count) {
                Array.Resize(ref mColors, mMaterials.Count);
            }

            for(int i = 0; i < mMaterials.Count; i ++) {
                mColors[i] = mMaterials[i].VDiffuseColor;
            }
        }


        /// <summary>
        /// Scans every vertex of every mesh part and keeps the per-axis minimum and maximum of the
        /// first three floats of each vertex, read as X, Y and Z, so position must be the first
        /// vertex element. A model with no vertices yields a box whose minimum is float.MaxValue
        /// and whose maximum is float.MinValue.
        /// </summary>
        public static BoundingBox GetmodelBB(Model model) {
            Vector3 maxVertex = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            Vector3 minVertex = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            foreach (ModelMesh mesh in model.Meshes) {
                foreach (ModelMeshPart mpart in mesh.MeshParts) {
                    int stride = mpart.VertexStride;
                    int vertexArraySize = mpart.NumVertices;
                    byte[] vertexData = new byte[stride * vertexArraySize];
                    // Reads raw bytes with an element size of one; for a stride of 32 and 100
                    // vertices, that is 3200 bytes starting at StreamOffset + BaseVertex * 32.
                    mesh.VertexBuffer.GetData(mpart.StreamOffset + mpart.BaseVertex * stride, vertexData, 0, vertexData.Length, 1);
                    for (int ct = 0; ct < vertexData.Length; ct += stride) {
                        float x = BitConverter.ToSingle(vertexData, ct);
                        float y = BitConverter.ToSingle(vertexData, ct + 4);
                        float z = BitConverter.ToSingle(vertexData, ct + 8);
                        if (x < minVertex.X) minVertex.X = x;
                        if (x > maxVertex.X) maxVertex.X = x;
                        if (y < minVertex.Y) minVertex.Y = y;
                        if (y > maxVertex.Y) maxVertex.Y = y;
                        if (z < minVertex.Z) minVertex.Z = z;
                        if (z > maxVertex.Z) maxVertex.Z = z;
                    }
                }
            }
            return new BoundingBox(minVertex, maxVertex);
        }

        public TMaterial GetMaterial(int index) {
            return mMaterials[index];
        }

        public void SetMaterialToVariant(int index) {
            mMaterials[index] = mMaterials[index].GetVariantMaterial();
        }

        public void UpdateCachedTransform(ref Matrix transform) {
            CachedTransform = transform;
        }

        /// <summary>
        /// Unlike AddRenderInstances, this has no guard: at least one material must exist, and
        /// CachedTransform should be set first through UpdateCachedTransform.
        /// </summary>
        public void AddCachedTransformInstance() {
            UpdateColors();
            mMaterials[0].AddInstance(ref CachedTransform, mColors);
        }

        /// <summary>
        /// Transforms by CachedTransform, so the result follows the last UpdateCachedTransform call
        /// rather than the scene graph.
        /// </summary>
        public void TransformVector(ref Vector3 inVector, out Vector3 outVector) {
            Vector3.Transform(ref inVector, ref CachedTransform, out outVector);
        }

    }
}
