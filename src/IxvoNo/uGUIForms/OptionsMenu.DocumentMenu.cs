/*
 * Rebuilds the options menu as document and scene settings when nothing is selected. The quick
 * mode gets only a header and a footer. The full mode adds controls for the name, the floor, the
 * environment, the measurement units and a new document. BelnoMex window parts are bound to their
 * scene controllers, which take over their values, and each part carries a component that releases
 * it when it is destroyed.
 */
using IxvoNo.DTS.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.uGUIForms.Controls;
using BelnoMex.UI.WindowParts;
using BelnoMex.UI.WindowParts.Width270;
using UnityEngine;

namespace IxvoNo.uGUIForms
{
	// The options menu with nothing selected: the settings of the document and its scene.
	public partial class OptionsMenu
	{
		private void RefreshMenuOptionsAsDocumentMenu()
		{
			// Cleared first so that a quick-mode menu, which has no name field, leaves no field
			// from an earlier build.
			DocumentNameInputField = null;

			if (this.currentModeIsQuickMenu)
			{
				var headerControl = InstantiateControl<Controls.Header>();
				headerControl.Initialize(this.onHideButton);
				headerControl.SetLabel(LocalizationKey.SceneSettingsHeader);

				var footer = InstantiateControl<SmallButtonsFooterHandler>();
				// The footer gets only onMenuModeChangeToFull; the other three arguments are null.
				footer.Init(null, null, null, onMenuModeChangeToFull);
				return;
			}

			Localize(this.menuName, LocalizationKey.SceneSettingsHeader);

			// the document's name
			string documentName = stateController != null ? stateController.Name : null;
			var documentNameInput = InstantiateControl<TitledInput>();
			documentNameInput.Initialize(newName =>
			                             {
				                             // An empty name is refused: the field goes back to
				                             // the name read when the menu was built, or to an
				                             // empty string if there was none.
				                             if (string.IsNullOrEmpty(newName))
				                             {
					                             documentNameInput.input.text = documentName ?? string.Empty;
					                             return;
				                             }
				                             // The comparison is against the name read at build
				                             // time, so retyping that same name raises no change.
				                             if (newName != documentName)
				                             {
					                             this.onDocumentNameChanged(newName);
				                             }
			                             },
			                             null,
			                             documentName);
			documentNameInput.SetTitle(LocalizationKey.SceneSettingsDocumentNameLabel);
			DocumentNameInputField = documentNameInput.input;

			// the floor: on or off, and when on its material and its artboard
			bool floorEnabled = BelnoMex.Core.FloorController.GetFloorEnabled();
			var floorToggle = CreateToggle();
			floorToggle.Initialize(LocalizationKey.SceneSettingsFloorEnabledLabel, floorEnabled,
			                       newValue => this.onFloorEnabledValueChanged(newValue));

			// The floor's material selector and artboard button are added only if the floor was on
			// when the menu was built.
			if (floorEnabled)
			{
				var floorMaterialSelector = AddMenuWindowPart<MaterialSelector>();
				if (floorMaterialSelector != null)
				{
					BelnoMex.Core.SceneInstance<global::BelnoMex.Scene.Floor.Controller>.Get()
					        .SetFloorMaterialSelector(floorMaterialSelector);
				}

				var floorArtboardButton = InstantiateControl<ArtboardButton>();
				floorArtboardButton.Initialize(LocalizationKey.FloorArtboardOptionName,
				                               callbacks =>
				                               {
					                               this.onArtboardEditorDocument(LocalizationKey.FloorArtboardOptionName);
					                               callbacks.ProcessedAndOpenAnotherForm();
				                               });
			}

			// the environment: the background's brightness and the lights' intensity
			var environmentController = BelnoMex.Core.SceneInstance<global::BelnoMex.Scene.Environment.Controller>.Get();
			var brightnessSlider = AddMenuWindowPart<BelnoMex.UI.WindowParts.Width270.Slider>();
			// A part that could not be added comes back null and is left unbound, here and below.
			if (brightnessSlider != null)
			{
				environmentController.SetBrightnessControl(brightnessSlider);
			}
			var lightIntensitySlider = AddMenuWindowPart<BelnoMex.UI.WindowParts.Width270.Slider>();
			if (lightIntensitySlider != null)
			{
				environmentController.SetLightIntensityControl(lightIntensitySlider);
			}

			// the measurement units of the document
			var measurementUnitSwitcher = AddMenuWindowPart<MeasurementUnitSwitcher>();
			if (measurementUnitSwitcher != null)
			{
				BelnoMex.Core.SceneInstance<global::BelnoMex.Scene.Meta.Controller>.Get()
				        .SetMeasurementUnitontrol(measurementUnitSwitcher);
			}

			// a new document (the current one is saved first)
			var createDocumentButton = InstantiateControl<SimpleButton>();
			createDocumentButton.Initialize(callbacks =>
			                                {
				                                this.onCreateDocument();
				                                callbacks.ProcessedAndOpenAnotherForm();
			                                });
			createDocumentButton.SetLabel(new LocalizationKeyKeeper("New document"));
		}

		/// <summary>
		/// A BelnoMex window part in the menu's layout, destroyed with the menu's other controls; it is given back
		/// (Release) when destroyed, so the scene controller bound to it lets it go.
		/// </summary>
		private T AddMenuWindowPart<T>() where T : BaseWindowPart
		{
			// In this file, only the full branch calls it, so the parts go into the full layout.
			Transform layout = this.currentModeIsQuickMenu ? this.quickLayoutGroup.transform : this.fullLayoutGroup.transform;
			T windowPart = AddWindowPart<T>((RectTransform)layout);
			if (windowPart == null)
			{
				return null;
			}

			// The part and its release component sit on the same GameObject, so the component's
			// OnDestroy runs when the part is destroyed.
			windowPart.gameObject.AddComponent<ReleaseWindowPartOnDestroy>().windowPart = windowPart;
			menuControlsActive.Add(windowPart.gameObject);
			return windowPart;
		}

		private sealed class ReleaseWindowPartOnDestroy : MonoBehaviour
		{
			public BaseWindowPart windowPart;

			private void OnDestroy()
			{
				// ReferenceEquals skips Unity's overloaded null check, so Release still runs while
				// the part itself is being destroyed.
				if (!ReferenceEquals(windowPart, null))
				{
					windowPart.Release();
				}
			}
		}
	}
}
