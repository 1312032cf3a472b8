/*
 * Contract for showing a waiter selection for one item of an order.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Interfaces
{
    public interface IViewService
    {
        void ShowSelectWaiter(IOrder order, IOrderRootItem item, IOperationService operationService);
    }
}
