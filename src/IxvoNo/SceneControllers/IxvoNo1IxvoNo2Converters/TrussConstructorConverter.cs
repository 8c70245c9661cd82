/*
 * Adds one of four truss option components beside every TrussConstructor in a prefab hierarchy,
 * chosen by which axes the source axesSettings array covers. Each branch copies the same id,
 * localization key, initial size and corner element, then converts only the axes its type holds.
 * The four converter methods share one body and differ only in the settings type they return. Each
 * one hands the axis element collider back through an out parameter, and the caller stores that
 * collider on the option's element property instead of in the axis settings.
 */
using ProductCreator.Runtime.Shared.Options;
using System;
using UnityEngine;
using IxvoNo.DTS.Localization;
using ProductCreator.Runtime.Shared.Enums;

namespace IxvoNo.SceneControllers.IxvoNo1IxvoNo2Converters
{
    internal static class TrussConstructorConverter
    {
        [IxvoNo2ToIxvoNo1]
        internal static void IxvoNo2ToIxvoNo1(ref GameObject prefab)
        {
            // Passing true includes trusses on inactive GameObjects as well as active ones.
            var allTrussConstructors = prefab.GetComponentsInChildren<TrussConstructor>(true);

            foreach (var trussConstructor in allTrussConstructors)
            {
                // Each lookup returns the first entry whose mask has the bit, or null, so a single
                // entry with X | Y answers both the X and the Y lookup.
                var axisSettingX = Array.Find(trussConstructor.axesSettings, _ => _.axes.HasFlag(AxesMask.X));
                var axisSettingY = Array.Find(trussConstructor.axesSettings, _ => _.axes.HasFlag(AxesMask.Y));
                var axisSettingZ = Array.Find(trussConstructor.axesSettings, _ => _.axes.HasFlag(AxesMask.Z));

                // The checks run in order, so a Z entry takes precedence over everything else.
                // Traced cases: X, Y and Z present gives 4Supports; only X gives Horizontal; only
                // Y gives Support; X and Y without Z gives 2Supports.
                if (axisSettingZ != null)
                {
                    var productControllerOptionTrussConstructor = trussConstructor.gameObject.AddComponent<ProductControllerOptionTrussConstructor4Supports>();
                    productControllerOptionTrussConstructor.ID = trussConstructor.optionId.ToString();
                    productControllerOptionTrussConstructor.NameKey = new(trussConstructor.localizationKey);
                    // These same header fields are copied in every branch; only the component type
                    // and the axes converted change.
                    productControllerOptionTrussConstructor.InitialSize = trussConstructor.defaultValue;
                    productControllerOptionTrussConstructor.CornerElement = trussConstructor.cornerElement;

                    // Each call fills one axis and outputs its element collider, and the out
                    // variables carry those colliders to the element properties below.
                    productControllerOptionTrussConstructor.AxisXSettings = Convert4Supports(axisSettingX, out var xElement);
                    productControllerOptionTrussConstructor.AxisYSettings = Convert4Supports(axisSettingY, out var yElement);
                    productControllerOptionTrussConstructor.AxisZSettings = Convert4Supports(axisSettingZ, out var zElement);
                    productControllerOptionTrussConstructor.XElement = xElement;
                    productControllerOptionTrussConstructor.YElement = yElement;
                    productControllerOptionTrussConstructor.ZElement = zElement;
                }
                else if (axisSettingY == null)
                {
                    var productControllerOptionTrussConstructor = trussConstructor.gameObject.AddComponent<ProductControllerOptionTrussConstructorHorizontal>();
                    productControllerOptionTrussConstructor.ID = trussConstructor.optionId.ToString();
                    productControllerOptionTrussConstructor.NameKey = new(trussConstructor.localizationKey);
                    productControllerOptionTrussConstructor.InitialSize = trussConstructor.defaultValue;
                    productControllerOptionTrussConstructor.CornerElement = trussConstructor.cornerElement;

                    productControllerOptionTrussConstructor.AxisXSettings = ConvertHorizontal(axisSettingX, out var xElement);
                    productControllerOptionTrussConstructor.XElement = xElement;
                }
                else if (axisSettingX == null)
                {
                    var productControllerOptionTrussConstructor = trussConstructor.gameObject.AddComponent<ProductControllerOptionTrussConstructorSupport>();
                    productControllerOptionTrussConstructor.ID = trussConstructor.optionId.ToString();
                    productControllerOptionTrussConstructor.NameKey = new(trussConstructor.localizationKey);
                    productControllerOptionTrussConstructor.InitialSize = trussConstructor.defaultValue;
                    productControllerOptionTrussConstructor.CornerElement = trussConstructor.cornerElement;

                    productControllerOptionTrussConstructor.AxisYSettings = ConvertSupport(axisSettingY, out var YElement);
                    productControllerOptionTrussConstructor.YElement = YElement;
                }
                else
                {
                    var productControllerOptionTrussConstructor = trussConstructor.gameObject.AddComponent<ProductControllerOptionTrussConstructor2Supports>();
                    productControllerOptionTrussConstructor.ID = trussConstructor.optionId.ToString();
                    productControllerOptionTrussConstructor.NameKey = new(trussConstructor.localizationKey);
                    productControllerOptionTrussConstructor.InitialSize = trussConstructor.defaultValue;
                    productControllerOptionTrussConstructor.CornerElement = trussConstructor.cornerElement;

                    productControllerOptionTrussConstructor.AxisXSettings = Convert2Supports(axisSettingX, out var xElement);
                    productControllerOptionTrussConstructor.AxisYSettings = Convert2Supports(axisSettingY, out var yElement);
                    productControllerOptionTrussConstructor.XElement = xElement;
                    productControllerOptionTrussConstructor.YElement = yElement;
                }
            }
        }

        /// <summary>
        /// Copies the resize flag and the minimum and maximum element counts, and returns the
        /// element collider separately. The three methods below repeat this body for the
        /// horizontal, two-support and four-support settings types.
        /// </summary>
        private static ProductControllerOptionTrussConstructorSupport.AxisSettings ConvertSupport(
            TrussConstructor.AxisSetting settings,
            out BoxCollider element)
        {
            element = settings.element;
            return new()
            {
                Resize = settings.resize,
                MinElements = settings.minElements,
                MaxElements = settings.maxElements
            };
        }

        private static ProductControllerOptionTrussConstructorHorizontal.AxisSettings ConvertHorizontal(
            TrussConstructor.AxisSetting settings,
            out BoxCollider element)
        {
            element = settings.element;
            return new()
            {
                Resize = settings.resize,
                MinElements = settings.minElements,
                MaxElements = settings.maxElements
            };
        }

        private static ProductControllerOptionTrussConstructor2Supports.AxisSettings Convert2Supports(
            TrussConstructor.AxisSetting settings,
            out BoxCollider element)
        {
            element = settings.element;
            return new()
            {
                Resize = settings.resize,
                MinElements = settings.minElements,
                MaxElements = settings.maxElements
            };
        }

        private static ProductControllerOptionTrussConstructor4Supports.AxisSettings Convert4Supports(
            TrussConstructor.AxisSetting settings,
            out BoxCollider element)
        {
            element = settings.element;
            return new()
            {
                Resize = settings.resize,
                MinElements = settings.minElements,
                MaxElements = settings.maxElements
            };
        }
    }
}
