/*
 * Simple rigid body that integrates velocity, finds overlaps and moves in three phases per step:
 * PrepareCollisionPhase, then the ProcessCollisionWith calls, then ResolveCollisionResult. Between
 * these phases the body accumulates two things: a per-axis collision time, which scales how far it
 * moves along each axis, and a collision offset, which is added to its position at the end. Bodies
 * can nest. A body with child bodies is tested by recursing into those children, and one without
 * children by testing shape against shape. A body whose speed stays below TPhysicsWorld.sEpsilon
 * for sInactiveTurnCount steps goes inactive and skips integration until its velocity rises again.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Burst.Scene;
using Burst.Physics.Collision;

namespace Burst.Physics
{
    public class TBody
    {
        private bool mIsStatic = false;

        private object mData;
        /// <summary>
        /// Records whether an offset has been stored this step; PrepareCollisionPhase clears it, so
        /// the first AddCollisionOffset call replaces the offset rather than combining with it.
        /// </summary>
        private bool mHasFirstCollisionOffset = false;

        private int mGroupID;

        private TPhysicsWorld mPhysicsWorld;
        /// <summary>
        /// Counts consecutive steps with near-zero speed; it resets whenever the body moves.
        /// </summary>
        private int mInactiveTurnCount = 0;

        /// <summary>
        /// Shared by all bodies: the number of slow steps before a body goes to sleep.
        /// </summary>
        public static int sInactiveTurnCount = 3;


        private Vector3 mPosition = Vector3.Zero;
        private Matrix mRotation = Matrix.Identity;
        private Vector3 mScale = Vector3.One;

        private Vector3 mVelocity = Vector3.Zero;
        private Vector3 mForce = Vector3.Zero;
        private float mMass = 1f;
        /// <summary>
        /// Multiplies the X and Z velocity on each active step; Y is left undamped, so gravity
        /// keeps accumulating.
        /// </summary>
        private float mDampingFactor = 0.9f;

        /// <summary>
        /// The Position, Rotation and Scale setters set this flag, and PrepareCollisionPhase
        /// rebuilds the shapes only while it is set.
        /// </summary>
        private bool mIsTransformDirty = true;
        private BoundingBox mAABB = new BoundingBox();

        private List<TShape> mShapes = new List<TShape>();

        private List<TBody> mBodies = new List<TBody>();

        private Vector3 mCollisionOffset = Vector3.Zero;
        /// <summary>
        /// Holds the per-axis fraction of the step the body may travel; it is reset to one on each
        /// active step and only AddCollisionRecord lowers it.
        /// </summary>
        private Vector3 mCollisionTime = Vector3.Zero;

        private bool mIsActive = true;


        #region Properties:
        public Vector3 Position
        {
            get { return mPosition; }
            set { mPosition = value; mIsTransformDirty = true; }
        }
        public Matrix Rotation
        {
            get { return mRotation; }
            set { mRotation = value; mIsTransformDirty = true; }
        }
        public Vector3 Scale
        {
            get { return mScale; }
            set { mScale = value; mIsTransformDirty = true; }
        }

        public Vector3 Velocity
        {
            get { return mVelocity; }
            set { mVelocity = value; }
        }
        public Vector3 Force
        {
            get { return mForce; }
            set { mForce = value; }
        }
        public float Mass
        {
            get { return mMass; }
            // Zero mass makes the body static; setting a nonzero mass afterwards does not clear
            // IsStatic.
            set { mMass = value; if (mMass == 0f) { mIsStatic = true; } }
        }

        public BoundingBox AABB
        {
            get { return mAABB; }
        }

        public bool IsStatic
        {
            get { return mIsStatic; }
            set { mIsStatic = value; }
        }

        public object Data
        {
            get { return mData; }
            set { mData = value; }
        }

        public List<TBody> Bodies
        {
            get { return mBodies; }
        }

        public List<TShape> Shapes
        {
            get { return mShapes; }
        }

        public int GroupID
        {
            get { return mGroupID; }
            set { mGroupID = value; }
        }
        public TPhysicsWorld PhysicsWorld
        {
            get { return mPhysicsWorld; }
            set { mPhysicsWorld = value; }
        }
        public bool IsActive
        {
            get { return mIsActive; }
            set { mIsActive = value;}

        }

        #endregion

        public TBody() { }
        public TBody(Vector3 position, Matrix rotation, float mass)
        {
            mPosition = position;
            mRotation = rotation;
            mMass = mass;
        }

        /// <summary>
        /// Updates this body's own shapes, then child bodies recursively, then rebuilds the box
        /// from its own shapes only. Child bodies' boxes are not merged in, and a body with no
        /// shapes keeps its previous box.
        /// </summary>
        public void UpdateShapes()
        {
            mIsTransformDirty = false;
            for (int i = 0; i < mShapes.Count; i++)
            {
                mShapes[i].Update();
            }
            for (int i = 0; i < mBodies.Count; i++)
            {
                mBodies[i].UpdateShapes();
            }
            if (mShapes.Count > 0)
            {
                mAABB = mShapes[0].AABB;
                if (mShapes.Count > 1)
                {
                    for (int i = 1; i < mShapes.Count; i++)
                    {
                        BoundingBox shapeAABB = mShapes[i].AABB;
                        BoundingBox.CreateMerged(ref mAABB, ref shapeAABB, out mAABB);
                    }
                }
            }
        }

        /// <summary>
        /// Merges into the existing box, which starts as a default box at the origin, so the box
        /// includes the origin until UpdateShapes rebuilds it from the shapes alone.
        /// </summary>
        public void AddShape(TShape shape)
        {
            mShapes.Add(shape);
            shape.Body = this;
            BoundingBox shapeAABB = shape.AABB;
            BoundingBox.CreateMerged(ref mAABB, ref shapeAABB, out mAABB);
        }
        public void AddBody(TBody body)
        {
            mBodies.Add(body);
        }
        public void RemoveBody(TBody body)
        {
            mBodies.Remove(body);
        }

        /// <summary>
        /// Sweeps this body's box along its velocity over dt against each candidate's box. On a hit
        /// it descends into the candidate's child bodies if there are any, and otherwise tests
        /// against the candidate's shapes.
        /// </summary>
        public void ProcessCollisionWithStaticBodies(List<TBody> bodies, float dt)
        {
            for (int i = 0; i < bodies.Count; i++)
            {
                float u0 = 0f, u1 = 0f;
                if (TCollisionHelper.AABBSweep(ref bodies[i].mAABB, ref mAABB, mVelocity, dt, ref u0, ref u1))
                {
                    if (bodies[i].mBodies.Count > 0)
                    {
                        ProcessCollisionWithStaticBodies(bodies[i].mBodies, dt);
                    }
                    else
                    {
                        ProcessCollisionWithStaticShapes(bodies[i].mShapes, dt);
                    }
                }
            }
        }
        public void ProcessCollisionWithStaticShapes(List<TShape> shapes, float dt)
        {
            for (int i = 0; i < mShapes.Count; ++i)
            {
                for (int j = 0; j < shapes.Count; ++j)
                {
                    mShapes[i].ProcessCollisionWithStaticShape(shapes[j], dt);
                }
            }
        }
        /// <summary>
        /// Works like the static version but skips this body itself, compared by reference, at
        /// every level of the recursion.
        /// </summary>
        public void ProcessCollisionWithDynamicBodies(List<TBody> bodies, float dt)
        {
            for (int i = 0; i < bodies.Count; i++)
            {
                if (bodies[i] != this)
                {
                    float u0 = 0f, u1 = 0f;
                    if (TCollisionHelper.AABBSweep(ref bodies[i].mAABB, ref mAABB, mVelocity, dt, ref u0, ref u1))
                    {
                        if (bodies[i].mBodies.Count > 0)
                        {
                            ProcessCollisionWithDynamicBodies(bodies[i].mBodies, dt);
                        }
                        else
                        {
                            ProcessCollisionWithDynamicShapes(bodies[i].mShapes, dt);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Tests each of this body's shapes against each given shape, so the cost grows with the
        /// product of the two counts.
        /// </summary>
        public void ProcessCollisionWithDynamicShapes(List<TShape> shapes, float dt)
        {
            for (int i = 0; i < mShapes.Count; ++i)
            {
                for (int j = 0; j < shapes.Count; ++j)
                {
                    mShapes[i].ProcessCollisionWithDynamicShape(shapes[j], dt);
                }
            }
        }
        /// <summary>
        /// Example: current (1, 1, 1) and time (0.4, 2, -0.1) give (0.4, 1, 0).
        /// </summary>
        public void AddCollisionRecord(ref Vector3 time)
        {
            // narrow the range
            mCollisionTime.X = Math.Max(0, Math.Min(mCollisionTime.X, time.X));
            mCollisionTime.Y = Math.Max(0, Math.Min(mCollisionTime.Y, time.Y));
            mCollisionTime.Z = Math.Max(0, Math.Min(mCollisionTime.Z, time.Z));
        }


        /// <summary>
        /// Runs first in each step. Even an inactive body refreshes dirty shapes here, but only an
        /// active one damps, integrates and resets its collision state.
        /// </summary>
        public void PrepareCollisionPhase(float dt)
        {
            if (mIsTransformDirty)
            {
                UpdateShapes();
            }

            //wake up
            if (!mIsActive && mVelocity.LengthSquared() > TPhysicsWorld.sEpsilon)
            {
                mIsActive = true;
            }

            //dynamic bodies
            if (mIsActive)
            {
                //prepare for collision phase
                mCollisionTime = Vector3.One;

                //update velocity
                mVelocity.X = mVelocity.X * mDampingFactor;
                mVelocity.Z = mVelocity.Z * mDampingFactor;

                // Explicit Euler step: gravity plus force divided by mass, times dt. The force is
                // cleared afterwards, so it applies for one step only.
                mVelocity.X += (TPhysicsWorld.sGravity.X + mForce.X / mMass) * dt;
                mVelocity.Y += (TPhysicsWorld.sGravity.Y + mForce.Y / mMass) * dt;
                mVelocity.Z += (TPhysicsWorld.sGravity.Z + mForce.Z / mMass) * dt;

                mForce.X = 0f;
                mForce.Y = 0f;
                mForce.Z = 0f;

                // Example with sInactiveTurnCount at 3: three consecutive slow steps put the body
                // to sleep and reset the count, and any faster step resets the count earlier.
                if (mVelocity.LengthSquared() < TPhysicsWorld.sEpsilon)
                {
                    ++mInactiveTurnCount;
                    if (mInactiveTurnCount >= sInactiveTurnCount)
                    {
                        mIsActive = false;
                        mInactiveTurnCount = 0;
                    }
                }
                else
                {
                    mInactiveTurnCount = 0;
                }

                mHasFirstCollisionOffset = false;
                mCollisionOffset = Vector3.Zero;
            }
        }
        /// <summary>
        /// Moves each axis by velocity times dt times that axis's collision time, so an axis with
        /// time 0.5 moves half a step. Axes whose time fell below epsilon also lose their velocity.
        /// The gathered offset is added last, and the shapes are refreshed from the new position.
        /// </summary>
        public void ResolveCollisionResult(float dt)
        {
            mPosition.X += mVelocity.X * dt * mCollisionTime.X;
            mPosition.Y += mVelocity.Y * dt * mCollisionTime.Y;
            mPosition.Z += mVelocity.Z * dt * mCollisionTime.Z;

            if (mCollisionTime.X < TPhysicsWorld.sEpsilon)
            {
                mVelocity.X = 0f;
            }
            if (mCollisionTime.Y < TPhysicsWorld.sEpsilon)
            {
                mVelocity.Y = 0f;
            }
            if (mCollisionTime.Z < TPhysicsWorld.sEpsilon)
            {
                mVelocity.Z = 0f;
            }

            if (mCollisionOffset.LengthSquared() > 0f)
            {
                mPosition.X += mCollisionOffset.X;
                mPosition.Y += mCollisionOffset.Y;
                mPosition.Z += mCollisionOffset.Z;
            }

            UpdateShapes();
        }

        /// <summary>
        /// Only contacts with static bodies count. The first depth is taken whole, and after that
        /// each axis keeps whichever component has the larger magnitude; for example, (0.2, 0,
        /// -0.1) then (-0.3, 0.05, 0) gives (-0.3, 0.05, -0.1).
        /// </summary>
        public void AddCollisionOffset(ref Vector3 depth,TShape shape)
        {
            if (shape.Body.IsStatic)
            {

                if (!mHasFirstCollisionOffset)
                {
                    mHasFirstCollisionOffset = true;
                    mCollisionOffset = depth;
                }
                else
                {
                    mCollisionOffset.X = Math.Abs(depth.X) > Math.Abs(mCollisionOffset.X) ? depth.X : mCollisionOffset.X;
                    mCollisionOffset.Y = Math.Abs(depth.Y) > Math.Abs(mCollisionOffset.Y) ? depth.Y : mCollisionOffset.Y;
                    mCollisionOffset.Z = Math.Abs(depth.Z) > Math.Abs(mCollisionOffset.Z) ? depth.Z : mCollisionOffset.Z;
                }
            }


        }

        /// <summary>
        /// Unlike the overload above, later depths are summed per axis, whatever kind of body was
        /// hit.
        /// </summary>
        public void AddCollisionOffset(ref Vector3 depth)
        {
            if (!mHasFirstCollisionOffset)
            {
                mHasFirstCollisionOffset = true;
                mCollisionOffset = depth;
            }
            else
            {
                mCollisionOffset.X += depth.X;
                mCollisionOffset.Y += depth.Y;
                mCollisionOffset.Z += depth.Z;
            }
        }

        /// <summary>
        /// Overwrites the offset without setting mHasFirstCollisionOffset, so a later
        /// AddCollisionOffset call in the same step still replaces it.
        /// </summary>
        public void AddCollisionOffsetDirect(ref Vector3 depth)
        {
            mCollisionOffset.X =depth.X;
            mCollisionOffset.Y =depth.Y;
            mCollisionOffset.Z =depth.Z;
        }


        /// <summary>
        /// Enable and Disable only toggle the static flag; the active and sleep state is untouched.
        /// </summary>
        public void Enable()
        {
            mIsStatic = false;
        }

        public void Disable()
        {
            mIsStatic = true;
        }
    }
}
