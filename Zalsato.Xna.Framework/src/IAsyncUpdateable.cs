/*
 * Extends XNA's IUpdateable with an update split into two calls, BeginUpdate taking the GameTime
 * and EndUpdate, switchable through AsyncEnabled and its change event.
 */
using System;
using Microsoft.Xna.Framework;

namespace Zalsato.Xna.Framework
{
    public interface IAsyncUpdateable : IUpdateable
    {
        #region Properties
        bool AsyncEnabled { get; }
        #endregion

        #region DelegatesAndEvents
        event EventHandler AsyncEnabledChanged;
        #endregion

        #region Methods
        void BeginUpdate(GameTime gameTime);
        void EndUpdate();
        #endregion
    }
}
