/*
 * Adds, for every PanelConstructor in a prefab hierarchy, a panel option component on the same
 * GameObject and copies the panel's settings into it. A panel whose isCurved flag is false gets
 * ProductControllerOptionPanelConstructor, which takes a collider Z size. A curved panel gets
 * ProductControllerOptionPanelCurvedConstructor, which takes a curve radius. The other fields are
 * copied the same way in both cases. Axis entries are picked out of the source axesSettings array
 * by flag and reshaped by ConvertNonCurved or ConvertCurved. Mesh bakers pass through the two
 * Convert overloads, which also map the mirror mode enum, and this method leaves the source
 * component on the object.
 */
using static IxvoNo.Graphics.MeshBaker;
using System;
using UnityEngine;
using IxvoNo.DTS.Localization;
using ProductCreator.Runtime.Shared.Options;
using ProductCreator.Runtime.Shared.Enums;

namespace IxvoNo.SceneControllers.IxvoNo1IxvoNo2Converters
{
    internal static class PanelConstructorConverter
    {
        [IxvoNo2ToIxvoNo1]
        internal static void IxvoNo2ToIxvoNo1(ref GameObject prefab)
        {
            // Passing true includes components on inactive GameObjects, and the search covers the
            // prefab root as well as its descendants, so disabled panels are converted too.
            var allPanelConstructors = prefab.GetComponentsInChildren<PanelConstructor>(true);
            foreach (var panelConstructor in allPanelConstructors)
            {
                // Array.Find returns the first entry in array order whose mask has the X bit, or
                // null if none does. HasFlag tests a single bit, so an entry with axes = X | Y is
                // found by both this lookup and the next, and its values then feed both axes. The
                // array must not be null, since Array.Find throws on a null array.
                var axisSettingX = Array.Find(panelConstructor.axesSettings, _ => _.axes.HasFlag(AxesMask.X));
                var axisSettingY = Array.Find(panelConstructor.axesSettings, _ => _.axes.HasFlag(AxesMask.Y));

                // The curved flag decides which of the two option types is added, and only one of
                // them is added per panel.
                if (!panelConstructor.isCurved)
                {
                    var productControllerOptionPanelConstructor = panelConstructor.gameObject.AddComponent<ProductControllerOptionPanelConstructor>();
                    productControllerOptionPanelConstructor.ID = panelConstructor.optionId.ToString();
                    productControllerOptionPanelConstructor.JunctionElement = panelConstructor.junctionElement;
                    productControllerOptionPanelConstructor.FullHeightElement = panelConstructor.fullHeightElement;
                    productControllerOptionPanelConstructor.HalfHeightElement = panelConstructor.halfHeightElement;
                    productControllerOptionPanelConstructor.ProductColliderToAdjustWithSize = panelConstructor.productColliderToAdjustWithSize;
                    productControllerOptionPanelConstructor.VerticalPivotOffset = panelConstructor.verticalPivotOffset;
                    // Only the flat variant takes the collider Z size; the curved branch takes
                    // curvedRadius in its place.
                    productControllerOptionPanelConstructor.ColliderZSize = panelConstructor.nonCurvedColliderZSize;
                    productControllerOptionPanelConstructor.TransformsToScaleWithSize = panelConstructor.transformsToScaleWithSize;
                    // Array.ConvertAll builds a new array of the same length, element by element,
                    // and the MeshBakerSetup overload of Convert is chosen by its parameter type.
                    productControllerOptionPanelConstructor.meshBakers = Array.ConvertAll(panelConstructor.meshBakers, Convert);
                    productControllerOptionPanelConstructor.generateSnappingJoints = panelConstructor.generateSnappingJoints;
                    // An axis with no matching entry gets the default value of the target settings
                    // type. A matched axis is always marked resizable by ConvertNonCurved.
                    productControllerOptionPanelConstructor.AxisXSettings = axisSettingX != null ? ConvertNonCurved(axisSettingX) : default;
                    productControllerOptionPanelConstructor.AxisYSettings = axisSettingY != null ? ConvertNonCurved(axisSettingY) : default;
                }
                else
                {
                    var productControllerOptionPanelCurvedConstructor = panelConstructor.gameObject.AddComponent<ProductControllerOptionPanelCurvedConstructor>();
                    productControllerOptionPanelCurvedConstructor.ID = panelConstructor.optionId.ToString();
                    productControllerOptionPanelCurvedConstructor.JunctionElement = panelConstructor.junctionElement;
                    productControllerOptionPanelCurvedConstructor.FullHeightElement = panelConstructor.fullHeightElement;
                    productControllerOptionPanelCurvedConstructor.HalfHeightElement = panelConstructor.halfHeightElement;
                    productControllerOptionPanelCurvedConstructor.ProductColliderToAdjustWithSize = panelConstructor.productColliderToAdjustWithSize;
                    productControllerOptionPanelCurvedConstructor.VerticalPivotOffset = panelConstructor.verticalPivotOffset;
                    productControllerOptionPanelCurvedConstructor.CurveRadius = panelConstructor.curvedRadius;
                    productControllerOptionPanelCurvedConstructor.TransformsToScaleWithSize = panelConstructor.transformsToScaleWithSize;
                    productControllerOptionPanelCurvedConstructor.meshBakers = Array.ConvertAll(panelConstructor.meshBakers, Convert);
                    productControllerOptionPanelCurvedConstructor.generateSnappingJoints = panelConstructor.generateSnappingJoints; 
                    productControllerOptionPanelCurvedConstructor.AxisXSettings = axisSettingX != null ? ConvertCurved(axisSettingX) : default;
                    productControllerOptionPanelCurvedConstructor.AxisYSettings = axisSettingY != null ? ConvertCurved(axisSettingY) : default;
                }
            }
        }

