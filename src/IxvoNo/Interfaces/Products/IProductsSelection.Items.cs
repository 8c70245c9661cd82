/*
 * Product selection part, also ICloneable. It offers count, items, a change event and removal by
 * ids, which returns conditions_bool_op values. Reset replaces the items or takes none.
 */
using System;
using System.Collections.Generic;

namespace IxvoNo.Interfaces.Products {

	public partial interface IProductsSelection : ICloneable {

		event Action OnSelectionChanged;

		int Count { get; }
		IList<IProduct> Items { get; }

		IList<conditions_bool_op> TryRemoveProducts (HashSet<Guid> productsIds);
		void Reset (IList<IProduct> products);
		void Reset ();

	}

}
