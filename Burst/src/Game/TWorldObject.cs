/*
 * Base type for world objects that pairs a world ID with a scene node. Position reads and writes
 * go straight through to the node. The physics hooks are empty virtual methods that subclasses can
 * override.
 */
using System;
using Microsoft.Xna.Framework;

namespace Burst.Game
{
    /// <summary>
    /// ワールド内のオブジェクトクラス
    /// </summary>
    public class TWorldObject
    {
        /// <summary>
        /// シーンノード
        /// </summary>
        protected Burst.Scene.TSceneNode mSceneNode;

        /// <summary>
        /// ワールド上のID
        /// </summary>
        protected uint mWorldID;

        /// <summary>
        /// This flag is only stored and exposed by this class.
        /// </summary>
        protected bool mIsStatic;

        public TWorldObject(uint worldID, Burst.Scene.TSceneNode sceneNode)
        {
            mWorldID = worldID;
            mSceneNode = sceneNode;
        }

        /// <summary>
        /// 先に設定した物理オブジェクトから位置などを補完する
        /// </summary>
        /// <param name="dt"></param>
        public virtual void UpdateFromBody(float dt)
        { }

        public virtual void AddForce(Vector3 force) { }
        public virtual void AddImpulse(Vector3 impulse) { }
        public virtual void Turn(Vector3 force) { }

        public virtual void Reset()
        { }

        //yaw
        public static float GetYaw(Quaternion q)
        {
            // Computes the asin of -2(xz - wy), so the result lies in [-π/2, π/2]. For the
            // identity quaternion (W=1, X=Y=Z=0) the argument is 0, which gives a yaw of 0.
            return (float)Math.Asin(-2.0f*(q.X*q.Z-q.W*q.Y));
        }

        #region プロパティ
        public Burst.Scene.TSceneNode SceneNode
        {
            get { return mSceneNode; }
            set { mSceneNode = value; }
        }

        /// <summary>
        /// Position has no storage of its own and reads and writes the scene node directly.
        /// SceneNode must therefore be set before this property is used.
        /// </summary>
        public Vector3 Position
        {
            get { return mSceneNode.Position; }
            set { mSceneNode.Position = value; }
        }

        public uint WorldID
        {
            get { return mWorldID; }
            set { mWorldID = value; }
        }

        public bool IsStatic
        {
            get { return mIsStatic; }
            set { mIsStatic = value; }
        }
        #endregion

    }
}
