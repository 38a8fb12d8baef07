/*
 * Runs a full game loop to check that a skinned character's animation clip moves its bones and
 * that a mesh attached to a bone follows it. TCharacterGame activates TCharacterState in
 * Initialize. The state's OnEnter builds a hero with a two-bone skeleton, a walk clip and a sword
 * on bone 1, plus a villain that shares the same skeleton and clip. Each PreDraw samples the hand
 * bone and the sword, then draws both skins and records the index buffer left bound. The game
 * exits after six samples, and the test then checks the recorded values.
 */
using System;
using System.Collections.Generic;
using Burst.Game;
using Burst.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using XNAnimation;
using XNAnimation.Effects;
using Xunit;

namespace Tests.Burst
{
    /// <summary>
    /// xUnit does not run tests that share this collection name in parallel.
    /// </summary>
    [Collection("Burst game")]
    public class SkinnedCharacterTests
    {
        // A character with a sword on its hand bone, walking +X at 6 units a second.
        private class TCharacterState : TGameState
        {
            public TSkinMeshEntity Skin;
            public TSkinMeshEntity Villain;
            public Model HeroModel, VillainModel;
            /// <summary>
            /// One entry per skin draw: the index buffer bound on the device after that skin's
            /// Draw, so entries 0 and 1 come from the first frame's hero and villain.
            /// </summary>
            public List<IndexBuffer> Drawn = new List<IndexBuffer>();
            public TMeshEntity Sword;
            /// <summary>
            /// Per-frame world translation of the hand bone, paired by index with SwordAt, which
            /// holds the sword's local translation for the same frame.
            /// </summary>
            public List<Vector3> Hand = new List<Vector3>();
            public List<Vector3> SwordAt = new List<Vector3>();

            public override void OnEnter(TGameStateManager gameStateManager)
            {
                base.OnEnter(gameStateManager);
                IsGameStarted = true;

                Model model = HeroModel = BaseGame.ContentManager.Load<Model>("Model/Hero");
                // Each model's single mesh part gets a skinned effect before the model is wrapped
                // in a SkinnedModel.
                model.Meshes[0].MeshParts[0].Effect = new SkinnedModelBasicEffect(BaseGame.GraphicsDevice, null);
                VillainModel = BaseGame.ContentManager.Load<Model>("Model/Villain");
                VillainModel.Meshes[0].MeshParts[0].Effect = new SkinnedModelBasicEffect(BaseGame.GraphicsDevice, null);
                // In the bind pose, bone 1 (the hand) sits one unit above bone 0, and its inverse
                // pose is one unit down; that unit is the Y of 1 the test expects.
                SkinnedModelBone[] bones =
                {
                    new SkinnedModelBone("Root", -1, Matrix.Identity, Matrix.Identity),
                    new SkinnedModelBone("Hand", 0, Matrix.CreateTranslation(Vector3.Up), Matrix.CreateTranslation(Vector3.Down)),
                };
                // Keyframes are per bone: the root moves from the origin to (6,0,0) over the
                // one-second clip, and the null entry gives the hand no keyframes of its own.
                Keyframe[][] keyframes =
                {
                    new[]
                    {
                        new Keyframe(TimeSpan.Zero, Vector3.Zero, Quaternion.Identity, Vector3.One),
                        new Keyframe(TimeSpan.FromSeconds(1), new Vector3(6, 0, 0), Quaternion.Identity, Vector3.One),
                    },
                    null,
                };
                AnimationClip walk = new AnimationClip("Walk", TimeSpan.FromSeconds(1), keyframes);

                Skin = new TSkinMeshEntity("Hero", BaseGame);
                Skin.SetSkinModel(new SkinnedModel(model, bones, new[] { walk }), "Hero", "Effect/SkinnedToonShade");
                Skin.StartClip("Walk");
                TCharacterNode hero = new TCharacterNode("Hero", Skin);
                Sword = new TMeshEntity(BaseGame.ContentManager.Load<Model>("Model/Sword"));
                // Index 1 is the hand's place in the bones array, which ties the sword to the bone
                // sampled in PreDraw.
                hero.AddMeshPartEntities(1, new List<TMeshEntity> { Sword });
                hero.Position = new Vector3(0, 0, -10);
                BaseGame.SceneManager.RootNode.AddChild(hero);

                Villain = new TSkinMeshEntity("Villain", BaseGame);
                Villain.SetSkinModel(new SkinnedModel(VillainModel, bones, new[] { walk }), "Villain", "Effect/SkinnedToonShade");
                BaseGame.SceneManager.RootNode.AddChild(new TCharacterNode("Villain", Villain));
                // Its parts are taken off again before the first frame draws it.
                Villain.AddAttachedPart(new TMeshEntity(VillainModel), 1);
                Villain.ClearAttachedParts();
            }

            // After the scene graph update, before the scene is drawn.
            public override void PreDraw()
            {
                Matrix hand;
                Skin.GetBoneWorldTransform(1, out hand);
                Hand.Add(hand.Translation);
                SwordAt.Add(Sword.LocalTransform.Translation);

                Matrix view = Matrix.Identity;
                foreach (TSkinMeshEntity skin in new[] { Skin, Villain })
                {
                    // The identity matrix serves as both view and projection, since only the bound
                    // index buffers are checked.
                    skin.Draw(ref view, ref view);
                    Drawn.Add(BaseGame.GraphicsDevice.Indices);
                }
            }
        }

        private class TCharacterGame : TBaseGame
        {
            public TCharacterState State = new TCharacterState();

            public TCharacterGame()
                : base("Character")
            {
            }

            protected override void Initialize()
            {
                base.Initialize();
                GameStateManager.SetActiveGameState(State);
            }

            protected override void Draw(GameTime gameTime)
            {
                base.Draw(gameTime);
                // This check runs after base.Draw, so the sixth sample has been taken when the
                // game is told to exit; the test then checks frames 1 to 5 of those samples.
                if (State.Hand.Count == 6)
                {
                    Exit();
                }
            }
        }

        [Fact]
        public void B6_ClipMovesTheBonesAndTheCharacterPartFollowsItsBone()
        {
            TCharacterGame game = new TCharacterGame();
            using (game)
            {
                game.Run();
            }

            // Each frame draws after one more 1/60 s step of the clip: the hand, one unit above the root, walks 0.1 a frame.
            List<Vector3> hand = game.State.Hand;
            // Frame 0 is skipped. For example, frame 3 expects X = 0.1 * 3 = 0.3, from 6 units a
            // second over three 1/60 s steps.
            for (int frame = 1; frame < hand.Count; frame++)
            {
                Assert.Equal(0.1f * frame, hand[frame].X, 3);
                Assert.Equal(1f, hand[frame].Y, 3);
                // The sword's local translation must equal the hand's world translation exactly,
                // not just within a tolerance.
                Assert.Equal(hand[frame], game.State.SwordAt[frame]);
            }
            // Each skinned model draws its own mesh.
            Assert.Same(game.State.HeroModel.Meshes[0].IndexBuffer, game.State.Drawn[0]);
            Assert.Same(game.State.VillainModel.Meshes[0].IndexBuffer, game.State.Drawn[1]);
        }
    }
}
