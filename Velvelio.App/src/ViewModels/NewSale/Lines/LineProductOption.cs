/*
 * A picker choice for one product, listed under "Productos". It creates product details for a line
 * and records pinning in the user preferences by product id. Equality and hashing both go by
 * product id, so an option rebuilt after a product refresh still equals one that a line already
 * holds.
 */
using FontAwesome.Sharp;
using Velvelio.App.Models;
using System;
using System.Collections.Generic;

namespace Velvelio.App.ViewModels.NewSale.Lines
{
    public class LineProductOption : ILineOption, IEquatable<ILineOption>
    {
        public LineProductOption(Product product)
        {
            Product = product;
        }

        public string Label => Product.Name;
        public Product Product { get; }
        public IconChar Icon => IconChar.ShoppingCart;

        public string Group => "Productos";

        public void SavePinnedState(UserPrefs userPrefs, bool isPinned)
        {
            if (isPinned)
                userPrefs.PinnedProducts.Add(Product.Id);
            else
                userPrefs.PinnedProducts.Remove(Product.Id);
        }
        public ILineDetails ToLineDetails(LineViewModel lineViewModel)
        {
            return new LineProductDetails(this, lineViewModel, Product);
        }

        public bool Equals(ILineOption other)
        {
            // Only another product option with the same product id is equal; the debt option never
            // is.
            return other is LineProductOption p && Product.Id == p.Product.Id;
        }
        public override bool Equals(object obj)
        {
            return obj is LineProductOption p && Product.Id == p.Product.Id;
        }
        public override int GetHashCode() => Product.Id.GetHashCode();
    }
}
