/*
 * Axis-aligned box collider attached to a physics body. The box is a local center plus half
 * extent; Update turns it into a world box from the body's position and per-axis scale, ignoring
 * rotation. The collision methods sweep this box against another shape's box along the body's
 * velocity, then either push the body out of an overlap through AddCollisionOffset or report
 * per-axis motion factors through AddCollisionRecord. Update must run for both shapes before any
 * test, because the tests read the world center, extent and box it fills.
 */
using System;
#region Using Statements
using Microsoft.Xna.Framework;
using Burst.Physics.Collision;
using Microsoft.Xna.Framework.Graphics;
#endregion

namespace Burst.Physics
{
    public class TShape
    {
        /// <summary>
        /// Holds local coordinates after construction and world coordinates once Update has run
        /// with a body.
        /// </summary>
        protected BoundingBox mAABB;
        private bool mIsEnabled = true;

        private TBody mBody;
        protected Vector3 mLocalCenter = Vector3.Zero;
        /// <summary>
        /// World center and extent stay at zero and one until Update runs with a body set.
        /// </summary>
        protected Vector3 mWorldCenter = Vector3.Zero;
        protected Vector3 mLocalExtent = Vector3.One;
        protected Vector3 mWorldExtent = Vector3.One;


        public TShape(Vector3 extent)
        {
            mLocalExtent = extent;
            // Extent is a half size: extent (1,2,1) gives a box from (-1,-2,-1) to (1,2,1).
            mAABB = new BoundingBox(mLocalCenter - extent, mLocalCenter + extent);
        }
        public TShape(Vector3 position, Vector3 extent)
        {
          
            mLocalCenter = position;
            mLocalExtent = extent;
            mAABB = new BoundingBox(mLocalCenter - extent,mLocalCenter + extent);
        }

        public virtual void Update()
        {
            // Without a body the box keeps its last values.
            if (mBody != null)
            {
                mWorldCenter.X = mBody.Position.X + mLocalCenter.X;
                mWorldCenter.Y = mBody.Position.Y + mLocalCenter.Y;
                mWorldCenter.Z = mBody.Position.Z + mLocalCenter.Z;
                // Example: body at (10,0,0) with scale (2,1,1), local center (0,1,0) and extent
                // (1,1,1) gives world center (10,1,0), extent (2,1,1) and a box from (8,0,-1) to
                // (12,2,1).
                mWorldExtent.X = mLocalExtent.X * mBody.Scale.X;
                mWorldExtent.Y = mLocalExtent.Y * mBody.Scale.Y;
                mWorldExtent.Z = mLocalExtent.Z * mBody.Scale.Z;
                mAABB.Min.X = mWorldCenter.X - mWorldExtent.X;
                mAABB.Min.Y = mWorldCenter.Y - mWorldExtent.Y;
                mAABB.Min.Z = mWorldCenter.Z - mWorldExtent.Z;
                mAABB.Max.X = mWorldCenter.X + mWorldExtent.X;
                mAABB.Max.Y = mWorldCenter.Y + mWorldExtent.Y;
                mAABB.Max.Z = mWorldCenter.Z + mWorldExtent.Z;
            }
        }

        public bool IsIntersect(TShape shape)
        {
            // Compares the boxes as of each shape's last Update.
            return mAABB.Intersects(shape.mAABB);
        }

        public void Enable()
        {
            mIsEnabled = true;
        }

        public void Disable()
        {
            mIsEnabled = false;
        }

