using System;
using BelnoMex.UI.Data;
using BelnoMex.UI.Extensions;
using BelnoMex.UI.Interfaces;
using BelnoMex.UI.WindowParts;
using BelnoMex.UI.WindowParts.Width270;
using UnityEngine;
using UnityEngine.UI;

namespace BelnoMex.UI.Windows
{
	/// <summary>
	/// A popup with a list of options, each a button with its name and preview, the current one marked. A press on an option
	/// picks it (OnOptionSelected), the cancel button closes the popup with nothing picked (OnOptionSelectCancelled); either
	/// way the popup closes. Shown through Core.UIController.Show&lt;OptionsListPopup&gt;.
	/// </summary>
	public class OptionsListPopup : BaseWindowPart
	{
		public event Action<OptionSelectorEntry> OnOptionSelected = delegate { };
		public event Action OnOptionSelectCancelled = delegate { };

		[SerializeField] private RectTransform optionsContainer;
		[SerializeField] private Button cancelButton;

		private WindowPartSet<OptionWithPreviewButton> options;

		private WindowPartSet<OptionWithPreviewButton> Options
		{
			get
			{
				// Created on first use, so it works whether Init, SetCurrentOption or Release runs
				// before or after Awake. Without optionsContainer, the popup's own transform holds
				// the buttons.
				if (options == null)
					options = new WindowPartSet<OptionWithPreviewButton>(optionsContainer != null ? optionsContainer : (RectTransform)transform);
				return options;
			}
		}

		protected override void Awake()
		{
			base.Awake();
			if (cancelButton != null)
				cancelButton.onClick.AddListener(Cancel);
		}

		/// <summary>Fills the list with the given options, in their order.</summary>
		public void Init(ListOfItemsOnDemand<OptionSelectorEntry> listOfItems)
		{
			Options.ClearElements();
			if (listOfItems == null)
				return;

			foreach (OptionSelectorEntry item in listOfItems.GetItems())
			{
				// Each button's handler captures its own entry.
				OptionSelectorEntry option = item;
				OptionWithPreviewButton optionButton = Options.AddElement();
				optionButton.Init(option.optionId, option.nameKey.GetLocalizationKey(), listOfItems.GetThumbnail(option));
				optionButton.OnButtonPressed += () => Select(option);
			}
		}

		/// <summary>Marks the option with the given id as the current one.</summary>
		public void SetCurrentOption(string optionId)
		{
			foreach (OptionWithPreviewButton optionButton in Options.Elements)
			{
				optionButton.SetMode(optionButton.OptionId == optionId
					? MultimodeButton.Mode.Selected
					: MultimodeButton.Mode.Normal);
			}
		}

		private void Select(OptionSelectorEntry option)
		{
			// Read before HideAll so the subscriber is still reached if closing runs Release,
			// which resets both events.
			Action<OptionSelectorEntry> onSelected = OnOptionSelected;
			Core.UIController.HideAll();
			onSelected(option);
		}

		private void Cancel()
		{
			Action onCancelled = OnOptionSelectCancelled;
			Core.UIController.HideAll();
			onCancelled();
		}

		/// <summary>Given back when closed: its subscribers are let go and its option buttons returned.</summary>
		public override void Release()
		{
			// Reset to empty delegates rather than null, so Select and Cancel can invoke them
			// without a check.
			OnOptionSelected = delegate { };
			OnOptionSelectCancelled = delegate { };
			Options.ClearElements();
			base.Release();
		}
	}
}
