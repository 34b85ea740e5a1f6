// Stand-in for FreshMvvm's FreshIOC: a container of registered instances and types.
using System;
using System.Collections.Generic;

namespace FreshMvvm
{
    public interface IFreshIOC
    {
        void Register<RegisterType>(RegisterType instance) where RegisterType : class;
        void Register<RegisterType, RegisterImplementation>()
            where RegisterType : class where RegisterImplementation : class, RegisterType, new();
        ResolveType Resolve<ResolveType>() where ResolveType : class;
    }

    public static class FreshIOC
    {
        public static IFreshIOC Container { get; } = new Container();
    }

    class Container : IFreshIOC
    {
        readonly Dictionary<Type, Func<object>> registrations = new Dictionary<Type, Func<object>>();

        public void Register<RegisterType>(RegisterType instance) where RegisterType : class
        {
            lock (registrations)
                registrations[typeof(RegisterType)] = () => instance;
        }

        public void Register<RegisterType, RegisterImplementation>()
            where RegisterType : class where RegisterImplementation : class, RegisterType, new()
        {
            lock (registrations)
                registrations[typeof(RegisterType)] = () => new RegisterImplementation();
        }

        /// <summary>An unregistered type resolves to null.</summary>
        public ResolveType Resolve<ResolveType>() where ResolveType : class
        {
            Func<object> factory;
            lock (registrations)
                registrations.TryGetValue(typeof(ResolveType), out factory);
            return factory?.Invoke() as ResolveType;
        }
    }
}
