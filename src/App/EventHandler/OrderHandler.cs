/*
 * Watches the order open on an order edit screen and asks for a waiter for each newly added item.
 * Each time a screen opens, the screen-change handler replaces a per-order subscription and
 * snapshots the ids of the items already on the order. Order update events compare the current
 * items with that snapshot. When new items appear, a background task edits the current order,
 * shows a waiter selection for each new item and adds its id to the shared snapshot. A flag makes
 * change events arriving during a batch skip starting another one.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.Sdk.Attributes;
using Plugin.Sdk.Interfaces;
using Resto.Front.Api;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Screens;
using Resto.Front.Api.Data.Security;
using Serilog;

namespace Plugin.App.EventHandler
{
    [PrecreationAttribute]
    public class OrderHandler : IEventsHandler, IDisposable
    {
        private readonly ILogger _logger;
        private readonly INotificationService _notificationService;
        private readonly IOperationService _operationService;
        private readonly IViewService _viewService;
        private readonly ICredentials _credentials;


        /// <summary>
        /// Snapshot of the order on the open edit screen. Change events read its Products ids, and
        /// the background task appends to them.
        /// </summary>
        private OrderDto _order = new OrderDto();
        /// <summary>
        /// Watches updates to the order on the current edit screen. It is replaced for each edit
        /// screen and disposed when another kind of screen opens.
        /// </summary>
        private IDisposable _orderChangeSubscribe;
        /// <summary>
        /// Collects the constructor's subscriptions so that Dispose ends them together.
        /// </summary>
        private readonly CompositeDisposable _disposable = new CompositeDisposable();
        /// <summary>
        /// True while a waiter batch runs. Items from events skipped meanwhile are not in the
        /// snapshot yet, so a later event still picks them up.
        /// </summary>
        private bool isRun = false;
        public OrderHandler(ILogger logger, INotificationService notificationService, IOperationService operationService,
            IViewService viewService, ICredentials credentials)
        {
            _logger = logger;
            _notificationService = notificationService;
            _operationService = operationService;
            _viewService = viewService;
            _credentials = credentials;


            _notificationService.ScreenChanged
                .Subscribe(ScreenChangeHandler)
                .DisposeWith(_disposable);

            _notificationService.OrderChanged
                .Where(q => q.EventType == EntityEventType.Updated && q.Entity.Status == OrderStatus.Cancelled)
                .Subscribe(CancelledOrderHandler)
                .DisposeWith(_disposable);

        }

        private void CancelledOrderHandler(EntityChangedEventArgs<IOrder> eventArgs)
        {

        }

        private void ScreenChangeHandler(IScreen screen)
        {
            try
            {
                if (screen is IOrderEditScreen orderScreen)
                {
                    // Switching straight from another edit screen drops that screen's subscription.
                    _orderChangeSubscribe?.Dispose();

                    // Items already on the order when the screen opens are recorded as handled, so
                    // they never prompt for a waiter. The snapshot is built before subscribing, so
                    // no change event reads the previous one.
                    _order = new OrderDto
                    {
                        Id = orderScreen.Order.Id,
                        Number = orderScreen.Order.Number,
                        Products = orderScreen.Order.Items.Where(q => !q.Deleted).Select(s => s.Id).ToList()
                    };

                    // The filter uses the id from this screen, so updates to any other order are
                    // ignored.
                    _orderChangeSubscribe = _notificationService.OrderChanged
                        .Where(q => q.EventType == EntityEventType.Updated && q.Entity.Id == orderScreen.Order.Id)
                        .Subscribe(OrderChangedHandler);

                    _logger.Information("Subscribe changed order [{0}:{1}]", orderScreen.Order.Number, orderScreen.Order.Id);
                }
                else
                {
                    // Only the subscription ends here; the stale snapshot stays until the next
                    // edit screen replaces it.
                    _orderChangeSubscribe?.Dispose();
                }
            }
            catch (Exception e)
            {
                _logger.Warning(e, "Subscribe change order is fail: {0}", e.Message);
            }
        }

        private void OrderChangedHandler(EntityChangedEventArgs<IOrder> args)
        {
            // For example, with snapshot {A, B} and order items A, B and an added C, only C is
            // selected.
            var items = args.Entity.Items
                .Where(q => q.Status == OrderItemStatus.Added && q.Deleted == false && !_order.Products.Contains(q.Id))
                .ToList();
            if (items.Count > 0 && !isRun)
            {
                isRun = true;
                // The prompts run off the event thread after a one-second pause. The callback's
                // pair supplies the order and the operation service that ShowSelectWaiter takes.
                Task.Run(() =>
                {
                    try
                    {
                        Thread.Sleep(TimeSpan.FromSeconds(1));
                        _operationService.TryEditCurrentOrder(d =>
                        {
                            foreach (var s in items)
                            {
                                _viewService.ShowSelectWaiter(d.Item1, s, d.Item2);
                                // Recording each id after its prompt stops later change events
                                // from prompting again for that item.
                                _order.Products.Add(s.Id);
                            }
                        });
                    }
                    catch (Exception e)
                    {
                        _logger.Warning(e, "Select waiter is fail: {0}", e.Message);
                    }
                    finally
                    {
                        // Clearing the flag lets the next change event start a new batch, also
                        // after a failed one.
                        isRun = false;
                    }
                });
            }
        }
        public void Dispose()
        {
            _orderChangeSubscribe?.Dispose();
            _disposable?.Dispose();
        }
    }
}
