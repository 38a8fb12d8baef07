/*
 * Hosts an XNA game shell that builds the engine's managers and runs one update pass and one draw
 * pass per frame. Initialize takes the graphics device, keeps its full-window viewport and calls
 * Reset, which rebuilds the content, scene, effect, mesh, render, material and input managers.
 * Update runs the network, world, input, audio listener and game states in that order, and stops
 * early when the window is inactive and the current state can pause. Draw advances the scene
 * graph, then draws the scene and the interface through camera 1 and, if set, camera 2, with debug
 * text and post processing between them. The graphics device and the content manager are static,
 * so every instance shares them.
 */
namespace Burst.Game
{
    using global::System;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Input;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Storage;
    using Microsoft.Xna.Framework.Media;
    using Burst.Scene;
    using Burst.Network;
    using Burst.Graphics;
    using Burst.Audio;

    /// <summary>
    /// Derived games fill the optional parts, such as the world manager, network manager, sky box
    /// and sky dome, through the public setters. Until they do, those parts stay null and the loops
    /// skip them.
    /// </summary>
    public class TBaseGame : Microsoft.Xna.Framework.Game
    {
        protected GraphicsDeviceManager mGraphicsDeviceManager;
        protected StorageDeviceManager mStorageDeviceManager;
        /// <summary>
        /// Assigned in Initialize. Render state setup, screen projection, gamma and debug text all
        /// read it, so none of them can run before Initialize.
        /// </summary>
        protected static GraphicsDevice mDevice;

        /// <summary>
        /// Reset calls Unload on the previous instance before replacing it, which releases
        /// everything loaded through it, including songs loaded by PlayMusic.
        /// </summary>
        protected static ContentManager mContentManager = null;
        protected TCloneContentManager mCloneContentManager;

        protected TSceneManager mSceneManager;
        protected TRenderManager mRenderManager;
        protected TLineManager mLineManager;

        protected TWorldManager mWorldManager;
        protected TNetworkManager mNetworkManager;
        protected TGameStateManager mGameStateManager;
        protected TEffectManager mEffectManager;
        protected TMeshManager mMeshManager;
        protected TMaterialManager mMaterialManager;

        protected TInputManager mInputManager;

        /// <summary>
        /// Copied from the GameTime at each Draw, so IsRunningSlow reports the most recent frame.
        /// </summary>
        private bool mIsRunningSlow;

        protected TSkyBox mSkyBox;
        protected TSkyDome mSkyDome;

        public static float sWorldScale = 1.0f;

        protected SpriteBatch mSpriteBatch;
        protected SpriteFont mSpriteFont;
        protected Texture2D mLogoTexture;
        VertexDeclaration mVertexPositionNormalTextureVertexDeclaration;
        /// <summary>
        /// DrawDebugText clears this after drawing it, so a caller must set it again every frame to
        /// keep it on screen.
        /// </summary>
        protected string mDebugString = "";
        protected Color mDebugStringColor = Color.White;
        /// <summary>
        /// Static and true by default. OnActivated and OnDeactivated keep it in step with the
        /// window.
        /// </summary>
        protected static bool mIsWindowActive = true;

        Boolean mIsMusicEnabled = true;
        /// <summary>
        /// Kept even when nothing is playing, so the no-argument PlayMusic can start the same song
        /// again.
        /// </summary>
        String mMusicFileName;
        private float mMusicVolume = 0.8f;

        protected GameTime mCurrentGameTime;
        protected PlayerIndex mPlayerIndex;

        /// <summary>
        /// Holds 1 or 2, matching the camera whose pass is currently being drawn.
        /// </summary>
        protected int mActiveCameraID = 1;

        /// <summary>
        /// Full-window viewport captured in Initialize. SetActiveCamera switches the device to each
        /// camera's own viewport, so Draw restores this one before clearing.
        /// </summary>
        protected Viewport mViewport = new Viewport();

        bool mIsDisposed;

