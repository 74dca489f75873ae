// Stand-in for Prism's container (Prism.Ioc), which is not served here: it hands on to Autofac.
// Registrations made before Build() go into the root container; Autofac's container is fixed once built, so a
// registration made later goes into a child scope (BeginLifetimeScope) that is resolved from from then on.
// Concrete types not registered are built from their constructors; Autofac makes Func<T> and Func<A,T> factories itself.
using Autofac;
using Autofac.Features.ResolveAnything;

namespace Prism.Ioc
{
    public sealed class AutofacContainer : IContainerProvider, IDisposable
    {
        private readonly ContainerBuilder builder = new ContainerBuilder();
        private IContainer container;
        private ILifetimeScope scope;

        public AutofacContainer()
        {
            builder.RegisterSource(new AnyConcreteTypeNotAlreadyRegisteredSource());
        }

        public bool IsBuilt => scope != null;

        public AutofacContainer RegisterInstance(Type type, object instance)
        {
            return Add(b => b.RegisterInstance(instance).As(type).ExternallyOwned());
        }

        public AutofacContainer RegisterInstance<T>(T instance) where T : class
        {
            return RegisterInstance(typeof(T), instance);
        }

        public AutofacContainer Register<TFrom, TTo>() where TTo : TFrom
        {
            return Add(b => b.RegisterType<TTo>().As<TFrom>());
        }

        public AutofacContainer RegisterSingleton<TFrom, TTo>() where TTo : TFrom
        {
            return Add(b => b.RegisterType<TTo>().As<TFrom>().SingleInstance());
        }

        // Each Resolve of T calls the factory again.
        public AutofacContainer RegisterFactory<T>(Func<T> factory) where T : class
        {
            return Add(b => b.Register(_ => factory()).As<T>());
        }

        public AutofacContainer Build()
        {
            if (IsBuilt)
            {
                throw new InvalidOperationException("The container is already built.");
            }

            container = builder.Build();
            scope = container;
            ContainerLocator.SetContainer(this);
            return this;
        }

        public object Resolve(Type type)
        {
            if (!IsBuilt)
            {
                throw new InvalidOperationException("Build() the container before resolving from it.");
            }

            return scope.Resolve(type);
        }

        public void Dispose()
        {
            container?.Dispose();
        }

        private AutofacContainer Add(Action<ContainerBuilder> registration)
        {
            if (IsBuilt)
            {
                scope = scope.BeginLifetimeScope(registration);
            }
            else
            {
                registration(builder);
            }

            return this;
        }
    }
}
