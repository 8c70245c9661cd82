/*
 * Holds the floor's enabled flag, material id, artboard id and a lazily loaded shadow material,
 * and links a UI material selector to the scene's floor selector. When a MaterialSelector is
 * handed in, its items come from the FloorMaterialsOnDemand component, and its shown value copies
 * the scene selector's once that is set. Its changes are stored as the floor material and applied
 * to the scene selector through the FloorMaterials asset. Handlers stay attached until the
 * selector raises its release event.
 */
using IxvoNo.NodeSystem.Nodes;
using IxvoNo.Root;
using BelnoMex.Common;
using BelnoMex.Scene;
using BelnoMex.UI.Data;
using BelnoMex.UI.Interfaces;
using BelnoMex.UI.WindowParts.Width270;
using UnityEngine;
using IxvoNo.Extensions;
using UnityExtensions.NodeSystem;

namespace BelnoMex.Scene.Floor
{
    public class Controller : MonoBehaviour
    {
        private bool floorEnabled = false;
        private string floorMaterial = default;
        private string floorArtboard = default;
        private Material floorShadowMaterial;
        
        private FloorMaterialsOnDemand floorMaterialsOnDemand;

        private IUXManipulator<OptionSelectorEntry> currentFloorMaterialSelector;

        private void Awake()
        {
            // The floor starts enabled; a loaded revision can later turn it off through
            // SetFloorEnabled.
            SetFloorEnabled(true);

            // The added component is the item source handed to every selector in
            // SetFloorMaterialSelector.
            floorMaterialsOnDemand = gameObject.AddMissingComponent<FloorMaterialsOnDemand>();
        }

        public bool GetFloorEnabled() => floorEnabled;

        public void SetFloorEnabled(bool newFloorEnabled)
        {
            floorEnabled = newFloorEnabled;
        }

        public string GetFloorMaterial() => floorMaterial;

        public void SetFloorMaterial(string newFloorMaterial)
        {
            floorMaterial = newFloorMaterial;
        }

        public string GetFloorArtboard() => floorArtboard;
        
        public void SetFloorArtboard(string newFloorArtboard)
        {
            floorArtboard = newFloorArtboard;
        }

        public Material GetFloorShadowMaterial()
        {
            // Loads once: later calls return the cached material, and Unity's null comparison
            // triggers a reload only if that material has been destroyed. Unused assets are
            // unloaded right after the load.
            if (floorShadowMaterial == null)
            {
                floorShadowMaterial = IxvoNo.Root.Root.LocalResources.GetScriptableObject<FloorMaterials>().GetShadowMaterial();
                Resources.UnloadUnusedAssets();
            }

            return floorShadowMaterial;
        }

        public void SetFloorMaterialSelector(MaterialSelector optionSelector)
        {
            optionSelector.SetItems(floorMaterialsOnDemand);

            // Once the scene's floor selector has a value, the UI selector shows the same option,
            // keyed by that value's localization key, so both start in agreement.
            NodesController.GetExistingNode<SceneController>()
                .OnSceneFloorMaterialSelectorNeeded(selector => 
                                                    selector.ExecuteWhenValueSetted(() => 
                                                                                    optionSelector.SetValue(new OptionSelectorEntry()
                                                                                    {
                                                                                        optionId = selector.ValueTextKey.GetLocalizationKey(),
                                                                                        nameKey = selector.ValueTextKey
                                                                                    })));

            optionSelector.SetManipulatorName(IxvoNo.DTS.Enums.LocalizationKey.Floor);

            Subsribe(optionSelector);
        }

        private void Subsribe(IUXManipulator<OptionSelectorEntry> materialSelector)
        {
            materialSelector.OnValueChange += MaterialSelectorValueChange;
            materialSelector.OnManipulatorRelease += Unsubscribe;

            currentFloorMaterialSelector = materialSelector;
        }

        private void Unsubscribe(IUXManipulator<OptionSelectorEntry> materialSelector)
        {
            materialSelector.OnValueChange -= MaterialSelectorValueChange;
            materialSelector.OnManipulatorRelease -= Unsubscribe;

            // Clears the reference only when the released selector is the current one, so
            // releasing an older selector does not drop a newer one.
            if (currentFloorMaterialSelector == materialSelector)
                currentFloorMaterialSelector = null;
        }

        private void MaterialSelectorValueChange(OptionSelectorEntry newValue, bool isFinalValue)
        {
            // Each change, final or not, is stored and then applied to the scene's floor selector
            // once that selector has a value.
            SetFloorMaterial(newValue.optionId);

            NodesController.GetExistingNode<SceneController>()
                .OnSceneFloorMaterialSelectorNeeded(
                    selector => selector.ExecuteWhenValueSetted(
                        () => IxvoNo.Root.Root.LocalResources.GetScriptableObject<FloorMaterials>().ApplyTo(newValue, selector)));
        }
    }
}
