/*
 * Follows a scene node through a damped spring. Each Update computes where the camera should sit
 * from the node's position and rotation, then pulls the current position toward it using
 * stiffness, damping and mass. It then marks the view matrices outdated. UpdateMatrices builds the
 * view from the current position toward a look-at point offset from the node, and derives the
 * camera rotation from it. Without a node the target equals the current position, so the spring
 * only slows any leftover velocity.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.Scene
{
    public class TChaseCamera : TCamera
    {
        #region Declare Variables
        private TSceneNode mChaseNode;
        /// <summary>
        /// These are the spring constants in force = -stiffness * stretch - damping * velocity and
        /// acceleration = force / mass. With the defaults, critical damping is 2*sqrt(1500*50) ≈
        /// 548, so 600 settles without overshoot.
        /// </summary>
        private float mStiffness = 1500.0f;
        private float mDamping = 600.0f;
        private float mMass = 50.0f;

        /// <summary>
        /// The position offset is rotated with the node when mIsAlwaysLookAtBack is set. The
        /// look-at offset is always added in world axes.
        /// </summary>
        private Vector3 mPositionOffset = new Vector3(0, 5, 10);
        private Vector3 mLookAtOffset = new Vector3(0, 3, 0);
        private bool mIsChaseNode = true;
        private bool mIsAlwaysLookAtBack = true;

        private Vector3 mVelocity = Vector3.Zero;
        /// <summary>
        /// Target position computed by CalculatePositions; the spring pulls mPosition toward it.
        /// </summary>
        private Vector3 mOriginalPosition = Vector3.Zero;
        private Vector3 mLookAtPosition = Vector3.Zero;

        private Vector3 mUpVector = Vector3.UnitY;
        #endregion

        #region Constructor and Destructor
        public TChaseCamera()
        {
            this.Reset();
        }

        public TChaseCamera(TSceneNode node)
        {
            this.mChaseNode = node;
            this.Reset();
        }
        #endregion

        #region Update Method
        public override void Update(float dt)
        {
            // A zero or negative step is ignored, so the integration never runs backwards.
            if (dt <= 0)
            {
                return;
            }

            CalculatePositions();

            Vector3 stretch = this.mPosition - this.mOriginalPosition;
            // With the defaults, a camera at rest 1 unit from its target feels force 1500 toward
            // it, giving acceleration 30. Over dt 0.016 that gives velocity 0.48 and a move of
            // about 0.0077. Velocity is updated before position.
            Vector3 force = -this.mStiffness * stretch - this.mDamping * this.mVelocity;
            Vector3 acceleration = force / this.mMass;
            this.mVelocity += acceleration * dt;
            Position += this.mVelocity * dt;
            this.mIsMatricesOutdated = true;
            base.Update(dt);
        }

        public override void UpdateMatrices()
        {
            // CreateLookAt needs a non-zero direction, and equal points would produce NaN, so this
            // throws instead.
            if (this.Position == mLookAtPosition)
            {
                throw new InvalidOperationException("Position not valid!");
            }
            Matrix.CreateLookAt(ref this.mPosition, ref this.mLookAtPosition, ref this.mUpVector, out this.mView);
            this.mFrustum.Matrix = this.mView * this.mProjection;

            Vector3 unusedScale, unusedPosition;
            // The inverse of the view is the camera's world transform, and its rotation becomes
            // mRotation; scale and translation are discarded.
            Matrix.Invert(this.mView).Decompose(out unusedScale, out this.mRotation, out unusedPosition);
            this.mIsMatricesOutdated = false;
        }
        #endregion

        #region Reset method
        /// <summary>
        /// Snaps to the target with zero velocity so the spring starts at rest, and copies the
        /// node's orientation when a node is set. The ChaseNode setter calls this, so the camera
        /// jumps to a new node instead of swinging over.
        /// </summary>
        public void Reset()
        {
            CalculatePositions();
            this.Position = this.mOriginalPosition;
            this.mVelocity = Vector3.Zero;
            if (this.mChaseNode != null)
            {
                this.Rotation = Quaternion.CreateFromRotationMatrix(this.mChaseNode.Rotation);
            }
        }
        #endregion

        protected void CalculatePositions() //PrivateAPI
        {
            if (this.mChaseNode != null)
            {
                if (this.mIsAlwaysLookAtBack)
                {
                    this.mOriginalPosition = this.mChaseNode.Position +
                                             Vector3.TransformNormal(this.mPositionOffset, this.mChaseNode.Rotation);
                }
                else
                {
                    this.mOriginalPosition = this.mChaseNode.Position + this.mPositionOffset;
                }

                this.mLookAtPosition = this.mChaseNode.Position + this.mLookAtOffset;
            }
            else
            {
                // With no node, the target equals the current position, so stretch is zero and
                // mLookAtPosition keeps its last value.
                this.mOriginalPosition = this.mPosition;
            }

            // Checking here makes a NaN from the node or offsets surface as an exception before it
            // enters the spring state, where it would carry into velocity and position.
            if (float.IsNaN(this.mOriginalPosition.X) || float.IsNaN(this.mOriginalPosition.Y) ||
                float.IsNaN(this.mOriginalPosition.Z)
                || float.IsNaN(this.mLookAtPosition.X) || float.IsNaN(this.mLookAtPosition.Y) ||
                float.IsNaN(this.mLookAtPosition.Z))
            {
                throw new InvalidOperationException("NaN appears!");
            }
            //else do nothing
        }

        #region Properties
        public bool IsChaseNode
        {
            get
            {
                return this.mIsChaseNode;
            }

            set
            {
                this.mIsChaseNode = value;
            }
        }

        public TSceneNode ChaseNode
        {
            get
            {
                return this.mChaseNode;
            }

            set
            {
                this.mChaseNode = value;
                this.Reset();
            }
        }

        public Vector3 PositionOffset
        {
            get
            {
                return this.mPositionOffset;
            }

            set
            {
                this.mPositionOffset = value;
            }
        }

        public Vector3 LookAtOffset
        {
            get
            {
                return this.mLookAtOffset;
            }

            set
            {
                this.mLookAtOffset = value;
            }
        }

        public float Stiffness
        {
            get
            {
                return this.mStiffness;
            }

            set
            {
                this.mStiffness = value;
            }
        }

        public float Damping
        {
            get
            {
                return this.mDamping;
            }

            set
            {
                this.mDamping = value;
            }
        }

        public float Mass
        {
            get
            {
                return this.mMass;
            }

            set
            {
                this.mMass = value;
            }
        }

        public bool IsAlwaysLookAtBack
        {
            get
            {
                return this.mIsAlwaysLookAtBack;
            }

            set
            {
                this.mIsAlwaysLookAtBack = value;
            }
        }

        public Vector3 LookAtPosition
        {
            get
            {
                return this.mLookAtPosition;
            }

            set
            {
                // CalculatePositions overwrites this on the next Update while a node is chased, so
                // a set value lasts only when no node is set.
                this.mLookAtPosition = value;
                this.mIsMatricesOutdated = true;
            }
        }
        #endregion
    }
}
