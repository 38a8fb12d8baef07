/*
 * A transform hierarchy in which each node's local position, rotation and scale combine with its
 * parent's world-space values to give derived values. Setters only mark a node dirty. Update()
 * walks the tree and recomputes marked children, while the Derived getters recompute on demand
 * when read. WorldTransform builds a matrix from the derived values and caches it until the next
 * recompute. Update(float) is a separate per-frame recursion that subclasses can override.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Burst.Scene
{
    /// <summary>
    /// A node class.
    /// </summary>
    public class TNode
    {
        public TNode(string name)
        {
            mName = name;
        }

        public void AddChild(TNode node)
        {
            mChildren.Add(node);
            // Setting Parent marks the child for recompute through RequireUpdate.
            node.Parent = this;
        }

        public void RemoveChild(TNode node)
        {
            mChildren.Remove(node);
        }

        public void Update()
        {
            for (int i = 0; i < mChildren.Count; i++)
            {
                // A child is recomputed if it was marked itself or if this node was just
                // recomputed. UpdateFromParent sets mNeedUpdateAllChildren, so a change flows down
                // to every descendant in the same pass. The flag starts true, so the first Update
                // refreshes all children.
                if (mChildren[i].mNeedUpdateFromParent || mNeedUpdateAllChildren)
                {
                    mChildren[i].UpdateFromParent();
                }
                mChildren[i].Update();
            }
            // The flag is cleared only after every child, and through recursion every descendant,
            // has been visited.
            mNeedUpdateAllChildren = false;
        }

        public virtual void Update(float dt)
        {
            for (int i = 0; i < mChildren.Count; i++)
            {
                mChildren[i].Update(dt);
            }
        }

        /// <summary>
        /// Update node transform
        /// </summary>
        protected void UpdateFromParent()
        {
            if (mParent == null)
            {
                // A root's derived values are simply its local values.
                mDerivedPosition = mPosition;
                mDerivedRotation = mRotation;
                mDerivedScale = mScale;
            }
            else
            {
                if (mInheritOrientation)
                {
                    mDerivedRotation = mParent.DerivedRotation * mRotation;
                }
                else
                {
                    mDerivedRotation = mRotation;
                }

                if (mInheritScale)
                {
                    mDerivedScale = mParent.DerivedScale * mScale;
                }
                else
                {
                    mDerivedScale = mScale;
                }

                // Position always follows the parent's scale, rotation and position, whatever the
                // inherit flags say. For example, a parent at (10,0,0) with scale 2 and no
                // rotation puts a child at local (1,0,0) at (12,0,0).
                Vector3 transPosition = mParent.DerivedScale * mPosition;
                Matrix parentRotation = mParent.DerivedRotation;
                Vector3.Transform(ref transPosition, ref parentRotation,out transPosition);

                mDerivedPosition = mParent.DerivedPosition + transPosition;
            }

            mNeedRebuildTransform = true;
            // UpdateTransform is the hook subclasses use to react to new derived values; the
            // rebuild flag makes WorldTransform rebuild on its next read.
            UpdateTransform();

            mNeedUpdateFromParent = false;
            mNeedUpdateAllChildren = true;
        }

        /// <summary>
        /// Node needs to be updated.
        /// </summary>
        protected void RequireUpdate()
        {
            mNeedUpdateFromParent = true;
            mNeedUpdateAllChildren = true;
            // Raising all three flags means the next Update, Derived getter or WorldTransform read
            // recomputes this node and its subtree.
            mNeedRebuildTransform = true;
        }

        protected virtual void UpdateTransform()
        {
        }

        public TNode Parent
        {
            get { return mParent; }
            set
            {
                mParent = value;
                RequireUpdate();
            }
        }

        public List<TNode> Children
        {
            get { return mChildren; }
        }

        public string Name
        {
            get { return mName; }
            set
            {
                mName = value;
            }
        }
        public Vector3 Position
        {
            get { return mPosition; }
            set
            {
                // Assigning an equal value does not mark the node dirty.
                if (mPosition != value)
                {
                    mPosition = value;
                    RequireUpdate();
                }
            }
        }

        public Vector3 Scale
        {
            // This class never changes mScale after it starts at One, so only subclasses can give
            // a node non-unit scale.
            get { return mScale; }
        }

        public Matrix Rotation
        {
            get { return mRotation; }
            set
            {
                if (mRotation != value)
                {
                    mRotation = value;
                    RequireUpdate();
                }
            }
        }

        public Vector3 DerivedPosition
        {
            get
            {
                // When a child's UpdateFromParent reads a parent's derived value, these lazy
                // getters first refresh the parent, and so on up the chain.
                if (mNeedUpdateFromParent)
                    UpdateFromParent();
                return mDerivedPosition;
            }
        }

        public Vector3 DerivedScale
        {
            get
            {
                if (mNeedUpdateFromParent)
                    UpdateFromParent();
                return mDerivedScale;
            }
        }

        public Matrix DerivedRotation
        {
            get
            {
                if (mNeedUpdateFromParent)
                    UpdateFromParent();
                return mDerivedRotation;
            }
        }

        public Matrix WorldTransform
        {
            get
            {
                // The derived fields are read directly here, not through the getters, so the
                // matrix reflects the last UpdateFromParent. After moving a node, call Update or a
                // Derived getter first.
                if (mNeedRebuildTransform)
                {
                    mNeedRebuildTransform = false;

                    // The matrix applies scale, then rotation, then the translation set in row 4.
                    // For example, scale 2, no rotation and position (5,0,0) map local (1,0,0) to
                    // (7,0,0).
                    mCachedTransform = Matrix.CreateScale(mDerivedScale) * mDerivedRotation;
                    mCachedTransform.Translation = mDerivedPosition;
                }
                return mCachedTransform;
            }
        }

        public bool InheritOrientation
        {
            // Changing an inherit flag does not mark the node dirty; it takes effect at the node's
            // next recompute.
            get
            { return mInheritOrientation; }
            set
            { mInheritOrientation = value; }
        }

        public bool InheritScale
        {
            get
            { return mInheritScale; }
            set
            { mInheritScale = value; }
        }

        //////////////////////////////////////////////////////////////////////////

        protected TNode mParent = null;
        protected string mName;

        /// <summary>
        /// This starts false, but setting Parent or Position raises it.
        /// </summary>
        protected bool mNeedUpdateFromParent = false;

        protected List<TNode> mChildren = new List<TNode>();

        /// <summary>
        /// Node's position relative to its parent.
        /// </summary>
        protected Vector3 mPosition = Vector3.Zero;

        /// <summary>
        /// Node's rotation relative to its parent.
        /// </summary>
        protected Matrix mRotation = Matrix.Identity;

        /// <summary>
        /// Node's scale relative to its parent.
        /// </summary>
        protected Vector3 mScale = Vector3.One;

        /// <summary>
        /// Node's position in world space.
        /// </summary>
        protected Vector3 mDerivedPosition = Vector3.Zero;

        /// <summary>
        /// Node's rotation in world space.
        /// </summary>
        protected Matrix mDerivedRotation = Matrix.Identity;

        /// <summary>
        /// Node's scale in world space.
        /// </summary>
        protected Vector3 mDerivedScale = Vector3.One;

        protected bool mInheritOrientation = true;
        protected bool mInheritScale = true;

        /// <summary>
        /// Cached combined transform
        /// </summary>
        protected Matrix mCachedTransform = Matrix.Identity;
        /// <summary>
        /// Flag indicating that all children need to be updated
        /// </summary>
        protected bool mNeedUpdateAllChildren = true;
        protected bool mNeedRebuildTransform = true;

        protected List<TNode> mChildrenToUpdate = new List<TNode>();
    }
}
