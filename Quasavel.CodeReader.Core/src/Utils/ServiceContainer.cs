using System;
using System.Collections.Generic;

namespace Quasavel.CodeReader.Core.Utils
{
    /// <summary>
    /// Holds the services a user interface offers to the core (e.g. dialogs), by interface type.
    /// </summary>
    public class ServiceContainer
    {
        private static readonly ServiceContainer _instance = new ServiceContainer();
        private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public static ServiceContainer Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Registers or replaces the service; null removes it.
        /// </summary>
        public void AddService<T>(T service) where T : class
        {
            lock (_services)
            {
                if (service == null)
                    _services.Remove(typeof(T));
                else
                    _services[typeof(T)] = service;
            }
        }

        /// <summary>
        /// Returns null when no service of that type is registered.
        /// </summary>
        public T GetService<T>() where T : class
        {
            lock (_services)
            {
                object service;
                return _services.TryGetValue(typeof(T), out service) ? (T)service : null;
            }
        }
    }
}