        /// <summary>
        /// Asks for a 1280x720 back buffer, adds the gamer services component, and registers the
        /// storage device manager as a component so it runs with the game's updates.
        /// </summary>
        public TBaseGame(string windowTitle)
        {
            Window.Title = windowTitle;
            mGraphicsDeviceManager = new GraphicsDeviceManager(this);
            mGraphicsDeviceManager.PreferredBackBufferWidth = 1280;
            mGraphicsDeviceManager.PreferredBackBufferHeight = 720;

            Components.Add(new GamerServicesComponent(this));

            mStorageDeviceManager = new StorageDeviceManager(this);

            // Add it to the components collection...
            Components.Add(mStorageDeviceManager);
            mStorageDeviceManager.PromptForDevice();
            mStorageDeviceManager.DeviceSelectorCanceled += new EventHandler<StorageDeviceEventArgs>(DeviceSelectorCanceled);
            mStorageDeviceManager.DeviceDisconnected += new EventHandler<StorageDeviceEventArgs>(DeviceDisconnected);
        }

        protected override void Initialize()
        {
            // Runs first so that the graphics device manager has created the device that the next
            // lines read.
            base.Initialize();

            mDevice = mGraphicsDeviceManager.GraphicsDevice;

            // Must be read before Reset, because Reset gives this viewport to the new scene
            // camera. Reset also sets render states through mDevice, which is why mDevice is
            // assigned first.
            mViewport = mDevice.Viewport;
            Reset();

            // Created after Reset and never rebuilt by it, so the game states survive a Reset
            // while the other managers are replaced.
            mGameStateManager = new TGameStateManager(this);

            mVertexPositionNormalTextureVertexDeclaration = new VertexDeclaration(
                mDevice,
                VertexPositionNormalTexture.VertexElements);

            mSpriteBatch = new SpriteBatch(mDevice);
            mLineManager = new TLineManager(mDevice);
        }

        /// <summary>
        /// The font is loaded through the game's own Content manager. That manager is separate from
        /// the static mContentManager, so Reset does not unload it.
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();
            Content.RootDirectory = "Content";
            mSpriteFont = Content.Load<SpriteFont>("Arial");//新建缺省字体
        }

        /// <summary>
        /// The flag guards against a second call. The network manager and sprite batch are released
        /// only on the disposing path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!mIsDisposed)
            {
                if (disposing)
                {
                    mIsDisposed = true;

                    if (mNetworkManager != null)
                    {
                        mNetworkManager.Dispose();
                    }

                    mSpriteBatch.Dispose();
                }
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // The scene graph advances here in Draw, by the frame's elapsed seconds, and is frozen
            // while the active state is paused.
            if (!mGameStateManager.ActiveGameState.IsGamePaused)
            {
                mSceneManager.UpdateSceneGraph(dt);
            }

            mIsRunningSlow = gameTime.IsRunningSlowly;

            mGameStateManager.ActiveGameState.PreDraw();

            // Restores the full-window viewport so the clear covers the whole back buffer, not
            // only the viewport of the last camera drawn.
            mDevice.Viewport = mViewport;
            mRenderManager.Clear();

            // Camera 1 is always drawn. Camera 2 gets its own pass only when the scene manager has
            // one, for example in a split-screen setup.
            DrawSceneByCamera(dt, mSceneManager.Camera, 1);
            if (mSceneManager.Camera2 != null)
            {
                DrawSceneByCamera(dt, mSceneManager.Camera2, 2);
            }
            
            // Draw Debug Text
            DrawDebugText();

            if (mGameStateManager.ActiveGameState.IsGameStarted)
            {
                mRenderManager.PostDraw();
            }

            // Draw in-game interface, those not supposed to be affected by post processing
            DrawInterfaceByCamera(dt, mSceneManager.Camera, 1);
            if (mSceneManager.Camera2 != null)
            {
                DrawInterfaceByCamera(dt, mSceneManager.Camera2, 2);
            }

            mGameStateManager.ActiveGameState.PostDraw();

            base.Draw(gameTime);
        }

        /// <summary>
        /// Keeps four things in step: the game's camera ID, the scene manager's active camera, the
        /// scene manager's camera ID, and the device viewport. Code that reads ActiveCamera during
        /// a pass, such as GetScreeenPosition, therefore sees this camera.
        /// </summary>
        private void SetActiveCamera(TCamera camera, int cameraID)
        {
            mActiveCameraID = cameraID;
            mSceneManager.ActiveCamera = camera;
            mSceneManager.ActiveCameraID = cameraID;
            mDevice.Viewport = camera.Viewport;
        }

