using Burst.Game;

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
    /// The first game state: it has nothing to load, so it waits for Enter (or pad A) to start.
    /// </summary>
    public class TStartState : TGameState
    {
        public override void OnEnter(TGameStateManager gameStateManager)
        {
            base.OnEnter(gameStateManager);
            EndLoading();
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            BaseGame.DebugString = IsGameStarted ? "Game started" : "Press Enter to start";
        }
    }
}
