/*
 * Carries an order's Id, its number and the Guid list of its products.
 */
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Models
{
    public class OrderDto
    {
        public Guid Id { get; set; }
        public int Number { get; set; }
        public List<Guid> Products { get; set; }
    }
}
