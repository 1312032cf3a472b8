/*
 * xUnit tests that drive the plug-in through the in-memory Front. Each test gets a fresh Front,
 * which refills the host's static PluginContext, with four users and order 1 holding Soup. Two
 * tests start the whole plug-in through EntryPoint and count OrderChanged subscriptions through
 * OrderListeners. Two build an OrderHandler directly, with PromptRecorder in place of the dialog,
 * and poll with WaitFor for the prompts. One resolves the waiter dialog's view model from the SDK
 * container that starting the plug-in fills.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Autofac;
using Plugin.App.EventHandler;
using Plugin.App.Interfaces;
using Plugin.App.Services;
using Plugin.App.Wpf.ViewModels;
using Plugin.Sdk.Wpf.Controls;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Serilog.Core;
using Xunit;

// The front stand-in fills the host's static PluginContext: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Plugin.Tests
{
    public class PluginTests
    {
        /// <summary>
        /// xUnit creates a new instance of this class for each test, so every test starts with its
        /// own Front and its own users, order and listener count.
        /// </summary>
        private readonly Front _front = new Front();
        private readonly User _boris;
        private readonly User _anna;
        private readonly User _pluginUser;
        private readonly Order _order;

        public PluginTests()
        {
            _boris = _front.AddUser("Boris", "1111", true);
            _anna = _front.AddUser("Anna", "2222", true);
            // A user whose session is closed; the dialog test expects this user to be left out of
            // the waiter list.
            _front.AddUser("Closed", "3333", false);
            // Taking the PIN from GeneralConstantsService lets the plug-in's AuthenticateByPin
            // find this user; FailedStartIsLoggedAndDisposeStillStops changes it to make the start
            // fail.
            _pluginUser = _front.AddUser("Plugin", new GeneralConstantsService().IikoUserPin, true);
            // Anna is the current user, so the dialog is expected to list her first and preselect
            // her.
            _front.CurrentUser = _anna;
            _order = _front.CreateOrder(1, "Soup");
        }

        [Fact]
        public void StartListensToTheEditedOrderAndDisposeStopsIt()
        {
            var log = CaptureConsole(() =>
            {
                var plugin = new EntryPoint();
                // Starting the plug-in subscribes to OrderChanged once before any edit screen
                // opens, and opening the edit screen adds a second subscription.
                Assert.Equal(1, _front.OrderListeners);
                _front.OpenEditScreen(_order);
                Assert.Equal(2, _front.OrderListeners);

                plugin.Dispose();
                // Reopening the edit screen after Dispose leaves the count at 0: the stopped
                // plug-in holds no order subscription and does not react to the screen change.
                _front.OpenEditScreen(_order);
                Assert.Equal(0, _front.OrderListeners);
            });
            Assert.Contains("Plugin stopped.", log);
        }

        [Fact]
        public void FailedStartIsLoggedAndDisposeStillStops()
        {
            // No user has this PIN any more, so AuthenticateByPin throws. The test expects that
            // message in the front's ERROR log, no order subscription, and a Dispose that still
            // logs the stop.
            _pluginUser.Pin = "another PIN";
            var log = CaptureConsole(() =>
            {
                var plugin = new EntryPoint();
                _front.OpenEditScreen(_order);
                Assert.Equal(0, _front.OrderListeners);
                plugin.Dispose();
            });
            Assert.Contains("[front] ERROR", log);
            Assert.Contains("No user has this PIN.", log);
            Assert.Contains("Plugin stopped.", log);
        }

        [Fact]
        public void PromptsOnceForEachNewItemOfTheEditedOrder()
        {
            var prompts = new PromptRecorder();
            var other = _front.CreateOrder(2);
            // Disposing the handler at the end of the using block ends its subscriptions before
            // the next test builds a new Front.
            using (new OrderHandler(Logger.None, _front, _front, prompts, null))
            {
                _front.OpenEditScreen(_order);
                var steak = _front.AddItem(_order, "Steak");
                var tea = _front.AddItem(_order, "Tea");
                // Tea is deleted before it is prompted for, and Cake belongs to an order that is
                // not being edited. Neither is prompted for, so Steak is the only prompt here.
                _front.DeleteItem(_order, tea);
                _front.AddItem(other, "Cake");
                WaitFor(() => prompts.Items.Count == 1);

                // Steak is handled and Soup was there before: only Juice is new.
                var juice = _front.AddItem(_order, "Juice");
                WaitFor(() => prompts.Items.Count == 2);

                Assert.Equal(new[] { steak, juice }, prompts.Items);
                Assert.All(prompts.Orders, order => Assert.Same(_order, order));

                // Switching straight to another order's screen leaves one order subscription.
                _front.OpenEditScreen(other);
                _front.LeaveScreen();
                // After leaving the screen, the count is 1, the same as before any edit screen
                // opened in the first test. A subscription left over from order 1's screen would
                // make it 2 or more.
                Assert.Equal(1, _front.OrderListeners);
            }
        }

        [Fact]
        public void AFailedPromptDoesNotStopLaterPrompts()
        {
            var prompts = new PromptRecorder { Fail = true };
            using (new OrderHandler(Logger.None, _front, _front, prompts, null))
            {
                _front.OpenEditScreen(_order);
                var steak = _front.AddItem(_order, "Steak");
                WaitFor(() => prompts.Items.Count == 1);

                // Steak was not handled, so the next change asks for it again.
                prompts.Fail = false;
                var juice = _front.AddItem(_order, "Juice");
                // There are three prompts in all: the failed Steak, then Steak again and Juice
                // after the Juice change.
                WaitFor(() => prompts.Items.Count == 3);
                Assert.Equal(new[] { steak, steak, juice }, prompts.Items);
            }
        }

        [Fact]
        public void WaiterDialogListsOpenSessionsCurrentFirstAndSelectsTheTappedWaiter()
        {
            var plugin = new EntryPoint();
            try
            {
                var viewModel = Sdk.Wpf.PluginContext.Container.Resolve<SelectWaiterViewModel>(
                    new NamedParameter("order", _order),
                    new NamedParameter("item", _order.Items[0]),
                    new NamedParameter("operationService", _front));

                // Boris, who is not the current user, comes after Anna. The closed-session user is
                // missing, so only users with an open session are listed.
                Assert.Equal(new[] { _anna, _boris, _pluginUser }, viewModel.Users.Cast<User>());
                Assert.Same(_anna, viewModel.SelectUser);
                Assert.Equal(StatusPanelState.Success, viewModel.StatusState);
                Assert.Equal("Выбран официант: Anna", viewModel.StatusText);

                // Executing the command with Boris moves the selection and the status text to him.
                viewModel.SelectWaiterCommand.Execute(_boris).Subscribe();
                Assert.Same(_boris, viewModel.SelectUser);
                Assert.Equal("Выбран официант: Boris", viewModel.StatusText);
            }
            finally
            {
                plugin.Dispose();
            }
        }

        /// <summary>
        /// Redirects Console.Out, where Front writes its log, for the duration of the action. The
        /// finally block restores it even when an assertion inside fails, so the output of later
        /// tests goes to the real console.
        /// </summary>
        private static string CaptureConsole(Action action)
        {
            var console = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try
            {
                action();
            }
            finally
            {
                Console.SetOut(console);
            }
            return log.ToString();
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Polls every 50 ms for up to 10 seconds. The condition is asserted once more, so a
            // timeout fails the test instead of passing silently.
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!condition() && DateTime.UtcNow < deadline)
                Thread.Sleep(50);
            Assert.True(condition());
            // Lets the handler finish the batch before the next change.
            Thread.Sleep(300);
        }

        /// <summary>Stands in for the WPF dialog: records what it is asked, and fails when told to.</summary>
        private sealed class PromptRecorder : IViewService
        {
            public List<IOrderRootItem> Items { get; } = new List<IOrderRootItem>();
            public List<IOrder> Orders { get; } = new List<IOrder>();
            public bool Fail { get; set; }

            public void ShowSelectWaiter(IOrder order, IOrderRootItem item, IOperationService operationService)
            {
                // The order and the item are recorded before the possible throw, so a failed
                // prompt still counts in Items; AFailedPromptDoesNotStopLaterPrompts relies on
                // this.
                Orders.Add(order);
                Items.Add(item);
                if (Fail)
                    throw new InvalidOperationException("The dialog failed.");
            }
        }
    }
}
