/*
 * A viewpoint component that keeps a view matrix, a perspective projection and a viewport
 * rectangle for one named camera. Initialize hooks the graphics device's DeviceReset event and
 * runs the handler once, which sizes the viewport from the back buffer and then builds the
 * projection from its aspect ratio. Each Update marks the cached frustum stale and rebuilds View
 * from Position and Orientation. Property setters recompute only what they affect, and subclasses
 * customize behaviour by overriding UpdateView, UpdateViewport or UpdateProjection.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Zalsato.Xna.Framework.Viewpoint
{
    /// <summary>
    /// Implements a GameComponent that provides viewpoint services
    /// to calculate view and projection matrices.
    /// </summary>
    public class Camera : GameComponent
    {
        #region Member Fields

        /// <summary>
        /// This is null until Initialize fetches it from the game's services.
        /// </summary>
        private IViewpointService viewpointService;
        private string name;

        /// <summary>
        /// The matrices and vectors are public fields so they can be passed by ref. Changes to
        /// Position or Orientation reach View only on the next Update.
        /// </summary>
        public Matrix Orientation = Matrix.Identity;
        /// <summary>
        /// Writing View or Projection directly does not mark the frustum stale; only Update does
        /// that.
        /// </summary>
        public Matrix View = Matrix.Identity;
        public Matrix Projection = Matrix.Identity;

        public Vector3 Position;
        /// <summary>
        /// The viewport keeps default values until Initialize sizes it from the back buffer.
        /// </summary>
        public Viewport Viewport;

        /// <summary>
        /// The defaults are a 45-degree vertical field of view and a depth range from 0.1 to 1000
        /// units.
        /// </summary>
        private float fieldOfView = MathHelper.PiOver4;
        private float nearPlaneDistance = 0.1f;
        private float farPlaneDistance = 1000.0f;

        private ViewportHorizontalAlignment horizontalAlignment =
            ViewportHorizontalAlignment.Full;
        private ViewportVerticalAlignment verticalAlignment =
            ViewportVerticalAlignment.Full;

        /// <summary>
        /// This dirty flag starts true so that the first GetFrustum call builds the frustum.
        /// </summary>
        private bool updateFrustum = true;
        /// <summary>
        /// GetFrustum always returns this same instance, so a caller that keeps it will see its
        /// planes change after the next rebuild.
        /// </summary>
        private BoundingFrustum frustum = new BoundingFrustum(Matrix.Identity);

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the Camera class.
        /// </summary>
        /// <param name="game">
        /// A reference to the game which this Camera will
        /// be a part of.
        /// </param>
        /// <param name="name">
        /// The name of this Camera to identify with the
        /// drawing component.
        /// </param>
        public Camera(Game game, string name) : base(game)
        {
            if (game == null)
                throw new ArgumentNullException("game");

            // An empty name is rejected as well, also with ArgumentNullException.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            this.name = name;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the name that this Camera contains.
        /// </summary>
        public string Name
        {
            get { return name; }
        }

        /// <summary>
        /// Gets or sets the field of view.
        /// </summary>
        public float FieldOfView
        {
            get { return fieldOfView; }
            set
            {
                // Assigning the current value skips the rebuild. A value set before Initialize is
                // kept and used when Initialize rebuilds the projection.
                if (fieldOfView != value)
                {
                    fieldOfView = value;
                    UpdateProjection();
                }
            }
        }

        /// <summary>
        /// Gets or sets the near plane distance.
        /// </summary>
        public float NearPlaneDistance
        {
            get { return nearPlaneDistance; }
            set
            {
                // CreatePerspectiveFieldOfView throws ArgumentOutOfRangeException when near is not
                // positive or is not less than far. To raise near beyond the current far, set
                // FarPlaneDistance first.
                if (nearPlaneDistance != value)
                {
                    nearPlaneDistance = value;
                    UpdateProjection();
                }
            }
        }

        /// <summary>
        /// Gets or sets the far plane distance.
        /// </summary>
        public float FarPlaneDistance
        {
            get { return farPlaneDistance; }
            set
            {
                if (farPlaneDistance != value)
                {
                    farPlaneDistance = value;
                    UpdateProjection();
                }
            }
        }

        /// <summary>
        /// Gets or sets the horizontal alignment for the viewport.
        /// </summary>
        public ViewportHorizontalAlignment HorizontalAlignment
        {
            get { return horizontalAlignment; }
            set
            {
                // The projection is rebuilt after the viewport, since it takes the viewport's
                // aspect ratio.
                if (horizontalAlignment != value)
                {
                    horizontalAlignment = value;
                    UpdateViewport();
                    UpdateProjection();
                }
            }
        }

        /// <summary>
        /// Gets or sets the vertical alignment for the viewport.
        /// </summary>
        public ViewportVerticalAlignment VerticalAlignment
        {
            get { return verticalAlignment; }
            set
            {
                if (verticalAlignment != value)
                {
                    verticalAlignment = value;
                    UpdateViewport();
                    UpdateProjection();
                }
            }
        }

        /// <summary>
        /// Gets the IViewpointService specified when this Camera
        /// was initialized.
        /// </summary>
        protected IViewpointService ViewpointService
        {
            get { return viewpointService; }
        }

        #endregion

        #region Methods

		/// <summary>
		/// Translates a two dimensional location in screen space into
		/// a three dimensional ray in world space.
		/// </summary>
		/// <param name="source">
		/// The two dimensional location in screen space.
		/// </param>
		/// <param name="position">
		/// The origin of the projected ray in world space.
		/// </param>
		/// <param name="vector">
		/// The direction of the projected ray in world space.
		/// </param>
		public void Project(Vector2 source, out Vector3 position,
			out Vector3 vector)
		{
			// Unprojecting at depth 0 gives the point on the near plane under the screen location.
			// The identity world matrix makes the result a world-space position, and
			// Viewport.Unproject accounts for this viewport's X and Y offset.
			position = Viewport.Unproject(
				new Vector3(source, 0.0f),
				Projection, View, Matrix.Identity);
			// Depth 1 gives the matching point on the far plane.
			Vector3 target = Viewport.Unproject(
				new Vector3(source, 1.0f),
				Projection, View, Matrix.Identity);
			// The direction is far point minus near point and is not normalized. At the centre of
			// the screen, with near 0.1 and far 1000, its length is about 999.9.
			vector = new Vector3();
			vector.X = target.X - position.X;
			vector.Y = target.Y - position.Y;
			vector.Z = target.Z - position.Z;
		}

        /// <summary>
        /// Gets the bounding frustum associated with the Camera.
        /// </summary>
        /// <returns>
        /// Returns a BoundingFrustum that represents the area visible
        /// to the Camera.
        /// </returns>
        public BoundingFrustum GetFrustum()
        {
            // The combined matrix is rebuilt at most once per Update, no matter how many times
            // GetFrustum is called.
            if (updateFrustum)
            {
                // Element by element, this expands View × Projection (the same result as
                // Matrix.Multiply(View, Projection)), which BoundingFrustum needs in order to
                // extract its six planes.
                Matrix matrix = new Matrix();
                matrix.M11 = (this.View.M11 * this.Projection.M11) + (this.View.M12 *
                    this.Projection.M21) + (this.View.M13 * this.Projection.M31) +
                    (this.View.M14 * this.Projection.M41);
                matrix.M12 = (this.View.M11 * this.Projection.M12) + (this.View.M12 *
                    this.Projection.M22) + (this.View.M13 * this.Projection.M32) +
                    (this.View.M14 * this.Projection.M42);
                matrix.M13 = (this.View.M11 * this.Projection.M13) + (this.View.M12 *
                    this.Projection.M23) + (this.View.M13 * this.Projection.M33) +
                    (this.View.M14 * this.Projection.M43);
                matrix.M14 = (this.View.M11 * this.Projection.M14) + (this.View.M12 *
                    this.Projection.M24) + (this.View.M13 * this.Projection.M34) +
                    (this.View.M14 * this.Projection.M44);
                matrix.M21 = (this.View.M21 * this.Projection.M11) + (this.View.M22 *
                    this.Projection.M21) + (this.View.M23 * this.Projection.M31) +
                    (this.View.M24 * this.Projection.M41);
                matrix.M22 = (this.View.M21 * this.Projection.M12) + (this.View.M22 *
                    this.Projection.M22) + (this.View.M23 * this.Projection.M32) +
                    (this.View.M24 * this.Projection.M42);
                matrix.M23 = (this.View.M21 * this.Projection.M13) + (this.View.M22 *
                    this.Projection.M23) + (this.View.M23 * this.Projection.M33) +
                    (this.View.M24 * this.Projection.M43);
                matrix.M24 = (this.View.M21 * this.Projection.M14) + (this.View.M22 *
                    this.Projection.M24) + (this.View.M23 * this.Projection.M34) +
                    (this.View.M24 * this.Projection.M44);
                matrix.M31 = (this.View.M31 * this.Projection.M11) + (this.View.M32 *
                    this.Projection.M21) + (this.View.M33 * this.Projection.M31) +
                    (this.View.M34 * this.Projection.M41);
                matrix.M32 = (this.View.M31 * this.Projection.M12) + (this.View.M32 *
                    this.Projection.M22) + (this.View.M33 * this.Projection.M32) +
                    (this.View.M34 * this.Projection.M42);
                matrix.M33 = (this.View.M31 * this.Projection.M13) + (this.View.M32 *
                    this.Projection.M23) + (this.View.M33 * this.Projection.M33) +
                    (this.View.M34 * this.Projection.M43);
                matrix.M34 = (this.View.M31 * this.Projection.M14) + (this.View.M32 *
                    this.Projection.M24) + (this.View.M33 * this.Projection.M34) +
                    (this.View.M34 * this.Projection.M44);
                matrix.M41 = (this.View.M41 * this.Projection.M11) + (this.View.M42 *
                    this.Projection.M21) + (this.View.M43 * this.Projection.M31) +
                    (this.View.M44 * this.Projection.M41);
                matrix.M42 = (this.View.M41 * this.Projection.M12) + (this.View.M42 *
                    this.Projection.M22) + (this.View.M43 * this.Projection.M32) +
                    (this.View.M44 * this.Projection.M42);
                matrix.M43 = (this.View.M41 * this.Projection.M13) + (this.View.M42 *
                    this.Projection.M23) + (this.View.M43 * this.Projection.M33) +
                    (this.View.M44 * this.Projection.M43);
                matrix.M44 = (this.View.M41 * this.Projection.M14) + (this.View.M42 *
                    this.Projection.M24) + (this.View.M43 * this.Projection.M34) +
                    (this.View.M44 * this.Projection.M44);
                // Assigning Matrix makes BoundingFrustum recompute its planes and corners from the
                // new matrix.
                frustum.Matrix = matrix;
                // Until the next Update, later calls return this cached frustum even if View or
                // Projection are changed in the meantime.
                updateFrustum = false;
            }
            return frustum;
        }

        #endregion

        #region GameComponent Implementation

        /// <summary>
        /// Releases all resources used by the Camera.
        /// </summary>
        /// <param name="disposing">
        /// True if managed and unmanaged resources should be disposed.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // Unhooking the event stops the graphics device's event list from holding this camera
            // and calling into it after disposal.
            if (disposing)
                Game.GraphicsDevice.DeviceReset -= OnDeviceReset;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes the Camera.
        /// </summary>
        public override void Initialize()
        {
            viewpointService = Game.GetService<IViewpointService>();
            Game.GraphicsDevice.DeviceReset += OnDeviceReset;

            // Calling the handler directly sizes the viewport and builds the projection now,
            // rather than waiting for the first device reset.
            OnDeviceReset(Game.GraphicsDevice, EventArgs.Empty);

            base.Initialize();
        }

        private void OnDeviceReset(object sender, EventArgs e)
        {
            // The viewport must be updated first, because UpdateProjection reads
            // Viewport.AspectRatio.
            UpdateViewport();
            UpdateProjection();
        }

        /// <summary>
        /// Updates the Camera.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // The frustum is marked stale before View changes, so the next GetFrustum call
            // reflects this frame's view.
            updateFrustum = true;
            UpdateView();

            base.Update (gameTime);
        }

        #endregion

        #region Viewport Methods

        /// <summary>
        /// Creates a viewport based on the given alignments.
        /// </summary>
        protected virtual void UpdateViewport()
        {
            // Update required viewport states.
            Viewport.MinDepth = Game.GraphicsDevice.Viewport.MinDepth;
            // The depth range is copied from the device's current viewport, while position and
            // size come from the back buffer below.
            Viewport.MaxDepth = Game.GraphicsDevice.Viewport.MaxDepth;

            // Half widths use >> 1, which rounds down. With a back buffer 1281 pixels wide, Left
            // covers X 0 with width 640 and Right starts at X 640 with width 640, so column 1280
            // belongs to neither.
            switch (horizontalAlignment)
            {
                case ViewportHorizontalAlignment.Left:
                    Viewport.X = 0;
                    Viewport.Width =
                        Game.GraphicsDevice.PresentationParameters.BackBufferWidth >> 1;
                    break;
                case ViewportHorizontalAlignment.Right:
                    Viewport.X =
                        Game.GraphicsDevice.PresentationParameters.BackBufferWidth >> 1;
                    Viewport.Width =
                        Game.GraphicsDevice.PresentationParameters.BackBufferWidth >> 1;
                    break;
                case ViewportHorizontalAlignment.Full:
                    Viewport.X = 0;
                    Viewport.Width =
                        Game.GraphicsDevice.PresentationParameters.BackBufferWidth;
                    break;
            }

            // With a back buffer 720 pixels high, Top covers rows 0 to 359 and Bottom starts at
            // row 360 with height 360.
            switch (verticalAlignment)
            {
                case ViewportVerticalAlignment.Top:
                    Viewport.Y = 0;
                    Viewport.Height =
                        Game.GraphicsDevice.PresentationParameters.BackBufferHeight >> 1;
                    break;
                case ViewportVerticalAlignment.Bottom:
                    Viewport.Y =
                        Game.GraphicsDevice.PresentationParameters.BackBufferHeight >> 1;
                    Viewport.Height =
                        Game.GraphicsDevice.PresentationParameters.BackBufferHeight >> 1;
                    break;
                case ViewportVerticalAlignment.Full:
                    Viewport.Y = 0;
                    Viewport.Height =
                        Game.GraphicsDevice.PresentationParameters.BackBufferHeight;
                    break;
            }
        }

        #endregion

        #region View and Projection Matrix Methods

        /// <summary>
        /// Calculates and sets the view matrix corresponding to the
        /// camera's position and orientation.
        /// </summary>
        protected virtual void UpdateView()
        {
            // This runs on every Update, so View always reflects the current Position and
            // Orientation fields.
            MatrixExtension.CreateView(ref Position, ref Orientation, out View);
        }

        /// <summary>
        /// Calculates and sets the projection matrix corresponding to
        /// the viewport, field of view, near plane distance, and
        /// far plane distance.
        /// </summary>
        protected virtual void UpdateProjection()
        {
            // The aspect ratio comes from this camera's own Viewport rather than the device's, so
            // split-screen cameras get their own ratio once their viewport is set.
            Matrix.CreatePerspectiveFieldOfView(fieldOfView,
                Viewport.AspectRatio, nearPlaneDistance, farPlaneDistance,
                out Projection);
        }

        #endregion
    }
}
