namespace Burst.Scene
{
    using global::System;
    using global::System.Collections.Generic;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using Burst.Graphics;

    // Careful when modify the class. Several of the code are specific to a right hand side coordinate system.
    // Camera by default is pointing down the Z axis negatively, to the coordinate origin from the view.
    // When camera rotates by Y 180 degree, it will point to the positive Z. (The Z axis coordinate increases along the screen.)
    public class TCamera
    {
        protected Vector3 mPosition = new Vector3(0, 0, 5);
        protected Quaternion mRotation = Quaternion.Identity;

        private float mFieldOfView = MathHelper.ToRadians(45f);
        private float mLeft;
        private float mRight;
        private float mTop;
        private float mBottom;
        private float mNear;
        private float mFar;

        private Viewport mViewport = new Viewport();
        protected Matrix mView = Matrix.Identity;
        protected Matrix mProjection = Matrix.Identity;

        protected Boolean mIsMatricesOutdated = true;

        protected BoundingFrustum mFrustum = new BoundingFrustum(Matrix.Identity);

        public TCamera()
        {
            SetFOV(MathHelper.ToRadians(45f), 800.0f / 600.0f, 0.5f, 10000f);
            mViewport.Width = 800;
            mViewport.Height = 600;
            mViewport.MinDepth = 0.0f;
            mViewport.MaxDepth = 1.0f;
        }

        public virtual void Update(float dt)
        {
            if (mIsMatricesOutdated) UpdateMatrices();
        }

        /// <summary>
        /// Note that FOV is vertical FOV in radians.
        /// </summary>
        public void SetFOV(float fov, float aspectRatio, float nearPlaneDist, float farPlaneDist)
        {
            Matrix.CreatePerspectiveFieldOfView(fov, aspectRatio, nearPlaneDist, farPlaneDist, out mProjection);
            mFieldOfView = fov;
            float nearHeight = (float)Math.Tan(fov * 0.5f) * nearPlaneDist * 2.0f;
            float nearWidth = nearHeight * aspectRatio;
            mLeft = -nearWidth * 0.5f;
            mRight = nearWidth * 0.5f;
            mBottom = -nearHeight * 0.5f;
            mTop = nearHeight * 0.5f;
            mNear = nearPlaneDist;
            mFar = farPlaneDist;
        }

        public void SetFOVOffCenter(float left, float right, float bottom, float top, float nearPlaneDist, float farPlaneDist)
        {
            Matrix.CreatePerspectiveOffCenter(left, right, bottom, top, nearPlaneDist, farPlaneDist, out mProjection);
        }

        //Force the game to update matrices on the next update/draw call.
        //Useful when you want to modify something, but update it later,
        //and have it be on the very accurate level.
        public void CommitChange()
        {
            mIsMatricesOutdated = true;
        }

        public virtual void UpdateMatrices()
        {
            if (mIsMatricesOutdated)
            {
                Matrix rotationMatrix = Matrix.CreateFromQuaternion(Rotation);
                rotationMatrix.Translation = mPosition;
                Matrix.Invert(ref rotationMatrix, out mView);
                mFrustum.Matrix = mView * mProjection;

                mIsMatricesOutdated = false;
            }
        }

        public void LookAt(Vector3 targetPosition, Vector3 upVector)
        {
            Matrix m = Matrix.CreateLookAt(mPosition, targetPosition, upVector);
            mView = m;
            mFrustum.Matrix = mView * mProjection;

            Matrix.Invert(ref m, out m);
            m.Translation = Vector3.Zero;
            mRotation = Quaternion.CreateFromRotationMatrix(m);
            mIsMatricesOutdated = false;
        }


        /**
        * Tests whether the given box is in the current camera frustum or not.
        * @param box Bounding box to test visibility for.
        * @returns Whether the box is in the camera frustum or not.
        */
        public Boolean IsInCameraFrustum(BoundingBox box)
        {
            return mFrustum.Intersects(box);
        }

        /**
        * Tests whether the given sphere is in the current camera frustum or not.
        * @param sphere Bounding sphere to test visibility for.
        * @returns Whether the sphere is in the camera frustum or not.
        */
        public Boolean IsInCameraFrustum(BoundingSphere sphere)
        {
            return mFrustum.Intersects(sphere);
        }

        //===============================================================
        //Properties
        //===============================================================

        public Vector3 Position
        {
            get { return mPosition; }
            set
            {
                mPosition = value;
                CommitChange();
            }
        }

        public Quaternion Rotation
        {
            get { return mRotation; }
            set
            {
                mRotation = value;
                CommitChange();
            }
        }

