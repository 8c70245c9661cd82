/*
 * Represents one clickable column header for a single sort type. Clicking it while its type is
 * active flips the shared header's order. Otherwise the click switches the header to its type,
 * with that type's default order. It listens to both header values and shows the ascending or
 * descending marker only while its type is selected, hiding both markers otherwise.
 */
using IxvoNo.FenleLin.UI;
using UnityEngine;

namespace IxvoNo.UI.Elements;

public class DocumentsListViewHeaderElement : ElementBase
{
	[SerializeField] private DocumentsListViewHeader.SortType type;
	[SerializeField] private DocumentsListViewHeader header;
	[SerializeField] private ButtonSimple button;
	[SerializeField] private ElementBase selectedAscendingOrderMarkerRoot;
	[SerializeField] private ElementBase selectedDescendingOrderMarkerRoot;
	
	protected override void Awake()
	{
		base.Awake();
		button.OnClick += OnButtonClick;
		header.CurrentSortType.OnValueChanged += OnHeaderSortTypeChanged;
		header.CurrentSortOrder.OnValueChanged += OnHeaderSortOrderChanged;
		// Applies the current header state once, so the markers are right before any change
		// arrives.
		RefreshMarkers();
	}
	
	private void OnButtonClick()
	{
		if (header.CurrentSortType.Value == type)
		{
			header.InvertSortOrder();
		}
		else
		{
			header.SetSortType(type);
		}
	}

	private void OnHeaderSortTypeChanged(DocumentsListViewHeader.SortType sortType)
	{
		RefreshMarkers();
	}

	private void OnHeaderSortOrderChanged(DocumentsListViewHeader.SortOrder sortOrder)
	{
		RefreshMarkers();
	}

	private void RefreshMarkers()
	{
		if (header.CurrentSortType.Value == type)
		{
			selectedAscendingOrderMarkerRoot.SetVisible(header.CurrentSortOrder.Value == DocumentsListViewHeader.SortOrder.Ascending);
			selectedDescendingOrderMarkerRoot.SetVisible(header.CurrentSortOrder.Value == DocumentsListViewHeader.SortOrder.Descending);
		}
		else
		{
			selectedAscendingOrderMarkerRoot.SetVisible(false);
			selectedDescendingOrderMarkerRoot.SetVisible(false);
		}
	}
}