        private void DrawSceneByCamera(float dt, TCamera camera, int cameraID)
        {
            SetActiveCamera(camera, cameraID);
            // The scene and the game state draw only once the game has started. The debug lines
            // below are drawn in every case.
            if (mGameStateManager.ActiveGameState.IsGameStarted)
            {
                mRenderManager.DrawScene(dt, mSkyBox, mSkyDome);
                mGameStateManager.Draw(dt);
            }
            //Debug lines, on top of everything
            Matrix view = camera.View;
            Matrix projection = camera.Projection;
            mLineManager.Draw(ref view, ref projection);
        }

        private void DrawInterfaceByCamera(float dt, TCamera camera, int cameraID)
        {
            SetActiveCamera(camera, cameraID);
            mGameStateManager.DrawInterface(dt);
        }

        protected override void Update(GameTime gameTime)
        {
            // Base runs first so that components, including gamer services and the storage
            // manager, update before the game logic does.
            base.Update(gameTime);
            mCurrentGameTime = gameTime;

            // The network updates before the pause check, so it keeps running while the window is
            // inactive.
            if (mNetworkManager != null)
            {
                mNetworkManager.Update();
            }

            // If the Game is not the Active Window, and the current gamestate is capable of pausing, halt the game update.
            if (!IsActive && mGameStateManager.ActiveGameState.CanPause)
            {
                return;
            }

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // The world manager is optional: Reset sets it to null, and the state also decides
            // through NeedUpdateWorld.
            if (mWorldManager != null && mGameStateManager.ActiveGameState.NeedUpdateWorld())
            {
                mWorldManager.Update(dt);
            }

            mInputManager.Update();

            // Update audio manager
            if (ActiveCamera != null)
            {
                TAudioManager.AudioListener.Position = this.ActiveCamera.Position;

                Matrix view = ActiveCamera.View;
                Matrix.Invert(ref view, out view);
                TAudioManager.AudioListener.Forward = view.Forward;

                TAudioManager.Update();
            }

            // Runs last, so game states see this frame's input, world and audio already updated.
            mGameStateManager.Update(dt);
        }

        /// <summary>
        /// Rebuilds the managers from scratch: scene, effects, meshes, rendering, materials and
        /// input. The world manager is dropped and the debug text is emptied. The effect and mesh
        /// managers receive the game's Content manager rather than the new mContentManager, so
        /// their assets are not unloaded here.
        /// </summary>
        public void Reset()
        {
            if (mContentManager != null)
            {
                mContentManager.Unload();
            }

            // Both new managers use the same "Content" root, matching the root directory set in
            // LoadContent.
            mContentManager = new ContentManager(Services, "Content");
            mCloneContentManager = new TCloneContentManager(Services, "Content");

            mSceneManager = new TSceneManager();
            // The new scene's camera 1 starts with the full-window viewport.
            mSceneManager.Camera.Viewport = mViewport;

            mEffectManager = new TEffectManager(this.Content);
            mMeshManager = new TMeshManager(this.Content);
            mRenderManager = new TRenderManager(this);
            mMaterialManager = new TMaterialManager(Content, mEffectManager, mRenderManager);

            mDebugString = string.Empty;
            mWorldManager = null;

            mInputManager = new TInputManager();

            SetDefaultRenderStates();
            // Forces a full collection right away, after the old managers have become unreachable.
            global::System.GC.Collect();
        }

        protected override void OnActivated(Object sender, EventArgs args)
        {
            base.OnActivated(sender, args);
            mIsWindowActive = true;
        }

        protected override void OnDeactivated(object sender, EventArgs args)
        {
            base.OnDeactivated(sender, args);
            mIsWindowActive = false;
        }

        /// <summary>
        /// Draws nothing when the string is empty. Immediate mode with SaveState restores the
        /// device render states after End, so the text does not disturb later drawing.
        /// </summary>
        protected void DrawDebugText()
        {
            if (mDebugString.Length > 0)
            {
                mDevice.VertexDeclaration = mVertexPositionNormalTextureVertexDeclaration;
                mSpriteBatch.Begin(
                    SpriteBlendMode.AlphaBlend,
                    SpriteSortMode.Immediate,
                    SaveStateMode.SaveState);

                mSpriteBatch.DrawString(
                    mSpriteFont,
                    mDebugString,
                    new Vector2(10, 10),
                    mDebugStringColor);

                mSpriteBatch.End();
                // Cleared after drawing, so each message lasts only one frame.
                mDebugString = string.Empty;
            }
        }