        /// <summary>
        /// Maps one source axis entry onto the flat panel's axis settings. Resize is forced to
        /// true, the default and maximum sizes are copied, and the localization key is wrapped in a
        /// LocalizationKeyKeeper. ConvertCurved below has the same body and differs only in the
        /// settings type it returns.
        /// </summary>
        private static ProductControllerOptionPanelConstructor.AxisSettings ConvertNonCurved(PanelConstructor.AxisSetting settings) =>
            new()
            {
                Resize = true,
                DefaultSize = settings.defaultSize,
                MaxSize = settings.maxSize,
                NameKey = new LocalizationKeyKeeper(settings.localizationKey)
            };

        private static ProductControllerOptionPanelCurvedConstructor.AxisSettings ConvertCurved(PanelConstructor.AxisSetting settings) =>
            new()
            {
                Resize = true,
                DefaultSize = settings.defaultSize,
                MaxSize = settings.maxSize,
                NameKey = new LocalizationKeyKeeper(settings.localizationKey)
            };

        /// <summary>
        /// Copies a source mesh baker setup field by field; the mirror mode is the only field that
        /// needs conversion, through the enum overload below.
        /// </summary>
        private static MeshBakerSetup Convert(PanelConstructor.MeshBakerSetup meshBaker) =>
            new()
            {
                rootGameObject = meshBaker.rootGameObject,
                clients = meshBaker.clients,
                recalculateUvX = meshBaker.recalculateUvX,
                recalculateUvY = meshBaker.recalculateUvY,
                mirrorXMode = Convert(meshBaker.mirrorXMode)
            };

        /// <summary>
        /// Maps each named source mirror mode to the target member of the same name. Any other
        /// value, such as an integer cast with no named member, falls to the default of
        /// MirrorXMode.
        /// </summary>
        private static MirrorXMode Convert(PanelConstructor.MirrorXMode mirrorXMode) =>
            mirrorXMode switch
            {
                PanelConstructor.MirrorXMode.Legacy => MirrorXMode.Legacy,
                PanelConstructor.MirrorXMode.Normal => MirrorXMode.Normal,
                PanelConstructor.MirrorXMode.Mirror => MirrorXMode.Mirror,
                _ => default
            };
    }
}
