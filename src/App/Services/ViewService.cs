/*
 * Opens the waiter-selection dialog for one order item on the primary screen, handing the order,
 * item and operation service to SelectWaiterViewModel.
 */
using System;
using Plugin.App.Interfaces;
using Plugin.Sdk.Wpf.Enums;
using Plugin.Sdk.Wpf.Helpers;
using Plugin.Sdk.Wpf.Interfaces;
using Autofac;
using System.Windows;
using Plugin.Sdk.Wpf.ViewModels;
using Plugin.Sdk.Wpf;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Serilog;
using Plugin.App.Wpf.ViewModels;
using ReactiveUI;

namespace Plugin.App.Services
{
    public class ViewService : IViewService
    {
        private readonly IDialogService _dialogService;
        private readonly ILogger _logger;

        public ViewService(
            IDialogService dialogService,
            ILogger logger)
        {
            _dialogService = dialogService;
            _logger = logger;
        }

        public void ShowSelectWaiter(IOrder order,
                                      IOrderRootItem item,
                                      IOperationService operationService
                                      )
        {
            try
            {
                // The NamedParameter names come from nameof, so they read order, item and
                // operationService and match the view model constructor's parameter names;
                // renaming either side breaks the match.
                _dialogService.ShowDialog<SelectWaiterViewModel>(
                ProcessAttachingType.New,
                    screen: ScreenHelper.GetPrimaryScreen(),
                    new NamedParameter(nameof(order), order),
                    new NamedParameter(nameof(item), item),
                    new NamedParameter(nameof(operationService), operationService)
                    );
            }
            catch (Exception ex)
            {
                // Any failure to open the dialog is logged as a warning and swallowed, so the
                // caller never sees it.
                _logger.Warning(ex, "{e}", ex.Message);
            }
        }



    }
}
