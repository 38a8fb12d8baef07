/*
 * A width and a height in pixels, as a control's size or a change of it.
 */
namespace Zalsato.Xna.Framework.UI
{
    public struct Size
    {
        /// <summary>
        /// Same as new Size(0, 0), so IsEmpty is true for it and == finds it equal to any default
        /// Size.
        /// </summary>
        public static readonly Size Empty = new Size();

        public int Width;
        public int Height;

        public Size(int width, int height)
        {
            this.Width = width;
            this.Height = height;
        }

        /// <summary>
        /// True only when both sides are zero; a Size of (0, 5) is not empty though it covers no
        /// area.
        /// </summary>
        public bool IsEmpty
        {
            get { return this.Width == 0 && this.Height == 0; }
        }

        public static bool operator ==(Size size1, Size size2)
        {
            return size1.Width == size2.Width && size1.Height == size2.Height;
        }

        public static bool operator !=(Size size1, Size size2)
        {
            return !(size1 == size2);
        }

        public static Size operator +(Size size1, Size size2)
        {
            return new Size(size1.Width + size2.Width, size1.Height + size2.Height);
        }

        /// <summary>
        /// Componentwise, with no clamping at zero: (10, 4) minus (12, 4) gives (-2, 0).
        /// </summary>
        public static Size operator -(Size size1, Size size2)
        {
            return new Size(size1.Width - size2.Width, size1.Height - size2.Height);
        }
    }
}
