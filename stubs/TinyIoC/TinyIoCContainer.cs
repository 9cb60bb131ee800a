// Stand-in for TinyIoC's container, which no registry here serves: registration of interfaces and
// classes, singletons or one instance a call, and constructor injection through the constructor
// with the most parameters. Registering a type again replaces the earlier registration.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TinyIoC
{
    public sealed class TinyIoCContainer
    {
        public sealed class RegisterOptions
        {
            private readonly Registration _registration;

            internal RegisterOptions(Registration registration) => _registration = registration;

            public RegisterOptions AsSingleton()
            {
                _registration.Singleton = true;
                return this;
            }
        }

        internal sealed class Registration
        {
            public Type Implementation;
            public bool Singleton;
            public object Instance;
        }

        private readonly Dictionary<Type, Registration> _registrations = new Dictionary<Type, Registration>();
        private readonly object _lock = new object();

        public RegisterOptions Register<TRegister, TImplementation>() where TImplementation : TRegister
            => Register(typeof(TRegister), typeof(TImplementation));

        public RegisterOptions Register(Type registerType) => Register(registerType, registerType);

        /// <summary>
        /// Every registration here gives a new instance per call until AsSingleton; TinyIoC by
        /// default makes a registration under an interface or abstract type a singleton.
        /// </summary>
        public RegisterOptions Register(Type registerType, Type implementation)
        {
            var registration = new Registration { Implementation = implementation };
            lock (_lock)
                _registrations[registerType] = registration;
            return new RegisterOptions(registration);
        }

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        public object Resolve(Type type)
        {
            Registration registration;
            lock (_lock)
                _registrations.TryGetValue(type, out registration);

            if (registration == null)
            {
                // This stub throws InvalidOperationException where TinyIoC throws its own
                // TinyIoCResolutionException.
                if (type.IsInterface || type.IsAbstract)
                    throw new InvalidOperationException($"Unable to resolve type: {type.FullName}");
                return Construct(type);
            }

            if (!registration.Singleton)
                return Construct(registration.Implementation);

            lock (registration)
                return registration.Instance ?? (registration.Instance = Construct(registration.Implementation));
        }

        private object Construct(Type type)
        {
            var constructor = type.GetConstructors(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length)
                .First();
            var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
            return constructor.Invoke(arguments);
        }
    }
}
