/*
 * Holds the document list's sort type and sort order as observable values that header elements
 * read and change. Choosing a sort type also resets the order to that type's default. The two date
 * types default to descending, and Name defaults to ascending.
 */
using IxvoNo.FenleLin.UI;
using UnityTools.Runtime.StatefulEvent;

namespace IxvoNo.UI.Elements;

public class DocumentsListViewHeader : ElementBase
{
	internal enum SortOrder : int
	{
		Ascending = 10,
		Descending = 20
	}
	
	internal enum SortType : byte
	{
		Name = 10,
		CreatedDate = 20,
		LastModifiedDate = 30
	}

	internal static SortType DefaultSortType => SortType.Name;
	
	internal static SortOrder GetDefaultSortOrder(SortType sortType)
	{
		return sortType switch
		{
			SortType.CreatedDate => SortOrder.Descending,
			SortType.LastModifiedDate => SortOrder.Descending,
			_ => SortOrder.Ascending
		};
	}
	
	/// <summary>
	/// Initial state is Name, Ascending, taken from the defaults above.
	/// </summary>
	private readonly StatefulEventInt<SortType> currentSortType = StatefulEventInt.CreateEnum(DefaultSortType);
	internal IStatefulEvent<SortType> CurrentSortType => currentSortType;
	private readonly StatefulEventInt<SortOrder> currentSortOrder = StatefulEventInt.CreateEnum(GetDefaultSortOrder(DefaultSortType));
	internal IStatefulEvent<SortOrder> CurrentSortOrder => currentSortOrder;
	
	internal void SetSortType(SortType sortType)
	{
		currentSortType.Set(sortType);
		currentSortOrder.Set(GetDefaultSortOrder(sortType));
	}

	internal void SetSortOrder(SortOrder sortOrder)
	{
		currentSortOrder.Set(sortOrder);
	}

	internal void InvertSortOrder()
	{
		// Only the two defined orders are flipped; any other numeric value leaves the order
		// unchanged.
		switch (currentSortOrder.Value)
		{
			case SortOrder.Ascending:
				currentSortOrder.Set(SortOrder.Descending);
				break;
			case SortOrder.Descending:
				currentSortOrder.Set(SortOrder.Ascending);
				break;
		}
	}
}
