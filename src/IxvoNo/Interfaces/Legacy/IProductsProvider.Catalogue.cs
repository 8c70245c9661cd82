/*
 * Legacy products provider part. It loads a ProductsList and preloads its assets with complete and
 * error callbacks, and resolves product info to IProduct instances.
 */
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;
using IxvoNo.Interfaces.Products;

#pragma warning disable 0105
using System;

using IProduct = IxvoNo.Interfaces.Products.IProduct;
#pragma warning restore 0105

namespace IxvoNo.Interfaces.Legacy {

	public partial interface IProductsProvider {

		void LoadList (ProductsList productsList, Action complete, Action<Exception> error);
		void PreloadAssets (ProductsList productsList, Action complete, Action<Exception> error);
		bool TryGetInstance (ProductsList.ProductInfo productInfo, out IProduct product);

		/// <summary>
		/// These take the caller's IPromise as an argument instead of returning one, unlike the
		/// matching IProducts methods.
		/// </summary>
		void AddProduct (ProductsList.ProductInfo productInfo, IPromise promise);
		void EditProduct (ProductsList.ProductInfo productInfo, IPromise promise);
		void RemoveProduct (Guid productId, IPromise promise);

	}

}
