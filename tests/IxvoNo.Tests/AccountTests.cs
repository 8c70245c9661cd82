/*
 * End-to-end tests of the account flows: each one steers the player's forms by hierarchy path,
 * with Press waiting until a control is interactable before clicking it and Program.Type filling
 * inputs, and advances frames through FrameLoop.RunUntil until the screen or the server's state
 * matches. The server's state lives in fixture.State, which every read or write here takes under
 * its lock; tests seed it (AddUser, messages) or check it after the UI acts. All tests share one
 * player through the xunit collection, which runs them one at a time, so most end by signing out,
 * and settings they change, such as the language and the TestTools entry, are put back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxvoNo.Server;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Program = IxvoNo.Player.Program;
using static IxvoNo.Tests.PlayerStartTests;

namespace IxvoNo.Tests
{
    /// <summary>Signing up, resetting the password, editing oneself, About, the language, the tutorial and the mailbox,
    /// driven through the player as a user drives them.</summary>
    [Collection("Player")]
    public class AccountTests
    {
        private const string SignUpButton = "SignUpSignIn(Clone)/OneColumnPopup(Clone)/Panel/CenteredButton(Clone)";
        /// <summary>
        /// The same SignUp form serves for editing oneself, so these paths are used by the edit
        /// test too; the name, e-mail and password sit in the first column's group, the team name
        /// in the second column's.
        /// </summary>
        private const string Fields = "SignUp(Clone)/OneColumnPopup(Clone)/Panel/HorizontalLayoutGroup";
        private const string UserName = Fields + "/VerticalLayoutGroup[1]/TitledInput(Clone)/Input", UserEMail = Fields + "/VerticalLayoutGroup[1]/TitledInput(Clone)[1]/Input",
            UserPassword = Fields + "/VerticalLayoutGroup[1]/TitledInput(Clone)[2]/Input", TeamName = Fields + "[1]/VerticalLayoutGroup[1]/TitledInput(Clone)/Input";
        private const string SignUpAccept = "SignUp(Clone)/Canvas/Accept(Clone)";
        private const string Code = "EnterResetCode(Clone)/OneColumnPopup(Clone)/Panel/TitledInput(Clone)";
        private const string Tutorial = "Tutorial_Expand(Clone)/Canvas/";
        private const string MailBoxPanel = "MailBox(Clone)/OneColumnPopup(Clone)/Panel/";

        private readonly PlayerFixture fixture;

        public AccountTests(PlayerFixture fixture) => this.fixture = fixture;

        private ServerState.User AddUser(string name, string password)
        {
            var user = new ServerState.User { id = Guid.NewGuid(), displayName = name, eMail = name.Replace(" ", ".").ToLowerInvariant() + "@ixvono.test", password = password, accessLevel = 1 };
            lock (fixture.State) { user.teamId = fixture.State.teams.Keys.First(); fixture.State.users[user.id] = user; }
            return user;
        }

        /// <summary>A click once the object is there and active.</summary>
        private static void Press(string path)
        {
            // The failure names the path; the object is looked up again for the click because only
            // the wait confirmed it is there.
            Assert.True(FrameLoop.RunUntil(() => Interactable(path), 20), "not active: " + path);
            Program.Click(Program.Find(path));
        }

        /// <summary>
        /// On failure the message reads the screen again, so it reports what is shown at that
        /// moment instead of the expected text.
        /// </summary>
        private static void Shows(string path, string text) =>
            Assert.True(FrameLoop.RunUntil(() => Shown(path) != null && TextOf(path) == text, 20), path + " does not show " + text + " but " + (Shown(path) == null ? "is not shown" : TextOf(path)));

        private ServerState.User Find(string eMail) { lock (fixture.State) return fixture.State.FindUserByEMail(eMail); }

        [Fact]
        public void ANewUserSignsUpFromTheFirstFormAndIsSignedIn()
        {
            // from the sign-in form, its Cancel leads back to the first form, which offers to sign up
            ReachSignInForm();
            Press("LoginFull(Clone)/Canvas/Cancel(Clone)");
            Press(SignUpButton);
            Program.Type(Reach(UserEMail), "nora.new@ixvono.test");
            Program.Type(Reach(UserPassword), "nora-pass-1");
            Program.Type(Reach(TeamName), "Nora's Team");
            Press(Fields + "[1]/VerticalLayoutGroup[1]/ToggleIxvoNoVerticalLayoutNoBackground(Clone)");
            // One frame lets the form re-evaluate Accept after the typing and the toggle before it
            // is checked.
            FrameLoop.RunFrame();
            Assert.False(Interactable(SignUpAccept)); // the name is empty: the form cannot be sent
            Program.Type(Reach(UserName), "Nora New");
            // Typing only the name turns Accept on, so the name is the field the check hinges on.
            Assert.True(FrameLoop.RunUntil(() => Interactable(SignUpAccept), 5), "Accept is not clickable");
            Program.Click(Program.Find(SignUpAccept));

            // The main menu's user name shows the new user is signed in; the state must then hold
            // the password and the team name exactly as typed.
            OpenTheMainMenu();
            Assert.Equal("Nora New", TextOf(Menu + "User(Clone)/Name"));
            var user = Find("nora.new@ixvono.test");
            Assert.Equal(("Nora New", "nora-pass-1"), (user.displayName, user.password));
            lock (fixture.State) Assert.Equal("Nora's Team", fixture.State.teams[user.teamId].name);
            SignOutFromTheMainMenu();
        }

        [Fact]
        public void AForgottenPasswordIsResetWithTheMailedCodeAndAWrongCodeIsRefused()
        {
            var user = AddUser("Rita Reset", "old-pass-1");
            ReachSignInForm();
            // SignIn takes the password first: a wrong one makes the form offer a password reset.
            SignIn("wrong", user.eMail);
            Press(Login + "TitledButton(Clone)/Button"); // the reset-password offer
            // The reset form comes prefilled with the e-mail typed into the sign-in form.
            Assert.Equal(user.eMail, Reach("ResetPassword(Clone)/OneColumnPopup(Clone)/Panel/TitledInput(Clone)/Input").GetComponent<InputField>().text);
            Press("ResetPassword(Clone)/Canvas/Accept(Clone)");

            // A code taken to differ from the mailed one; the password must stay unchanged after
            // it is refused.
            Program.Type(Reach(Code + "/Input"), "000000");
            Program.Type(Reach(Code + "[1]/Input"), "new-pass-1");
            Program.Type(Reach(Code + "[2]/Input"), "new-pass-1");
            Press("EnterResetCode(Clone)/Canvas/Accept(Clone)");
            Shows(Code + "/Title", "Wrong code");
            Assert.Equal("old-pass-1", user.password);

            string code;
            lock (fixture.State)
            {
                // The code the server stored must also be in the last mail sent to the user, so
                // the mail is what hands it over.
                code = fixture.State.resetCodes[user.eMail];
                Assert.Contains(code, fixture.State.mails.Last(mail => mail.recipients == user.eMail).bodyText);
            }
            // Only the code is retyped; both password fields keep new-pass-1 from the refused try.
            Program.Type(Program.Find(Code + "/Input"), code);
            Press("EnterResetCode(Clone)/Canvas/Accept(Clone)");
            Press("MessageOK(Clone)/OneColumnPopup(Clone)/Panel/DottedButton(Clone)");
            OpenTheMainMenu();
            SignOutFromTheMainMenu();

            // Signing in with the new password proves the reset took effect.
            SignInAndOpenTheMainMenu(user.eMail, "new-pass-1");
            Assert.Equal("Rita Reset", TextOf(Menu + "User(Clone)/Name"));
            SignOutFromTheMainMenu();
        }

        [Fact]
        public void TheUserEditsHerOwnNameAndPasswordFromTheMainMenu()
        {
            var user = AddUser("Eddie Edit", "eddie-pass-1");
            SignInAndOpenTheMainMenu(user.eMail, "eddie-pass-1");
            // Clicking the user entry opens the SignUp form prefilled with her own data.
            Press(Menu + "User(Clone)");
            Assert.Equal("Eddie Edit", Reach(UserName).GetComponent<InputField>().text);
            Program.Type(Program.Find(UserName), "Eddie Edited");
            Program.Type(Program.Find(UserPassword), "eddie-pass-2");
            Assert.True(FrameLoop.RunUntil(() => Interactable(SignUpAccept), 5), "Accept is not clickable");
            Program.Click(Program.Find(SignUpAccept));
            Assert.True(FrameLoop.RunUntil(() => Shown("SignUp(Clone)") == null, 20), "the form stays");
            // user is the instance AddUser put in the state, so this expects the server to update
            // that stored object in place.
            Assert.Equal(("Eddie Edited", "eddie-pass-2"), (user.displayName, user.password));
            SignOutFromTheMainMenu();
        }

        [Fact]
        public void TheVersionOpensAboutAndTheLanguageSelectorSwitchesTheFormsTexts()
        {
            ReachSignInForm();
            // The version label is the control that opens About when clicked.
            Assert.Equal("1.0.0", TextOf("LoginFull(Clone)/Canvas/TextLabel(Clone)/Text"));
            Press("LoginFull(Clone)/Canvas/TextLabel(Clone)");
            Press("About(Clone)/Canvas/Cancel(Clone)");
            ReachSignInForm();

            const string Options = "LanguageSelector(Clone)/SelectorPopup(Clone)/Panel/ProductsListCategory(Clone)";
            // "[1]" picks the second option (Deutsch) and "" the first (English); the e-mail
            // field's title tells which language the form is in. Ending on English leaves the form
            // in English for the tests that follow.
            foreach (var (option, language, eMailTitle) in new[] { ("[1]", "Deutsch", "E-Mail"), ("", "English", "E-mail") })
            {
                // the button takes a click again once the last choice is through: the user clicks until the selector shows
                Assert.True(FrameLoop.RunUntil(() => { Press("LoginFull(Clone)/Canvas/SelectLanguageButton(Clone)"); return Shown(Options) != null; }, 20), "no language selector");
                Shows(Options + option + "/Label", language);
                Press(Options + option);
                // Both the selector closing and the changed title are needed, since the texts
                // switch only once the choice is through.
                Assert.True(FrameLoop.RunUntil(() => Shown("LanguageSelector(Clone)") == null && TextOf(Login + "TitledInput(Clone)/Title") == eMailTitle, 20),
                    "the form's texts are not in " + language);
            }
        }

        [Fact]
        public void TheTutorialShowsItsSlidesAndItsNextOpensOneDocument()
        {
            var user = AddUser("Tina Tutorial", "tina-pass-1");
            // Clearing the flag makes the tutorial show after this sign-in.
            IxvoNo.uGUIForms.Tutorial.SetAlreadySeenFlag(false);
            ReachSignInForm();
            SignIn("tina-pass-1", user.eMail);
            Shows(Tutorial + "SlideName", "Place products in the scene");
            Press(Tutorial + "Slides/Right");
            Shows(Tutorial + "SlideName", "Save and share your document");

            // Next, clicked twice before the form goes, ends the tutorial once: one document is made and opened
            Press(Tutorial + "ButtonNext");
            // The second click goes without waiting, so both land before the form goes.
            Program.Click(Program.Find(Tutorial + "ButtonNext"));
            Assert.True(FrameLoop.RunUntil(() => Shown("Tutorial_Expand(Clone)") == null && Shown("Document(Clone)/Canvas/DocumentName") != null, 20), "no document after the tutorial");
            // The condition never holds, so this only runs frames up to the limit; its result is
            // ignored.
            FrameLoop.RunUntil(() => false, 1); // a second document would come by now
            // Exactly one document by this user proves the double click ended the tutorial once.
            lock (fixture.State) Assert.Single(fixture.State.documents.Values, document => document.creatorId == user.id);
            // Ending the tutorial sets the flag again, so later sign-ins skip it.
            Assert.True(IxvoNo.uGUIForms.Tutorial.GetAlreadySeenFlag());
            OpenTheMainMenu();
            SignOutFromTheMainMenu();
        }

        [Fact]
        public void AMessageIsSentFromTheMailboxAndTheInboxMessagesPopUpAfterAPingAndAreDeletedAsRead()
        {
            SignInAndOpenTheMainMenu();
            // the popup shows one notification at a time: those of earlier tests (errors) go first
            var queue = typeof(IxvoNo.uGUIForms.Controls.Notification).GetField("notificationsQueue", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Assert.True(FrameLoop.RunUntil(() => UnityEngine.Object.FindObjectsOfType<IxvoNo.uGUIForms.Controls.Notification>()
                .All(notification => ((System.Collections.IList)queue.GetValue(notification)).Count == 0), 120), "the earlier notifications stay");
            var me = (Guid)Root.Root.Profile.CurrentUserInfo.Value.id;
            Program.Click(Reach("MainMenu(Clone)/Canvas/RadioButton(Clone)/Button"));
            Program.Type(Reach(MailBoxPanel + "TitledInput(Clone)/Input"), "A note to myself");
            // Only the text is typed before sending; the test then expects the message in the
            // sender's own inbox.
            Program.Click(Program.Find(MailBoxPanel + "CenteredButton(Clone)"));
            // the popup shows the inbox's messages once a ping says there is mail (a change of that flag); the read ones go from the server
            PopsUpAndIsDeleted("A note to myself", me);
            // Waiting for the flag to drop first lets the seeded message raise it again, and that
            // change is what brings the popup.
            Assert.True(FrameLoop.RunUntil(() => !Root.Root.ServerConnector.NewMailAvailable.Value, 20), "the ping still says there is mail");
            var seeded = Guid.NewGuid();
            lock (fixture.State)
                fixture.State.messages[seeded] = new ServerState.Message { id = seeded, senderId = me, recipients = new List<Guid> { me }, text = "Welcome aboard" };
            PopsUpAndIsDeleted("Welcome aboard", me);

            Program.Click(Program.Find("MailBox(Clone)/Canvas/Cancel(Clone)"));
            SignOutFromTheMainMenu();
        }

        /// <summary>
        /// Texts are gathered across frames because the popup shows one message at a time and may
        /// move on between checks. The second wait needs every message addressed to me gone, not
        /// just this one.
        /// </summary>
        private void PopsUpAndIsDeleted(string text, Guid me)
        {
            var seen = new HashSet<string>();
            Assert.True(FrameLoop.RunUntil(() =>
            {
                seen.UnionWith(Program.Find("PopupMessage(Clone)/Canvas/InfoMessage(Clone)").GetComponentsInChildren<TMPro.TMP_Text>().Select(shown => shown.text));
                return seen.Contains(text);
            }, 30), "shown: " + string.Join(", ", seen));
            Assert.True(FrameLoop.RunUntil(() => { lock (fixture.State) return !fixture.State.messages.Values.Any(message => message.recipients.Contains(me)); }, 20), "the read message stays in the inbox");
        }

        [Fact]
        public void FiveClicksOnTheVersionStartTheSelfTestBotWhichRunsItsStepsAndMailsItsReport()
        {
            // The flag arms the five-click self test; the first form reads it when it comes up, so
            // it must be saved before that form appears.
            Root.Root.LocalCache.Typed.Save(new Configuration.TestTools { startSelfTestOnFiveClicksToVersion = true });
            // Marked as seen so the tutorial does not come up in the bot's way after its sign-in.
            IxvoNo.uGUIForms.Tutorial.SetAlreadySeenFlag(true);
            try
            {
                // the first form reads the test tools when it comes up: from the sign-in form, its Cancel
                ReachSignInForm();
                // the catalogue opens on the category and name chosen last (an earlier test's): none, as at the start
                var ui = UnityExtensions.NodeSystem.NodesController.GetExistingNode<NodeSystem.Nodes.UI>();
                foreach (var filter in new[] { "productListCategoryFilter", "productListNameFilter" })
                    typeof(NodeSystem.Nodes.UI).GetField(filter, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(ui, null);
                Press("LoginFull(Clone)/Canvas/Cancel(Clone)");
                // Five clicks on the first form's version label arm the bot.
                for (int i = 0; i < 5; i++) Press("SignUpSignIn(Clone)/Canvas/TextLabel(Clone)");
                Press("SignUpSignIn(Clone)/OneColumnPopup(Clone)/Panel/CenteredButton(Clone)[1]");
                Assert.True(FrameLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<Utility.SelfTestBot>() != null, 5), "the bot does not start");

                // it signs in, makes and names a document, chooses the catalogue's first product, takes a picture, saves,
                // signs out and cancels the quick sign-in: that forgets the quick sign-in and brings the sign-in form with
                // her e-mail (UI.uGUI_LoginHalf), not the first form its last steps wait for, so after its minute's wait
                // it ends as a failed test: it gives the input back and goes, leaving the sign-in form; its report is a
                // deferred message, which goes at the next sign-in
                Assert.True(FrameLoop.RunUntil(() => UnityEngine.Object.FindObjectOfType<Utility.SelfTestBot>() == null, 120), "the bot does not end");
                Assert.True(UnityEngine.Object.FindObjectOfType<UnityEngine.EventSystems.StandaloneInputModule>().enabled);
                // The sign-in form keeps the e-mail the bot signed in with, the admin's.
                Assert.Equal(ServerTestBase.AdminEMail, Reach(EMail).GetComponent<InputField>().text);
                Assert.Null(UnityEngine.Object.FindObjectOfType<IxvoNo.uGUIForms.SignUpSignIn>());
                lock (fixture.State) Assert.Contains(fixture.State.revisions.Values, revision => revision.name == "test bot's document");
                // No report may have been sent yet: it is deferred until the next sign-in.
                lock (fixture.State) Assert.DoesNotContain(fixture.State.mails, mail => mail.kind == "system log" && mail.recipients == "tests@ixvono.test");
                SignInAndOpenTheMainMenu();
                ServerState.Mail report = null;
                // The report is captured inside the condition, so it is set once the wait
                // succeeds.
                Assert.True(FrameLoop.RunUntil(() => { lock (fixture.State) return (report = fixture.State.mails.LastOrDefault(mail => mail.kind == "system log" && mail.recipients == "tests@ixvono.test")) != null; }, 20), "no report");
                Assert.Equal("[IxvoNo Test Robot] self-test failed", report.subject);
                // 21 checked steps, step 22 started and failed while waiting, step 23 never begun:
                // the failure comes exactly at the quick sign-in step.
                Assert.Equal(21, report.bodyText.Split('\n').Count(line => line.Contains("post-execute check completed success")));
                Assert.Contains("starting step 22 of 23: switching to signup/signin form (clearing quick login)", report.bodyText);
                Assert.Contains("... error waiting for condition to check executed step", report.bodyText);
                Assert.DoesNotContain("starting step 23", report.bodyText);
            }
            finally
            {
                // Deleted even when an assertion fails, so later tests' first form does not arm
                // the self test.
                Root.Root.LocalCache.Typed.Delete<Configuration.TestTools>();
            }
            // Outside finally, so it runs only when the test passed and the player is signed in.
            SignOutFromTheMainMenu();
        }
    }
}
