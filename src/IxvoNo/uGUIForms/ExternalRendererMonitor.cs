using IxvoNo.DTS.Enums;
using IxvoNo.NodeSystem;
using IxvoNo.Root;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms
{
    public class ExternalRendererMonitor : MonoBehaviour
    {
        [SerializeField]
        TMP_Text configNameLabel;
        [SerializeField]
        TMP_Text configVersionLabel;

        [SerializeField]
        TMP_Text monitorLabel;

        [SerializeField]
        Color colorStatusOk;
        [SerializeField]
        Color colorStatusWarning;

        UnityTools.Runtime.StatefulEvent.IStatefulEvent<string, long> status;

        void Awake()
        {
            configNameLabel.text = Root.Root.ClientConfig.name;
            configVersionLabel.text = Root.Root.GlobalConfig.appVersion;
        }

        void Update()
        {
            if (status != null)
            {
                var timeRendering = (DateTime.UtcNow.Ticks - status.Value2) / (double)TimeSpan.TicksPerSecond;

                monitorLabel.text = String.Format("{0}\nupdated {1:0.0} seconds ago", status.Value1, timeRendering);
                monitorLabel.color = Application.runInBackground ? colorStatusOk : colorStatusWarning;
            }
            else
            {
                monitorLabel.text = "Not initialized";
            }
        }

#if UNITY_EDITOR // the external renderer's behaviour exists in editor builds only
        public void Init(ExternalRendererBehaviour externalRendererBehaviour)
        {
            status = externalRendererBehaviour.Status;
        }
#endif
    }
}
