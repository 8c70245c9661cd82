using IxvoNo.DTS;
using IxvoNo.RootInterfaces;
using UnityEngine;

namespace IxvoNo.Root
{
    /// <summary>
    /// The legacy start-up that Core_old runs on Start: the UI node gets the document state and the data events, the
    /// background and the welcome screen show, then the first form (sign-in, with the last signed-in user when there is one).
    /// </summary>
    public class Scenario : MonoBehaviour, IScenario
    {
        public void Run()
        {
            var ui = (NodeSystem.Nodes.UI)Core_old.GetUIRoot();
            ui.ApplyStateController(Core_old.GetDocumentState());
            ui.ApplyDataBankAndLocalizator();
            ui.PrepareFirstForm();
            ui.ShowWelcomeScreen();
            Root.Profile.Authentication.GetLastLoggedUserInfo()
                .Done(user => ui.ShowFirstForm(user))
                .Fail(_ => ui.ShowFirstForm(null));
        }
    }
}
