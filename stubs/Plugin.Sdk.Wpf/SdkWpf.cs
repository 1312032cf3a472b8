// Stand-in for the plug-in SDK's WPF part (Plugin.Sdk.Wpf): the dialog service, the screen helper,
// the status panel and the container extensions that the plug-in calls, written from what the
// plug-in expects of them.
using System;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Autofac;
using Autofac.Core;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Interfaces;
using Plugin.Sdk.Wpf.ViewModels;
using ReactiveUI;
using Splat;

namespace Plugin.Sdk.Wpf
{
    /// <summary>Holds the plug-in's container for the dialogs.</summary>
    public static class PluginContext
    {
        public static IContainer Container { get; private set; }

        public static void SetContainer(IContainer container) => Container = container;
    }

    /// <summary>Shows a view model's view modally in a window of its own.</summary>
    public sealed class DialogService : IDialogService
    {
        public void ShowDialog<TViewModel>(ProcessAttachingType attachingType, Rect screen, params Parameter[] parameters)
            where TViewModel : class
        {
            if (attachingType != ProcessAttachingType.New)
            {
                Show<TViewModel>(screen, parameters);
                return;
            }

            // The caller may be a pool thread: the window gets an STA thread and a dispatcher of its own.
            var thread = new Thread(() =>
            {
                Show<TViewModel>(screen, parameters);
                Dispatcher.CurrentDispatcher.InvokeShutdown();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
        }

        private static void Show<TViewModel>(Rect screen, Parameter[] parameters) where TViewModel : class
        {
            using (var scope = PluginContext.Container.BeginLifetimeScope())
            {
                var host = new AppRouterScreen();
                var viewModel = scope.Resolve<TViewModel>(parameters);
                typeof(TViewModel).GetProperty(nameof(IRoutableViewModel.HostScreen))?.SetValue(viewModel, host);
                var view = scope.Resolve<IViewFor<TViewModel>>();
                view.ViewModel = viewModel;
                host.View = new Window
                {
                    Content = view,
                    WindowStartupLocation = WindowStartupLocation.Manual,
                    Left = screen.Left + screen.Width / 4,
                    Top = screen.Top + screen.Height / 4,
                    Width = screen.Width / 2,
                    Height = screen.Height / 2
                };
                host.View.Resources["ColorMain"] = Brushes.SeaGreen;
                host.View.Resources["ColorTertiary"] = Brushes.LightGray;
                host.View.ShowDialog();
            }
        }
    }

    /// <summary>Activates a WPF view while it is loaded, as ReactiveUI's WhenActivated expects.</summary>
    internal sealed class ActivationForViewFetcher : IActivationForViewFetcher
    {
        public int GetAffinityForView(Type view) => typeof(FrameworkElement).IsAssignableFrom(view) ? 10 : 0;

        public IObservable<bool> GetActivationForView(IActivatableView view)
        {
            var element = (FrameworkElement)view;
            var loaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                h => element.Loaded += h, h => element.Loaded -= h).Select(_ => true);
            var unloaded = Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(
                h => element.Unloaded += h, h => element.Unloaded -= h).Select(_ => false);
            return loaded.Merge(unloaded).StartWith(element.IsLoaded).DistinctUntilChanged();
        }
    }
}

namespace Plugin.Sdk.Wpf.Enums
{
    public enum ProcessAttachingType
    {
        /// <summary>On the caller's thread.</summary>
        Current,
        /// <summary>On a new STA thread; the call returns when the dialog closes.</summary>
        New
    }
}

namespace Plugin.Sdk.Wpf.Interfaces
{
    public interface IDialogService
    {
        void ShowDialog<TViewModel>(ProcessAttachingType attachingType, Rect screen, params Parameter[] parameters)
            where TViewModel : class;
    }
}

namespace Plugin.Sdk.Wpf.Helpers
{
    public static class ScreenHelper
    {
        public static Rect GetPrimaryScreen() =>
            new Rect(0, 0, SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight);
    }
}

namespace Plugin.Sdk.Wpf.ViewModels
{
    /// <summary>The screen that hosts a dialog's view model; View is the dialog's window.</summary>
    public sealed class AppRouterScreen : IScreen
    {
        public RoutingState Router { get; } = new RoutingState();
        public Window View { get; set; }
    }
}

namespace Plugin.Sdk.Wpf.Controls
{
    public enum StatusPanelState
    {
        None,
        Success
    }

    /// <summary>A status line: shows Text, green in the Success state.</summary>
    public class StatusPanel : Border
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text),
            typeof(string), typeof(StatusPanel),
            new PropertyMetadata(null, (d, e) => ((StatusPanel)d)._text.Text = (string)e.NewValue));

        public static readonly DependencyProperty StateProperty = DependencyProperty.Register(nameof(State),
            typeof(StatusPanelState), typeof(StatusPanel),
            new PropertyMetadata(StatusPanelState.None, (d, e) => ((StatusPanel)d)._text.Foreground =
                (StatusPanelState)e.NewValue == StatusPanelState.Success ? Brushes.Green : Brushes.Black));

        private readonly TextBlock _text = new TextBlock { Margin = new Thickness(4) };

        public StatusPanel() => Child = _text;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public StatusPanelState State
        {
            get => (StatusPanelState)GetValue(StateProperty);
            set => SetValue(StateProperty, value);
        }
    }
}

namespace Plugin.Sdk.Wpf.Extensions
{
    public static class WpfExtensions
    {
        /// <summary>Registers the assembly's view models, their views and the dialog service.</summary>
        public static ContainerBuilder RegisterScreens(this ContainerBuilder builder, Assembly assembly)
        {
            builder.RegisterTypes(assembly.LoadableTypes()).AssignableTo<IRoutableViewModel>().AsSelf();
            builder.RegisterTypes(assembly.LoadableTypes()).AsClosedTypesOf(typeof(IViewFor<>));
            builder.RegisterType<DialogService>().As<IDialogService>().SingleInstance();
            return builder;
        }

        /// <summary>Lets ReactiveUI activate WPF views (WhenActivated) on Loaded and Unloaded.</summary>
        public static IContainer SetReactiveLifetimeScope(this IContainer container)
        {
            Locator.CurrentMutable.RegisterConstant(new ActivationForViewFetcher(), typeof(IActivationForViewFetcher));
            return container;
        }
    }
}
