/*
 * Instantiates the serialized scenario and windows-manager prefabs under instancesParent. It then
 * returns the component on each new root that implements the matching interface.
 */
using IxvoNo.Interfaces.Modules;
using UnityEngine;

namespace IxvoNo.Core
{
    public class Factory : MonoBehaviour
    {
        [SerializeField] private Transform instancesParent;
        [SerializeField] private GameObject scenario;
        [SerializeField] private GameObject windowsManager;

        /// <summary>
        /// GetComponent returns null if the new root has no IScenario component.
        /// </summary>
        public IScenario CreateScenario() => Instantiate(scenario, instancesParent).GetComponent<IScenario>();
        public IWindowsManager CreateWindowsManager() => Instantiate(windowsManager, instancesParent).GetComponent<IWindowsManager>();
    }
}
