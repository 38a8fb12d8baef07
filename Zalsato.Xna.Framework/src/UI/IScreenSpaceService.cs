/*
 * Contract for converting Point and Vector2 values to and from screen space, relative to a basis
 * size set through BasisWidth and BasisHeight, with the scaling exposed as a Matrix.
 */
using Microsoft.Xna.Framework;

namespace Zalsato.Xna.Framework.UI
{
    public interface IScreenSpaceService
    {
        #region Properties
        float BasisWidth { get; set; }
        float BasisHeight { get; set; }
        Matrix Scale { get; }
        #endregion

        #region Methods
        /// <summary>
        /// Each ToScreen conversion has a reverse counterpart with the same ref/out shape.
        /// </summary>
        void PointToScreen(ref Point point, out Point result);
        void ScreenToPoint(ref Point point, out Point result);

        void Vector2ToScreen(ref Vector2 point, out Vector2 result);
        void ScreenToVector2(ref Vector2 point, out Vector2 result);
        #endregion
    }
}