        public static bool IsWindowActive
        {
            get { return mIsWindowActive; }
        }

        public string DebugString
        {
            get { return mDebugString; }
            set { mDebugString = value; }
        }

        /// <summary>
        /// Forwards to the scene manager. Setting it does not change the device viewport or
        /// ActiveCameraID; SetActiveCamera does both.
        /// </summary>
        public TCamera ActiveCamera
        {
            get { return mSceneManager.ActiveCamera; }
            set { mSceneManager.ActiveCamera = value; }
        }
        public int ActiveCameraID { get { return mActiveCameraID; } }

        public TLineManager LineManager
        {
            get { return mLineManager; }
        }

        public TSceneManager SceneManager
        {
            get { return mSceneManager; }
        }

        public TRenderManager RenderManager
        {
            get { return mRenderManager; }
        }

        /// <summary>
        /// Update calls the world manager only when it is non-null, so setting it to null stops
        /// world updates.
        /// </summary>
        public TWorldManager WorldManager
        {
            get { return mWorldManager; }
            set { mWorldManager = value; }
        }

        /// <summary>
        /// Update and Dispose both check for null, so a game without networking can leave this
        /// unset.
        /// </summary>
        public TNetworkManager NetworkManager
        {
            get { return mNetworkManager; }
            set { mNetworkManager = value; }
        }

        public TGameStateManager GameStateManager
        {
            get { return mGameStateManager; }
        }

        public TEffectManager EffectManager
        {
            get { return mEffectManager; }
        }

        public TMaterialManager MaterialManager
        {
            get { return mMaterialManager; }
        }

        public TMeshManager MeshManager
        {
            get { return mMeshManager; }
        }

        public TInputManager InputManager
        {
            get { return mInputManager; }
        }

        public ContentManager ContentManager
        {
            get { return mContentManager; }
        }

        /// <summary>
        /// Exposed as the base ContentManager type.
        /// </summary>
        public ContentManager CloneContentManager
        {
            get { return mCloneContentManager; }
        }

        public GraphicsDeviceManager GraphicsDeviceManager
        {
            get { return mGraphicsDeviceManager; }
        }

        public StorageDeviceManager StorageDeviceManager
        {
            get { return mStorageDeviceManager; }
        }

        /// <summary>
        /// Both are handed to the render manager on every scene pass, and either one may be null.
        /// </summary>
        public TSkyBox SkyBox { get { return mSkyBox; } set { mSkyBox = value; } }
        public TSkyDome SkyDome { get { return mSkyDome; } set { mSkyDome = value; } }

        public SpriteBatch SpriteBatch
        {
            get { return mSpriteBatch; }
            set { mSpriteBatch = value; }
        }

        public SpriteFont SpriteFont
        {
            get { return mSpriteFont; }
        }

        public bool IsRunningSlow { get { return mIsRunningSlow; } }

        //===============================================================
        // Music Stuff
        //===============================================================

        public void PlayMusic(String fileName)
        {
            // Asking for the song that is already playing does nothing, so calling this every
            // frame does not restart the track.
            if (MediaPlayer.State == MediaState.Playing && mMusicFileName == fileName)
            {
                return;
            }
            // The name is stored before the checks, so a request made while music is disabled or
            // the media player is unavailable can be retried later.
            mMusicFileName = fileName;
            MediaPlayer.Stop();
            // GameHasControl is false while the user plays their own music, and in that case the
            // game does not take over.
            if (mIsMusicEnabled && MediaPlayer.GameHasControl)
            {
                // Loaded through mContentManager, so a Reset unloads the song.
                Song song = ContentManager.Load<Song>(fileName);
                MediaPlayer.Play(song);
                MediaPlayer.Volume = mMusicVolume;
                MediaPlayer.IsRepeating = true;
            }
        }

        public void PlayMusic()
        {
            // Replays the remembered track. If that track is already playing, the overload returns
            // without doing anything.
            if (mMusicFileName != null && mMusicFileName.Length > 0)
            {
                PlayMusic(mMusicFileName);
            }
        }

