/*
 * Turns clicks on a serialized Unity Button into the public OnClick event.
 */
using System;
using IxvoNo.FenleLin.UI;
using static IxvoNo.Interfaces.IWindowsOverlay;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.UI.Elements;

public class ButtonSimple : ElementBase, IButton
{
	[SerializeField] private Button button;
	
	protected override void Awake()
	{
		base.Awake();
		button.onClick.AddListener(() => OnClick());
	}

	/// <summary>
	/// Starts with an empty handler, so Awake's listener can raise it without a null check.
	/// </summary>
	public event Action OnClick = () => { };
}
