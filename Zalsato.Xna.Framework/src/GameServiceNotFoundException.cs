/*
 * Raised by GetService when neither the active screen's services nor the game's services hold the
 * requested type.
 */
namespace Zalsato.Xna.Framework
{
    using System;

    [Serializable]
    public class GameServiceNotFoundException : GameServiceException
    {
        public GameServiceNotFoundException(Type serviceType)
            : base(serviceType)
        {
        }

        protected override string FormatString
        {
            get { return Properties.Resources.GameServiceNotFound; }
        }
    }
}
