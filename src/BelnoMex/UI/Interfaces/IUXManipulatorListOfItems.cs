/*
 * Manipulator that picks from a list supplied on demand, with a thumbnail sprite for each item.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BelnoMex.UI.Interfaces
{
	public interface ListOfItemsOnDemand<T>
	{
		IEnumerable<T> GetItems();

		Sprite GetThumbnail(T item);
	}

	public interface IUXManipulatorListOfItems<T> : IUXManipulator<T>
	{
		void SetItems(ListOfItemsOnDemand<T> listOfItems);
	}
}
