// The start: plays the POS host's part with the in-memory front of stubs/Resto.Front.Api. It sets
// up users and an order, starts the plug-in as the host does, opens the order's edit screen, adds
// two items, waits for the waiter prompt, leaves the screen and stops the plug-in.
using System;
using System.Threading;
using Plugin.App.Services;
using Resto.Front.Api;

namespace Example
{
    internal static class Program
    {
        private static void Main()
        {
            var front = new Front();
            front.CurrentUser = front.AddUser("Anna", "1111", true);
            front.AddUser("Boris", "2222", true);
            front.AddUser("Closed session", "3333", false);
            front.AddUser("Plug-in user", new GeneralConstantsService().IikoUserPin, true);
            var order = front.CreateOrder(1, "Soup");

            Console.WriteLine("Host: starting the plug-in");
            var plugin = new Plugin.EntryPoint();

            Console.WriteLine($"Host: opening the edit screen of order {order.Number} (Soup)");
            front.OpenEditScreen(order);
            Console.WriteLine("Host: adding Steak and Tea");
            front.AddItem(order, "Steak");
            front.AddItem(order, "Tea");
            Console.WriteLine("Host: waiting for the waiter prompt");
            Thread.Sleep(TimeSpan.FromSeconds(3));

            Console.WriteLine("Host: leaving the edit screen and stopping the plug-in");
            front.LeaveScreen();
            plugin.Dispose();
            foreach (var item in order.ItemList)
                Console.WriteLine($"Host: {item.Name}, waiter: {item.Waiter?.Name ?? "none"}");
        }
    }
}