        public void StopMusic()
        {
            MediaPlayer.Stop();
        }

        public void SetMusicVolume(float volume)
        {
            // Clamped to the range 0 to 1. For example, 1.5 becomes 1 and -0.2 becomes 0.
            mMusicVolume = MathHelper.Clamp(volume, 0, 1);
            MediaPlayer.Volume = mMusicVolume;
        }

        /// <summary>
        /// Disabling stops playback at once. Enabling does not restart it, so call PlayMusic
        /// afterwards.
        /// </summary>
        public bool IsMusicEnabled
        {
            get { return mIsMusicEnabled; }
            set
            {
                mIsMusicEnabled = value;
                if (!mIsMusicEnabled)
                {
                    MediaPlayer.Stop();
                }
            }
        }

        public float MusicVolume 
        { 
            get { return mMusicVolume; }
        }

        //===============================================================
        // Set Camera 1
        //===============================================================
        public void SetCamera1(TCamera camera)
        {
            // Replaces camera 1, gives it the full-window viewport, and makes it the active
            // camera.
            mSceneManager.Camera = camera;
            mSceneManager.Camera.Viewport = mViewport;
            this.ActiveCamera = camera;
        }

        //===============================================================
        // Set Default Render States
        //===============================================================
        public void SetDefaultRenderStates()
        {
            // Turns on depth testing and depth writes, standard alpha blending (source alpha over
            // inverse source alpha), and culling of counterclockwise-wound triangles, with the
            // stencil buffer off.
            mDevice.RenderState.DepthBufferEnable = true;
            mDevice.RenderState.DepthBufferWriteEnable = true;
            mDevice.RenderState.AlphaBlendEnable = true; //turn it on for terrain transition

            mDevice.RenderState.BlendFunction = BlendFunction.Add;
            mDevice.RenderState.SourceBlend = Blend.SourceAlpha;
            mDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

            mDevice.RenderState.CullMode = CullMode.CullCounterClockwiseFace;
            mDevice.RenderState.StencilEnable = false;

            // With reference 0 and the Greater function, only pixels whose alpha is exactly 0 are
            // discarded.
            mDevice.RenderState.AlphaTestEnable = true;
            mDevice.RenderState.ReferenceAlpha = 0;
            mDevice.RenderState.AlphaFunction = CompareFunction.Greater;
        }

        //===============================================================
        // Device Preparation stuff
        //===============================================================
        void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            // Matches the full-screen back buffer to the desktop display's current width, height,
            // format and refresh rate.
            int w = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
            int h = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
            int refreshRate = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.RefreshRate;

