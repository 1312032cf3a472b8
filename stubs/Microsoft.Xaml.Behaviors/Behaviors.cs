// Stand-in for the XAML behaviors library (Microsoft.Xaml.Behaviors.Wpf), which is not served:
// Behavior<T> and the attached Interaction.Behaviors collection, mapped to its XAML namespace.
// Behaviors and their collection are Freezables, so bindings set on a behavior resolve against
// the element it is attached to.
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]

namespace Microsoft.Xaml.Behaviors
{
    public abstract class Behavior : Freezable
    {
        internal DependencyObject Owner { get; private set; }

        internal void Attach(DependencyObject owner)
        {
            Owner = owner;
            OnAttached();
        }

        protected virtual void OnAttached()
        {
        }

        protected override Freezable CreateInstanceCore() => (Freezable)Activator.CreateInstance(GetType());
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject => (T)Owner;
    }

    /// <summary>The behaviors of one element; each one added is attached to the element.</summary>
    public sealed class BehaviorCollection : FreezableCollection<Behavior>
    {
        internal BehaviorCollection(DependencyObject owner)
        {
            ((INotifyCollectionChanged)this).CollectionChanged += (_, e) =>
            {
                foreach (Behavior behavior in e.NewItems ?? Array.Empty<Behavior>())
                    behavior.Attach(owner);
            };
        }

        protected override Freezable CreateInstanceCore() => throw new NotSupportedException();
    }

    public static class Interaction
    {
        // Registered under another name than Behaviors, so XAML adds to the collection that
        // GetBehaviors returns instead of setting a new one.
        private static readonly DependencyProperty BehaviorsProperty = DependencyProperty.RegisterAttached(
            "ShadowBehaviors", typeof(BehaviorCollection), typeof(Interaction));

        public static BehaviorCollection GetBehaviors(DependencyObject element)
        {
            var behaviors = (BehaviorCollection)element.GetValue(BehaviorsProperty);
            if (behaviors == null)
            {
                behaviors = new BehaviorCollection(element);
                element.SetValue(BehaviorsProperty, behaviors);
            }
            return behaviors;
        }
    }
}