        public float AspectRatio { get { return mViewport.AspectRatio; } }
        public float FieldOfView { get { return mFieldOfView; } }
        public float NearPlaneDist { get { return mNear; } }
        public float FarPlaneDist { get { return mFar; } }
        public Viewport Viewport { get { return mViewport; } set { mViewport = value; } }
        public Matrix View { get { return mView; } }
        public Matrix Projection { get { return mProjection; } }
        public BoundingFrustum ViewFrustum { get { return mFrustum; } }
        //===============================================================
        // Data collection for Deferred Rendering
        //===============================================================
        private List<TEntity> mEntitiesToRender = new List<TEntity>();
        private List<TPointLightNode> mPointLights = new List<TPointLightNode>();

        //Called by renderer, clear previously collected data
        public void ClearNodes()
        {
            mEntitiesToRender.Clear();
            mPointLights.Clear();
        }

        public void AddEntities(List<TEntity> entities)
        {
            mEntitiesToRender.AddRange(entities);
        }

        public void AddActivePointLight(TPointLightNode pointLight)
        {
            mPointLights.Add(pointLight);
        }

        public List<TEntity> EntitiesToRender { get { return mEntitiesToRender; } }

        public List<TPointLightNode> ActivePointLights { get { return mPointLights; } }
        public float Left { get { return mLeft; } }
        public float Right { get { return mRight; } }
        public float Top { get { return mTop; } }
        public float Bottom { get { return mBottom; } }
        public float Near { get { return mNear; } }
        public float Far { get { return mFar; } }
    }

    public class TTargetCamera : TCamera
    {
        protected Vector3 mTargetPosition;
        protected Vector3 mLookAtPosition;
        protected Vector3 mLookAtTargetPosition;

        protected float mPositionBlendRatio = 0.5f;
        protected float mLookAtPositionBlendRatio = 0.5f;

        public TTargetCamera(Vector3 position, Vector3 lookAtPosition)
        {
            mPosition = position;
            mTargetPosition = position;
            mLookAtPosition = lookAtPosition;
            mLookAtTargetPosition = lookAtPosition;
        }

        public override void Update(float dt)
        {
            UpdatePositions(dt);
            base.Update(dt);
        }

        public override void UpdateMatrices()
        {
            Vector3 upVector = Vector3.Up;
            Matrix.CreateLookAt(ref mPosition, ref mLookAtPosition, ref upVector, out mView);
            mFrustum.Matrix = mView * mProjection;

            Matrix m = mView;
            Matrix.Invert(ref m, out m);
            mRotation = Quaternion.CreateFromRotationMatrix(m);
            mIsMatricesOutdated = false;
        }

        private void UpdatePositions(float dt)
        {
            // Use Near equals to avoid look at the same position and near plane.

            if ((mTargetPosition - mPosition).LengthSquared() > 0.01f)
            {
                float posSourceRatio = 1.0f - mPositionBlendRatio;
                mPosition = mTargetPosition * mPositionBlendRatio + mPosition * posSourceRatio;
                mIsMatricesOutdated = true;
            }
            if ((mLookAtTargetPosition - mLookAtPosition).LengthSquared() > 0.01f)
            {
                float posSourceRatio = 1.0f - mLookAtPositionBlendRatio;
                mLookAtPosition = mLookAtTargetPosition * mLookAtPositionBlendRatio + mLookAtPosition * posSourceRatio;
                mIsMatricesOutdated = true;
            }
        }

        public void SetPositionAndTargetImmediate(Vector3 position, Vector3 lookAtPosition)
        {
            mTargetPosition = position;
            mPosition = position;
            mLookAtPosition = lookAtPosition;
            mLookAtTargetPosition = lookAtPosition;
            mIsMatricesOutdated = true;
        }

        public void SetPositionAndTarget(Vector3 position, Vector3 lookAtPosition)
        {
            mTargetPosition = position;
            mLookAtTargetPosition = lookAtPosition;
        }

        public Vector3 LookAtPosition
        {
            get { return mLookAtPosition; }
            set
            {
                mLookAtPosition = value;
                mIsMatricesOutdated = true;
            }
        }

        public Vector3 TargetPosition
        {
            get { return mTargetPosition; }
            set { mTargetPosition = value; }
        }

        public Vector3 LookAtTargetPosition
        {
            get { return mLookAtTargetPosition; }
            set { mLookAtTargetPosition = value; }
        }

        public float PositionBlendRatio
        {
            get { return mPositionBlendRatio; }
            set { mPositionBlendRatio = value; }
        }

        public float LookAtPositionBlendRatio
        {
            get { return mLookAtPositionBlendRatio; }
            set { mLookAtPositionBlendRatio = value; }
        }
    }
}
