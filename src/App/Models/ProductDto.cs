/*
 * Holds a single product Guid as a plain data object.
 */
using System;
using Resto.Front.Api.Data.Orders;

namespace Plugin.App.Models
{
    public class ProductDto
    {

        public Guid Id { get; set; }


    }
}
