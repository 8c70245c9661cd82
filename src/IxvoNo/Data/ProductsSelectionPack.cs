/*
 * Bundles a product selection with its products, controller options, group center, bounds size and
 * two flags into a single object. The fields are readonly, but the constructor stores the lists by
 * reference, so their contents can still change through other references.
 */
using System.Collections.Generic;
using IxvoNo.DTS.Products;
using IxvoNo.Interfaces.Products;
using IxvoNo.SceneControllers;
using UnityEngine;

namespace IxvoNo.Data {
    public class ProductsSelectionPack {
        public readonly IProductsSelection productsSelection;
        public readonly List<ProductData> products;
        public readonly List<ProductControllerOptionBase> options;
        /// <summary>
        /// Stored as a function rather than a vector, so each call computes the center at the
        /// moment it is read.
        /// </summary>
        public readonly System.Func<Vector3> groupCenter;
        public readonly Vector3 groupBoundsSize;
        public readonly bool withHandlers;
        public readonly bool prodctsBelongsToSingleGroup;

        public ProductsSelectionPack(IProductsSelection productsSelection, List<ProductData> products, List<ProductControllerOptionBase> options, System.Func<Vector3> groupCenter, Vector3 groupBoundsSize, bool withHandlers, bool prodctsBelongsToSingleGroup) {
            this.productsSelection = productsSelection;
            this.products = products;
            this.options = options;
            this.groupCenter = groupCenter;
            this.groupBoundsSize = groupBoundsSize;
            this.withHandlers = withHandlers;
            this.prodctsBelongsToSingleGroup = prodctsBelongsToSingleGroup;
        }
    }
}
