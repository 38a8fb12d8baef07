/*
 * Exposes the top-level ControlCollection and a settable ActiveControl.
 */
using Microsoft.Xna.Framework;

namespace Zalsato.Xna.Framework.UI
{
    public interface IUIService
    {
        #region Properties
        Control ActiveControl { get; set; }
        ControlCollection Controls { get; }
        #endregion
    }
}
