// Stand-in for the plug-in SDK (Plugin.Sdk): the interfaces, the attribute and the container
// extensions that the plug-in calls, written from what the plug-in expects of them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reflection;
using Autofac;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Security;
using Serilog;
using IFrontPlugin = Plugin.Sdk.Interfaces.IFrontPlugin;

namespace Plugin.Sdk.Attributes
{
    /// <summary>Marks a registered type that is created as soon as the container is built.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PrecreationAttribute : Attribute
    {
    }
}

namespace Plugin.Sdk.Interfaces
{
    /// <summary>The plug-in's own part of the start: its services, log tags, run and stop.</summary>
    public interface IFrontPlugin
    {
        Dictionary<string, string> GetTags(IComponentContext context);
        void Configuration(ContainerBuilder builder);
        void Run(IContainer container, CompositeDisposable subscription);
        void Stop(IContainer container);
    }

    public interface IGeneralConstantsService
    {
        /// <summary>PIN of the user whose credentials the plug-in acts with.</summary>
        string IikoUserPin { get; }
    }

    /// <summary>A class that subscribes to the host's events.</summary>
    public interface IEventsHandler
    {
    }
}

namespace Plugin.Sdk.Extensions
{
    public static class AssemblyExtensions
    {
        /// <summary>
        /// The assembly's types that load here: where a base type can't load (WPF under Mono), the
        /// type is left out and the others are kept.
        /// </summary>
        public static Type[] LoadableTypes(this Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
            }
        }
    }
}

namespace Plugin.Sdk.Extensions.Builder
{
    public static class ContainerBuilderExtensions
    {
        /// <summary>Registers the host's services and the plug-in user's credentials.</summary>
        public static ContainerBuilder AddIiko(this ContainerBuilder builder)
        {
            builder.RegisterInstance(PluginContext.Operations).As<IOperationService>().ExternallyOwned();
            builder.RegisterInstance(PluginContext.Notifications).As<INotificationService>().ExternallyOwned();
            builder.Register(c => PluginContext.Operations.AuthenticateByPin(c.Resolve<IGeneralConstantsService>().IikoUserPin))
                .As<ICredentials>()
                .SingleInstance();
            return builder;
        }

        /// <summary>Registers the console logger built from the configuration, tagged, as Serilog's Log.Logger.</summary>
        public static ContainerBuilder AddLogger(this ContainerBuilder builder,
            Func<LoggerConfiguration> configuration,
            Func<IComponentContext, Dictionary<string, string>> tags)
        {
            builder.Register(c =>
                {
                    var config = configuration();
                    foreach (var tag in tags(c))
                        config.Enrich.WithProperty(tag.Key, tag.Value);
                    return Log.Logger = config.WriteTo.Console().CreateLogger();
                })
                .As<ILogger>()
                .SingleInstance();
            return builder;
        }

        /// <summary>This plug-in has no workers: there is nothing to register.</summary>
        public static ContainerBuilder AddAndRegisterWorkers(this ContainerBuilder builder, Assembly assembly,
            CompositeDisposable subscription) => builder;

        /// <summary>Registers the assembly's event handlers as single instances disposed with the subscription.</summary>
        public static ContainerBuilder AddAndRegisterHandlers(this ContainerBuilder builder, Assembly assembly,
            CompositeDisposable subscription)
        {
            builder.RegisterTypes(assembly.LoadableTypes())
                .AssignableTo<IEventsHandler>()
                .AsSelf()
                .SingleInstance()
                .OnActivated(e =>
                {
                    if (e.Instance is IDisposable disposable)
                        subscription.Add(disposable);
                });
            return builder;
        }

        public static ContainerBuilder AddPluginConfigurations(this ContainerBuilder builder, IFrontPlugin plugin)
        {
            plugin.Configuration(builder);
            return builder;
        }

        public static ContainerBuilder AddGeneralConstantsService<T>(this ContainerBuilder builder)
            where T : IGeneralConstantsService
        {
            builder.RegisterType<T>().As<IGeneralConstantsService>().SingleInstance();
            return builder;
        }

        /// <summary>Registers the assembly's services; those registered before keep their registration.</summary>
        public static ContainerBuilder RegisterServices(this ContainerBuilder builder, Assembly assembly)
        {
            builder.RegisterTypes(assembly.LoadableTypes())
                .Where(t => t.Name.EndsWith("Service"))
                .AsImplementedInterfaces()
                .PreserveExistingDefaults();
            return builder;
        }
    }
}

namespace Plugin.Sdk.Extensions.Container
{
    public static class ContainerExtensions
    {
        public static IContainer SetContainerToLocator(this IContainer container, Action<IContainer> setContainer)
        {
            setContainer(container);
            return container;
        }

        /// <summary>Creates every registered type marked [Precreation].</summary>
        public static IContainer CreateAllWithPrecreationAttribute(this IContainer container)
        {
            foreach (var registration in container.ComponentRegistry.Registrations
                         .Where(r => r.Activator.LimitType.IsDefined(typeof(PrecreationAttribute), false)))
                container.ResolveService(registration.Services.First());
            return container;
        }

        public static IContainer RunPlugin(this IContainer container, IFrontPlugin plugin, CompositeDisposable subscription)
        {
            plugin.Run(container, subscription);
            return container;
        }
    }
}
