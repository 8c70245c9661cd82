/*
 * Adds a ProductControllerOptionPartialSizer beside every PartSizer in a prefab hierarchy,
 * inactive objects included. It fills the new component from the source's id, localization key,
 * scaled transform and default value. Per-axis entries are looked up by flag for X, Y and Z. Axis
 * settings, axis dependencies and exclusions each pass through a Convert overload, which is chosen
 * by its parameter type.
 */
using IxvoNo.Data.Enums;
using static IxvoNo.Graphics.MeshBaker;
using System;
using UnityEngine;
using ProductCreator.Runtime.Shared.Options;
using ProductCreator.Runtime.Shared.Enums;
using IxvoNo.DTS.Localization;

namespace IxvoNo.SceneControllers.IxvoNo1IxvoNo2Converters
{
    internal static class PartialSizerConverter
    {
        [IxvoNo2ToIxvoNo1]
        internal static void IxvoNo2ToIxvoNo1(ref GameObject prefab)
        {
            var allPartialSizers = prefab.GetComponentsInChildren<PartSizer>(true);
            foreach (var partialSizer in allPartialSizers)
            {
                var productControllerOptionPartialSizer = partialSizer.gameObject.AddComponent<ProductControllerOptionPartialSizer>();
                // Each lookup returns the first entry whose mask has the given bit, or null. An
                // entry covering several axes, such as X | Z, is returned for each of them.
                var axisSettingX = Array.Find(partialSizer.axesSettings, _ => _.axes.HasFlag(AxesMask.X));
                var axisSettingY = Array.Find(partialSizer.axesSettings, _ => _.axes.HasFlag(AxesMask.Y));
                var axisSettingZ = Array.Find(partialSizer.axesSettings, _ => _.axes.HasFlag(AxesMask.Z));

                productControllerOptionPartialSizer.ID = partialSizer.optionId.ToString();
                productControllerOptionPartialSizer.NameKey = new(partialSizer.localizationKey);
                productControllerOptionPartialSizer.TransformToScale = partialSizer.transformToScale;
                productControllerOptionPartialSizer.InitialSize = partialSizer.defaultValue;

                // An axis with no matching entry is left at the default of the settings type; a
                // matched axis is marked for scaling by Convert.
                productControllerOptionPartialSizer.AxisXSettings = axisSettingX != null ? Convert(axisSettingX) : default;
                productControllerOptionPartialSizer.AxisYSettings = axisSettingY != null ? Convert(axisSettingY) : default;
                productControllerOptionPartialSizer.AxisZSettings = axisSettingZ != null ? Convert(axisSettingZ) : default;
                // ConvertAll keeps order and length, so entry i of the source dependencies and
                // exclusions becomes entry i of the target. Both source arrays must be non-null.
                productControllerOptionPartialSizer.AxisDependencies = Array.ConvertAll(partialSizer.axesDependencies, Convert);
                productControllerOptionPartialSizer.Exclusions = Array.ConvertAll(partialSizer.exclusions, Convert);
            }
        }

        /// <summary>
        /// Scale is set to true for every converted axis. The limit flags, limit values and
        /// internal offset are copied as they are, so a limit whose flag is false still carries its
        /// value.
        /// </summary>
        private static ProductControllerOptionPartialSizer.AxisSettings Convert(PartSizer.AxisSetting settings) =>
            new()
            {
                Scale = true,
                Max = settings.hasMaxLimit,
                MaxLimit = settings.maxLimit,
                Min = settings.hasMinLimit,
                MinLimit = settings.minLimit,
                InternalValueOffset = settings.internalValueOffset
            };

        /// <summary>
        /// Both axes go through ToAxisUsed, while the three limit values are copied unchanged.
        /// </summary>
        private static ProductControllerOptionPartialSizer.AxisDependency Convert(PartSizer.AxisDependency dependency) =>
            new()
            {
                sourceAxis = dependency.sourceAxis.ToAxisUsed(),
                sourceAxisMin = dependency.sourceAxisMin,
                dependentAxis = dependency.dependentAxis.ToAxisUsed(),
                dependentAxisMin = dependency.dependentAxisMin,
                dependentAxisMax = dependency.dependentAxisMax
            };

        private static ProductControllerOptionPartialSizer.Exclusion Convert(PartSizer.Exclusion exclusion) =>
            new()
            {
                exclusionTransform = exclusion.transform,
                axisApplyFilter = exclusion.applyFilter.ToAxisUsed()
            };
    }
}
