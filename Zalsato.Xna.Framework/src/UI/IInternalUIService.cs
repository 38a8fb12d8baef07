/*
 * Internal extension of IUIService that also exposes a SpriteBatch.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Zalsato.Xna.Framework.UI
{
    internal interface IInternalUIService : IUIService
    {
        #region Properties
        SpriteBatch SpriteBatch { get; }
        #endregion
    }
}
