using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autofac;

namespace Oblatix.CyveTor.Shared.StartupServices
{
    /// <summary>
    /// Registers each added service with the container builder, once, and runs them in the order
    /// they were added; each is resolved only when its turn comes, so it may depend on what an
    /// earlier one made.
    /// </summary>
    public class StartupServiceRegistry : IStartupServiceRegistry
    {
        private readonly ContainerBuilder _builder;
        private readonly List<Type> _serviceTypes = new List<Type>();

        public StartupServiceRegistry(ContainerBuilder builder)
        {
            _builder = builder;
        }

        public IStartupServiceRegistry Add<T>() where T : IStartupService
        {
            _builder.RegisterType<T>().AsSelf().SingleInstance();
            _serviceTypes.Add(typeof(T));
            return this;
        }

        public async Task RunAsync(IComponentContext context, CancellationToken cancellationToken)
        {
            foreach (var serviceType in _serviceTypes)
            {
                cancellationToken.ThrowIfCancellationRequested();
                await ((IStartupService)context.Resolve(serviceType)).StartAsync(cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
