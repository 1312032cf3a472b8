/*
 * Starts and stops the plugin for the front host. The constructor builds an Autofac container with
 * logging, workers, handlers, configurations, constants, screens and services, hands it to the
 * locator and runs FrontPlugin. Dispose undoes this step by step and then flushes the logs.
 */
using System;
using System.Reactive.Disposables;
using System.Reflection;
using System.Runtime.InteropServices;
using Autofac;
using Autofac.Builder;
using LazyCache;
using Plugin.App.Services;
using Plugin.Sdk.Extensions.Builder;
using Plugin.Sdk.Extensions.Container;
using Plugin.Sdk.Interfaces;
using Plugin.Sdk.Wpf.Extensions;
using Resto.Front.Api;
using Resto.Front.Api.Attributes;
using Serilog;

namespace Plugin
{
    /// <summary>
    /// Uses the compile-time license constant from GeneralConstantsService.
    /// </summary>
    [PluginLicenseModuleId(
        GeneralConstantsService.PluginLicense
    )]
    public sealed class EntryPoint : Resto.Front.Api.IFrontPlugin, IDisposable
    {
        private readonly IContainer _container;
        private readonly Plugin.Sdk.Interfaces.IFrontPlugin _frontPlugin;
        /// <summary>
        /// Collects the worker and handler subscriptions registered at startup; it is disposed
        /// after the container.
        /// </summary>
        private readonly CompositeDisposable _subscription;

        public EntryPoint()
        {
            // A startup failure is only logged through the host's log, so the plugin object still
            // exists with whatever fields were set before the throw.
            try
            {
                var assembly = Assembly.GetExecutingAssembly();
                _subscription = new CompositeDisposable();
                _frontPlugin = new FrontPlugin();

                _container = new ContainerBuilder()
                    .AddIiko()
                    .AddLogger(() => new LoggerConfiguration(),
                        _frontPlugin.GetTags)
                    .AddAndRegisterWorkers(assembly, _subscription)
                    .AddAndRegisterHandlers(assembly, _subscription)
                    .AddPluginConfigurations(_frontPlugin)
                    .AddGeneralConstantsService<GeneralConstantsService>()
                    .RegisterScreens(assembly)
                    .RegisterServices(assembly)
                    .Build()
                    .SetContainerToLocator(Plugin.Sdk.Wpf.PluginContext.SetContainer)
                    .SetReactiveLifetimeScope()
                    .CreateAllWithPrecreationAttribute()
                    .RunPlugin(_frontPlugin, _subscription);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message, ex);
            }
        }

        /// <summary>
        /// Each shutdown step has its own try, so one failing step doesn't skip the rest; the order
        /// is plugin stop, container, subscriptions, then log flush.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _frontPlugin.Stop(_container);
            }
            catch (InvalidComObjectException e)
            {
                // COM object errors while stopping are logged only as warnings, unlike other
                // exceptions.
                PluginContext.Log.Warn(e.Message);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message, ex);
            }

            try
            {
                _container.Dispose();
            }
            catch (InvalidComObjectException e)
            {
                PluginContext.Log.Warn(e.Message);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message, ex);
            }

            try
            {
                _subscription.Dispose();
            }
            catch (InvalidComObjectException e)
            {
                PluginContext.Log.Warn(e.Message);
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error(ex.Message, ex);
            }

            // Serilog is flushed after every disposal, so log entries written during disposal are
            // still kept.
            Serilog.Log.CloseAndFlush();
            PluginContext.Log.Info("Plugin stopped.");
        }
    }
}
