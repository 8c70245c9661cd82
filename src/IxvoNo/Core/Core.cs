/*
 * Sets up the app at Awake: it caps the frame rate and builds the scenario and windows manager
 * lazily through the factory. It then forces both into being and passes them to the element and
 * window base classes. Start runs the scenario after that.
 */
using System;
using IxvoNo.FenleLin.UI;
using IxvoNo.Interfaces.Modules;
using UnityEngine;

namespace IxvoNo.Core
{
    public class Core : MonoBehaviour
    {
        public static IScenario Scenario => scenario.Value;
        private static Lazy<IScenario> scenario;

        public static IWindowsManager WindowsManager => windowsManager.Value;
        private static Lazy<IWindowsManager> windowsManager;

        [SerializeField] private Factory factory;
        
        private void Awake()
        {
            Application.targetFrameRate = 60;
            // The lambda reads windowsManager only when scenario.Value is first read, and by then
            // windowsManager has been assigned below.
            scenario = new Lazy<IScenario>(() => factory.CreateScenario().Init(windowsManager.Value));
            windowsManager = new Lazy<IWindowsManager>(() => factory.CreateWindowsManager().Init());
            ElementBase.SetRequirements(scenario.Value);
            WindowBase.SetRequirements(windowsManager.Value.Overlay);
        }

        private void Start() => scenario.Value.Run();
    }
}
