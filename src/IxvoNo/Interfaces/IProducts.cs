/*
 * Product catalogue create, read, update and delete. GetCustomizedName returns a product name for
 * a given team and measurement unit.
 */
using System;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;

namespace IxvoNo.Interfaces {

	public interface IProducts {

		IPromise<ProductsList> GetAll ();
		IPromise<ProductsList.ProductInfo> GetById (Guid productId);
		IPromise Add (ProductsList.ProductInfo product);
		IPromise Edit (ProductsList.ProductInfo product);
		IPromise Delete (Guid productId);

		IPromise<string> GetCustomizedName (Guid teamId, Guid productId, MeasurementUnit unit);

	}

}