        public void ProcessCollision(TShape shape, float dt)
        {
        }
        public void ProcessCollisionWithStaticShape(TShape shape, float dt)
        {
            // The body is read without a null check, so one must be assigned before collisions are
            // processed.
            Vector3 velocity = mBody.Velocity;
            float t1, t2;
            t1 = 0; t2 = 1;

            // Nothing is recorded when the sweep misses or none of the branches below applies.
            if (TCollisionHelper.AABBSweep(ref shape.mAABB, ref mAABB, velocity, dt, ref t1, ref t2))
            {
                Vector3 dist = shape.mWorldCenter - mWorldCenter;
                Vector3 vDepth = new Vector3();
                // Per-axis gap between the boxes: centers 1.5 apart on X with half extents 1 and 1
                // give -0.5, so a negative value means overlap on that axis.
                vDepth.X = Math.Abs(dist.X) - (mWorldExtent.X + shape.mWorldExtent.X);
                vDepth.Y = Math.Abs(dist.Y) - (mWorldExtent.Y + shape.mWorldExtent.Y);
                vDepth.Z = Math.Abs(dist.Z) - (mWorldExtent.Z + shape.mWorldExtent.Z);
                // Gaps whose square is under sEpsilon count as exactly zero, so faces that only
                // touch are not treated as overlapping.
                if (vDepth.X * vDepth.X < TPhysicsWorld.sEpsilon)
                {
                    vDepth.X = 0.0f;
                }
                if (vDepth.Y * vDepth.Y < TPhysicsWorld.sEpsilon)
                {
                    vDepth.Y = 0.0f;
                }
                if (vDepth.Z * vDepth.Z < TPhysicsWorld.sEpsilon)
                {
                    vDepth.Z = 0.0f;
                }
                if (vDepth.X < 0.0f && vDepth.Y < 0.0f && vDepth.Z < 0.0f)
                {

                    Vector3 collisionNormal = dist;
                    collisionNormal.Normalize();

                    vDepth.X = Math.Abs(vDepth.X);
                    vDepth.Y = Math.Abs(vDepth.Y);
                    vDepth.Z = Math.Abs(vDepth.Z);

                    // The axis with the smallest penetration is chosen; if no axis is strictly
                    // smallest, for example equal X and Y depths, the Z branch runs.
                    if (vDepth.X < vDepth.Y && vDepth.X < vDepth.Z)
                    {
                        // The push is twice the depth against the direction to the other shape:
                        // dist (1.5,0,0) with X depth 0.5 gives an offset of (-1,0,0).
                        collisionNormal.X = collisionNormal.X * (-vDepth.X * 2);
                        collisionNormal.Y = 0;
                        collisionNormal.Z = 0;
                    }
                    else if (vDepth.Y < vDepth.X && vDepth.Y < vDepth.Z)
                    {
                        collisionNormal.X = 0;
                        collisionNormal.Y = collisionNormal.Y * (-vDepth.Y * 2);
                        collisionNormal.Z = 0;
                    }
                    else
                    {
                        collisionNormal.X = 0;
                        collisionNormal.Y = 0;
                        collisionNormal.Z = collisionNormal.Z * (-vDepth.Z * 2);
                    }

                    mBody.AddCollisionOffset(ref collisionNormal);
                    Vector3 result = Vector3.Zero;
                    // The record holds 0 on the pushed axis and 1 on the others, so (-1,0,0) gives
                    // (0,1,1); an axis whose normalized distance was zero yields no push and stays
                    // 1.
                    result.X = Math.Abs(collisionNormal.X) > 0 ? 0 : 1;
                    result.Y = Math.Abs(collisionNormal.Y) > 0 ? 0 : 1;
                    result.Z = Math.Abs(collisionNormal.Z) > 0 ? 0 : 1;
                    mBody.AddCollisionRecord(ref result);
                    return;
                    
                }
                
                // Contact at the start of the sweep while touching or overlapping: axes whose gap
                // lies in [0, sEpsilon) and whose distance and velocity share a sign get t1, the
                // rest get 1; the X test also accepts a zero product.
                if (t1 < TPhysicsWorld.sEpsilon)
                {
                    if (vDepth.X < TPhysicsWorld.sEpsilon && vDepth.Y < TPhysicsWorld.sEpsilon && vDepth.Z < TPhysicsWorld.sEpsilon)
                    {
                        if (vDepth.X >= 0 && vDepth.X < TPhysicsWorld.sEpsilon && dist.X * velocity.X >= 0)
                            vDepth.X = t1;
                        else
                            vDepth.X = 1f;
                        if (vDepth.Y >= 0 && vDepth.Y < TPhysicsWorld.sEpsilon && dist.Y * velocity.Y > 0)
                            vDepth.Y = t1;
                        else
                            vDepth.Y = 1f;
                        if (vDepth.Z >= 0 && vDepth.Z < TPhysicsWorld.sEpsilon && dist.Z * velocity.Z > 0)
                            vDepth.Z = t1;
                        else
                            vDepth.Z = 1f;

                        mBody.AddCollisionRecord(ref vDepth);
                        return;
                    }
                }
                else if (t1 < 1f && t1 > 0)
                {
                    velocity.Normalize();

                    vDepth.X = 1f - Math.Abs(velocity.X) * (1f - t1);
                    vDepth.Y = 1f - Math.Abs(velocity.Y) * (1f - t1);
                    vDepth.Z = 1f - Math.Abs(velocity.Z) * (1f - t1);

                    mBody.AddCollisionRecord(ref vDepth);
                }
            }
            
        }

