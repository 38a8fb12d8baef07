using Burst.Game;
using Burst.Physics;

namespace Burst
{
    /// <summary>
    /// The start: runs the game until its window is closed.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (TGame game = new TGame())
            {
                game.Run();
            }
        }
    }

    public class TGame : TBaseGame
    {
        public TGame()
            : base("Burst")
        {
        }

        protected override void Initialize()
        {
            base.Initialize();
            GameStateManager.SetActiveGameState(new TStartState());
        }
    }

    /// <summary>
    /// The first game state: it sets the program's world and, having nothing to load, waits for Enter (or pad A) to start.
    /// </summary>
    public class TStartState : TGameState
    {
        public override void OnEnter(TGameStateManager gameStateManager)
        {
            base.OnEnter(gameStateManager);
            BaseGame.WorldManager = new TGameWorld(BaseGame);
            EndLoading();
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            BaseGame.DebugString = IsGameStarted ? "Game started" : "Press Enter to start";
        }
    }

    /// <summary>
    /// The program's world: each update steps the physics world it owns.
    /// </summary>
    public class TGameWorld : TWorldManager
    {
        private TPhysicsWorld mPhysicsWorld = new TPhysicsWorld();

        public TGameWorld(TBaseGame baseGame)
            : base(baseGame)
        {
        }

        public override void Update(float dt)
        {
            mPhysicsWorld.Simulate(dt);
        }

        public override void DrawAllBoxBodies()
        {
        }

        public TPhysicsWorld PhysicsWorld
        {
            get { return mPhysicsWorld; }
        }
    }
}
