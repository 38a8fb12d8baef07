/*
 * Holds a named set of cameras, lets at most one of them stay enabled, remembers that one as the
 * active camera and updates only it each frame. Cameras added before Initialize are queued and
 * then initialized in the order they were added. Cameras added later are initialized at once, and
 * removing a camera before Initialize drops it from the queue. Every added camera is watched for
 * EnabledChanged, and enabling any camera disables all the others. Initialize registers the
 * component as the IViewpointService, and Dispose unregisters it if it is still the registered one
 * and disposes every camera.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Zalsato.Xna.Framework.Viewpoint.Cameras;

namespace Zalsato.Xna.Framework.Viewpoint
{
    /// <summary>
    /// Cameras are keyed by Name, so two cameras cannot share a name.
    /// </summary>
    public class CameraCollection : KeyedGameComponentCollection<string, Camera>
    {
        internal CameraCollection()
        {

        }

        protected override string GetKeyForItem(Camera item)
        {
            return item.Name;
        }
    }

    public class ViewpointComponent : GameComponent, IViewpointService
    {
        public ViewpointComponent(Game game) : base(game)
        {
            if (game == null)
                throw new ArgumentNullException("game");
            cameras = new CameraCollection();
            cameras.ComponentAdded += OnCameraAdded;
            cameras.ComponentRemoved += OnCameraRemoved;
            // One delegate is kept so that subscribing and unsubscribing each camera use the same
            // handler.
            cameraEnabledChangedEventHandler = OnCameraEnabledChanged;
        }

        #region Fields...

        private bool initialized;
        private CameraCollection cameras;
        private Camera activeCamera;

        private EventHandler cameraEnabledChangedEventHandler;
        private List<IGameComponent> notYetInitialized = new List<IGameComponent>();

        #endregion

        #region Properties...

        public Camera ActiveCamera
        {
            get { return activeCamera; }
        }

        public CameraCollection Cameras
        {
            get { return cameras; }
        }

        #endregion

        #region Methods...

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (this)
                {
                    // The service is removed only when it is this instance, so another registered
                    // viewpoint service is left alone.
                    if (Game.GetService<IViewpointService>(false) == this)
                    {
                        Game.RemoveService<IViewpointService>();
                    }

                    for (int i = cameras.Count - 1; i >= 0; --i)
                    {
                        IDisposable disposable = cameras[i] as IDisposable;
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                    }
                    cameras.ComponentAdded -= OnCameraAdded;
                    cameras.ComponentRemoved -= OnCameraRemoved;
                }
            }

            base.Dispose(disposing);
        }

        public override void Initialize()
        {
            Game.AddService<IViewpointService>(this);
            // Items are taken from the front, so they are initialized in the order they were
            // added. If a camera's Initialize adds another camera, the flag is still false, so the
            // new camera is queued and this loop picks it up.
            while (notYetInitialized.Count > 0)
            {
                notYetInitialized[0].Initialize();
                notYetInitialized.RemoveAt(0);
            }

            base.Initialize();
            // The flag is set only at the end, so cameras added during this call are still queued
            // rather than initialized twice.
            initialized = true;
        }

        public override void Update(GameTime gameTime)
        {
            // A disabled active camera is not updated, but activeCamera still refers to it.
            if (activeCamera != null && activeCamera.Enabled)
            {
                activeCamera.Update(gameTime);
            }

            base.Update(gameTime);
        }

        private void OnCameraAdded(object sender, GameComponentCollectionEventArgs<Camera> e)
        {
            if (initialized)
            {
                e.Item.Initialize();
            }
            else
            {
                notYetInitialized.Add(e.Item);
            }

            e.Item.EnabledChanged += cameraEnabledChangedEventHandler;
            // The handler is called directly so that a camera added while enabled takes over at
            // once. Adding enabled cameras A and then B leaves B active and A disabled.
            OnCameraEnabledChanged(e.Item, EventArgs.Empty);
        }

        private void OnCameraRemoved(object sender, GameComponentCollectionEventArgs<Camera> e)
        {
            if (!initialized)
            {
                notYetInitialized.Remove(e.Item);
            }

            e.Item.EnabledChanged -= cameraEnabledChangedEventHandler;
            if (activeCamera == e.Item)
            {
                activeCamera = null;
            }
        }

        private void OnCameraEnabledChanged(object sender, EventArgs e)
        {
            Camera camera = (Camera)sender;
            if (camera.Enabled)
            {
                // Setting another camera's Enabled to false raises its EnabledChanged, which
                // re-enters this handler. Because that camera is now disabled, the nested call
                // changes nothing.
                for (int i = 0; i < cameras.Count; ++i)
                {
                    if (cameras[i] != camera)
                    {
                        cameras[i].Enabled = false;
                    }
                }

                activeCamera = camera;
            }
        }

        #endregion
    }
}
