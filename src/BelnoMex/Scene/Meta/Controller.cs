/*
 * Tracks the document's measurement unit and keeps a UI switcher, the scene's document options and
 * the options menu in step with it. The unit starts from the client config and can be set by GUID
 * from revision data or directly. Changes from an attached switcher are stored at once, but the
 * scene and menu are refreshed only for final values. A switcher stays subscribed until it raises
 * its release event.
 */
using IxvoNo.Common;
using IxvoNo.DTS.Enums;
using IxvoNo.NodeSystem.Nodes;
using IxvoNo.uGUIForms;
using BelnoMex.Common;
using BelnoMex.Scene;
using BelnoMex.UI.Data;
using BelnoMex.UI.Interfaces;
using BelnoMex.UI.WindowParts.Width270;
using UnityEngine;
using UnityExtensions.NodeSystem;

namespace BelnoMex.Scene.Meta
{
    public class Controller : MonoBehaviour
    {
        private MeasurementUnits measurementUnit;
        
        private IUXManipulator<MeasurementUnits> currentMeasurementUnitSwitcher;
        
        private void Awake()
        {
            // No UI refresh happens during Awake; config values other than Meter and Foot leave
            // the field at its default.
            switch (IxvoNo.Root.Root.ClientConfig.documentConfig.measurementUnit)
            {
                case MeasurementUnitType.Meter:
                    ApplyMeasurementUnit(MeasurementUnits.Meters, false);
                    break;
                case MeasurementUnitType.Foot:
                    ApplyMeasurementUnit(MeasurementUnits.Feet, false);
                    break;
            }
        }
        
        public MeasurementUnits GetMeasurementUnit() => measurementUnit;

        /// <summary>
        /// GUID form used by RevisionData; SetMeasurementUnitId converts back with FromGuid.
        /// </summary>
        public System.Guid GetMeasurementUnitId() => measurementUnit.ToGuid();

        public float GetMeasurementUnitLength() => measurementUnit.GetUnitLength();

        public void SetMeasurementUnitId(System.Guid unitId) => SetMeasurementUnit(unitId.FromGuid());

        public void SetMeasurementUnit(MeasurementUnits unit)
        {
            // Refreshes the scene and menu first, then pushes the unit into the attached switcher,
            // if any, so sets from outside the switcher, such as a loaded revision, show in the
            // UI.
            ApplyMeasurementUnit(unit, true);
            if (currentMeasurementUnitSwitcher != null)
                currentMeasurementUnitSwitcher.SetValue(unit);
        }

        private void ApplyMeasurementUnit(MeasurementUnits unit, bool notifyUI)
        {
            measurementUnit = unit;

            if (notifyUI)
                NotifyUI();
        }

        private static void NotifyUI()
        {
            NodesController.GetExistingNode<SceneController>().UpdateDocumentOptions();
            NodesController.GetExistingNode<IxvoNo.NodeSystem.Nodes.UI>().ExecuteOnFormIfExists<OptionsMenu>(form => form.RefreshMenuOptions());
        }

        public void SetMeasurementUnitontrol(IUXManipulator<MeasurementUnits> measurementUnitSwitcher)
        {
            measurementUnitSwitcher.SetManipulatorName(LocalizationKey.Measurement_units);
            
            // The switcher is seeded with the current unit before its handlers are attached.
            measurementUnitSwitcher.SetValue(measurementUnit);

            Subscribe(measurementUnitSwitcher);
        }

        private void Subscribe(IUXManipulator<MeasurementUnits> measurementUnitSwitcher)
        {
            measurementUnitSwitcher.OnValueChange += MeasurementUnitSwitcherValueChange;
            measurementUnitSwitcher.OnManipulatorRelease += Unsubscribe;

            currentMeasurementUnitSwitcher = measurementUnitSwitcher;
        }

        private void Unsubscribe(IUXManipulator<MeasurementUnits> measurementUnitSwitcher)
        {
            measurementUnitSwitcher.OnValueChange -= MeasurementUnitSwitcherValueChange;
            measurementUnitSwitcher.OnManipulatorRelease -= Unsubscribe;

            if (currentMeasurementUnitSwitcher == measurementUnitSwitcher)
                currentMeasurementUnitSwitcher = null;
        }

        private void MeasurementUnitSwitcherValueChange(MeasurementUnits newValue, bool isFinalValue)
        {
            // While a value is still changing the unit is stored without refreshing; only the
            // final value triggers NotifyUI.
            ApplyMeasurementUnit(newValue, isFinalValue);
        }
    }
}
