using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.Graphics
{
    /// <summary>
    /// Loads the models of the scene through the game's content.
    /// </summary>
    public class TMeshManager
    {
        private ContentManager mContentManager;

        public TMeshManager(ContentManager contentManager)
        {
            mContentManager = contentManager;
        }

        public Model GetModel(string fileID)
        {
            return mContentManager.Load<Model>(fileID);
        }
    }
}
