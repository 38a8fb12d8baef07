/*
 * Raised by AddService when a service of the requested type can already be reached; its message
 * text comes from a resource string.
 */
namespace Zalsato.Xna.Framework
{
    using System;

    [Serializable]
    public class GameServiceAlreadyExistsException : GameServiceException
    {
        public GameServiceAlreadyExistsException(Type serviceType)
            : base(serviceType)
        {
        }

        protected override string FormatString
        {
            get { return Properties.Resources.GameServiceAlreadyExists; }
        }
    }
}
