/*
 * Renders each frame of the game through offscreen targets and then copies the result to the back
 * buffer. DrawScene updates the active camera and prepares its entity list. It binds shared effect
 * parameters, renders a half-size depth map, then draws the sky, entities and materials into a
 * full-size scene target with the manager's own depth-stencil buffer. PostDraw then optionally
 * runs fog, emissive glow and HDR passes back into that scene target, restores the device's
 * original depth-stencil buffer, and draws the scene texture as a full-screen quad, so DrawScene
 * must come before PostDraw each frame. All quad helpers share one four-vertex array and one
 * BasicEffect, so colour, texture and texture coordinates set by one call carry into later calls.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Burst.Game;
using Burst.Scene;

namespace Burst.Graphics
{
    public sealed class TRenderManager : IDisposable
    {
        #region Fields

        /// <summary>
        /// Source of the device, content, scene, effect and material managers, the viewport, the
        /// sky box and the active camera used below.
        /// </summary>
        private TBaseGame mBaseGame;
        private TSceneManager mSceneManager;
        private TEffectManager mEffectManager;

        private GraphicsDevice mDevice;
        private ContentManager mContentManager;

        /// <summary>
        /// Static and shared by every instance; Clear and DrawFog both fill targets with this
        /// colour.
        /// </summary>
        public static Color sClearColor = new Color(40, 40, 40);
        /// <summary>
        /// The sky, ground, sun direction and sun colour are passed to BindSharedParameters on
        /// every scene draw, so changing them affects the next frame.
        /// </summary>
        public static Color sSkyColor = new Color(new Vector3(0.3f, 0.3f, 0.6f));
        public static Color sGroundColor = new Color(new Vector3(0.3f, 0.3f, 0.2f));
        public static Vector3 sSunDirection = Vector3.Down;
        public static Color sSunColor = Color.White;
        public static Color sFogColor = new Color(200, 100, 100);

        #region Fog

        /// <summary>
        /// Packed fog settings: X is exposed as FogAtmosphereScale, Z as FogDensity and W as
        /// FogDensityOffset.
        /// </summary>
        private Vector4 mFogParameters;
        /// <summary>
        /// False by default, so PostDraw skips the fog pass until IsFogPassEnabled is set.
        /// </summary>
        private bool mIsFogPassEnabled;

        private TFogPass mFogPass;

        #endregion

        #region Quad

        private VertexDeclaration mQuadVertexDeclaration;
        /// <summary>
        /// One vertex array reused by every quad draw; only X/Y positions, colours and (in one
        /// overload) texture coordinates are rewritten, so Z stays zero.
        /// </summary>
        private VertexPositionColorTexture[] mQuadVertices;
        /// <summary>
        /// Two triangles over the four vertices: 0-1-2 and 2-3-0.
        /// </summary>
        private short[] mQuadIndexBuffer;
        /// <summary>
        /// Holds the last colour set by a quad call and is written into all four vertices on the
        /// next draw.
        /// </summary>
        private Color mQuadColor = Color.Black;
        private BasicEffect mQuadBasicEffect;

        #endregion

        #region Scene

        /// <summary>
        /// Full back-buffer size; holds the rendered scene and is both input and output of the post
        /// passes.
        /// </summary>
        private RenderTarget2D mSceneTarget;
        /// <summary>
        /// Half back-buffer size in Single format, or the display format if Single is unsupported.
        /// </summary>
        private RenderTarget2D mDepthTarget;

        #endregion

        #region Emissive

        /// <summary>
        /// False by default; when true, PostDraw renders, blurs and adds the emissive layer.
        /// </summary>
        private bool mIsEmissiveEnabled;
        /// <summary>
        /// Half back-buffer size, so the glow is drawn and blurred at reduced resolution.
        /// </summary>
        private RenderTarget2D mEmissiveTarget;

        // emissive passes
        private TGaussianBlur9x9 mGaussianBlurPass;
        private TAddRGBPass mAddRGBPass;

        #endregion

        /// <summary>
        /// Texture taken from the scene target at the start of PostDraw, and again after fog;
        /// exposed through SceneTexture.
        /// </summary>
        private Texture2D mSceneTexture;
        private Effect mDepthEffect;

        #region HDR

        /// <summary>
        /// False by default; enables the HDR pass in PostDraw.
        /// </summary>
        private bool mIsHDREnabled;
        private THDRPass mHDRPass;

        #endregion

        /// <summary>
        /// The manager's own depth-stencil buffer, matching the back buffer's size and
        /// multisampling, bound while drawing into offscreen targets.
        /// </summary>
        private DepthStencilBuffer mDepthStencilBuffer;
        /// <summary>
        /// The buffer the device had at construction; it is rebound after offscreen work and only
        /// dereferenced, not disposed, in Dispose.
        /// </summary>
        private DepthStencilBuffer mOriginalDepthStencilBuffer;

        #endregion

        #region Constructor

        /// <summary>
        /// Needs baseGame's device and managers to exist already. It registers itself with the
        /// effect manager before the passes, which receive this instance, are created.
        /// </summary>
        public TRenderManager(TBaseGame baseGame)
        {
            mBaseGame = baseGame;
            mDevice = baseGame.GraphicsDevice;
            mContentManager = baseGame.ContentManager;
            mSceneManager = baseGame.SceneManager;
            mEffectManager = baseGame.EffectManager;
            mEffectManager.RenderManager = this;

            // initialize the quad vertex declaration
            mQuadVertexDeclaration = new VertexDeclaration(mDevice, VertexPositionColorTexture.VertexElements);
            mQuadVertices = new VertexPositionColorTexture[4];
            // Texture coordinates put (0,0) on vertex 2, which DrawQuad places top-left, and (1,1)
            // on vertex 0, placed bottom-right, so textures appear upright.
            mQuadVertices[0] = new VertexPositionColorTexture(Vector3.Zero, mQuadColor, new Vector2(1, 1));
            mQuadVertices[1] = new VertexPositionColorTexture(Vector3.Zero, mQuadColor, new Vector2(0, 1));
            mQuadVertices[2] = new VertexPositionColorTexture(Vector3.Zero, mQuadColor, new Vector2(0, 0));
            mQuadVertices[3] = new VertexPositionColorTexture(Vector3.Zero, mQuadColor, new Vector2(1, 0));
            mQuadIndexBuffer = new short[] { 0, 1, 2, 2, 3, 0 };

            // initialize quad effects
            mQuadBasicEffect = new BasicEffect(mDevice, null);
            // Vertex colours are multiplied into the output, so a white vertex colour leaves a
            // texture unchanged and any other colour tints it.
            mQuadBasicEffect.VertexColorEnabled = true;

            // determine scene target format and dimensions
            SurfaceFormat format = mDevice.PresentationParameters.BackBufferFormat;
            // A 1280x720 back buffer gives a 640x360 depth target and emissive target below.
            int backBufferWidth = mDevice.PresentationParameters.BackBufferWidth;
            int backBufferHeight = mDevice.PresentationParameters.BackBufferHeight;

            // create a full size scene target
            mSceneTarget = CreateRenderTarget(mDevice, 1, format);

            // create half size depth target
            mDepthTarget = CreateRenderTarget(mDevice, backBufferWidth / 2, backBufferHeight / 2, 1, SurfaceFormat.Single);

            // load the depth effect
            mDepthEffect = mBaseGame.ContentManager.Load<Effect>("Effect/DepthPass");

            // initialize the depth stencil
            mOriginalDepthStencilBuffer = mDevice.DepthStencilBuffer;
            // Depth24Stencil8 with the back buffer's multisample type and quality, so it can pair
            // with the full-size scene target.
            mDepthStencilBuffer = new DepthStencilBuffer(mDevice, backBufferWidth, backBufferHeight, DepthFormat.Depth24Stencil8, mDevice.PresentationParameters.MultiSampleType, mDevice.PresentationParameters.MultiSampleQuality);

            // create hdr pass
            mHDRPass = new THDRPass(this, backBufferWidth, backBufferHeight);

            // default fog parameters
            mFogParameters = new Vector4(0.015f, 0.1f, 0.5001f, 0);
            mFogPass = new TFogPass(this);

            // create emissive target
            mEmissiveTarget = CreateRenderTarget(mDevice, backBufferWidth / 2, backBufferHeight / 2, 1, format);

            // emissive passes
            mGaussianBlurPass = new TGaussianBlur9x9(this);
            mAddRGBPass = new TAddRGBPass(this);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Releases the depth-stencil buffer, HDR pass, the three render targets, the quad effect
        /// and the vertex declaration created here.
        /// </summary>
        public void Dispose()
        {
            mDepthStencilBuffer.Dispose();
            mOriginalDepthStencilBuffer = null;
            mHDRPass.Dispose();
            mSceneTarget.Dispose();
            mDepthTarget.Dispose();
            mEmissiveTarget.Dispose();
            mQuadBasicEffect.Dispose();
            mQuadVertexDeclaration.Dispose();
        }

        public void Clear()
        {
            // Clears whatever target is bound at slot 0, including depth and stencil, using the
            // shared clear colour.
            mDevice.Clear(sClearColor);
        }

        private void PreDraw()
        {
                      
        }

        /// <summary>
        /// Draws the sky, then the entities, then the materials. If both skyBox and skyDome are
        /// given, only the sky box is drawn, and the sky dome is used only when skyBox is null.
        /// </summary>
        public void DrawScene(float dt, TSkyBox skyBox, TSkyDome skyDome)
        {
            // get the active camera and update matrices
            TCamera camera = mSceneManager.ActiveCamera;
            // View and Projection are read from the camera only after this update.
            camera.UpdateMatrices();

            // get entities to render here for perf; aka dont do a bunch of calc on stuff thats not going to be drawn
            List<TEntity> renderEntities = camera.EntitiesToRender;
            // PreDraw runs once per entity before the depth map and the main pass, and both of
            // those walk this same list.
            for (int i = 0; i < renderEntities.Count; i++)
            {
                renderEntities[i].PreDraw();
            }

            // get the view and projection
            Matrix view = camera.View;
            // The view, projection, camera position and the active point lights are bound once
            // here and shared by every entity drawn this frame.
            Matrix projection = camera.Projection;

            // bind camera and scene to effects
            mEffectManager.BindSharedParameters(ref view, ref projection, camera.Position, sSkyColor, sGroundColor, sSunDirection, sSunColor, camera.ActivePointLights.ToArray());

            // update the depth map
            UpdateDepthMap();

            // update fog parameters based on scene
            UpdateFogParameters();

            // UpdateDepthMap has just left slot 0 unbound and the original depth-stencil buffer in
            // place; the scene target and own buffer are bound next.
            mDevice.SetRenderTarget(0, null);

            // set the scene target for rendering
            mDevice.SetRenderTarget(0, mSceneTarget);
            // Offscreen scene drawing uses the manager's buffer; PostDraw puts the original back.
            mDevice.DepthStencilBuffer = mDepthStencilBuffer;

            // clear our scene semi-redundantly
            Clear();

            // skybox DW BOUT IT
            if (skyBox != null) skyBox.Draw(ref view, ref projection);
            else if (skyDome != null) skyDome.Draw(camera.Position);

            // draw all visible entities
            for (int i = 0; i < renderEntities.Count; i++)
            {
                // Entities use the camera's matrices; materials are drawn afterwards so they layer
                // over the entities.
                renderEntities[i].Draw(ref view, ref projection);
            }

            // draw the materials, after entities
            mBaseGame.MaterialManager.DrawAllMaterials();
        }

        /// <summary>
        /// Used for drawing effects that need to exclude the normal view matrix and change it for their own purposes,
        /// such as a bubble of space that shows things off in a different space.
        /// This can NOT use forward rendering.
        /// </summary>
        /// <param name="view">A view matrix that overrides the camera's view.</param>
        /// <param name="projection">A projection matrix that overrides the camera's projection.</param>
        public void DrawByCustomWorldViewMatrix(ref Matrix world, ref Matrix view,
            ref Matrix projection, ref Vector3 cameraPosition)
        {
            // bind camera and scene to effects
            TCamera activeCamera = mSceneManager.ActiveCamera;

            // draw skybox
            if (mBaseGame.SkyBox != null)
                mBaseGame.SkyBox.Draw(ref view, ref projection);

            // bind the shared params before rendering
            mEffectManager.BindSharedParameters(ref view, ref projection, cameraPosition, sSkyColor, sGroundColor, 
                sSunDirection, sSunColor, activeCamera.ActivePointLights.ToArray());

            // draw visible entities (no culling)
            List<TNode> rootChildren = mSceneManager.RootNode.Children;
            // Only direct children of the root node are visited, and there is no camera culling;
            // the camera position comes from the argument, while point lights still come from the
            // active camera.
            for (int i = 0; i < rootChildren.Count; i++)
            {
                if (rootChildren[i] is TSceneNode)
                {
                    TSceneNode sceneNode = rootChildren[i] as TSceneNode;
                    // An invisible scene node skips all of its entities.
                    if (sceneNode.Visible)
                    {
                        List<TEntity> entities = sceneNode.Entities;
                        // The same world matrix is passed to every entity in every visible node.
                        for (int j = 0; j < entities.Count; j++)
                        {
                            // draw entities without effect shared parameters applied from this class
                            // these can be applied via a material though
                            entities[j].Draw(ref world, ref view, ref projection);
                        }
                    }
                }
            }

            // draw the materials, after entities
            mBaseGame.MaterialManager.DrawAllMaterials();
        }

        /// <summary>
        /// Renders the depth pass into the half-size depth target. Texels no entity covers keep the
        /// white clear value.
        /// </summary>
        public void UpdateDepthMap()
        {
            mDevice.SetRenderTarget(0, mDepthTarget);
            mDevice.DepthStencilBuffer = mDepthStencilBuffer;
            mDevice.Clear(Color.White);

            // get the active camera and update matrices
            TCamera camera = mSceneManager.ActiveCamera;
            // When called from DrawScene this is the second update in the frame; it is public and
            // may also be called on its own.
            camera.UpdateMatrices();

            // Blending and alpha test are off and depth testing and writing are on, so each texel
            // keeps the nearest surface's output.
            mDevice.RenderState.AlphaBlendEnable = false;
            mDevice.RenderState.AlphaTestEnable = false;
            mDevice.RenderState.SourceBlend = Blend.One;
            mDevice.RenderState.DestinationBlend = Blend.Zero;
            mDevice.RenderState.BlendFunction = BlendFunction.Add;
            mDevice.RenderState.DepthBufferEnable = true;
            mDevice.RenderState.DepthBufferWriteEnable = true;
            mDevice.RenderState.StencilEnable = true;

            // The effect and its first pass begin once, and every entity draws inside that single
            // pass through Draw(device, effect).
            mDepthEffect.Begin();
            EffectPass pass = mDepthEffect.CurrentTechnique.Passes[0];
            pass.Begin();

            // render every visible entity with the custom shader (including attached materials)

            List<TEntity> renderEntities = camera.EntitiesToRender;
            for (int i = 0; i < renderEntities.Count; i++)
            {
                renderEntities[i].Draw(mDevice, mDepthEffect);
            }

            pass.End();
            mDepthEffect.End();

            // draw materials
            mBaseGame.MaterialManager.DrawMaterialInstancesByEffect(TMaterialType.Opaque, mDepthEffect);

            // Unbinds the depth target so its texture can be read later, and restores the device's
            // original depth-stencil buffer.
            mDevice.SetRenderTarget(0, null);
            mDevice.DepthStencilBuffer = mOriginalDepthStencilBuffer;
        }

        /// <summary>
        /// Must follow DrawScene. Fog runs first, then emissive drawing, then HDR, then the
        /// emissive blur and add, with each pass rewriting the scene target before the final copy
        /// to the back buffer.
        /// </summary>
        public void PostDraw()
        {
            // set to default framebuffer
            mDevice.SetRenderTarget(0, null); // prevents the competition for texture / competition for pixel shader and allows generateMipMaps to work
            
            // copy scene render target to texture
            mSceneTexture = mSceneTarget.GetTexture();


            // draw fog pass if enabled
            if (mIsFogPassEnabled) DrawFog();


            // render scene emissive pass
            if (mIsEmissiveEnabled)
            {
                // The emissive target is bound while the scene target's contents stay intact.
                mDevice.SetRenderTarget(0, mEmissiveTarget);
                // Clears colour only, to black, so areas with no emissive material add nothing
                // when combined.
                mDevice.Clear(ClearOptions.Target, Color.Black, 1, 0);

                // draw emissive materials
                mBaseGame.MaterialManager.DrawAllEmissiveMaterials();
            }


            // clear transforms in preparation for next frame
            // must occur prior to hdrpass which uses vertexpositioncolortexture
            mBaseGame.MaterialManager.ClearWorldMatrices();

            // HDR Pass
            // apply square blur to scene store in scene target
            if (mIsHDREnabled)
            {
                // Unbinds slot 0 before the scene target is read as a texture and passed to the
                // HDR pass as its output.
                mDevice.SetRenderTarget(0, null);
                mHDRPass.Render(mSceneTarget.GetTexture(), mSceneTarget);
            }

            // combine scene render target with emissive target
            if (mIsEmissiveEnabled)
            {
                // Unbinds slot 0 so the emissive target can be read as a texture.
                mDevice.SetRenderTarget(0, null);

                // apply gaussian blur to the emissive target
                // horizontal and vertical are done seperately, so we set both
                mGaussianBlurPass.Horizontal = true;
                // The horizontal pass runs first and the vertical pass second, each reading and
                // writing the emissive target; together they make the two-direction 9x9 blur.
                mGaussianBlurPass.Render(mEmissiveTarget.GetTexture(), mEmissiveTarget);

                // This flag persists on the pass, so the next frame sets it to true again before
                // the first blur.
                mGaussianBlurPass.Horizontal = false;
                mGaussianBlurPass.Render(mEmissiveTarget.GetTexture(), mEmissiveTarget);

                // combine emissive target with scene render target
                mAddRGBPass.OtherTexture = mEmissiveTarget.GetTexture();
                // The blurred emissive texture is added to the scene texture, and the sum is
                // written back to the scene target.
                mAddRGBPass.Render(mSceneTarget.GetTexture(), mSceneTarget);
            }

            // restore default
            mDevice.SetRenderTarget(0, null);
            // Restores the back buffer and original depth-stencil buffer before the final
            // full-screen copy.
            mDevice.DepthStencilBuffer = mOriginalDepthStencilBuffer;

            // copy scene render target to back buffer
            DrawFullScreenQuad(mSceneTarget.GetTexture());
        }

        /// <summary>
        /// The scene target is bound and cleared first, so the fog pass output replaces its
        /// contents. The pre-fog image is still reachable through SceneTexture, which PostDraw set
        /// just before.
        /// </summary>
        private void DrawFog()
        {
            mDevice.SetRenderTarget(0, mSceneTarget);
            mDevice.Clear(sClearColor);

            // render fog into scene target
            mFogPass.Render();

            // restore default
            mDevice.SetRenderTarget(0, null);

            // copy scene render target to texture
            mSceneTexture = mSceneTarget.GetTexture();
        }

        /// <summary>
        /// Uses whatever colour, texture and texture coordinates earlier quad calls left in place.
        /// </summary>
        public void DrawFullScreenQuad()
        {
            DrawQuad(-Vector2.One, Vector2.One);
        }

        /// <summary>
        /// Draws a solid colour by turning texturing off; the colour stays in mQuadColor for later
        /// calls.
        /// </summary>
        public void DrawFullScreenQuad(Color color)
        {
            mQuadColor = color;
            mQuadBasicEffect.Texture = null;
            mQuadBasicEffect.TextureEnabled = false;
            DrawQuad(-Vector2.One, Vector2.One);
        }

        /// <summary>
        /// A white vertex colour keeps the texture's own colours.
        /// </summary>
        public void DrawFullScreenQuad(Texture2D texture)
        {
            mQuadColor = Color.White;
            mQuadBasicEffect.Texture = texture;
            mQuadBasicEffect.TextureEnabled = true;

            DrawQuad(-Vector2.One, Vector2.One);

            // Drops the texture reference but leaves TextureEnabled true until a colour overload
            // turns it off.
            mQuadBasicEffect.Texture = null;
        }

        /// <summary>
        /// Sets the game viewport and the shared vertex declaration, then fills the vertices. For
        /// (-1,-1) to (1,1) they become v0 (1,-1), v1 (-1,-1), v2 (-1,1) and v3 (1,1), that is
        /// bottom-right, bottom-left, top-left and top-right.
        /// </summary>
        public void DrawQuad(Vector2 bottomLeft, Vector2 topRight)
        {
            mDevice.Viewport = mBaseGame.Viewport;
            mDevice.VertexDeclaration = mQuadVertexDeclaration;

            // position info
            mQuadVertices[0].Position.X = topRight.X;
            mQuadVertices[0].Position.Y = bottomLeft.Y;
            mQuadVertices[0].Color = mQuadColor;

            mQuadVertices[1].Position.X = bottomLeft.X;
            mQuadVertices[1].Position.Y = bottomLeft.Y;
            mQuadVertices[1].Color = mQuadColor;

            mQuadVertices[2].Position.X = bottomLeft.X;
            mQuadVertices[2].Position.Y = topRight.Y;
            mQuadVertices[2].Color = mQuadColor;

            mQuadVertices[3].Position.X = topRight.X;
            mQuadVertices[3].Position.Y = topRight.Y;
            mQuadVertices[3].Color = mQuadColor;


            mQuadBasicEffect.Begin();
            mQuadBasicEffect.CurrentTechnique.Passes[0].Begin();

            // Four vertices and two triangles from the shared index array.
            mDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, mQuadVertices, 0, 4, mQuadIndexBuffer, 0, 2);

            mQuadBasicEffect.CurrentTechnique.Passes[0].End();
            mQuadBasicEffect.End();
        }
        
        /// <summary>
        /// Draws a textured quad at the given corners with a white vertex colour, then clears the
        /// texture reference.
        /// </summary>
        public void DrawQuad(Vector2 bottomLeft, Vector2 topRight, Texture2D texture)
        {
            mQuadBasicEffect.Texture = texture;
            mQuadBasicEffect.TextureEnabled = true;

            mQuadColor = Color.White;

            DrawQuad(bottomLeft, topRight);

            mQuadBasicEffect.Texture = null;
        }

        /// <summary>
        /// Draws a solid quad in the given colour with texturing off.
        /// </summary>
        public void DrawQuad(Vector2 bottomLeft, Vector2 topRight, Color color)
        {
            mQuadColor = color;
            mQuadBasicEffect.Texture = null;
            mQuadBasicEffect.TextureEnabled = false;

            DrawQuad(bottomLeft, topRight);
        }

        /// <summary>
        /// Begins no effect, so the caller must have an effect pass active. A render target must be
        /// bound at slot 0, because its width and height set the viewport.
        /// </summary>
        public void DrawQuadNoEffect(Vector2 bottomLeft, Vector2 topRight)
        {
            // find the relative viewport size of the target
            RenderTarget currentTarget = mDevice.GetRenderTarget(0);
            Viewport viewport = new Viewport();
            viewport.Width = currentTarget.Width;
            viewport.Height = currentTarget.Height;
            mDevice.Viewport = viewport;

            mDevice.VertexDeclaration = mQuadVertexDeclaration;

            // position info
            mQuadVertices[0].Position.X = topRight.X;
            mQuadVertices[0].Position.Y = bottomLeft.Y;
            mQuadVertices[0].Color = mQuadColor;

            mQuadVertices[1].Position.X = bottomLeft.X;
            mQuadVertices[1].Position.Y = bottomLeft.Y;
            mQuadVertices[1].Color = mQuadColor;

            mQuadVertices[2].Position.X = bottomLeft.X;
            mQuadVertices[2].Position.Y = topRight.Y;
            mQuadVertices[2].Color = mQuadColor;

            mQuadVertices[3].Position.X = topRight.X;
            mQuadVertices[3].Position.Y = topRight.Y;
            mQuadVertices[3].Color = mQuadColor;

            mDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, mQuadVertices, 0, 4, mQuadIndexBuffer, 0, 2);
        }

        /// <summary>
        /// Also begins no effect. Its texture coordinates stay in the shared vertices, so later
        /// DrawQuad calls reuse them. Passing bottomLeftTexCoord (0,1) and topRightTexCoord (1,0)
        /// restores the constructor's mapping: v0 (1,1), v1 (0,1), v2 (0,0), v3 (1,0).
        /// </summary>
        public void DrawQuadNoEffect(Vector2 bottomLeft, Vector2 topRight, Vector2 bottomLeftTexCoord, Vector2 topRightTexCoord)
        {
            // use the game viewport
            mDevice.Viewport = mBaseGame.Viewport;

            mDevice.VertexDeclaration = mQuadVertexDeclaration;

            // position and texture coordinate info
            mQuadVertices[0].Position.X = topRight.X;
            mQuadVertices[0].Position.Y = bottomLeft.Y;
            mQuadVertices[0].Color = mQuadColor;
            mQuadVertices[0].TextureCoordinate.X = topRightTexCoord.X;
            mQuadVertices[0].TextureCoordinate.Y = bottomLeftTexCoord.Y;
            
            mQuadVertices[1].Position.X = bottomLeft.X;
            mQuadVertices[1].Position.Y = bottomLeft.Y;
            mQuadVertices[1].Color = mQuadColor;
            mQuadVertices[1].TextureCoordinate.X = bottomLeftTexCoord.X;
            mQuadVertices[1].TextureCoordinate.Y = bottomLeftTexCoord.Y;

            mQuadVertices[2].Position.X = bottomLeft.X;
            mQuadVertices[2].Position.Y = topRight.Y;
            mQuadVertices[2].Color = mQuadColor;
            mQuadVertices[2].TextureCoordinate.X = bottomLeftTexCoord.X;
            mQuadVertices[2].TextureCoordinate.Y = topRightTexCoord.Y;
            
            mQuadVertices[3].Position.X = topRight.X;
            mQuadVertices[3].Position.Y = topRight.Y;
            mQuadVertices[3].Color = mQuadColor;
            mQuadVertices[3].TextureCoordinate.X = topRightTexCoord.X;
            mQuadVertices[3].TextureCoordinate.Y = topRightTexCoord.Y;

            mDevice.DrawUserIndexedPrimitives(PrimitiveType.TriangleList, mQuadVertices, 0, 4, mQuadIndexBuffer, 0, 2);
        }

        #region Resize Methods

        /// <summary>
        /// Replaces the scene target with one of the given size in the back-buffer format. It skips
        /// the support check and multisample settings that CreateRenderTarget uses, and the depth
        /// and emissive targets keep their sizes.
        /// </summary>
        public void ResizeSceneTarget(int width, int height)
        {
            SurfaceFormat format = mDevice.PresentationParameters.BackBufferFormat;
            mSceneTarget = new RenderTarget2D(mDevice, width, height, 1, format);
        }

        #region RenderTarget Creation

        /// <summary>
        /// Creates a target at the full back-buffer width and height.
        /// </summary>
        public static RenderTarget2D CreateRenderTarget(GraphicsDevice device, int numberLevels, SurfaceFormat surface)
        {
            return CreateRenderTarget(device, device.PresentationParameters.BackBufferWidth,
                device.PresentationParameters.BackBufferHeight, numberLevels, surface);
        }

        /// <summary>
        /// Asks the default adapter whether the format works as a render target with the current
        /// display mode. If it does not, the target uses the device's display mode format instead,
        /// so a requested Single format may come back as an ordinary colour format. The multisample
        /// type and quality are copied from the presentation parameters.
        /// </summary>
        public static RenderTarget2D CreateRenderTarget(GraphicsDevice device, int width, int height, int numberLevels, SurfaceFormat surface)
        {
            // if the format is not supported then choose another (some cards don't like Single format)
            if (!GraphicsAdapter.DefaultAdapter.CheckDeviceFormat(DeviceType.Hardware,
                GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Format, TextureUsage.None,
                QueryUsages.None, ResourceType.RenderTarget, surface))
            {
                surface = device.DisplayMode.Format;
            }

            return new RenderTarget2D(device, width, height, numberLevels, surface,
                device.PresentationParameters.MultiSampleType, device.PresentationParameters.MultiSampleQuality);
        }

        #endregion

        #endregion

        private void UpdateFogParameters()
        {
            
        }

        #endregion

        #region Properties

        public GraphicsDevice GraphicsDevice
        {
            get { return mDevice; }
        }

        public ContentManager ContentManager
        {
            get { return mContentManager; }
        }

        public RenderTarget2D SceneTarget
        {
            get { return mSceneTarget; }
        }

        public RenderTarget2D EmissiveTarget
        {
            get { return mEmissiveTarget; }
        }

        public bool IsHDREnabled
        {
            get { return mIsHDREnabled; }
            set { mIsHDREnabled = value; }
        }

        public bool IsEmissiveEnabled
        {
            get { return mIsEmissiveEnabled; }
            set { mIsEmissiveEnabled = value; }
        }

        public THDRPass HDRPass
        {
            get { return mHDRPass; }
        }

        public DepthStencilBuffer DepthStencilBuffer
        {
            get { return mDepthStencilBuffer; }
        }
        public DepthStencilBuffer OriginalDepthStencilBuffer
        {
            get { return mOriginalDepthStencilBuffer; }
        }

        public Texture2D DepthTexture
        {
            // Calls GetTexture on the depth target each time it is read.
            get { return mDepthTarget.GetTexture(); }
        }

        /// <summary>
        /// Returns a copy of the vector, so changing its fields does not change the stored fog
        /// settings; use the fog properties for that.
        /// </summary>
        public Vector4 FogParameters
        {
            get { return mFogParameters; }
        }

        /// <summary>
        /// Reads and writes the X component.
        /// </summary>
        public float FogAtmosphereScale
        {
            get
            {
                return mFogParameters.X;
            }
            set
            {
                mFogParameters.X = value;
            }
        }
        /// <summary>
        /// Reads and writes the Z component.
        /// </summary>
        public float FogDensity
        {
            get
            {
                return mFogParameters.Z;
            }
            set
            {
                mFogParameters.Z = value;
            }
        }
        /// <summary>
        /// Reads and writes the W component.
        /// </summary>
        public float FogDensityOffset
        {
            get
            {
                return mFogParameters.W;
            }
            set
            {
                mFogParameters.W = value;
            }
        }

        public bool IsFogPassEnabled
        {
            get { return mIsFogPassEnabled; }
            set { mIsFogPassEnabled = value; }
        }

        /// <summary>
        /// Null until the first PostDraw; afterwards it holds the texture taken at the start of
        /// PostDraw, or after fog when the fog pass is on.
        /// </summary>
        public Texture2D SceneTexture
        {
            get { return mSceneTexture; }
        }

        /// <summary>
        /// Read from the game rather than the scene manager that DrawScene uses.
        /// </summary>
        public TCamera ActiveCamera
        {
            get { return mBaseGame.ActiveCamera; }
        }

        #endregion
    }
}
