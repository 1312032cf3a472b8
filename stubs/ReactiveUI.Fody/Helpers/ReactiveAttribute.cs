// Stand-in for ReactiveUI.Fody's helpers, which are not served: the [Reactive] attribute that the
// weaver beside it (Weaver/) looks for.
using System;

namespace ReactiveUI.Fody.Helpers
{
    /// <summary>Makes the weaver rewrite the auto-property's setter so that it raises PropertyChanged.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ReactiveAttribute : Attribute
    {
    }
}
