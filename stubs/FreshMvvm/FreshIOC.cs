// Stand-in for FreshMvvm's FreshIOC: a small container with instance and type registrations, singletons and constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;

namespace FreshMvvm
{
    public interface IFreshIOC
    {
        IRegisterOptions Register<RegisterType>(RegisterType instance) where RegisterType : class;
        IRegisterOptions Register<RegisterType, RegisterImplementation>() where RegisterType : class where RegisterImplementation : class, RegisterType;
        ResolveType Resolve<ResolveType>() where ResolveType : class;
        object Resolve(Type resolveType);
    }

    public interface IRegisterOptions
    {
        IRegisterOptions AsSingleton();
    }

    public static class FreshIOC
    {
        public static IFreshIOC Container { get; } = new FreshContainer();
    }

    class FreshContainer : IFreshIOC
    {
        readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();

        public IRegisterOptions Register<RegisterType>(RegisterType instance) where RegisterType : class
        {
            return Set(typeof(RegisterType), () => instance);
        }

        /// <summary>
        /// Each Resolve builds a new instance here unless AsSingleton follows, while TinyIoC, which
        /// FreshIOC wraps, makes such a type registration a singleton by default.
        /// </summary>
        public IRegisterOptions Register<RegisterType, RegisterImplementation>() where RegisterType : class where RegisterImplementation : class, RegisterType
        {
            return Set(typeof(RegisterType), () => Build(typeof(RegisterImplementation)));
        }

        public ResolveType Resolve<ResolveType>() where ResolveType : class
        {
            return (ResolveType)Resolve(typeof(ResolveType));
        }

        public object Resolve(Type resolveType)
        {
            Func<object> factory;
            lock (_factories)
            {
                _factories.TryGetValue(resolveType, out factory);
            }
            return factory != null ? factory() : Build(resolveType);
        }

        RegisterOptions Set(Type type, Func<object> factory)
        {
            lock (_factories)
            {
                _factories[type] = factory;
            }
            return new RegisterOptions(this, type, factory);
        }

        bool CanResolve(Type type)
        {
            lock (_factories)
            {
                if (_factories.ContainsKey(type))
                {
                    return true;
                }
            }
            return Constructor(type) != null;
        }

        // The public constructor with the most parameters that can all be resolved; null if none or not a concrete class.
        System.Reflection.ConstructorInfo Constructor(Type type)
        {
            if (!type.IsClass || type.IsAbstract || type == typeof(string))
            {
                return null;
            }
            return type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => p.ParameterType != type && CanResolve(p.ParameterType)));
        }

        object Build(Type type)
        {
            // A type that cannot be built throws InvalidOperationException here, where TinyIoC
            // throws its own TinyIoCResolutionException.
            var constructor = Constructor(type) ?? throw new InvalidOperationException($"FreshIOC cannot resolve {type.FullName}");
            return constructor.Invoke(constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray());
        }

        class RegisterOptions : IRegisterOptions
        {
            readonly FreshContainer _container;
            readonly Type _type;
            readonly Func<object> _factory;

            public RegisterOptions(FreshContainer container, Type type, Func<object> factory)
            {
                _container = container;
                _type = type;
                _factory = factory;
            }

            public IRegisterOptions AsSingleton()
            {
                object single = null;
                var gate = new object();
                return _container.Set(_type, () =>
                {
                    lock (gate)
                    {
                        return single ?? (single = _factory());
                    }
                });
            }
        }
    }
}
