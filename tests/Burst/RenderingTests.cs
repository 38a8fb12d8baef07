/*
 * Drives a TBaseGame subclass for a fixed number of drawn frames, using a play state and world
 * that the test fills in, then checks effect parameters, primitive counts and particle counts left
 * after the run. Initialize installs TTestWorld before activating the state, and the state's
 * OnEnter builds the scene through OnEnterWorld. Each frame the world calls OnUpdate and the state
 * calls OnDraw, and PostDraw can be wrapped to measure the base drawing. Some tests use the game
 * only to get an initialized device and then call materials, passes or vertex conversion directly,
 * and one runs no game at all. Primitive counts are differences in GraphicsDevice.PrimitivesDrawn
 * taken around single calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Burst.Game;
using Burst.Graphics;
using Burst.Scene;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

namespace Tests.Burst
{
    [Collection("Burst game")]
    public class RenderingTests
    {
        // The game's world: what a test updates each frame.
        private class TTestWorld : TWorldManager
        {
            /// <summary>
            /// Called on each world update with the frame time; when left null, updates do nothing.
            /// </summary>
            public Action<float> OnUpdate;

            public TTestWorld(TBaseGame baseGame)
                : base(baseGame)
            {
            }

            public override void Update(float dt)
            {
                if (OnUpdate != null)
                {
                    OnUpdate(dt);
                }
            }

            /// <summary>
            /// Overridden with an empty body, so no box bodies are drawn.
            /// </summary>
            public override void DrawAllBoxBodies()
            {
            }
        }

        // A started play state: the test builds its scene on enter and draws its own parts after the scene.
        private class TPlayState : TGameState
        {
            public Action<TTestWorld> OnEnterWorld;
            public Action<float> OnDraw;
            public Action<Action> OnPostDraw;

            public override void OnEnter(TGameStateManager gameStateManager)
            {
                base.OnEnter(gameStateManager);
                // Marks the game as started before the test builds its scene. OnEnterWorld must be
                // set, and the cast holds because TRenderGame installs a TTestWorld first.
                IsGameStarted = true;
                OnEnterWorld((TTestWorld)BaseGame.WorldManager);
            }

            public override void Draw(float dt)
            {
                if (OnDraw != null)
                {
                    OnDraw(dt);
                }
            }

            public override void PostDraw()
            {
                if (OnPostDraw != null)
                {
                    // The hook receives the base PostDraw and calls it itself, so it can count
                    // primitives before and after.
                    OnPostDraw(base.PostDraw);
                }
                else
                {
                    base.PostDraw();
                }
            }
        }

        private class TRenderGame : TBaseGame
        {
            private TPlayState mState;
            private int mFrames;

            public TRenderGame(TPlayState state, int frames)
                : base("Rendering")
            {
                mState = state;
                mFrames = frames;
            }

            protected override void Initialize()
            {
                base.Initialize();
                // The world must be replaced before the state is activated, because activation
                // runs OnEnter, which casts WorldManager to TTestWorld.
                WorldManager = new TTestWorld(this);
                GameStateManager.SetActiveGameState(mState);
            }

            protected override void Draw(GameTime gameTime)
            {
                base.Draw(gameTime);
                // Counts down drawn frames; with frames = 3, the third Draw calls Exit.
                if (--mFrames == 0)
                {
                    Exit();
                }
            }
        }

        private static TRenderGame Run(TPlayState state, int frames)
        {
            TRenderGame game = new TRenderGame(state, frames);
            using (game)
            {
                game.Run();
            }
            // The game comes back already disposed, so tests only read state that was left on
            // objects.
            return game;
        }

        [Fact]
        public void B5_MeshMaterialsDrawInDepthOpaqueAlphaAndEmissivePasses()
        {
            TMeshEntity wall = null, crate = null, lamp = null;
            TPlayState state = new TPlayState();
            state.OnEnterWorld = world =>
            {
                TBaseGame game = world.BaseGame;
                // Turns on the emissive stage before the meshes receive their materials.
                game.RenderManager.IsEmissiveEnabled = true;
                TSceneNode wallNode = world.CreateSceneNodeByMesh("Wall", "Model/Wall");
                TSceneNode crateNode = world.CreateSceneNodeByMesh("Crate", "Model/Crate");
                TSceneNode lampNode = world.CreateSceneNodeByMesh("Lamp", "Model/Lamp");
                wall = (TMeshEntity)wallNode.Entities[0];
                crate = (TMeshEntity)crateNode.Entities[0];
                lamp = (TMeshEntity)lampNode.Entities[0];
                ((BasicEffect)lamp.Model.Meshes[0].MeshParts[0].Effect).EmissiveColor = Vector3.One;
                wall.SetMaterial(game.MaterialManager, "Wall", "Effect/Material");
                // Technique 1 must be the current technique of the wall's effect after drawing.
                wall.SetTechnique(1);
                // Faded in: SetAlpha makes it an alpha material, SetMaterialType puts it back among the opaque ones.
                wall.SetAlpha(1f);
                // SetAlpha(1) just above made the wall an alpha material; this puts it back among
                // the opaque ones.
                wall.SetMaterialType(TMaterialType.Opaque);
                crate.SetMaterial(game.MaterialManager, "Crate", "Effect/Material");
                // Half alpha must reach the crate's effect as its Alpha parameter.
                crate.SetAlpha(0.5f);
                lamp.SetMaterial(game.MaterialManager, "Lamp", "Effect/Material");
                wallNode.Position = new Vector3(0, 0, -10);
                crateNode.Position = new Vector3(2, 0, -8);
                lampNode.Position = new Vector3(-2, 1, -8);
                game.SceneManager.RootNode.AddChild(wallNode);
                game.SceneManager.RootNode.AddChild(crateNode);
                game.SceneManager.RootNode.AddChild(lampNode);
            };
            TRenderGame g = Run(state, 3);

            Effect wallEffect = wall.GetMaterial(0).EffectInstance;
            Effect crateEffect = crate.GetMaterial(0).EffectInstance;
            Effect lampEffect = lamp.GetMaterial(0).EffectInstance;
            Effect depth = g.ContentManager.Load<Effect>("Effect/DepthPass");
            // The depth effect's last World is the wall's translation. Of the three meshes, only
            // the wall is opaque: the crate is alpha and the lamp is emissive.
            Assert.Equal(Matrix.CreateTranslation(new Vector3(0, 0, -10)), depth.Parameters["World"].GetValueMatrix());
            Assert.Equal(Matrix.CreateTranslation(new Vector3(0, 0, -10)), wallEffect.Parameters["World"].GetValueMatrix());
            Assert.Same(wallEffect.Techniques[1], wallEffect.CurrentTechnique);
            Assert.Equal(Matrix.CreateTranslation(new Vector3(2, 0, -8)), crateEffect.Parameters["World"].GetValueMatrix());
            Assert.Equal(0.5f, crateEffect.Parameters["Alpha"].GetValueSingle());
            Assert.Equal(TMaterialType.Emissive, lamp.GetMaterial(0).MaterialType);
            Assert.Equal(Matrix.CreateTranslation(new Vector3(-2, 1, -8)), lampEffect.Parameters["World"].GetValueMatrix());
            // The lamp's effect receives the render manager's depth texture and keeps technique 0.
            Assert.Same(g.RenderManager.DepthTexture, lampEffect.Parameters["DepthTexture"].GetValueTexture2D());
            Assert.Same(lampEffect.Techniques[0], lampEffect.CurrentTechnique);
            // sView on the shared material effect is set from the active camera's view.
            Assert.Equal(g.ActiveCamera.View, g.EffectManager.GetEffect("Effect/Material").Parameters["sView"].GetValueMatrix());
        }

        [Fact]
        public void B5_TwoPartModelBoundsMaterialsAndInstanceBatches()
        {
            TPlayState state = new TPlayState();
            state.OnEnterWorld = world => { };
            // A single empty frame provides an initialized device and managers; everything after
            // runs outside the loop.
            TRenderGame g = Run(state, 1);
            GraphicsDevice device = g.RenderManager.GraphicsDevice;

            // Two parts share one vertex buffer; the second part's four vertices follow the first's.
            VertexBuffer vb = new VertexBuffer(device, 8 * 12, BufferUsage.None);
            // Eight Vector3 values of 12 bytes each fill the 96-byte buffer. Only vertex 5, which
            // belongs to the second part, has X = 5.
            vb.SetData(new[] { Vector3.Zero, Vector3.One, Vector3.Zero, Vector3.One, Vector3.Zero, new Vector3(5, 0, 0), Vector3.Zero, Vector3.One });
            // Each part draws 2 primitives over 4 vertices with stride 12; the second part starts
            // at vertex 4.
            ModelMeshPart[] parts = { new ModelMeshPart(0, 0, 4, 0, 2, 12, null, null), new ModelMeshPart(0, 4, 4, 0, 2, 12, null, null) };
            ModelBone bone = new ModelBone("Root", 0, Matrix.Identity, null);
            Model model = new Model(new[] { bone }, new[] { new ModelMesh(bone, new BoundingSphere(), vb, null, parts) });
            // The box spans both parts, so its maximum X is 5, a value that only the second part
            // contributes.
            Assert.Equal(5f, new TMeshEntity(model).AABB.Max.X);

            // A part's material and its variant draw the model with their world matrix.
            TMaterial part0 = g.MaterialManager.GetMaterial("Twin", model, 0, "Effect/Material");
            TMaterial part1 = g.MaterialManager.GetMaterial("Twin", model, 1, "Effect/Material");
            // Sets part 1 up to draw mesh part 1 by instancing. Draw and its variant material must
            // each leave the world matrix they were given on the effect.
            part1.SetInstanceModel(model.Meshes[0], 1);
            Matrix world = Matrix.CreateTranslation(new Vector3(1, 2, 3));
            part1.Draw(model, ref world);
            Assert.Equal(world, part1.EffectInstance.Parameters["World"].GetValueMatrix());
            world = Matrix.CreateTranslation(new Vector3(4, 5, 6));
            part1.GetVariantMaterial().Draw(model, ref world);
            Assert.Equal(world, part1.EffectInstance.Parameters["World"].GetValueMatrix());

            // A new effect instance gets the textures set before and after it.
            Texture2D texture = g.ContentManager.Load<Texture2D>("Texture/Twin");
            part1.SpecularTexture = texture;
            // Replacing the effect instance must carry over the specular texture set on the old
            // one, and the diffuse texture set afterwards must reach the new one.
            part1.EffectInstance = g.EffectManager.GetEffect("Effect/Material");
            part1.DiffuseTexture = texture;
            Assert.Same(texture, part1.EffectInstance.Parameters["SpecularTexture"].GetValueTexture2D());
            Assert.Same(texture, part1.EffectInstance.Parameters["DiffuseTexture"].GetValueTexture2D());

            // Eight instances are drawn in batches of six and two, for each part.
            Effect effect = part0.EffectInstance;
            // Both parts use part0's effect, while part1's material supplies the second part's
            // settings.
            TMaterialRenderer renderer = new TMaterialRenderer(device, model.Meshes[0]);
            renderer.SetEffectAndMaterial(0, effect, part0);
            renderer.SetEffectAndMaterial(1, effect, part1);
            for (int i = 0; i < 8; i++)
            {
                // Eight instances, all with the last world matrix and two Vector3 values each.
                renderer.AddInstanceInfo(ref world, new[] { Vector3.One, Vector3.One });
            }
            int drawn = device.PrimitivesDrawn;
            renderer.DrawAllInstances_ShaderInstancing(TMaterialType.None);
            renderer.DrawAllInstances_ShaderInstancing(TMaterialType.None, effect);
            // Two draw calls, each covering two parts, eight instances and two triangles per part:
            // 2 × 2 × 8 × 2 = 64 primitives, however the instances are split into batches.
            Assert.Equal(drawn + 2 * 2 * 8 * 2, device.PrimitivesDrawn);
        }

        [Fact]
        public void B5_VertexBufferOfTheSecondStreamConvertsToOneStream()
        {
            // Positions in stream 0, texture coordinates in stream 1: the buffer holds stream 1's three vertices.
            VertexDeclaration from = new VertexDeclaration(null, new[]
            {
                new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
                new VertexElement(1, 0, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
            });
            // The target layout puts both elements in stream 0, with texture coordinates at byte
            // 12, for a 20-byte vertex.
            VertexDeclaration to = new VertexDeclaration(null, new[]
            {
                new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
                new VertexElement(0, 12, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0),
            });
            // Three Vector2 values of 8 bytes each; no device is passed.
            VertexBuffer vb = new VertexBuffer(null, 3 * 8, BufferUsage.None);
            vb.SetData(new[] { new Vector2(1, 2), new Vector2(3, 4), new Vector2(5, 6) });

            // Copies stream 1's elements into stream 0 of the new layout. Elements the source
            // buffer lacks, here the positions, come out as zero.
            VertexBuffer converted = VBHelper.ConvertVB(vb, from, 1, to, 0);
            // 3 vertices × 20 bytes = 60. The data then reads, for each vertex, a zero position
            // followed by its two coordinates.
            Assert.Equal(3 * 20, converted.SizeInBytes);
            float[] data = new float[15];
            converted.GetData(data);
            Assert.Equal(new float[] { 0, 0, 0, 1, 2, 0, 0, 0, 3, 4, 0, 0, 0, 5, 6 }, data);
        }

        [Fact]
        public void B7_PostProcessingPassesAndQuadsReceiveTheSceneAndCamera()
        {
            int fadePrimitives = -1;
            List<int> passPrimitives = new List<int>();
            Texture2D source = null;
            TPlayState state = new TPlayState();
            state.OnEnterWorld = world =>
            {
                TRenderManager rm = world.BaseGame.RenderManager;
                // Turning on HDR, emissive and fog makes each frame run those stages, whose effect
                // parameters are checked afterwards.
                rm.IsHDREnabled = rm.IsEmissiveEnabled = rm.IsFogPassEnabled = true;
            };
            state.OnDraw = dt =>
            {
                // Passes are measured only on the first draw.
                if (passPrimitives.Count > 0)
                {
                    return;
                }
                TRenderManager rm = state.BaseGame.RenderManager;
                GraphicsDevice device = rm.GraphicsDevice;
                RenderTarget2D target = new RenderTarget2D(device, 64, 64, 1, SurfaceFormat.Color);
                // The scene target's texture is the input to every pass.
                source = rm.SceneTarget.GetTexture();
                TFakeBloomPass bloom = new TFakeBloomPass(rm, source, target);
                // The bloom's second input is also the scene texture, so the test can check that
                // it reaches srcTexture2.
                bloom.SrcTexture2 = source;
                TRenderPass[] passes = { new TGrayScalePass(rm, source, target), bloom, new TGaussianBlurPass(rm, source, target) };
                foreach (TRenderPass pass in passes)
                {
                    int before = device.PrimitivesDrawn;
                    // Each pass renders into the 64 by 64 target, and the primitives it adds are
                    // recorded.
                    device.SetRenderTarget(0, target);
                    pass.Render();
                    passPrimitives.Add(device.PrimitivesDrawn - before);
                }
                int start = device.PrimitivesDrawn;
                // Expected to add 24 primitives: four down-scales, four blurs and four adds, each
                // one a two-triangle quad.
                new TGaussianBlur41x41(rm, 256, 256, target).Render(source, target);
                passPrimitives.Add(device.PrimitivesDrawn - start);
                device.SetRenderTarget(0, null);
            };
            state.OnPostDraw = draw =>
            {
                int before = state.BaseGame.GraphicsDevice.PrimitivesDrawn;
                draw();
                // Only the first PostDraw is measured, and it is expected to draw one quad.
                if (fadePrimitives < 0)
                {
                    fadePrimitives = state.BaseGame.GraphicsDevice.PrimitivesDrawn - before;
                }
            };
            TRenderGame g = Run(state, 2);

            TCamera camera = g.ActiveCamera;
            Effect fog = g.ContentManager.Load<Effect>("Effect/FogPass");
            // The fog pass is expected to receive the inverse of view times projection, along with
            // the depth texture.
            Assert.Equal(Matrix.Invert(camera.View * camera.Projection), fog.Parameters["InvViewProjection"].GetValueMatrix());
            Assert.Same(g.RenderManager.DepthTexture, fog.Parameters["DepthTexture"].GetValueTexture2D());
            Effect luminance = g.ContentManager.Load<Effect>("Effect/HDR/Luminance");
            Assert.Equal("AdaptLuminance", luminance.CurrentTechnique.Name);
            // The adaptation reads last frame's luminance from another target than the one it writes.
            Assert.NotSame(g.RenderManager.HDRPass.LuminanceTarget.GetTexture(), luminance.Parameters["LastLuminanceTexture"].GetValueTexture2D());
            // Tone mapping reads the same target that the adaptation writes.
            Assert.Same(g.RenderManager.HDRPass.LuminanceTarget.GetTexture(),
                g.ContentManager.Load<Effect>("Effect/HDR/ToneMapping").Parameters["LuminanceTexture"].GetValueTexture2D());
            Assert.Same(g.RenderManager.EmissiveTarget.GetTexture(),
                g.ContentManager.Load<Effect>("Effect/HDR/AddRGB").Parameters["SourceTexture2"].GetValueTexture2D());
            Assert.Same(source, g.ContentManager.Load<Effect>("Effect/FakeBloomPass").Parameters["srcTexture2"].GetValueTexture2D());
            // Gray scale, fake bloom: one quad; Gaussian blur: two; 41x41: four down-scales, four blurs, four adds.
            Assert.Equal(new[] { 2, 2, 4, 24 }, passPrimitives);
            Assert.Equal(2, fadePrimitives);
        }

        [Fact]
        public void B7_PassRendersWithTheSuppliedEffectAndHDRPassDisposesUnrendered()
        {
            Texture2D source = null;
            Effect other = null;
            TPlayState state = new TPlayState();
            state.OnEnterWorld = world =>
            {
                TRenderManager rm = world.BaseGame.RenderManager;
                RenderTarget2D target = new RenderTarget2D(rm.GraphicsDevice, 64, 64, 1, SurfaceFormat.Color);
                source = rm.SceneTarget.GetTexture();
                other = world.BaseGame.ContentManager.Load<Effect>("Effect/FakeBloomPass");
                rm.GraphicsDevice.SetRenderTarget(0, target);
                // Rendering with an explicit effect draws through that effect, so its srcTexture
                // must hold the pass's source.
                new TGrayScalePass(rm, source, target).Render(other);
                rm.GraphicsDevice.SetRenderTarget(0, null);
            };
            TRenderGame g = Run(state, 1);

            Assert.Same(source, other.Parameters["srcTexture"].GetValueTexture2D());
            // HDR stayed off, so its targets were never made.
            g.RenderManager.Dispose();
        }

        [Fact]
        public void B8_EmittersFeedParticleSystemsAndBillboardsAreDrawn()
        {
            TPointParticleSystem points = null;
            TBillboardParticleSystem trails = null;
            TBillboardSystem billboards = null;
            TBillboard spinning = null;
            List<int> counts = new List<int>();
            List<int> drawn = new List<int>();
            TPlayState state = new TPlayState();
            state.OnEnterWorld = world =>
            {
                TBaseGame game = world.BaseGame;
                points = new TPointParticleSystem(game.GraphicsDevice, game.ContentManager);
                // Room for 100 particles, drawn as billboard trails.
                trails = new TBillboardParticleSystem(game.GraphicsDevice, game.ContentManager, 100);
                trails.IsTrailMode = true;
                // One emitter per TEmitMode value, each emitting 2 particles per update at
                // (0,0,-5).
                foreach (TEmitMode mode in Enum.GetValues(typeof(TEmitMode)))
                {
                    TParticleEmitter emitter = new TParticleEmitter(new Vector3(0, 0, -5));
                    emitter.EmitMode = mode;
                    emitter.EmitCount = 2;
                    points.AddEmitter(emitter);
                }
                TParticleEmitter burst = new TParticleEmitter(Vector3.Zero);
                // While disabled, the burst emits only at its added point: 3 particles, once.
                burst.IsEnabled = false;
                burst.EmitCount = 3;
                burst.AddEmitPoint(new Vector3(1, 0, -5));
                trails.AddEmitter(burst);
                TParticleEmitter timed = new TParticleEmitter(Vector3.Zero);
                // Each timed particle lives 1.5/60 s, and emission stays on for 2.5/60 s. The
                // counts below expect it to emit on the first two updates, with each particle
                // surviving two updates.
                timed.Life1 = timed.Life2 = 1.5f / 60;
                timed.EmitCount = 1;
                timed.Enable(2.5f / 60);
                trails.AddEmitter(timed);
                billboards = new TBillboardSystem(game.GraphicsDevice, game.ContentManager);
                spinning = billboards.AddBillboard(new Vector3(0, 1, -5), Vector2.One);
                // 6 radians per second; the rotation is checked after four updates.
                spinning.mAngularVelocity = 6;
                // Added and removed at once, leaving two billboards to draw.
                billboards.RemoveBillboard(billboards.AddBillboard(Vector3.Zero, Vector2.One));
                billboards.AddBillboard(new Vector3(0, 2, -5), Vector2.One);
                world.OnUpdate = dt =>
                {
                    points.Update(dt);
                    trails.Update(dt);
                    billboards.Update(dt);
                    // Recorded per update: the points' count, then the trails' count.
                    counts.Add(points.CurrentParticle);
                    counts.Add(trails.CurrentParticle);
                };
            };
            state.OnDraw = dt =>
            {
                TCamera camera = state.BaseGame.ActiveCamera;
                Matrix view = camera.View;
                Matrix projection = camera.Projection;
                foreach (TParticleSystem system in new TParticleSystem[] { points, trails, billboards })
                {
                    int before = state.BaseGame.GraphicsDevice.PrimitivesDrawn;
                    system.Draw(ref view, ref projection);
                    drawn.Add(state.BaseGame.GraphicsDevice.PrimitivesDrawn - before);
                }
            };
            // Trace: the points gain 10 per update, going from 10 to 40. The trails hold 3 + 1 =
            // 4, then 3 + 2 = 5, then 3 + 1 = 4 once the first timed particle dies, then 3. Drawn
            // counts are one primitive per point, two per trail particle, and 4 for the two
            // remaining billboards.
            TRenderGame g = Run(state, 4);

            // Five emitters of two a frame; the burst's three, and the timed emitter's one a frame for two frames, each living two.
            Assert.Equal(new[] { 10, 4, 20, 5, 30, 4, 40, 3 }, counts);
            // A point each; two triangles a particle and a billboard, of the two billboards left.
            Assert.Equal(new[] { 10, 8, 4, 20, 10, 4, 30, 8, 4, 40, 6, 4 }, drawn);
            // At 0.1 per update, which is 6 × 1/60, four updates give 0.4.
            Assert.Equal(4 * 0.1f, spinning.mNormalAndRotation.W, 4);
            Assert.True(trails.CurrentEffect.Parameters["IsTrailMode"].GetValueBoolean());
            Assert.Equal(g.ActiveCamera.View, billboards.CurrentEffect.Parameters["View"].GetValueMatrix());
        }

        [Fact]
        public void B8_RecycledBillboardsCopiedEmittersAndQueuedPointsKeepTheirSettings()
        {
            TBillboardParticleSystem trails = null;
            TBillboard recycled = null;
            int activeAfterRemove = -1;
            Blend sourceBlend = Blend.Zero;
            TPlayState state = new TPlayState();
            state.OnEnterWorld = world =>
            {
                TBaseGame game = world.BaseGame;
                TBillboardSystem billboards = new TBillboardSystem(game.GraphicsDevice, game.ContentManager);
                billboards.AddBillboard(Vector3.Zero, Vector2.One);
                TBillboard removed = billboards.AddBillboard(Vector3.Zero, Vector2.One);
                removed.mAngularVelocity = 6;
                // Removing the billboard makes it available for reuse, and one billboard stays
                // active.
                billboards.RemoveBillboard(removed);
                activeAfterRemove = billboards.ActiveBillboardCount;
                // The reused slot must take the new normal-and-rotation value and drop the removed
                // billboard's angular velocity of 6.
                recycled = billboards.AddBillboard(Vector3.Zero, new Vector4(0, 1, 0, 0.5f), Vector2.One);

                trails = new TBillboardParticleSystem(game.GraphicsDevice, game.ContentManager, 100);
                TParticleEmitter burst = new TParticleEmitter(Vector3.Zero);
                burst.IsEnabled = false;
                burst.EmitCount = 2;
                burst.AddEmitPoint(Vector3.Zero);
                // Updated before it belongs to any system, so its two particles at the emit point
                // are held back.
                burst.Update(0.1f);
                trails.AddEmitter(burst);
                TParticleEmitter textured = new TParticleEmitter(Vector3.Zero);
                textured.UseTextureIndex = true;
                textured.MaxTextureIndex = 1;
                textured.EmitCount = 3;
                textured.ParticleSystem = trails;
                // The copy keeps the source's texture settings and system, so its update puts 3
                // textured particles directly into trails, ahead of the burst's.
                new TParticleEmitter(textured).Update(0.1f);
                trails.Update(0.1f);

                TPointParticleSystem points = new TPointParticleSystem(game.GraphicsDevice, game.ContentManager);
                points.AddEmitter(new TParticleEmitter(Vector3.Zero));
                points.Update(0.1f);
                // SourceBlend is set to One before the point draw; reading it afterwards checks
                // that the draw restores it.
                game.GraphicsDevice.RenderState.SourceBlend = Blend.One;
                Matrix identity = Matrix.Identity;
                points.Draw(ref identity, ref identity);
                sourceBlend = game.GraphicsDevice.RenderState.SourceBlend;
            };
            Run(state, 1);

            Assert.Equal(1, activeAfterRemove);
            Assert.Equal(new Vector4(0, 1, 0, 0.5f), recycled.mNormalAndRotation);
            Assert.Equal(0f, recycled.mAngularVelocity);
            // The copy's three textured particles, then the point queued before the burst had a system.
            Assert.Equal(5, trails.CurrentParticle);
            // Reads the private particle array by reflection to check that the first particle, one
            // of the copy's, has texture index 1.
            TBillboardParticleBase[] vertices = (TBillboardParticleBase[])typeof(TBillboardParticleSystem).GetField("mBaseParticles",
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(trails);
            Assert.Equal(1f, vertices[0].mTextureIndex);
            Assert.Equal(Blend.One, sourceBlend);
        }

        [Fact]
        public void B9_SkyBoxThenSkyDomeIsDrawnAroundTheCamera()
        {
            TSkyBox skyBox = null;
            TSkyDome skyDome = null;
            Vector3 cameraPosition = new Vector3(3, 2, 10);
            TPlayState state = new TPlayState();
            state.OnEnterWorld = world =>
            {
                TBaseGame game = world.BaseGame;
                game.ActiveCamera.Position = cameraPosition;
                // A sky box of size 500; on the second update it is swapped for a sky dome.
                skyBox = new TSkyBox(game, "SkyBox/Clouds", 500);
                skyDome = new TSkyDome(game.GraphicsDevice, game.ContentManager);
                game.SkyBox = skyBox;
                int frame = 0;
                world.OnUpdate = dt =>
                {
                    if (++frame == 2)
                    {
                        game.SkyBox = null;
                        game.SkyDome = skyDome;
                    }
                };
            };
            TRenderGame g = Run(state, 2);

            // The box follows the camera: it is scaled by 500 and then moved to (3,2,10).
            Assert.Equal(Matrix.CreateScale(500) * Matrix.CreateTranslation(cameraPosition), skyBox.Effect.Parameters["World"].GetValueMatrix());
            Assert.Equal(g.ActiveCamera.View, skyBox.Effect.Parameters["View"].GetValueMatrix());
            Assert.Equal(cameraPosition, skyBox.Effect.Parameters["EyePosition"].GetValueVector3());
            Effect dome = g.ContentManager.Load<Effect>("Effect/SkyDome_RampColor");
            // The dome's World is a scale of 10 moved to the camera position.
            Assert.Equal(Matrix.CreateScale(10) * Matrix.CreateTranslation(cameraPosition), dome.Parameters["World"].GetValueMatrix());
        }

        [Fact]
        public void B10_DebugStringIsShownAsText()
        {
            TPlayState state = new TPlayState();
            state.OnEnterWorld = world =>
            {
                // Sets the same string on every update, across two drawn frames.
                world.OnUpdate = dt => world.BaseGame.DebugString = "Score 42";
            };
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            // Console output is captured to read what the text drawing wrote, and it is restored
            // in the finally block.
            Console.SetOut(output);
            try
            {
                Run(state, 2);
            }
            finally
            {
                Console.SetOut(console);
            }

            // The whole output must be a single line: the position (10, 10) followed by the
            // string.
            Assert.Equal("(10, 10) Score 42" + Environment.NewLine, output.ToString());
        }
    }
}
