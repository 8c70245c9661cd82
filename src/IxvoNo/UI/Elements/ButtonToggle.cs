/*
 * Keeps a boolean state that each button click flips, and shows exactly one of two child elements
 * to match it. Awake subscribes to the state and then applies its current value directly, so the
 * children match before any change arrives. Making the toggle visible resets the state to
 * defaultState.
 */
using IxvoNo.FenleLin.UI;
using static IxvoNo.Interfaces.IWindowsOverlay;
using UnityEngine;
using UnityEngine.UI;
using UnityTools.Runtime.Promises;
using UnityTools.Runtime.StatefulEvent;

namespace IxvoNo.UI.Elements;

public class ButtonToggle : ElementBase, IToggle
{
	[SerializeField] private Button button;
	[SerializeField] private ElementBase stateIsOn;
	[SerializeField] private ElementBase stateIsOff;
	[SerializeField] private bool defaultState;
	
	/// <summary>
	/// Starts false; the serialized defaultState is applied only when SetVisible(true) is called.
	/// </summary>
	private readonly StatefulEventInt<bool> state = StatefulEventInt.Create(false);
	public IStatefulEvent<bool> State => state;
	
	protected override void Awake()
	{
		base.Awake();
		
		button.onClick.AddListener(() => state.Set(!state.Value));
		state.OnValueChanged += OnStateChanged;
		
		OnStateChanged(state.Value);
	}
	
	public override IPromise SetVisible(bool visible)
	{
		if (visible)
		{
			state.Set(defaultState);
		}

		return base.SetVisible(visible);
	}

	internal void SetInteractable(bool interactable)
	{
		button.interactable = interactable;
	}

	public void SetState(bool state)
	{
		this.state.Set(state);
	}
	
	protected void SelectButton() => button.Select();

	private void OnStateChanged(bool state)
	{
		stateIsOn.SetVisible(state);
		stateIsOff.SetVisible(!state);
	}
}
