/*
 * Base class for service lookup errors that records the Type involved. Message adds a second line
 * made by formatting the subclass's FormatString with that type's full name, so each subclass only
 * supplies its resource text.
 */
namespace Zalsato.Xna.Framework
{
    using System;

    [Serializable]
    public abstract class GameServiceException : SystemException
    {
        private Type serviceType;

        protected GameServiceException()
        {
        }

        protected GameServiceException(Type serviceType)
        {
            this.serviceType = serviceType;
        }

        protected GameServiceException(string message, Type serviceType)
            : base(message)
        {
            this.serviceType = serviceType;
        }

        protected GameServiceException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected GameServiceException(string message, Type serviceType, Exception innerException)
            : base(message, innerException)
        {
            this.serviceType = serviceType;
        }

        public Type ServiceType
        {
            get { return serviceType; }
        }

        public override string Message
        {
            get
            {
                var message = base.Message;

                // Constructors that take no Type leave ServiceType null, and in that case Message
                // is just the base message.
                if (ServiceType != null)
                {
                    message = message + "\n" + string.Format(FormatString, ServiceType.FullName);
                }

                return message;
            }
        }

        /// <summary>
        /// Pattern passed to string.Format, with ServiceType.FullName as its only argument.
        /// </summary>
        protected abstract string FormatString { get; }
    }
}
