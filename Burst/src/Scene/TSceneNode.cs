/*
 * Scene-graph node that owns a list of entities and keeps bounding volumes for culling. Adding or
 * removing entities grows a local bounding sphere and merges their boxes into a local box. Each
 * transform update moves the sphere to the derived position and rebuilds a world-space box from
 * the local box's corners. Update forwards the frame time to the base and then to each entity.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.Scene
{
    public class TSceneNode : TNode
    {
        protected BoundingBox mAABB;
        protected BoundingBox mTransformedAABB;
        protected BoundingSphere mBoundingSphere;

        private bool mIsVisible = true;
        private List<TEntity> mEntities = new List<TEntity>();

        private float mOriginalRadius = 1.0f;
        /// <summary>
        /// Scratch buffer shared by all nodes for corner transforms, so
        /// UpdateBoundingSpherePosition must not run on two nodes at the same time.
        /// </summary>
        private static Vector3[] sCorners = new Vector3[8];

        public TSceneNode(string name) 
            :base(name)
        {
            mBoundingSphere = new BoundingSphere(Vector3.Zero, 1.0f);
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            for (int i = 0; i < mEntities.Count; ++i) mEntities[i].Update(dt);
        }

        /// <summary>
        /// Null or already-added entities are ignored; otherwise the entity is parented to this
        /// node and the bounds regrown.
        /// </summary>
        public void AddEntity(TEntity entity)
        {
            if(entity != null && !mEntities.Contains(entity))
            {
                mEntities.Add(entity);
                entity.SetParentNode(this);
                UpdateBoundingSphere();
            }
        }

        public void AddEntities(List<TEntity> entities)
        {
            // Duplicates are skipped and the bounds are recomputed once after the loop rather than
            // per entity.
            for(int i = 0; i < entities.Count; ++i)
            {
                if(!mEntities.Contains(entities[i]))
                {
                    mEntities.Add(entities[i]);
                    entities[i].SetParentNode(this);
                }
            }
            UpdateBoundingSphere();
        }

        public void RemoveEntity(TEntity entity)
        {
            mEntities.Remove(entity);
            UpdateBoundingSphere();
        }

        public void ClearEntities()
        {
            for (int i = 0; i < mEntities.Count; ++i)
                mEntities[i].SetParentNode(null);
            mEntities.Clear();
            // Resets to a default sphere with zero center and zero radius; mOriginalRadius and
            // mAABB keep their earlier values.
            mBoundingSphere = new BoundingSphere();
        }

        /// <summary>
        /// Grows the radius from its previous unscaled value to enclose each entity sphere measured
        /// from this sphere's center: radius 1 and an entity 3 away with radius 2 give 5. That
        /// unscaled value is stored, then multiplied by the scale length, so (1,1,1) gives about
        /// 8.66. Because each call starts from the last result, the radius never shrinks here.
        /// </summary>
        public virtual void UpdateBoundingSphere()
        {
            mBoundingSphere.Radius = mOriginalRadius;
            foreach(var entity in mEntities)
            {
                mBoundingSphere.Radius = Math.Max(mBoundingSphere.Radius, (mBoundingSphere.Center - entity.BoundingSphereVolume.Center).Length() + entity.BoundingSphereVolume.Radius);
                mAABB = BoundingBox.CreateMerged(mAABB, entity.AABB);
            }

            mOriginalRadius = mBoundingSphere.Radius;
            mBoundingSphere.Radius *= mScale.Length();
        }

        public void UpdateBoundingSpherePosition()
        {
            mBoundingSphere.Center = mDerivedPosition;

            // All eight local corners go through the world transform and the box is rebuilt from
            // their component-wise min and max, so a rotated box still ends up axis-aligned in
            // world space.
            var worldTransform = WorldTransform;
            mAABB.GetCorners(sCorners);
            Vector3.Transform(sCorners, ref worldTransform, sCorners);
            Vector3 tMin = sCorners[0], tMax = sCorners[0];
            for (int i = 1; i < sCorners.Length; ++i)
            {
                tMin = Vector3.Min(tMin, sCorners[i]);
                tMax = Vector3.Max(tMax, sCorners[i]);
            }
            
            mTransformedAABB = new BoundingBox(tMin, tMax);
        }

        public void SetScale(Vector3 scale)
        {
            mScale = scale;
            RequireUpdate();
            // The radius scales by the length of the scale vector: unscaled radius 5 with scale
            // (2,2,1) gives 15.
            mBoundingSphere.Radius = mOriginalRadius * (float)Math.Sqrt(scale.X * scale.X + scale.Y * scale.Y + scale.Z * scale.Z);
        }

        public void SetScale(float scale)
        {
            mScale = new Vector3(scale);
            RequireUpdate();
            // A uniform scale multiplies the unscaled radius directly: radius 5 with scale 2 gives
            // 10.
            mBoundingSphere.Radius = mOriginalRadius * scale;
        }

        protected override void UpdateTransform()
        {
            // Refreshes the sphere center and the world-space box each time the transform is
            // updated.
            UpdateBoundingSpherePosition();
        }

        public BoundingSphere BoundingSphereVolume
        {
            get { return mBoundingSphere; }
            set { mBoundingSphere = value; }
        }

        public BoundingBox AABB
        {
            get { return mAABB; }
        }

        public BoundingBox TransformedAABB
        {
            get { return mTransformedAABB; }
        }

        public List<TEntity> Entities
        {
            get { return mEntities; }
        }

        public int EntityCount
        {
            get { return mEntities.Count; }
        }

        public bool Visible
        {
            get { return mIsVisible; }
            set { mIsVisible = value; }
        }
    }
}
