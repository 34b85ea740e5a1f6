// Stand-in for FreshMvvm's FreshIOC: a container of registered instances.
using System;
using System.Collections.Generic;

namespace FreshMvvm
{
    public interface IFreshIOC
    {
        void Register<RegisterType>(RegisterType instance) where RegisterType : class;
        ResolveType Resolve<ResolveType>() where ResolveType : class;
    }

    public static class FreshIOC
    {
        public static IFreshIOC Container { get; } = new Container();
    }

    class Container : IFreshIOC
    {
        readonly Dictionary<Type, object> registrations = new Dictionary<Type, object>();

        public void Register<RegisterType>(RegisterType instance) where RegisterType : class
        {
            lock (registrations)
                registrations[typeof(RegisterType)] = instance;
        }

        /// <summary>An unregistered type resolves to null.</summary>
        public ResolveType Resolve<ResolveType>() where ResolveType : class
        {
            // FreshMvvm's TinyIoC-based container throws for an unregistered interface instead of
            // returning null.
            lock (registrations)
                return registrations.TryGetValue(typeof(ResolveType), out var instance) ? (ResolveType)instance : null;
        }
    }
}
