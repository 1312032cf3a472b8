// Stand-in for the POS host's plugin API (Resto.Front.Api): only the types and members that the
// plug-in calls. The host itself is not rebuilt; Front.cs beside this file is a small in-memory one.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api
{
    /// <summary>The type the host constructs to start a plug-in and disposes to stop it.</summary>
    public interface IFrontPlugin
    {
    }

    /// <summary>The host's log.</summary>
    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message, Exception exception);
    }

    public interface IOperationService
    {
        IReadOnlyList<IUser> GetUsers();
        IUser GetCurrentUser();
        /// <summary>Calls back with the order on the edit screen; false when no order is being edited.</summary>
        bool TryEditCurrentOrder(Action<(IOrder order, IOperationService operationService)> edit);
        /// <summary>Throws when no user has the PIN.</summary>
        ICredentials AuthenticateByPin(string pin);
        void ChangeOrderItemWaiter(IOrder order, IOrderRootItem item, IUser waiter, ICredentials credentials);
    }

    public interface INotificationService
    {
        IObservable<IScreen> ScreenChanged { get; }
        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
    }

    /// <summary>What the host hands its plug-ins.</summary>
    public static class PluginContext
    {
        public static ILog Log { get; set; }
        public static IOperationService Operations { get; set; }
        public static INotificationService Notifications { get; set; }
    }
}

namespace Resto.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) => ModuleId = moduleId;
        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.Data.Common
{
    public enum EntityEventType
    {
        Updated
    }

    public class EntityChangedEventArgs<T> : EventArgs
    {
        public EntityChangedEventArgs(T entity, EntityEventType eventType)
        {
            Entity = entity;
            EventType = eventType;
        }

        public T Entity { get; }
        public EntityEventType EventType { get; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Cancelled
    }

    public enum OrderItemStatus
    {
        Added
    }

    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        OrderStatus Status { get; }
        IReadOnlyList<IOrderRootItem> Items { get; }
    }

    public interface IOrderRootItem
    {
        Guid Id { get; }
        OrderItemStatus Status { get; }
        bool Deleted { get; }
    }
}

namespace Resto.Front.Api.Data.Screens
{
    public interface IScreen
    {
    }

    public interface IOrderEditScreen : IScreen
    {
        IOrder Order { get; }
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface IUser
    {
        Guid Id { get; }
        string Name { get; }
        bool IsSessionOpen { get; }
    }

    /// <summary>Proof of a user's authentication, required by changing operations.</summary>
    public interface ICredentials
    {
    }
}
