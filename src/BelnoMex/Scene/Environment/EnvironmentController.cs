/*
 * Controls two environment settings, background brightness and light intensity, each held as a 0–1
 * fraction and shown on a 0–100 percent slider. The public setters clamp and apply a value, then
 * push it to whichever slider is currently subscribed. Slider callbacks apply changes the other
 * way until that slider is released. Brightness tints the background material between black and
 * white. Light intensity scales every light of the current environment instance against the
 * intensity that light had when the instance was assigned.
 */
using System;
using IxvoNo.DTS.Enums;
using IxvoNo.Helpers;
using IxvoNo.Root;
using BelnoMex.Common;
using BelnoMex.UI.Interfaces;
using UnityEngine;

namespace BelnoMex.Scene.Environment
{
    public class Controller : MonoBehaviour
    {
        [SerializeField]
        Material backgroundMaterial;
        [SerializeField]
        float defaultBrightnessNormalized = 1f;
        float skyboxBrightness;
        /// <summary>
        /// Most recently subscribed brightness slider; it is null when none is subscribed or after
        /// its release.
        /// </summary>
        IUXManipulator<float> currentBrightnessSlider;
        /// <summary>
        /// True from the first change of a brightness drag until its final value, so only one undo
        /// state is remembered per drag.
        /// </summary>
        bool skyboxBrightnessValueChangeInProgress;
        float lightIntensity = 1f;
        Light[] environmentLights = Array.Empty<Light>();
        /// <summary>
        /// Parallel to environmentLights: each light's intensity captured when the instance was
        /// assigned, so repeated scaling never compounds.
        /// </summary>
        float[] authoredLightIntensities = Array.Empty<float>();
        IUXManipulator<float> currentLightIntensitySlider;
        /// <summary>
        /// Keeps the shared light setting from being requested more than once, even when several
        /// environment instances are assigned.
        /// </summary>
        bool adminDefaultRequested;

        void Awake() { SetSkyboxBrightness(defaultBrightnessNormalized); }

        public float GetSkyboxBrightness() => skyboxBrightness;

        public void SetSkyboxBrightness(float skyboxBrightness)
        {
            ApplyBrightness(skyboxBrightness);
            if (currentBrightnessSlider != null)
            {
                currentBrightnessSlider.SetValue(skyboxBrightness * 100);
            }
        }

        void ApplyBrightness(float skyboxBrightness)
        {
            this.skyboxBrightness = Mathf.Clamp01(skyboxBrightness);
            // Example: 0.5 gives a mid grey, 0 gives black and 1 gives white.
            backgroundMaterial.color = Color.Lerp(Color.black, Color.white, this.skyboxBrightness);
        }

        public void SetBrightnessControl(IUXManipulatorRanged<float> slider)
        {
            slider.SetManipulatorName(LocalizationKey.Background_title);
            slider.SetValueName(MeasurementUnits.Percents.GetSymbol());
            // The slider works in whole percents, so values are multiplied by 100 here and by 0.01
            // when they change.
            slider.SetRange(0, 100, 1);
            slider.SetValue(skyboxBrightness * 100);
            Subsribe(slider);
        }

        void Subsribe(IUXManipulator<float> slider)
        {
            slider.OnValueChange += SliderValueChange;
            slider.OnManipulatorRelease += Unsubscribe;
            currentBrightnessSlider = slider;
        }

        void Unsubscribe(IUXManipulator<float> slider)
        {
            slider.OnValueChange -= SliderValueChange;
            slider.OnManipulatorRelease -= Unsubscribe;
            // Clears the reference only if this is still the current slider, so releasing an older
            // slider leaves a newer one attached.
            if (ReferenceEquals(currentBrightnessSlider, slider))
            {
                currentBrightnessSlider = null;
            }
        }

        void SliderValueChange(float newValue, bool isFinalValue)
        {
            // Undo state is remembered before the first change of a drag, ahead of applying the
            // new value.
            if (!skyboxBrightnessValueChangeInProgress)
            {
                Core.UndoHistory.RememberState();
            }

            ApplyBrightness(newValue * 0.01f);
            // A final value ends the drag, so the next change records a new undo state.
            skyboxBrightnessValueChangeInProgress = !isFinalValue;
        }

        public void SetEnvironmentInstance(GameObject environmentInstance)
        {
            environmentLights = environmentInstance.GetComponentsInChildren<Light>(true);
            authoredLightIntensities = new float[environmentLights.Length];
            for (int lightIndex = 0; lightIndex < environmentLights.Length; lightIndex++)
            {
                authoredLightIntensities[lightIndex] = environmentLights[lightIndex].intensity;
            }

            RequestAdminLightIntensityDefault();
            // Reapplies the current fraction so the new lights match it at once; an instance
            // without lights leaves both arrays empty.
            ApplyLightIntensity(lightIntensity);
        }

        public void SetLightIntensity(float lightIntensity)
        {
            ApplyLightIntensity(lightIntensity);
            if (currentLightIntensitySlider != null)
            {
                currentLightIntensitySlider.SetValue(lightIntensity * 100);
            }
        }

        void ApplyLightIntensity(float lightIntensity)
        {
            this.lightIntensity = Mathf.Clamp01(lightIntensity);
            for (int lightIndex = 0; lightIndex < environmentLights.Length; lightIndex++)
            {
                // Example: authored intensity 2 with fraction 0.5 gives 1; inputs above 100% clamp
                // to 1, so a light never exceeds its authored intensity.
                environmentLights[lightIndex].intensity = authoredLightIntensities[lightIndex] * this.lightIntensity;
            }
        }

        void RequestAdminLightIntensityDefault()
        {
            if (adminDefaultRequested)
            {
                return;
            }

            adminDefaultRequested = true;
            Root.Data.Settings.Get(IxvoNo.DTS.Enums.SettingSharedKey.config_envLightIntensity)
                .Done(defaultLightIntensityPercent =>
                {
                    // The setting holds a percent as text, so "80" becomes 0.8; text that does not
                    // parse leaves the current intensity unchanged.
                    if (Serializator.TryStringToFloat(defaultLightIntensityPercent, out float lightIntensityPercent))
                    {
                        SetLightIntensity(lightIntensityPercent * 0.01f);
                    }
                });
        }

        public void SetLightIntensityControl(IUXManipulatorRanged<float> slider)
        {
            slider.SetManipulatorName(LocalizationKey.EnvLight_title);
            slider.SetValueName(MeasurementUnits.Percents.GetSymbol());
            slider.SetRange(0f, 100f, 1f);
            slider.SetValue(lightIntensity * 100);
            SubsribeLightIntensity(slider);
        }

        void SubsribeLightIntensity(IUXManipulator<float> slider)
        {
            slider.OnValueChange += LightIntensitySliderValueChange;
            slider.OnManipulatorRelease += UnsubscribeLightIntensity;
            currentLightIntensitySlider = slider;
        }

        void UnsubscribeLightIntensity(IUXManipulator<float> slider)
        {
            slider.OnValueChange -= LightIntensitySliderValueChange;
            slider.OnManipulatorRelease -= UnsubscribeLightIntensity;
            if (ReferenceEquals(currentLightIntensitySlider, slider))
            {
                currentLightIntensitySlider = null;
            }
        }

        void LightIntensitySliderValueChange(float newValue, bool isFinalValue)
        {
            ApplyLightIntensity(newValue * 0.01f);
        }
    }
}
