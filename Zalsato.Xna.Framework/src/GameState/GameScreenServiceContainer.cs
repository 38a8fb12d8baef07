/*
 * Resolves services in layers. A lookup first checks this container's own dictionary, then defers
 * to an optional parent provider, and returns null when neither has the type. A service added here
 * hides a parent's service of the same type, and removing it exposes the parent's service again.
 */
using System;
using System.Collections.Generic;
using Zalsato.Xna.Framework.Properties;

namespace Zalsato.Xna.Framework.GameState
{
    /// <summary>
    /// Represents an overrideable container of game services.
    /// </summary>
    public class GameScreenServiceContainer : IServiceProvider
    {
        private IServiceProvider parentProvider;
        /// <summary>
        /// Keyed by the requested service type, with each value an instance assignable to that key.
        /// </summary>
        private Dictionary<Type, object> services = new Dictionary<Type, object>();

        /// <summary>
        /// Constucts a new service container.
        /// </summary>
        public GameScreenServiceContainer()
        {
        }
        /// <summary>
        /// Constructs a new service container with a reference to a parent container.
        /// </summary>
        /// <param name="parentProvider">
        /// This provider will search the parent service container before
        /// raising any excpetions. This value can be null.
        /// </param>
        public GameScreenServiceContainer(IServiceProvider parentProvider)
        {
            this.parentProvider = parentProvider;
        }

        /// <summary>
        /// Adds a new service to this service container.
        /// </summary>
        /// <param name="serviceType">The type of service.</param>
        /// <param name="serviceInstance">An instance of the service.</param>
        public void AddService(Type serviceType, object serviceInstance)
        {
            if (serviceType == null)
                throw new ArgumentNullException("serviceType");
            if (serviceInstance == null)
                throw new ArgumentNullException("serviceInstance");
            // Only this container's dictionary is checked, so a type already held by the parent
            // may still be added here to override it.
            if (this.services.ContainsKey(serviceType))
                throw new GameServiceAlreadyExistsException(serviceType); 
            // The instance must be usable as the key type; for example, a string added under
            // typeof(IDisposable) is rejected here.
            if (!serviceType.IsAssignableFrom(serviceInstance.GetType()))
                throw new ArgumentException(string.Format(Resources.GameServiceMustBeAssignable, serviceInstance.GetType().FullName, serviceType.FullName));

            this.services.Add(serviceType, serviceInstance);
        }
        /// <summary>
        /// Removes the specified service type from the service container.
        /// </summary>
        /// <param name="serviceType">The type of service to remove.</param>
        public void RemoveService(Type serviceType)
        {
            if (serviceType == null)
                throw new ArgumentNullException("serviceType");

            // Removing a type not held here does nothing, and the parent is never touched.
            this.services.Remove(serviceType);
        }
        /// <summary>Gets the specified service.</summary>
        /// <param name="serviceType">The type of service to retrieve.</param>
        /// <returns>The service instance or null if the service does not exist.</returns>
        public object GetService(Type serviceType)
        {
            if (serviceType == null)
                throw new ArgumentNullException("serviceType");

            object service;
            if (this.services.TryGetValue(serviceType, out service))
                return service;

            // When the parent is another container of this kind, the search walks up each level in
            // turn.
            if (this.parentProvider != null)
                return this.parentProvider.GetService(serviceType);

            return null;
        }
    }
}
