/*
 * Read-only contract exposing the previous and current GameScreen plus the whole
 * GameScreenCollection.
 */
namespace Zalsato.Xna.Framework.GameState
{
    public interface IGameStateService
    {
        #region Properties
        GameScreen PreviousScreen { get; }
        GameScreen CurrentScreen { get; }
        GameScreenCollection Screens { get; }
        #endregion
    }
}
