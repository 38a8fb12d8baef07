/*
 * Maps coordinates between a virtual layout (800×450 by default) and the real back buffer, and
 * builds a matrix for scaling 2D drawing. The ratios are back-buffer size divided by basis size.
 * They are computed in the constructor, again on every device reset, and whenever a basis
 * dimension changes, and every conversion method reads them. The constructor registers this
 * instance as the game's IScreenSpaceService and hooks DeviceReset, so the game's GraphicsDevice
 * must already exist when it is created.
 */
using System;
using Microsoft.Xna.Framework;

namespace Zalsato.Xna.Framework.UI
{
    /// <summary>
    /// Implements a service that allows screen drawing infrastructure to
    /// scale to the resolution that the screen is being drawn at.
    /// </summary>
    public class ScreenSpaceService : IScreenSpaceService, IDisposable
    {
        #region Properties

        /// <summary>
        /// Gets or sets a virtual basis width value for which all screen 
        /// operations are calculated. The default basis is 800x450.
        /// </summary>
        public float BasisWidth
        {
            get { return basisWidth; }
            set
            {
                // Assigning the current value skips the recompute. A basis of zero makes the ratio
                // infinite, because float division does not throw.
                if (basisWidth != value)
                {
                    basisWidth = value;
                    CalculateRatios();
                }
            }
        }

        /// <summary>
        /// Gets or sets a virtual basis height value for which all screen 
        /// operations are calculated. The default basis is 800x450.
        /// </summary>
        public float BasisHeight
        {
            get { return basisHeight; }
            set
            {
                if (basisHeight != value)
                {
                    basisHeight = value;
                    CalculateRatios();
                }
            }
        }

        /// <summary>
        /// Gets the scale matrix that can be used to scale a 2D
        /// rendering towards the calculated basis.
        /// </summary>
        public Matrix Scale
        {
            get { return scale; }
        }

        #endregion

        #region Private Members

        Game game;
        /// <summary>
        /// For example, a 1280×720 back buffer with the default basis gives a ratio of 1.6 on both
        /// axes.
        /// </summary>
        float widthRatio;
        float heightRatio;
        Matrix scale;
        float basisWidth = 800;
        float basisHeight = 450;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the ScreenSpaceService class.
        /// </summary>
        /// <param name="game">
        /// A reference to the game in which this ScreenSpaceService will
        /// be associated with.
        /// </param>
        public ScreenSpaceService(Game game)
        {
            if (game == null)
                throw new ArgumentNullException("game");

            this.game = game;
            // Reading game.GraphicsDevice here requires the device to exist already; subscribing
            // keeps the ratios current after the back buffer is resized.
            game.GraphicsDevice.DeviceReset += OnDeviceReset;
            game.AddService<IScreenSpaceService>(this, true);

            // The ratios and Scale are valid as soon as the constructor returns.
            CalculateRatios();
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases all resources used by the ScreenSpaceService.
        /// </summary>
        ~ScreenSpaceService()
        {
            // Dispose(false) does no work, so the service is only unregistered through an explicit
            // Dispose call.
            Dispose(false);
        }

        /// <summary>
        /// Releases all resources used by the ScreenSpaceService.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases all resources used by the ScreenSpaceService.
        /// </summary>
        /// <param name="disposing">
        /// True if Dispose was called directly; otherwise, false.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // The service is removed only while the registration still refers to this instance,
            // leaving any replacement in place.
            if (disposing)
                lock (this)
                    if (game.GetService<IScreenSpaceService>(false) == this)
                        game.RemoveService<IScreenSpaceService>(true);
        }

        #endregion

        #region IScreenSpaceService Implementation

        /// <summary>
        /// Scales a point in source screen coordinates down to screen space.
        /// </summary>
        /// <param name="point">
        /// A Point that represents the location in normal screen coordinates.
        /// </param>
        /// <param name="result">
        /// A Point that represents the location in screen space.
        /// </param>
        public void PointToScreen(ref Point point, out Point result)
        {
            result = new Point();
            // Goes through Scale, so it lands where a point drawn through Scale is. Results truncate
            // toward zero.
            result.X = (int)(point.X * scale.M11 + scale.M41);
            result.Y = (int)(point.Y * scale.M22 + scale.M42);
        }

        /// <summary>
        /// Scales a point in screen space up to source screen coordinates.
        /// </summary>
        /// <param name="point">
        /// A Point that represents the location in screen space.
        /// </param>
        /// <param name="result">
        /// A Point that represents the location in normal screen coordinates.
        /// </param>
        public void ScreenToPoint(ref Point point, out Point result)
        {
            result = new Point();
            // Dividing also truncates, so a round trip can lose a unit.
            result.X = (int)((point.X - scale.M41) / scale.M11);
            result.Y = (int)((point.Y - scale.M42) / scale.M22);
        }

        /// <summary>
        /// Scales a point in source screen coordinates down to screen space.
        /// </summary>
        /// <param name="vector">
        /// A Vector2 that represents the location in normal screen coordinates.
        /// </param>
        /// <param name="result">
        /// A Vector2 that represents the location in screen space.
        /// </param>
        public void Vector2ToScreen(ref Vector2 vector, out Vector2 result)
        {
            result = new Vector2();
            // The vector forms skip rounding, so converting there and back returns the original
            // value apart from float error.
            result.X = vector.X * scale.M11 + scale.M41;
            result.Y = vector.Y * scale.M22 + scale.M42;
        }

        /// <summary>
        /// Scales a point in screen space up to source screen coordinates.
        /// </summary>
        /// <param name="point">
        /// A Vector2 that represents the location in screen space.
        /// </param>
        /// <param name="result">
        /// A Vector2 that represents the location in normal screen coordinates.
        /// </param>
        public void ScreenToVector2(ref Vector2 point, out Vector2 result)
        {
            result = new Vector2();
            result.X = (point.X - scale.M41) / scale.M11;
            result.Y = (point.Y - scale.M42) / scale.M22;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Recalculates the width and height ratios used to scale points to
        /// and from screen space.
        /// </summary>
        /// <param name="sender">
        /// The object that sent the event.
        /// </param>
        /// <param name="e">
        /// A structure containing information about the event.
        /// </param>
        private void OnDeviceReset(object sender, EventArgs e)
        {
            // A reset can change the back-buffer size, so the ratios are recomputed from the new
            // dimensions.
            CalculateRatios();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Calculates width and height ratios used to scale points to and
        /// from screen space.
        /// </summary>
        private void CalculateRatios()
        {
            // The int back-buffer size is promoted to float, so the result is a fractional ratio
            // rather than an integer quotient.
            widthRatio = game.GraphicsDevice.PresentationParameters.BackBufferWidth
                / BasisWidth;
            heightRatio = game.GraphicsDevice.PresentationParameters.BackBufferHeight
                / BasisHeight;

            // margin is 0.1, the space on each side left after shrinking content to 80%.
            float margin = (1.0f - .8f) / 2.0f;
            // Content is shrunk to 80%, scaled by the ratios, then shifted by 10% of the back
            // buffer. At 1280×720, the basis corners (0, 0) and (800, 450) land at (128, 72) and
            // (1152, 648). The conversion methods go through the same shrink and offset.
            scale =
                Matrix.CreateScale(.8f, .8f, 1) *
                Matrix.CreateScale(widthRatio, heightRatio, 1) *
                Matrix.CreateTranslation(new Vector3(margin *
                    game.GraphicsDevice.PresentationParameters.BackBufferWidth, margin *
                    game.GraphicsDevice.PresentationParameters.BackBufferHeight, 0));
        }

        #endregion
    }
}
