/*
 * The second camera is optional, and while it is null it is neither updated nor filled. The active
 * camera and its ID are plain stored values that nothing here keeps in step with the two cameras.
 */
using System.Collections.Generic;

namespace Burst.Scene
{
    /// <summary>
    /// Holds the scene graph and its cameras; each frame it updates the nodes and
    /// refills every camera with the entities it sees and the point lights.
    /// </summary>
    public class TSceneManager
    {
        private TNode mRootNode = new TNode("Root");
        private TCamera mCamera = new TCamera();
        private TCamera mCamera2;
        private TCamera mActiveCamera;
        /// <summary>
        /// Starts at 1 while ActiveCamera starts as the first camera; nothing in this class links
        /// the two.
        /// </summary>
        private int mActiveCameraID = 1;

        public TSceneManager()
        {
            // Setting Camera later does not change ActiveCamera, which keeps the camera set here.
            mActiveCamera = mCamera;
        }

        public void UpdateSceneGraph(float dt)
        {
            mRootNode.Update();
            mRootNode.Update(dt);

            UpdateCamera(mCamera, dt);
            if (mCamera2 != null)
            {
                UpdateCamera(mCamera2, dt);
            }
        }

        private void UpdateCamera(TCamera camera, float dt)
        {
            camera.Update(dt);
            // Clearing first keeps the last frame's entities and lights from piling up in the
            // camera.
            camera.ClearNodes();
            CollectNodes(mRootNode, camera);
        }

        /// <summary>
        /// Walks the tree depth first, testing only descendants of the node passed in, never the
        /// node itself. The children of an invisible or culled node are still visited, so a child
        /// can be added while its parent is left out.
        /// </summary>
        private void CollectNodes(TNode node, TCamera camera)
        {
            List<TNode> children = node.Children;
            for (int i = 0; i < children.Count; i++)
            {
                TSceneNode sceneNode = children[i] as TSceneNode;
                if (sceneNode != null && sceneNode.Visible &&
                    camera.IsInCameraFrustum(sceneNode.BoundingSphereVolume))
                {
                    camera.AddEntities(sceneNode.Entities);
                }

                TPointLightNode pointLight = children[i] as TPointLightNode;
                if (pointLight != null)
                {
                    // Point lights are added whatever their position, with no frustum test.
                    camera.AddActivePointLight(pointLight);
                }
                CollectNodes(children[i], camera);
            }
        }

        public TNode RootNode
        {
            get { return mRootNode; }
        }

        public TCamera Camera
        {
            get { return mCamera; }
            set { mCamera = value; }
        }

        public TCamera Camera2
        {
            get { return mCamera2; }
            set { mCamera2 = value; }
        }

        public TCamera ActiveCamera
        {
            get { return mActiveCamera; }
            set { mActiveCamera = value; }
        }

        public int ActiveCameraID
        {
            get { return mActiveCameraID; }
            set { mActiveCameraID = value; }
        }
    }
}
