/*
 * Scene node that drives a skinned mesh and keeps rigid mesh entities attached to its bones. Each
 * Update advances the skin mesh, then copies each tracked bone's world transform into the
 * LocalTransform of every entity attached to that bone. Bone indices and their entity lists live
 * in two parallel lists that share positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Burst.Scene;

namespace Burst.Graphics
{
    public class TCharacterNode:TSceneNode
    {
        #region Private Fields
        private TSkinMeshEntity mSkinMeshEntity;
        /// <summary>
        /// Position k here matches position k in mMeshPartEntities; AddMeshPartEntities keeps each
        /// bone index at most once.
        /// </summary>
        private List<int> mBoneIndices = new List<int>();
        private List<List<TMeshEntity>> mMeshPartEntities = new List<List<TMeshEntity>>();

        #endregion

        #region Construction and Destruction
        public TCharacterNode(string name) : base(name)
        {
            
        }
        public TCharacterNode(string name, TSkinMeshEntity skinMeshEntity)
            : base(name)
        {
            mSkinMeshEntity = skinMeshEntity;
            AddEntity(mSkinMeshEntity);
        }
        #endregion

        #region Public Methods
        public override void Update(float dt)
        {
            base.Update(dt);
            // The skin mesh is used without a null check, so a node made with the name-only
            // constructor needs SkinMeshEntity set before its first Update.
            mSkinMeshEntity.Update(dt);
            for (int k = 0; k < mBoneIndices.Count; k++)
            {
                Matrix worldMatrix;
                mSkinMeshEntity.GetBoneWorldTransform(mBoneIndices[k], out worldMatrix);
                for (int j = 0; j < mMeshPartEntities[k].Count; j++)
                {
                    mMeshPartEntities[k][j].LocalTransform = worldMatrix;
                }
            }
        }

        public void AddMeshPartEntities(int boneIndex, List<TMeshEntity> meshEntities)
        {
            if (mBoneIndices.Contains(boneIndex))
            {
                int index = mBoneIndices.IndexOf(boneIndex);
                mMeshPartEntities[index].AddRange(meshEntities);
            }
            else
            {
                mBoneIndices.Add(boneIndex);
                // A new bone stores the caller's list object itself, so later changes to that list
                // change what this bone drives; an existing bone copies the items in instead.
                mMeshPartEntities.Add(meshEntities);
            }
            for (int i = 0; i < meshEntities.Count; i++)
            {
                AddEntity(meshEntities[i]);
            }
        }
        #endregion

        #region Property
        public TSkinMeshEntity SkinMeshEntity
        {
            get { return mSkinMeshEntity; }
            set
            {
                if (mSkinMeshEntity != null)
                {
                    RemoveEntity(mSkinMeshEntity);
                }
                mSkinMeshEntity = value;
                AddEntity(mSkinMeshEntity);
            }
        }
        #endregion
    }
}
