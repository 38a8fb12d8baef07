/*
 * A skinned, animated entity that drives one or two XNAnimation controllers and feeds the
 * resulting bone palette to its materials. Update only records the frame's elapsed time, or counts
 * down a freeze. PreDraw advances the controllers, assembles mBoneMatrices and places every
 * visible attached mesh at its bone's world transform. Draw then hands that palette to each
 * material. SetSkinModel must run before Update, PreDraw or any clip call, because it creates the
 * controllers and the bone arrays. In two-body mode, the upper controller drives the bone range
 * given by the first AddBlendIndices pair, and that pair must exist before PreDraw runs.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using XNAnimation;
using XNAnimation.Controllers;
using XNAnimation.Effects;
using Burst.Graphics;
using Burst.Scene;
using Burst.Game;

namespace Burst.Graphics
{
    public class TSkinMeshEntity : TEntity
    {
        public TSkinMeshEntity(string name, TBaseGame baseGame): base(name)
        {
            mMaterialManager = baseGame.MaterialManager;
        }

        /// <summary>
        /// Passing true here makes SetSkinModel create the upper-body controller as well; setting
        /// IsTwoBodyPart later creates it lazily instead.
        /// </summary>
        public TSkinMeshEntity(string name, TBaseGame baseGame, bool isTwoBodyPart)
            : base(name)
        {
            mMaterialManager = baseGame.MaterialManager;
            mIsTwoBodyPart = isTwoBodyPart;
        }

        //////////////////////////////////////////////////////////////////////////
        // Public Functions
        //////////////////////////////////////////////////////////////////////////

        // Overrides Update function. This function updates the animation.
        public override void Update(float dt)
        {
            UpdateAnimationControllers(dt);
        }

        // Private function. Stores the elapsed time for the AnimationControllers.
        void UpdateAnimationControllers(float dt)
        {
            // While a freeze is pending, dt is spent on the countdown and mElapsedTime is left as
            // PreDraw last zeroed it, so the pose holds. For example, a freeze of 0.5 with dt 0.2
            // goes 0.3, 0.1, -0.1 over three frozen frames; the fourth frame animates again, and
            // the 0.1 overshoot is not carried over.
            if (mAnimationFreezeTime > 0)
            {
                mAnimationFreezeTime -= dt;
                return;
            }

            // Only the latest dt is kept, not a sum; if Update runs twice before PreDraw, the
            // earlier interval is lost.
            mElapsedTime = TimeSpan.FromSeconds(dt);
        }

        // Return bone's world transform.
        public void GetBoneWorldTransform(int boneIndex, out Matrix result)
        {
            // Multiplying by the bind pose, which SetSkinModel built by inverting each inverse
            // bind pose, undoes the inverse bind pose held in the skinned matrix. Its translation
            // is therefore the bone's position in the entity's model space. PreDraw then
            // multiplies the result by the parent node's world transform.
            Matrix bindPoseTransform = mBindPoseTransforms[boneIndex];
            Matrix.Multiply(ref bindPoseTransform, ref mBoneMatrices[boneIndex], out bindPoseTransform);

            // The rotation and scale rows come from the skinned matrix as is; only the translation
            // is replaced by the recovered bone position.
            result = mBoneMatrices[boneIndex];
            result.Translation = bindPoseTransform.Translation;
        }

        public override void PreDraw()
        {
            // PreDraw zeroes the stored time after advancing, so the controllers move at most once
            // per Update even if PreDraw runs several times.
            if (mElapsedTime.TotalMilliseconds > 0.0)
            {
                mAnimationController.Update(mElapsedTime, mOffsetMatrix);
                if (mIsTwoBodyPart)
                    mAnimationControllerUpper.Update(mElapsedTime, mOffsetMatrix);
                mElapsedTime = sZeroTimeSpan;
            }


            if (mIsTwoBodyPart)
            {
                // This is the vertical gap between the two controllers' first bone. For example, a
                // lower Y of 1.0 and an upper Y of 0.8 give 0.2, and every bone in the blend range
                // is raised by 0.2 to line up with the lower body.
                float shoulderY = (mAnimationController.SkinnedBoneTransforms[0].Translation.Y -
                               mAnimationControllerUpper.SkinnedBoneTransforms[0].Translation.Y);

                // Only the first AddBlendIndices pair is read here; without one, these lists are
                // empty and the lookup throws.
                int start = mBlendStartIndices[0];
                int end = mBlendEndIndices[0];
                // The lower controller fills the bones before start and from end onward, and the
                // upper controller fills the run that begins at start, so each region of the
                // palette comes from one controller.
                mAnimationController.CopySkinnedBoneTransforms(mBoneMatrices, 0, start);
                mAnimationController.CopySkinnedBoneTransforms(
                        mBoneMatrices, end, mBoneMatrices.Length - end - 1);
                mAnimationControllerUpper.CopySkinnedBoneTransforms(
                    mBoneMatrices, start, end - start);

                for (int i = start; i <= end; ++i)
                {
                    Vector3 pos = mBoneMatrices[i].Translation;
                    pos.Y += shoulderY;
                    mBoneMatrices[i].Translation = pos;

                }

            }
            else
            {
                // With a single controller, the whole palette is copied in one call.
                mAnimationController.CopySkinnedBoneTransforms(mBoneMatrices);
            }

            // Attached meshes are placed only once the entity has a parent node.
            // mAttachedBoneIndex and mAttachedMeshEntities grow together through the Add methods,
            // so index j pairs a mesh with its bone; null or invisible entries are skipped.
            if (mParentNode != null)
            {
                Matrix parentMatrix = mParentNode.WorldTransform;
                for (int j = 0; j < mAttachedBoneIndex.Count; j++)
                {
                    if (mAttachedMeshEntities[j] != null &&
                        mAttachedMeshEntities[j].IsVisible)
                    {
                        Matrix boneWorldTran;
                        GetBoneWorldTransform(mAttachedBoneIndex[j], out boneWorldTran);
                        // Under XNA's row-vector order, the model-space bone transform comes first
                        // and the parent's world transform second, which gives the attached mesh's
                        // world placement.
                        Matrix.Multiply(ref boneWorldTran, ref parentMatrix, out boneWorldTran);
                        mAttachedMeshEntities[j].UpdateCachedTransform(ref boneWorldTran);
                        mAttachedMeshEntities[j].AddCachedTransformInstance();

                    }
                }
            }
        }

        public override void Draw(ref Matrix view, ref Matrix projection)
        {
            if (mParentNode != null)
            {
                // Every material of every mesh entity receives the full bone palette through
                // cached parameter 0. This relies on "Bones" being the first parameter cached on
                // each material, as SetSkinModel and AddBodyPart arrange.
                Matrix worldTransform = mParentNode.WorldTransform;
                // This is for body parameter
                for (int meshIndex = 0; meshIndex < mMeshEntities.Count; ++meshIndex)
                {
                    int materialCount = mMeshEntities[meshIndex].MaterialCount;
                    for (int p = 0; p < materialCount; p++)
                    {
                        TMaterial material = mMeshEntities[meshIndex].GetMaterial(p);
                        material.GetCachedParameter(0).SetValue(mBoneMatrices);
                        material.Draw(ref worldTransform);
                        
                    }
                }
            }
        }


        public override void Draw(GraphicsDevice device, Effect effect)
        {
        }

        public override void SetParentNode(TSceneNode node)
        {
            base.SetParentNode(node);
        }

        private void UpdateBoundingSphere()
        {
        }

        /// <summary>
        /// The bounding sphere is derived from the box, so both always describe the same volume.
        /// </summary>
        public void SetVisualBounding(BoundingBox aabb)
        {
            mAABB = aabb;
            mBoundingSphere = BoundingSphere.CreateFromBoundingBox(aabb);
        }

        /// <summary>
        /// Calling this again adds another mesh entity to mMeshEntities rather than replacing the
        /// first, while the controllers and bone arrays are rebuilt.
        /// </summary>
        public void SetSkinModel(SkinnedModel skinnedModel, string fileID, string effectFileID)
        {
            mSkinnedModel = skinnedModel;
            mAnimationController =
                new AnimationController(mSkinnedModel.SkeletonBones);
            mAnimationController.TranslationInterpolation = InterpolationMode.Linear;
            mAnimationController.OrientationInterpolation = InterpolationMode.Linear;

            if (mIsTwoBodyPart)
            {
                mAnimationControllerUpper =
                    new AnimationController(mSkinnedModel.SkeletonBones);
                mAnimationControllerUpper.TranslationInterpolation = InterpolationMode.Linear;
                mAnimationControllerUpper.OrientationInterpolation = InterpolationMode.Linear;
            }

            // Both arrays are sized to the skeleton's bone count, and the bone indices used by
            // PreDraw, GetBoneWorldTransform and the attached parts index into them.
            mBoneMatrices = new Matrix[mSkinnedModel.SkeletonBones.Count];
            mBindPoseTransforms = new Matrix[mSkinnedModel.SkeletonBones.Count];
            for (int i = 0; i < mBindPoseTransforms.Length; i++)
            {
                Matrix t = mSkinnedModel.SkeletonBones[i].InverseBindPoseTransform;
                Matrix.Invert(ref t, out t);
                mBindPoseTransforms[i] = t;
            }

            TMeshEntity meshEntity = new TMeshEntity(mSkinnedModel.Model);
            Model model = mSkinnedModel.Model;
            // Only the parts of the model's first mesh receive materials here.
            int partCount = model.Meshes[0].MeshParts.Count;
            for (int j = 0; j < partCount; ++j)
            {
                TMaterial material = mMaterialManager.GetMaterial(fileID,
                    model, j, effectFileID);

                // Toon setup is skipped for materials whose ramp texture is already set. Otherwise
                // the material switches to the skinned toon technique, loads the default ramp,
                // copies the diffuse map and colours from the model's own skinned effect, and
                // caches the "Bones" parameter that Draw fills.
                if (material.EffectInstance.Parameters["DiffuseRampTexture"].GetValueTexture2D() == null)
                {
                    material.EffectInstance.CurrentTechnique =
                        material.EffectInstance.Techniques["SkinnedToonShade"];

                    material.EffectInstance.Parameters["DiffuseRampTexture"].SetValue(
                        mMaterialManager.ContentManager.Load<Texture2D>("Texture/DiffuseRampMap128"));

                    SkinnedModelBasicEffect effect =
                        model.Meshes[0].Effects[j] as SkinnedModelBasicEffect;
                    material.DiffuseTexture = effect.DiffuseMap;
                    material.VDiffuseColor = effect.Material.DiffuseColor;
                    material.VSpecularColor = effect.Material.SpecularColor;
                    material.AddCachedParameter("Bones");
                }

                meshEntity.AddMaterial(material);
            }
            mMeshEntities.Add(meshEntity);
        }

        /// <summary>
        /// This adds a separately loaded model as another mesh entity that Draw skins with this
        /// entity's bone palette. Every one of its materials gets the "Bones" cache, the toon
        /// technique, a default diffuse ramp when none is set, and the shared cube ramp.
        /// </summary>
        public void AddBodyPart(Model model, string fileID, string effectFileID)
        {
            // Mesh part
            TMeshEntity meshEntity = new TMeshEntity(model);
            // sIndex is static and post-incremented, so each call across all instances gets a
            // distinct material key. For example, "body" becomes "body0" on the first call and
            // "body1" on the next.
            meshEntity.SetMaterial(mMaterialManager, fileID + sIndex++.ToString(
                CultureInfo.InvariantCulture.NumberFormat), effectFileID);
            mMeshEntities.Add(meshEntity);

            // Setup effects
            int partCount = meshEntity.MaterialCount;
            TextureCube cubeTexture = mMaterialManager.ContentManager.Load<TextureCube>(
                "Texture/CubeMap/CustomCubeRamp");
            for (int j = 0; j < partCount; ++j)
            {
                TMaterial material = meshEntity.GetMaterial(j);
                material.AddCachedParameter("Bones");
                material.EffectInstance.CurrentTechnique =
                    material.EffectInstance.Techniques["SkinnedToonShade"];

                if (material.EffectInstance.Parameters["DiffuseRampTexture"].GetValueTexture2D() == null)
                {
                    material.EffectInstance.Parameters["DiffuseRampTexture"].SetValue(
                        material.ContentManager.Load<Texture2D>("Texture/DiffuseRampMap128"));
                }
                material.EffectInstance.Parameters["CubeRampTexture"].SetValue(cubeTexture);

            }
        }

        /// <summary>
        /// Each part gets a variant of the manager's material for fileID. The part index passed is
        /// the index within its mesh, so it restarts at zero for each mesh of a multi-mesh model.
        /// </summary>
        private TMeshEntity SetupAttachedMeshEntity(Model model, string fileID, string effectFileID)
        {
            TMeshEntity meshEntity = new TMeshEntity(model);
            for (int i = 0; i < model.Meshes.Count; ++i)
            {
                for (int j = 0; j < model.Meshes[i].MeshParts.Count; ++j)
                {
                    TMaterial material = mMaterialManager.GetMaterial(
                        fileID, model, j, effectFileID).GetVariantMaterial();

                    meshEntity.AddMaterial(material);
                }
            }
            return meshEntity;
        }

        /// <summary>
        /// Every material from one call shares the same suffix, and sUniqueIndex advances only once
        /// all parts are done. For example, "sword" yields "sword0" keys for all parts, then
        /// "sword1" on the next call by any instance.
        /// </summary>
        private TMeshEntity SetupUniqueMeshEntity(Model model, string fileID, string effectFileID)
        {
            TMeshEntity meshEntity = new TMeshEntity(model);
            for (int i = 0; i < model.Meshes.Count; ++i)
            {
                for (int j = 0; j < model.Meshes[i].MeshParts.Count; ++j)
                {
                    TMaterial material = mMaterialManager.GetMaterial(
                        fileID + sUniqueIndex.ToString(), model, j, effectFileID);
                    meshEntity.AddMaterial(material);
                }
            }
            sUniqueIndex++;
            return meshEntity;
        }

        /// <summary>
        /// The Add methods append to both lists at once, keeping each mesh paired with its bone.
        /// </summary>
        public void AddAttachedPart(int boneIndex, Model model, string fileID, string effectFileID)
        {
            TMeshEntity meshEntity = SetupAttachedMeshEntity(model, fileID, effectFileID);
            mAttachedMeshEntities.Add(meshEntity);
            mAttachedBoneIndex.Add(boneIndex);
        }

        public void SetAttachedPart(Model model, string fileID, string effectFileID, int partIndex)
        {
            TMeshEntity meshEntity = SetupAttachedMeshEntity(model, fileID, effectFileID);
            // The Set methods replace only the mesh at an existing index and keep that slot's bone
            // index; an index past the end throws.
            mAttachedMeshEntities[partIndex] = meshEntity;
        }

        public void AddUniqueAttachedPart(int boneIndex, Model model, string fileID, string effectFileID)
        {
            TMeshEntity meshEntity = SetupUniqueMeshEntity(model, fileID, effectFileID);
            mAttachedMeshEntities.Add(meshEntity);
            mAttachedBoneIndex.Add(boneIndex);
        }

        public void SetUniqueAttachedPart(Model model, string fileID, string effectFileID, int partIndex)
        {
            TMeshEntity meshEntity = SetupUniqueMeshEntity(model, fileID, effectFileID);
            mAttachedMeshEntities[partIndex] = meshEntity;
        }

        public void AddAttachedPart(TMeshEntity meshEntity, int boneIndex)
        {
            mAttachedMeshEntities.Add(meshEntity);
            mAttachedBoneIndex.Add(boneIndex);
        }

        public void SetAttachedPart(TMeshEntity meshEntity, int partIndex)
        {
            mAttachedMeshEntities[partIndex] = meshEntity;
        }

        public TMeshEntity GetAttachedPart(int index)
        {
            return mAttachedMeshEntities[index];
        }

        /// <summary>
        /// Both lists are cleared together so they stay the same length.
        /// </summary>
        public void ClearAttachedParts()
        {
            mAttachedMeshEntities.Clear();
            mAttachedBoneIndex.Clear();
        }

        public void SetMaterial(TMaterialManager materialManager, string meshFileID, string effectFileID)
        {
        }

        public void SetToonMaterial(TMaterialManager materialManager, string meshFileID)
        {
        }

        /// <summary>
        /// The name and index overloads look clips up in the model's clip collection; index order
        /// follows AnimationClips.Values.
        /// </summary>
        public void StartClip(string clipName)
        {
            mAnimationController.StartClip(mSkinnedModel.AnimationClips[clipName]);
        }

        public void StartClip(int index)
        {
            mAnimationController.StartClip(mSkinnedModel.AnimationClips.Values[index]);
        }

        public void StartClip(AnimationClip clip)
        {
            mAnimationController.StartClip(clip);
        }

        public void PlayClip(string clipName)
        {
            mAnimationController.PlayClip(mSkinnedModel.AnimationClips[clipName]);
        }

        public void PlayClip(int index)
        {
            mAnimationController.PlayClip(mSkinnedModel.AnimationClips.Values[index]);
        }

        public void PlayClip(AnimationClip clip)
        {
            mAnimationController.PlayClip(clip);
        }

        /// <summary>
        /// fadeTime is in seconds, so 0.25 gives a quarter-second crossfade.
        /// </summary>
        public void CrossFade(int index, float fadeTime)
        {
            mAnimationController.CrossFade(mSkinnedModel.AnimationClips.Values[index]
                , TimeSpan.FromSeconds(fadeTime));
        }

        public void CrossFade(string clipName, float fadeTime)
        {
            mAnimationController.CrossFade(mSkinnedModel.AnimationClips[clipName],
                TimeSpan.FromSeconds(fadeTime));
        }

        public void CrossFade(AnimationClip clip, float fadeTime)
        {
            mAnimationController.CrossFade(clip, TimeSpan.FromSeconds(fadeTime));
        }

        /// <summary>
        /// The Upper methods need the upper controller, which exists only in two-body mode once
        /// SetSkinModel has run or IsTwoBodyPart has been set to true.
        /// </summary>
        public void StartClipUpper(string clipName)
        {
            mAnimationControllerUpper.StartClip(mSkinnedModel.AnimationClips[clipName]);
        }

        public void StartClipUpper(int index)
        {
            mAnimationControllerUpper.StartClip(mSkinnedModel.AnimationClips.Values[index]);
        }

        public void StartClipUpper(AnimationClip clip)
        {
            mAnimationControllerUpper.StartClip(clip);
        }

        public void PlayClipUpper(string clipName)
        {
            mAnimationControllerUpper.PlayClip(mSkinnedModel.AnimationClips[clipName]);
        }

        public void PlayClipUpper(AnimationClip clip)
        {
            mAnimationControllerUpper.PlayClip(clip);
        }

        public void CrossFadeUpper(AnimationClip clip, float fadeTime)
        {
            mAnimationControllerUpper.CrossFade(clip, TimeSpan.FromSeconds(fadeTime));
        }

        /// <summary>
        /// Pairs are appended, but PreDraw reads only the first pair.
        /// </summary>
        public void AddBlendIndices(int start, int end)
        {
            mBlendStartIndices.Add(start);
            mBlendEndIndices.Add(end);
        }

        /// <summary>
        /// Gives one line per bone, such as "0: name", so the indices can be used with
        /// AddAttachedPart or AddBlendIndices.
        /// </summary>
        public string GetBoneNames()
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < mSkinnedModel.SkeletonBones.Count; ++i)
            {
                sb.Append(i); sb.Append(": "); sb.Append(mSkinnedModel.SkeletonBones[i].Name); sb.Append("\n");
            }
            return sb.ToString();
        }

        public void SetAnimationFreezeTime(float time)
        {
            // This replaces any remaining freeze rather than adding to it.
            mAnimationFreezeTime = time;
        }

        //////////////////////////////////////////////////////////////////////////
        // Getter, Setter
        //////////////////////////////////////////////////////////////////////////

        public AnimationController AnimeController
        {
            get { return mAnimationController; }
        }

        public AnimationController AnimeController2
        {
            get { return mAnimationControllerUpper; }
        }

        public SkinnedModel SkinModel
        {
            get { return mSkinnedModel; }
        }

        public bool IsTwoBodyPart
        {
            get { return mIsTwoBodyPart; }
            set
            {
                mIsTwoBodyPart = value;
                // The first switch to true needs mSkinnedModel to be set; switching back to false
                // keeps the existing upper controller.
                if (mIsTwoBodyPart && mAnimationControllerUpper == null)
                {
                    mAnimationControllerUpper =
                        new AnimationController(mSkinnedModel.SkeletonBones);
                    mAnimationControllerUpper.TranslationInterpolation = InterpolationMode.Linear;
                    mAnimationControllerUpper.OrientationInterpolation = InterpolationMode.Linear;
                }
            }
        }

        public Matrix OffsetMatrix
        {
            get { return mOffsetMatrix; }
            // PreDraw passes this matrix to both controllers on every animation update.
            set { mOffsetMatrix = value; }
        }

        public int AttachMeshEntityCount
        {
            get { return mAttachedMeshEntities.Count; }
        }

        //////////////////////////////////////////////////////////////////////////
        // Member variables
        //////////////////////////////////////////////////////////////////////////

        List<TMeshEntity> mMeshEntities = new List<TMeshEntity>();
        TMaterialManager mMaterialManager;

        SkinnedModel mSkinnedModel;
        AnimationController mAnimationController;
        AnimationController mAnimationControllerUpper; // for upper body
        bool mIsTwoBodyPart;
        Matrix[] mBoneMatrices;
        Matrix[] mBindPoseTransforms;


        List<EffectParameter> mBoneParameters = new List<EffectParameter>();

        // Attach
        List<TMeshEntity> mAttachedMeshEntities = new List<TMeshEntity>();
        List<int> mAttachedBoneIndex = new List<int>();

        // Blend attach index
        List<int> mBlendStartIndices = new List<int>();
        List<int> mBlendEndIndices = new List<int>();

        Matrix mOffsetMatrix = Matrix.Identity;

        float mAnimationFreezeTime;
        /// <summary>
        /// Static, so the material key counter is shared by every instance.
        /// </summary>
        static int sIndex = 0;

        static TimeSpan sZeroTimeSpan = TimeSpan.FromSeconds(0);
        static int sUniqueIndex = 0;
        /// <summary>
        /// Update writes this value and PreDraw consumes it, then resets it to zero.
        /// </summary>
        TimeSpan mElapsedTime;
    }

}
