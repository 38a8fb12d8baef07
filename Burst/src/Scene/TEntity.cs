/*
 * Base class for scene objects: it holds a name, the owning scene node, a local transform relative
 * to that node, and a bounding sphere and box that subclasses keep up to date. Every draw,
 * pre-draw and update hook is an empty virtual, so subclasses override only the ones they use.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.Scene
{
    public class TEntity
    {
        protected TSceneNode mParentNode;
        protected string mName = "";
        protected BoundingBox mAABB = new BoundingBox();
        protected BoundingSphere mBoundingSphere = new BoundingSphere();
        protected Matrix mLocalTransform = Matrix.Identity;

        public BoundingSphere BoundingSphereVolume
        {
            get { return mBoundingSphere; }
            set { mBoundingSphere = value; }
        }
        public BoundingBox AABB
        {
            get { return mAABB; }
        }
        public TSceneNode ParentNode
        {
            get { return mParentNode; }
        }
        public Matrix LocalTransform
        {
            get { return mLocalTransform; }
            set { mLocalTransform = value; }
        }

        public TEntity(string name)
        {
            mName = name;
        }
        public TEntity(){}

        public virtual void Draw(ref Matrix view, ref Matrix projection) { }
        public virtual void Draw(GraphicsDevice device, Effect effect) { }
        public virtual void Draw(ref Matrix world, ref Matrix view, ref Matrix projection) { }
        public virtual void PreDraw()
        {
        }
        public virtual void Update(float dt) { }
        /// <summary>
        /// This is the only way to set the parent, since ParentNode has no setter; subclasses
        /// combine LocalTransform with this node's WorldTransform.
        /// </summary>
        public virtual void SetParentNode(TSceneNode node)
        {
            mParentNode = node;
        }
    }
}
