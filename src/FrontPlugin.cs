/*
 * Supplies the plugin's own container registrations and leaves the run and stop hooks empty.
 */
using System.Collections.Generic;
using System.Reactive.Disposables;
using Autofac;
using LazyCache;
using Plugin.App.Interfaces;
using Plugin.App.Services;
using Plugin.Sdk.Interfaces;

namespace Plugin
{
    public class FrontPlugin : IFrontPlugin
    {
        public Dictionary<string, string> GetTags(IComponentContext context)
        {
            // Returns no tags, so the logger gets none from here.
            return new Dictionary<string, string>();
        }

        public void Configuration(ContainerBuilder builder)
        {
            // One CachingService and one ViewService are shared by all resolves; UserService has
            // no lifetime set, so Autofac makes a new one per dependency.
            builder
                .Register(context => new CachingService())
                .As<IAppCache>()
                .SingleInstance();

            builder
                .RegisterType<ViewService>()
                .As<IViewService>()
                .SingleInstance();

            builder.RegisterType<UserService>().As<IUserService>();
        }

        public void Run(IContainer container, CompositeDisposable subscription)
        {
        }

        public void Stop(IContainer container)
        {
        }
    }
}
