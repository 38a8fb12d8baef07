// Stand-in for XNA Framework 3.x: the game window; there is no window, only its title.
namespace Microsoft.Xna.Framework
{
    public class GameWindow
    {
        private string title = "";

        internal GameWindow()
        {
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }
    }
}