            e.GraphicsDeviceInformation.PresentationParameters.BackBufferFormat = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Format;
            e.GraphicsDeviceInformation.PresentationParameters.BackBufferHeight = h;
            e.GraphicsDeviceInformation.PresentationParameters.BackBufferWidth = w;
            e.GraphicsDeviceInformation.PresentationParameters.FullScreenRefreshRateInHz = refreshRate;
            e.GraphicsDeviceInformation.PresentationParameters.IsFullScreen = true;
        }

        /// <summary>
        /// Centers the logo using integer division. For example, a 1280x720 back buffer and a
        /// 256x128 logo give the position (512, 296).
        /// </summary>
        public void DrawLogoTexture()
        {
            int backBufferWidth =
                base.GraphicsDevice.PresentationParameters.BackBufferWidth;

            int backBufferHeight =
                base.GraphicsDevice.PresentationParameters.BackBufferHeight;

            SpriteBatch.Begin(
                SpriteBlendMode.AlphaBlend,
                SpriteSortMode.Deferred,
                SaveStateMode.SaveState);

            SpriteBatch.Draw(
                mLogoTexture,
                new Vector2((backBufferWidth - mLogoTexture.Width) / 2,
                (backBufferHeight - mLogoTexture.Height) / 2),
                Color.White);

            SpriteBatch.End();
        }

        public Texture2D LogoTexture
        {
            get { return mLogoTexture; }
        }

        public Viewport Viewport { get { return mViewport; } }

        /// <summary>
        /// This only sets the preferred sizes on the graphics device manager. They take effect when
        /// the manager applies its changes, which this method does not do.
        /// </summary>
        public void SetResolution(int width, int height)
        {
            mGraphicsDeviceManager.PreferredBackBufferWidth = width;
            mGraphicsDeviceManager.PreferredBackBufferHeight = height;
        }

        /// <summary>
        /// Transforms offset by worldTransform and projects it with the active camera and the
        /// current device viewport. X and Y come out in back-buffer pixels and Z is the depth
        /// within the viewport's range.
        /// </summary>
        public void GetScreeenPosition(
            ref Vector3 offset,
            ref Matrix worldTransform,
            out Vector3 drawPosition)
        {
            drawPosition = mDevice.Viewport.Project(
                offset,
                mSceneManager.ActiveCamera.Projection,
                mSceneManager.ActiveCamera.View,
                worldTransform);
        }

        /// <summary>
        /// Same projection as the ref overload, taking and returning values instead.
        /// </summary>
        public Vector3 GetScreeenPosition(Vector3 offset, Matrix worldTransform)
        {
            return mDevice.Viewport.Project(
                offset,
                mSceneManager.ActiveCamera.Projection,
                mSceneManager.ActiveCamera.View,
                worldTransform);         
        }

        /// <summary>
        /// Set the gamma value. The default value is 1.0. Larger value makes the image brighter.
        /// </summary>
        public void SetGamma(float gamma)
        {
            // Entry i is (i/256)^gamma * 65535, rounded by adding 0.5 and clamped to 0..65535.
            // With gamma 1, entry 128 gives 32768. All three channels share this one table.
            GammaRamp gammaRamp = new GammaRamp();
            short[] values = new short[256];
            for (int i = 0; i < 256; i++)
            {
                values[i] = (short)Math.Min(65535, Math.Max(0,
                    Math.Pow((float)i / 256, gamma) * 65535 + 0.5));
            }
            gammaRamp.SetRed(values);
            gammaRamp.SetGreen(values);
            gammaRamp.SetBlue(values);
            mDevice.SetGammaRamp(true, gammaRamp);
        }

        /// <summary>
        /// Both storage handlers answer with the same Force response, so a disconnected device and
        /// a cancelled selector are handled alike.
        /// </summary>
        private void DeviceDisconnected(object sender, StorageDeviceEventArgs e)
        {
            e.EventResponse = StorageDeviceSelectorEventResponse.Force;
        }

        private void DeviceSelectorCanceled(object sender, StorageDeviceEventArgs e)
        {
            e.EventResponse = StorageDeviceSelectorEventResponse.Force;
        }

        /// <summary>
        /// Purchasing is allowed only when a signed-in gamer has the given player index and holds
        /// the purchase privilege. If no gamer matches that index, the flag stays false.
        /// </summary>
        public void Purchase(PlayerIndex playerIndex)
        {
            SignedInGamerCollection signedInGamers = Gamer.SignedInGamers;
            bool isAllowedToPurchase = false;
            for (int i = 0; i < signedInGamers.Count; i++)
            {
                if (signedInGamers[i].PlayerIndex == playerIndex)
                {
                    if (signedInGamers[i].Privileges.AllowPurchaseContent)
                    {
                        isAllowedToPurchase = true;
                        break;
                    }
                    else
                    {
                        isAllowedToPurchase = false;
                        break;
                    }
                }
            }
            // If the marketplace call throws, or purchasing is not allowed, a single-pane,
            // online-only sign-in prompt is shown instead.
            if (isAllowedToPurchase)
            {
                // Launch the purchasing UI.
                try
                {
                    Guide.ShowMarketplace(playerIndex);
                }
                catch
                {
                    Guide.ShowSignIn(1, true);
                }
            }
            else
            {
                bool showLearnMore = false;
                if (!showLearnMore)
                {
                    Guide.ShowSignIn(1, true);
                }
            }
        }

        public Color DebugStringColor { get { return mDebugStringColor; } set { mDebugStringColor = value; } }
        /// <summary>
        /// Update overwrites this every frame with the current GameTime.
        /// </summary>
        public GameTime CurrentGameTime { get { return mCurrentGameTime; } set { mCurrentGameTime = value; } }
        public PlayerIndex PlayerIndex { get { return mPlayerIndex; } set { mPlayerIndex = value; } }
    }
}
