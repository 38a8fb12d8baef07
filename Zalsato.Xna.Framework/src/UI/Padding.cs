/*
 * Space in pixels kept free inside each edge of a rectangle; Horizontal and Vertical are the sums of
 * the two opposite edges.
 */
namespace Zalsato.Xna.Framework.UI
{
    public struct Padding
    {
        private int left;
        private int top;
        private int right;
        private int bottom;

        public Padding(int all)
        {
            this.left = this.top = this.right = this.bottom = all;
        }

        public int Left
        {
            get { return this.left; }
        }

        public int Top
        {
            get { return this.top; }
        }

        public int Right
        {
            get { return this.right; }
        }

        public int Bottom
        {
            get { return this.bottom; }
        }

        public int Horizontal
        {
            get { return this.left + this.right; }
        }

        public int Vertical
        {
            get { return this.top + this.bottom; }
        }
    }
}
