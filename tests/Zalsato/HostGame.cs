using System;
using Microsoft.Xna.Framework;
using Zalsato.Xna.Framework.Input;

namespace Tests.Zalsato
{
    // A host as the example joins it, with the input service, then the test's own components; the
    // frames run in real time, and with a step each counts as that much game time; the step action
    // sees the frame number after the components updated.
    internal class HostGame : Game
    {
        private TimeSpan? elapsed;
        private Action<HostGame> setup;
        private Action<HostGame, int> step;
        private int frames;
        private int frame;

        public HostGame(int frames, TimeSpan? elapsed, Action<HostGame> setup, Action<HostGame, int> step)
        {
            new GraphicsDeviceManager(this);
            this.frames = frames;
            this.elapsed = elapsed;
            this.setup = setup;
            this.step = step;
        }

        public static void Run(int frames, TimeSpan? elapsed, Action<HostGame> setup, Action<HostGame, int> step)
        {
            using (var game = new HostGame(frames, elapsed, setup, step))
            {
                game.Run();
            }
        }

        protected override void Initialize()
        {
            this.Components.Add(new InputComponent(this));
            this.setup(this);
            base.Initialize();
        }

        protected override void Update(GameTime gameTime)
        {
            if (this.elapsed.HasValue)
                gameTime = new GameTime(TimeSpan.Zero, this.elapsed.Value, TimeSpan.Zero, this.elapsed.Value);
            base.Update(gameTime);
            this.step(this, ++this.frame);
            if (this.frame >= this.frames)
                this.Exit();
        }
    }
}
