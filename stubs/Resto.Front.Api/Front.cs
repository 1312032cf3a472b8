// Stand-in for the POS host itself, which is not rebuilt: a small in-memory front office with users,
// orders and the cashier's actions. Constructing it fills PluginContext, as the host does before it
// constructs a plug-in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;

namespace Resto.Front.Api
{
    /// <summary>
    /// An in-memory host that keeps users and the current screen and reports screen changes and
    /// order updates through Rx subjects. The cashier methods (OpenEditScreen, LeaveScreen,
    /// AddItem, DeleteItem) push these events synchronously on the caller's thread, while
    /// CreateOrder raises none. Constructing it points the host's static PluginContext at this
    /// instance. OrderListeners counts live OrderChanged subscriptions so tests can check that the
    /// plug-in subscribes and unsubscribes. AuthenticateByPin checks only that some user has the
    /// PIN, and ChangeOrderItemWaiter accepts only the credentials it returns.
    /// </summary>
    public sealed class Front : IOperationService, INotificationService, ILog
    {
        private readonly List<User> _users = new List<User>();
        private readonly Subject<IScreen> _screenChanged = new Subject<IScreen>();
        private readonly Subject<EntityChangedEventArgs<IOrder>> _orderChanged = new Subject<EntityChangedEventArgs<IOrder>>();
        private IScreen _screen;
        private int _orderListeners;

        public Front()
        {
            PluginContext.Log = this;
            PluginContext.Operations = this;
            PluginContext.Notifications = this;
        }

        public IUser CurrentUser { get; set; }

        /// <summary>How many subscriptions listen to order changes now.</summary>
        public int OrderListeners => _orderListeners;

        public User AddUser(string name, string pin, bool isSessionOpen)
        {
            var user = new User { Name = name, Pin = pin, IsSessionOpen = isSessionOpen };
            _users.Add(user);
            return user;
        }

        public Order CreateOrder(int number, params string[] items)
        {
            var order = new Order { Number = number };
            order.ItemList.AddRange(items.Select(name => new OrderItem { Name = name }));
            return order;
        }

        // The cashier's actions.
        public void OpenEditScreen(Order order) => Show(new OrderEditScreen { Order = order });

        public void LeaveScreen() => Show(new Screen());

        public OrderItem AddItem(Order order, string name)
        {
            var item = new OrderItem { Name = name };
            order.ItemList.Add(item);
            Changed(order);
            return item;
        }

        public void DeleteItem(Order order, OrderItem item)
        {
            item.Deleted = true;
            Changed(order);
        }

        private void Show(IScreen screen)
        {
            _screen = screen;
            _screenChanged.OnNext(screen);
        }

        private void Changed(IOrder order) =>
            _orderChanged.OnNext(new EntityChangedEventArgs<IOrder>(order, EntityEventType.Updated));

        // IOperationService
        public IReadOnlyList<IUser> GetUsers() => _users;

        public IUser GetCurrentUser() => CurrentUser;

        public bool TryEditCurrentOrder(Action<(IOrder order, IOperationService operationService)> edit)
        {
            if (!(_screen is IOrderEditScreen screen))
                return false;
            edit((screen.Order, this));
            return true;
        }

        public ICredentials AuthenticateByPin(string pin)
        {
            if (_users.All(u => u.Pin != pin))
                throw new UnauthorizedAccessException("No user has this PIN.");
            return new Credentials();
        }

        public void ChangeOrderItemWaiter(IOrder order, IOrderRootItem item, IUser waiter, ICredentials credentials)
        {
            if (!(credentials is Credentials))
                throw new UnauthorizedAccessException("Not authenticated.");
            ((OrderItem)item).Waiter = waiter;
            Changed(order);
        }

        // INotificationService
        public IObservable<IScreen> ScreenChanged => _screenChanged;

        public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged =>
            Observable.Create<EntityChangedEventArgs<IOrder>>(observer =>
            {
                Interlocked.Increment(ref _orderListeners);
                var subscription = _orderChanged.Subscribe(observer);
                return () =>
                {
                    subscription.Dispose();
                    Interlocked.Decrement(ref _orderListeners);
                };
            });

        // ILog
        public void Info(string message) => Console.WriteLine("[front] INFO " + message);

        public void Warn(string message) => Console.WriteLine("[front] WARN " + message);

        public void Error(string message, Exception exception) =>
            Console.WriteLine("[front] ERROR " + message + Environment.NewLine + exception);

        private sealed class Screen : IScreen
        {
        }

        private sealed class OrderEditScreen : IOrderEditScreen
        {
            public IOrder Order { get; set; }
        }

        private sealed class Credentials : ICredentials
        {
        }
    }

    public sealed class User : IUser
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
        public string Pin { get; set; }
        public bool IsSessionOpen { get; set; }
    }

    public sealed class Order : IOrder
    {
        public Guid Id { get; } = Guid.NewGuid();
        public int Number { get; set; }
        public OrderStatus Status { get; set; }
        public List<OrderItem> ItemList { get; } = new List<OrderItem>();
        public IReadOnlyList<IOrderRootItem> Items => ItemList;
    }

    public sealed class OrderItem : IOrderRootItem
    {
        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
        public OrderItemStatus Status { get; set; }
        public bool Deleted { get; set; }
        public IUser Waiter { get; set; }
    }
}
