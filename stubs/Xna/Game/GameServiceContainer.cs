// Stand-in for XNA Framework 3.x: the game's service container.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework
{
    public class GameServiceContainer : IServiceProvider
    {
        private Dictionary<Type, object> services = new Dictionary<Type, object>();

        public void AddService(Type type, object provider)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            if (provider == null)
                throw new ArgumentNullException("provider");
            if (services.ContainsKey(type))
                throw new ArgumentException("A service of this type is already present.", "type");
            if (!type.IsAssignableFrom(provider.GetType()))
                throw new ArgumentException("The provider does not implement the service type.", "provider");
            services.Add(type, provider);
        }

        public void RemoveService(Type type)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            services.Remove(type);
        }

        public object GetService(Type serviceType)
        {
            if (serviceType == null)
                throw new ArgumentNullException("serviceType");
            object service;
            services.TryGetValue(serviceType, out service);
            return service;
        }
    }
}
