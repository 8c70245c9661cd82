/*
 * A Button acting as an on/off switch: the state is kept in a field and shown through Animator
 * parameters. The three public Initialize overloads differ only in where the label comes from.
 * Each first sets the starting value without a transition, then finds a label if none was
 * assigned, then fills it. Every click flips the state, plays the animated transition and reports
 * the new value. SetInteractable dims the whole control and blocks input through a CanvasGroup.
 */
using System;
using UnityEngine;
using IxvoNo.DTS.Localization;
using IxvoNo.Attributes.LocalResources;
using UnityEngine.UI;
using IxvoNo.Localization;
using IxvoNo.uGUIForms;
using IxvoNo.UI.Forms;
using IxvoNo.DTS.Enums;
using TMPro;
using IxvoNo.Root;

namespace IxvoNo.UI.Controls
{
    #region Base

    public abstract class ToggleIxvoNo : Base
    {
		[SerializeField] private Button toggle;
		[SerializeField] private TMP_Text toggleText;
		[SerializeField] private UnityEngine.Animator toggleAnimator;
		/// <summary>
		/// Source of truth for GetCurrentValue; the Animator only mirrors it.
		/// </summary>
		private bool currentValue;



		public static ToggleIxvoNo CreateFloat(Transform parent, Anchor anchor)
		{
			return Create<ToggleIxvoNoFloat>(parent, anchor);
		}

		public static ToggleIxvoNo CreateVerticalLayoutGreenBackground(Transform parent)
		{
			return Create<ToggleIxvoNoVerticalLayoutGreenBackground>(parent);
		}

		public static ToggleIxvoNo CreateVerticalLayoutNoBackground(Transform parent)
		{
			return Create<ToggleIxvoNoVerticalLayoutNoBackground>(parent);
		}


		public ToggleIxvoNo Initialize(LocalizationKey toggleTextKey, bool _currentValue, Action<bool> onValueChanged)
		{
			Initialize(_currentValue, onValueChanged);
			EnsureTextReference();
			Localize(toggleText, toggleTextKey);
			return this;
		}

		public ToggleIxvoNo Initialize(LocalizationKeyKeeper toggleTextKey, bool _currentValue, Action<bool> onValueChanged)
		{
			Initialize(_currentValue, onValueChanged);
			EnsureTextReference();
			Localize(toggleText, toggleTextKey);
			return this;
		}

		public ToggleIxvoNo Initialize(string toggleTextValue, bool _currentValue, Action<bool> onValueChanged)
		{
			Initialize(_currentValue, onValueChanged);
			EnsureTextReference();
			SetCustomText(toggleText, toggleTextValue);
			return this;
		}

		/// <summary>
		/// Call once per instance: each call adds another click listener, and two listeners would
		/// flip the value twice per click.
		/// </summary>
		private void Initialize(bool _currentValue, Action<bool> onValueChanged)
		{
			currentValue = _currentValue;
			SetValueImmediately(currentValue);
			
			// Flips the state first so the animation and the callback both see the new value.
			toggle.onClick.AddListener(() =>
			{
				currentValue = !currentValue;
				
				SetValue(currentValue);
				
				if (onValueChanged != null)
					onValueChanged(currentValue);
			});
		}

		private void EnsureTextReference()
		{
			// GetComponentInChildren with true also searches inactive children and this object
			// itself, and takes the first TMP_Text it finds.
			if (toggleText == null)
			{
				toggleText = GetComponentInChildren<TMP_Text>(true);
			}
		}

		private void SetValueImmediately(bool value)
		{
			// Uses the immediate trigger so the starting state appears without a transition;
			// SetValue uses the animated trigger.
			toggleAnimator.SetTrigger("NormalImmediately");
			toggleAnimator.SetBool("Toggled", value);
		}
		
		private void SetValue(bool value)
		{
			toggleAnimator.SetTrigger("Normal");
			toggleAnimator.SetBool("Toggled", value);
		}


		public bool GetCurrentValue()
		{
			return currentValue;
		}

		public void SetInteractable(bool value)
		{
			if (toggle != null)
				toggle.interactable = value;

			// Adds a CanvasGroup on first use; when disabled, the control drops to 45 percent
			// opacity and stops receiving raycasts.
			var group = GetComponent<CanvasGroup>();
			if (group == null)
				group = gameObject.AddComponent<CanvasGroup>();
			group.alpha = value ? 1f : 0.45f;
			group.interactable = value;
			group.blocksRaycasts = value;
		}
	}

    #endregion Base
}
