/*
 * Assembly-internal contract exposing ActiveScreen, kept separate from the public
 * IGameStateService.
 */
namespace Zalsato.Xna.Framework.GameState
{
    internal interface IInternalGameStateService
    {
        #region Properties
        GameScreen ActiveScreen { get; }
        #endregion
    }
}
