/*
 * Acts as a drop zone that accepts only draggables supporting the Delete intention. IsActive
 * reports whether its GameObject is enabled. It registers with the scenario's drag-and-drop
 * manager in Start. SetIntention selects the toggle's button, and ResetIntention clears the event
 * system's current selection.
 */
using System;
using IxvoNo.Common.DragAndDropManager;
using IxvoNo.FenleLin.UI;
using IxvoNo.DTS.Enums;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityTools.Runtime.StatefulEvent;

namespace IxvoNo.UI.Elements;

public class DeleteWidget : ButtonToggle, IDropZone<DragAndDropIntention>
{
	private readonly StatefulEventInt<bool> isActive = StatefulEventInt.Create(false);

	public RectTransform RectTransform => transform as RectTransform;
	public IStatefulEvent<bool> IsActive => isActive;

	private void Start()
	{
		Scenario.DragAndDropManager.Register(this);
	}

	private void OnEnable()
	{
		isActive.Set(true);
	}

	private void OnDisable()
	{
		isActive.Set(false);
	}

	public bool Accepts(IDraggable<DragAndDropIntention> draggable, out DragAndDropIntention intention)
	{
		intention = DragAndDropIntention.Delete;
		return draggable.Supports(intention);
	}

	public void Accept(DragAndDropIntention intention, IDraggable<DragAndDropIntention> draggable)
	{
		// Only Delete is valid here, matching what Accepts reports; any other intention throws
		// NotSupportedException.
		if (intention != DragAndDropIntention.Delete)
		{
			throw new NotSupportedException();
		}
	}

	public void SetIntention(DragAndDropIntention intention)
	{
		if (intention != DragAndDropIntention.Delete)
		{
			throw new NotSupportedException();
		}
		
		SelectButton();
	}

	public void ResetIntention()
	{
		EventSystem.current.SetSelectedGameObject(null);
	}
}
