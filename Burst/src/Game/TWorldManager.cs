#region File Description
//-----------------------------------------------------------------------------
// TWorldManager.cs
//-----------------------------------------------------------------------------
#endregion

using Microsoft.Xna.Framework;
using Burst.Graphics;
using Burst.Scene;
using Burst.Game;

namespace Burst.Game
{
    /// <summary>
    /// A world manager class.
    /// </summary>
    public abstract class TWorldManager
    {
        protected TSceneManager mSceneManager;
        protected TBaseGame mBaseGame;
        /// <summary>
        /// Starts at zero in the constructor; nothing in this class reads or advances it, so any
        /// numbering scheme belongs to subclasses.
        /// </summary>
        protected uint mCurrentObjectID;

        protected TWorldManager(TBaseGame baseGame)
        {
            mBaseGame = baseGame;
            // The scene manager reference is copied once here, so the SceneManager property keeps
            // returning this instance for the life of the world manager.
            mSceneManager = baseGame.SceneManager;
            mCurrentObjectID = 0;
        }

        public abstract void Update(float dt);

        public abstract void DrawAllBoxBodies();

        /// <summary>
        /// The model is looked up in the game's mesh manager by fileID and wrapped in a new mesh
        /// entity on a new node; the node is returned detached, so the caller must add it to the
        /// scene graph itself.
        /// </summary>
        public TSceneNode CreateSceneNodeByMesh(string name, string fileID)
        {
            TMeshEntity entity = new TMeshEntity(mBaseGame.MeshManager.GetModel(fileID));
            TSceneNode node = new TSceneNode(name);
            node.AddEntity(entity);
            return node;
        }

        public TBaseGame BaseGame
        {
            get { return mBaseGame; }
        }

        public TSceneManager SceneManager
        {
            get { return mSceneManager; }
        }
    }
}
