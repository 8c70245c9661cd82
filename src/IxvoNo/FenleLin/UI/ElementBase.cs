/*
 * Base for UI elements that gives every subclass shared static access to one scenario, which has
 * to be registered once through SetRequirements before any element uses it.
 */
using IxvoNo.Interfaces.Modules;
using UnityToolsElementBase = UnityTools.UnityRuntime.UI.Element.ElementBase;

namespace IxvoNo.FenleLin.UI
{
    public class ElementBase : UnityToolsElementBase
    {
        private static IScenario scenario;
        protected static IScenario Scenario => scenario;

        protected virtual void Awake()
        {
        }

        public static void SetRequirements(IScenario scenario)
        {
            // A second registration throws, even when it passes the same instance.
            if (ElementBase.scenario != null)
                throw new System.InvalidOperationException();

            ElementBase.scenario = scenario;
        }
    }
}
