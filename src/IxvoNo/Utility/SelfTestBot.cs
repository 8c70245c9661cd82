/*
 * Runs a scripted walk through the app's UI: log in, open the menu, create and name a document,
 * add a product, take a screenshot, save, log out and return to the sign-in form. Start switches
 * off an enabled standalone input module and queues it to be turned back on, then a coroutine
 * works through the steps in order. For each step it polls a precondition, runs one action, then
 * polls a result check, all once per second. The run stops at the first poll that passes its
 * one-minute limit. The timestamped log and a success flag go to onReportNeededToSend, and OnGUI
 * shows the latest on-screen lines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;
using IxvoNo.uGUIForms;
using IxvoNo.Attributes.LocalResources;



namespace IxvoNo.Utility
{
    [ResourcesPath("Common/SelfTestBot")]
    public class SelfTestBot : MonoBehaviour
    {
        /// <summary>
        /// One scenario step: waitFor is polled until true, doAfter then runs once, and checkResult
        /// is polled until true; each poll has its own one-minute limit.
        /// </summary>
        class TestStep
        {
            public string name;
            public Func<bool> waitFor;
            public Action doAfter;
            public Func<bool> checkResult;
        }

        [Header("Autostart conditions:")]
        public string[] DeviceIDsToAutostart;
        public string CommandLineSecretWordToStartTest;
		
        [Header("Test settings:")]
        public string BotLogin;
        public string BotPassword;

        /// <summary>
        /// Cleanup that runs once when the scenario ends; Start sets it to an empty delegate so the
        /// += and the final call never see null.
        /// </summary>
        Action onDone;
        /// <summary>
        /// report keeps every entry for the final text, while reportForGUI keeps only the entries
        /// flagged for the on-screen box.
        /// </summary>
        List<string> report;
        List<string> reportForGUI;
        /// <summary>
        /// Write-only from outside; SelfTest calls it at the end, so it must be assigned before the
        /// scenario finishes.
        /// </summary>
        public Action<bool, string> onReportNeededToSend { private get; set; }

        void Start()
        {
            onDone = () => {};
            var eventSystem = FindObjectOfType<StandaloneInputModule>();
            // Only an input module that is present and enabled is switched off, and only then is
            // re-enabling added to onDone, so a module that was already off stays off.
            if (eventSystem && eventSystem.enabled)
            {
                eventSystem.enabled = false;
                onDone += () => eventSystem.enabled = true;
            }
            report = new List<string>();
            reportForGUI = new List<string>();
            StartCoroutine(SelfTest());
        }

        void OnGUI()
        {
            // Shows at most the last eight GUI entries; with 12 entries, start = 4 and end = 11,
            // so entries 4 to 11 are joined by newlines. With none, the loop is skipped and the
            // box is empty.
            int start = Mathf.Max(0, reportForGUI.Count - 8);
            int end = reportForGUI.Count - 1;
            string str = "";
            for (int i = start; i <= end; i++)
            {
                if (str != "")
                    str += Environment.NewLine;
                str += reportForGUI[i];
            }
            // The box spans from x = 25 to the middle of the screen, and from the vertical middle
            // down to 25 px above the bottom.
            GUI.Box(new Rect(25, Screen.height * 0.5f, Screen.width * 0.5f - 25, Screen.height * 0.5f - 25), str);
        }

        IEnumerator SelfTest()
        {
            var steps = GenerateTestScenario();
            bool errorHasOccured = false;
            for (int i = 0; i < steps.Length && !errorHasOccured; i++)
            {
                WriteToReport("starting step " + (i + 1) + " of " + steps.Length + ": " + steps[i].name, true);
                // The deadline is checked before each one-second wait, so a step fails about one
                // minute after this point. The error flag in the loop condition ends the wait, and
                // the break below skips the action.
                var stopWaitTime = DateTime.UtcNow.AddMinutes(1);
                while (!steps[i].waitFor() && !errorHasOccured)
                {
                    if (DateTime.UtcNow > stopWaitTime)
                    {
                        WriteToReport("... error waiting for condition to start step", true);
                        errorHasOccured = true;
                    }
                    yield return new WaitForSeconds(1);
                }
                if (errorHasOccured)
                    break;
                WriteToReport("... condition completed", false);
                // Reached only when the precondition held, so the action runs exactly once per
                // step.
                steps[i].doAfter();
                WriteToReport("... action executed", false);
                // The result check gets its own fresh one-minute deadline, so time spent waiting
                // for the precondition does not count against it.
                stopWaitTime = DateTime.UtcNow.AddMinutes(1);
                while (!steps[i].checkResult() && !errorHasOccured)
                {
                    if (DateTime.UtcNow > stopWaitTime)
                    {
                        WriteToReport("... error waiting for condition to check executed step", true);
                        errorHasOccured = true;
                    }
                    yield return new WaitForSeconds(1);
                }
                if (errorHasOccured)
                    break;
                WriteToReport("... post-execute check completed success", false);
                // Adds a one-second pause between steps.
                yield return new WaitForSeconds(1);
            }

            // Joins every entry, including those not shown on screen, each ending with a newline.
            string reportAll = "";
            for (int i = 0; i < report.Count; i++)
                reportAll += report[i] + Environment.NewLine;

            // The flag is true only when no step timed out.
            onReportNeededToSend(!errorHasOccured, reportAll);
            onDone();
            // Destroy(this) removes this component only; its GameObject stays.
            Destroy(this);
        }

        void WriteToReport(string message, bool forGUI)
        {
            // Stamps each entry with local time to hundredths of a second, plus the UTC offset.
            message = string.Format("{0}: {1}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.ff zzz"), message);
            report.Add(message);
            if (forGUI)
                reportForGUI.Add(message);
        }

        // the document form hides its own menu button and hands on the overlay's (Document.Initialize)
        static Button MainMenuButton() =>
            (global::IxvoNo.Core.Core.WindowsManager.Overlay.MainMenuButton as global::IxvoNo.UI.Elements.ButtonSimple).GetComponentInChildren<Button>(true);

        TestStep[] GenerateTestScenario()
        {
            // All simulated clicks and the submit reuse this one event, tied to the EventSystem
            // that is current when the scenario is built.
            var clicker = new PointerEventData(EventSystem.current);
            var testSteps = new List<TestStep>();

			// Because && binds tighter than ||, the precondition holds when a LoginFull with a
			// cancel button exists, or when a SignUpSignIn exists. The action clicks cancel only
			// if LoginFull is present, so starting on the sign-in form makes this step a no-op
			// that passes.
			testSteps.Add(new TestStep {
                name = "switching to signup/signin form in case we are on quick login form",
                waitFor = () => FindObjectOfType<LoginFull>() && FindObjectOfType<LoginFull>().CancelButton || FindObjectOfType<SignUpSignIn>(),
                doAfter = delegate
                {
                    if (FindObjectOfType<LoginFull>())
                        FindObjectOfType<LoginFull>().CancelButton.OnPointerClick(clicker);
                },
                checkResult = () => !FindObjectOfType<LoginFull>()
            });
			
            // These checks return Unity objects as bool through Unity's implicit conversion, which
            // is false for a missing or destroyed object.
            testSteps.Add(new TestStep {
                name = "switching to login form",
                waitFor = () => FindObjectOfType<SignUpSignIn>() && FindObjectOfType<SignUpSignIn>().SignInButton,
                doAfter = () => FindObjectOfType<SignUpSignIn>().SignInButton.OnPointerClick(clicker),
                checkResult = () => !FindObjectOfType<SignUpSignIn>()
            });

            // The check compares only the login field; the password field is set but not verified.
            testSteps.Add(new TestStep {
                name = "entering login and password",
                waitFor = () => FindObjectOfType<LoginFull>() && FindObjectOfType<LoginFull>().LoginInputField && FindObjectOfType<LoginFull>().PasswordInputField,
                doAfter = delegate
                {
                    FindObjectOfType<LoginFull>().LoginInputField.text = BotLogin;
                    FindObjectOfType<LoginFull>().PasswordInputField.text = BotPassword;
                },
                checkResult = () => FindObjectOfType<LoginFull>().LoginInputField.text == BotLogin
            });

            // A successful login is judged by a Document appearing.
            testSteps.Add(new TestStep {
                name = "pressing OK button on login screen",
                waitFor = () => FindObjectOfType<LoginFull>() && FindObjectOfType<LoginFull>().OKButton,
                doAfter = () => FindObjectOfType<LoginFull>().OKButton.OnPointerClick(clicker),
                checkResult = () => FindObjectOfType<Document>()
            });

            // MainMenuButton searches inactive children too, so isActiveAndEnabled is what makes
            // the step wait until the overlay button is actually shown.
            testSteps.Add(new TestStep {
                name = "pressing main menu button on document screen",
                waitFor = () => FindObjectOfType<Document>() && MainMenuButton().isActiveAndEnabled,
                doAfter = () => MainMenuButton().OnPointerClick(clicker),
                checkResult = () => FindObjectOfType<MainMenu>()
            });

            testSteps.Add(new TestStep {
                name = "pressing 'documents' button on main menu screen",
                waitFor = () => FindObjectOfType<MainMenu>() && FindObjectOfType<MainMenu>().DocumentsButton,
                doAfter = () => FindObjectOfType<MainMenu>().DocumentsButton.OnPointerClick(clicker),
                checkResult = () => FindObjectOfType<global::IxvoNo.UI.Windows.Documents>()
            });

            // The button comes from the overlay rather than the Documents window. This
            // GetComponentInChildren call has no includeInactive argument, so it finds only an
            // active Button.
            testSteps.Add(new TestStep {
                name = "pressing 'new document' button on documents list screen",
                waitFor = () => FindObjectOfType<global::IxvoNo.UI.Windows.Documents>(),
                doAfter = () => (global::IxvoNo.Core.Core.WindowsManager.Overlay.CreateNewDocumentButton as global::IxvoNo.UI.Elements.ButtonSimple).GetComponentInChildren<Button>().OnPointerClick(clicker),
                checkResult = () => FindObjectOfType<Document>()
            });

            // This step has no action; it only confirms that creating a document opened the
            // options menu.
            testSteps.Add(new TestStep {
                name = "checking for new document options opened",
                waitFor = () => FindObjectOfType<OptionsMenu>(),
                doAfter = () => { },
                checkResult = () => FindObjectOfType<OptionsMenu>()
            });

            testSteps.Add(new TestStep {
                name = "entering new document name",
                waitFor = () => FindObjectOfType<OptionsMenu>() && FindObjectOfType<OptionsMenu>().DocumentNameInputField,
                doAfter = delegate
                {
                    FindObjectOfType<OptionsMenu>().DocumentNameInputField.text = "test bot's document";
                    // Submits the typed name through the input field, with the pointer event
                    // passed as its event data.
                    FindObjectOfType<OptionsMenu>().DocumentNameInputField.OnSubmit(clicker);
                },
                checkResult = () => FindObjectOfType<OptionsMenu>().DocumentNameInputField.text == "test bot's document"
            });

            testSteps.Add(new TestStep {
                name = "pressing OK button on options menu screen",
                waitFor = () => FindObjectOfType<OptionsMenu>() && FindObjectOfType<OptionsMenu>().OKButton,
                doAfter = () => FindObjectOfType<OptionsMenu>().OKButton.OnPointerClick(clicker),
                checkResult = () => FindObjectOfType<Document>()
            });

            // Confirms the name typed in the options menu reached the document screen's name text.
            testSteps.Add(new TestStep {
                name = "checking for new document name applied",
                waitFor = () => FindObjectOfType<Document>() && FindObjectOfType<Document>().DocumentNameText,
                doAfter = () => { },
                checkResult = () => FindObjectOfType<Document>().DocumentNameText.text == "test bot's document"
            });
			
			testSteps.Add(new TestStep {
				name = "pressing (+) button on document screen",
				waitFor = () => FindObjectOfType<Document>() && FindObjectOfType<Document>().ChooseProductForPlaceButton,
				doAfter = () => FindObjectOfType<Document>().ChooseProductForPlaceButton.OnPointerClick(clicker),
				checkResult = () => FindObjectOfType<ProductsList>()
			});

			testSteps.Add(new TestStep {
				name = "check for first available product exists",
				waitFor = () => FindObjectOfType<ProductsList>().GetFirstAvailableProductButton(),
				doAfter = () => { },
				checkResult = () => FindObjectOfType<ProductsList>()
			});
			
			// The product is picked through ImitateClick on the list's first available product
			// button, rather than through OnPointerClick.
			testSteps.Add(new TestStep {
				name = "select first available product",
				waitFor = () => FindObjectOfType<ProductsList>().GetFirstAvailableProductButton(),
				doAfter = delegate
				{
					var product = FindObjectOfType<ProductsList>().GetFirstAvailableProductButton();
					product.ImitateClick(clicker);
				},
				checkResult = () => FindObjectOfType<Document>()
			});
			
            testSteps.Add(new TestStep {
                name = "pressing screenshot button on document screen",
                waitFor = () => FindObjectOfType<Document>() && FindObjectOfType<Document>().PDFButton,
                doAfter = () => FindObjectOfType<Document>().PDFButton.OnPointerClick(clicker),
                checkResult = () => FindObjectOfType<ScreenshotEditor>()
            });

            testSteps.Add(new TestStep {
                name = "press tick button",
                waitFor = () => FindObjectOfType<ScreenshotEditor>().AcceptButton,
                doAfter = () => FindObjectOfType<ScreenshotEditor>().AcceptButton.OnPointerClick(clicker),
                checkResult = () => FindObjectOfType<Document>()
            });

            // Waits until the document no longer reports its PDF operation as busy before the next
            // step saves.
            testSteps.Add(new TestStep {
                name = "wait for camera busy animation finished",
                waitFor = () => FindObjectOfType<Document>() && !FindObjectOfType<Document>().IsPdfBusy,
                doAfter = () => { },
                checkResult = () => FindObjectOfType<Document>()
            });

            // The save counts as done once the document stops reporting it is busy saving.
            testSteps.Add(new TestStep {
                name = "pressing save button on document screen",
                waitFor = () => FindObjectOfType<Document>() && FindObjectOfType<Document>().SaveButton,
                doAfter =  () => FindObjectOfType<Document>().SaveButton.OnPointerClick(clicker),
                checkResult = () => FindObjectOfType<Document>() && !FindObjectOfType<Document>().IsSaveBusy
            });

            // LastSaveDateTimeUTC holds Unix seconds. If a save happened 30 s ago, the value
            // converts to a time later than now minus one minute, so the check passes. A save more
            // than a minute old never passes and the step times out.
            testSteps.Add(new TestStep {
                name = "check save datetime (should be less than minute ago)",
                waitFor = () => FindObjectOfType<Document>() && FindObjectOfType<Document>().LastSaveDateTimeUTC.HasValue,
                doAfter = () => { },
                checkResult = () => DateTimeOffset.FromUnixTimeSeconds(FindObjectOfType<Document>().LastSaveDateTimeUTC.Value) > (DateTime.UtcNow.AddMinutes(-1))
            });

            testSteps.Add(new TestStep {
                name = "pressing main menu button",
                waitFor = () => FindObjectOfType<Document>() && MainMenuButton().isActiveAndEnabled,
                doAfter = () => MainMenuButton().OnPointerClick(clicker),
                checkResult = () => FindObjectOfType<MainMenu>()
            });

            testSteps.Add(new TestStep {
                name = "pressing logout button",
                waitFor = () => FindObjectOfType<MainMenu>() && FindObjectOfType<MainMenu>().LogoutButton,
                doAfter = () => FindObjectOfType<MainMenu>().LogoutButton.OnPointerClick(clicker),
                checkResult = () => FindObjectOfType<LoginHalf>()
            });

            // Cancelling on LoginHalf returns to the sign-up/sign-in form, the screen the
            // scenario's opening steps can start from.
            testSteps.Add(new TestStep
            {
                name = "switching to signup/signin form (clearing quick login)",
                waitFor = () => FindObjectOfType<LoginHalf>() && FindObjectOfType<LoginHalf>().CancelButton,
                doAfter = () => FindObjectOfType<LoginHalf>().CancelButton.OnPointerClick(clicker),
                checkResult = () => FindObjectOfType<SignUpSignIn>()
            });

            testSteps.Add(new TestStep
            {
                name = "checking we are on signin / signup form",
                waitFor = () => FindObjectOfType<SignUpSignIn>() && FindObjectOfType<SignUpSignIn>().SignInButton,
                doAfter = () => { },
                checkResult = () => FindObjectOfType<SignUpSignIn>()
            });

            // Order matters, because each step's precondition assumes the screen left by the step
            // before it.
            return testSteps.ToArray();
        }

    }
}