        public void ProcessCollisionWithDynamicShape(TShape shape, float dt)
        {

            Vector3 velocity = mBody.Velocity;
            float t1, t2;
            t1 = 0; t2 = 1;

            if (TCollisionHelper.AABBSweep(ref shape.mAABB, ref mAABB, velocity, dt, ref t1, ref t2))
            {
                Vector3 dist = shape.mWorldCenter - mWorldCenter;
                Vector3 vDepth = new Vector3();
                vDepth.X = Math.Abs(dist.X) - (mWorldExtent.X + shape.mWorldExtent.X);
                vDepth.Y = Math.Abs(dist.Y) - (mWorldExtent.Y + shape.mWorldExtent.Y);
                vDepth.Z = Math.Abs(dist.Z) - (mWorldExtent.Z + shape.mWorldExtent.Z);
                // Unlike the static case, small gaps are not snapped to zero and the push below is
                // the depth itself rather than twice it: X depth 0.5 gives offset (-0.5,0,0).
                if (vDepth.X < 0.0f && vDepth.Y < 0.0f && vDepth.Z < 0.0f)
                {

                    Vector3 collisionNormal = dist;
                    collisionNormal.Normalize();

                    vDepth.X = Math.Abs(vDepth.X);
                    vDepth.Y = Math.Abs(vDepth.Y);
                    vDepth.Z = Math.Abs(vDepth.Z);

                    if (vDepth.X < vDepth.Y && vDepth.X < vDepth.Z)
                    {
                        collisionNormal.X = collisionNormal.X * (-vDepth.X);
                        collisionNormal.Y = 0;
                        collisionNormal.Z = 0;
                    }
                    else if (vDepth.Y < vDepth.X && vDepth.Y < vDepth.Z)
                    {
                        collisionNormal.X = 0;
                        collisionNormal.Y = collisionNormal.Y * (-vDepth.Y);
                        collisionNormal.Z = 0;
                    }
                    else
                    {
                        collisionNormal.X = 0;
                        collisionNormal.Y = 0;
                        collisionNormal.Z = collisionNormal.Z * (-vDepth.Z);
                    }

                    mBody.AddCollisionOffset(ref collisionNormal);
                    Vector3 result = Vector3.Zero;
                    result.X = Math.Abs(collisionNormal.X) > 0 ? 0 : 1;
                    result.Y = Math.Abs(collisionNormal.Y) > 0 ? 0 : 1;
                    result.Z = Math.Abs(collisionNormal.Z) > 0 ? 0 : 1;
                    mBody.AddCollisionRecord(ref result);

                    return;
                }
                if (t1 < TPhysicsWorld.sEpsilon)
                {
                    if (vDepth.X < TPhysicsWorld.sEpsilon && vDepth.Y < TPhysicsWorld.sEpsilon && vDepth.Z < TPhysicsWorld.sEpsilon)
                    {
                        // Here the distance and velocity product must exceed sEpsilon, so slow or
                        // sideways motion leaves the axis at 1.
                        if (vDepth.X >= 0 && vDepth.X < TPhysicsWorld.sEpsilon && dist.X * velocity.X > TPhysicsWorld.sEpsilon)
                            vDepth.X = t1;
                        else
                            vDepth.X = 1f;
                        if (vDepth.Y >= 0 && vDepth.Y < TPhysicsWorld.sEpsilon && dist.Y * velocity.Y > TPhysicsWorld.sEpsilon)
                            vDepth.Y = t1;
                        else
                            vDepth.Y = 1f;
                        if (vDepth.Z >= 0 && vDepth.Z < TPhysicsWorld.sEpsilon && dist.Z * velocity.Z > TPhysicsWorld.sEpsilon)
                            vDepth.Z = t1;
                        else
                            vDepth.Z = 1f;

                        mBody.AddCollisionRecord(ref vDepth);
                        return;
                    }
                }
                else if (t1 < 1f)
                {
                    velocity.Normalize();
                    vDepth.X = 1f - Math.Abs(velocity.X) * (1f - t1);
                    vDepth.Y = 1f - Math.Abs(velocity.Y) * (1f - t1);
                    vDepth.Z = 1f - Math.Abs(velocity.Z) * (1f - t1);
                    mBody.AddCollisionRecord(ref vDepth);
                }
            }

        }
        public virtual bool IsCollideWithRay(ref Ray ray,ref Nullable<float> t)
        {
            // Ray.Intersects gives the distance along the ray to the box, or null on a miss; t
            // receives it either way.
            t = ray.Intersects(mAABB);
            if (t.HasValue)
            {
                return true;
            }
            return false;
        }

        #region Property
        public bool IsEnabled
        {
            get
            {
                return mIsEnabled;
            }
        }

        public TBody Body
        {
            get { return mBody; }
            set { mBody = value; }
        }

        public BoundingBox AABB
        {
            get
            {
                return mAABB;
            }
        }
        #endregion
    }
}
