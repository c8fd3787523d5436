// Stand-in for XNA Framework 3.1: the game's services, one provider per type.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework
{
    public class GameServiceContainer : IServiceProvider
    {
        private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

        public void AddService(Type type, object provider)
        {
            // A null provider, or one not of the given type, is stored here; XNA throws for
            // either.
            services.Add(type, provider);
        }

        public object GetService(Type serviceType)
        {
            object provider;
            services.TryGetValue(serviceType, out provider);
            return provider;
        }
    }
}
