/*
 * Unity extension that registers the multitenant data layer: one shared context factory,
 * per-resolve repositories and request handlers, then the MediatR mediator.
 */
namespace Renlaza.Multitenant
{
    using Renlaza.Common.Extensions;
    using Renlaza.Multitenant.Infrastructure.Data;
    using Renlaza.Multitenant.Interfaces;
    using MediatR;
    using Unity;
    using Unity.Extension;
    using Unity.Lifetime;

    /// <summary>
    /// Extensor de contenedor de inyección de dependencias Unity para la librería de multitenant
    /// </summary>
    public class MultitenantCommonContainerExtension : UnityContainerExtension
    {
        protected override void Initialize()
        {
            // ContainerControlledLifetimeManager keeps one factory per container;
            // PerResolveLifetimeManager gives a new repository or handler for each resolve, shared
            // only within that one resolve graph.
            Container.RegisterType<System.Data.Entity.Infrastructure.IDbContextFactory<MultiTenantCommonContext>, Renlaza.Common.Infraestructure.DbContextFactory<MultiTenantCommonContext>>(new ContainerControlledLifetimeManager())
                .RegisterGenericInterface(typeof(IAsyncRepository<>), () => new PerResolveLifetimeManager())
                .RegisterInterface(typeof(IQueryRepository), () => new PerResolveLifetimeManager())
                .RegisterGenericInterface(typeof(IAsyncRequestHandler<,>), () => new PerResolveLifetimeManager())
                .RegisterGenericInterface(typeof(IAsyncRequestHandler<>), () => new PerResolveLifetimeManager())
                .RegisterMediator();
        }
    }
}
