/*
 * Drives the player's windows for teams, teammates, users, documents, the team picker, the sign-up
 * style forms and the renderer job switcher by clicking, typing and dragging. It works against the
 * fixture's in-memory server state, which the tests seed directly and read back to check what the
 * UI did. Helpers turn a window name into the overlay path of its rows, read the names those rows
 * show, and turn a shown name into a path that Program.Find resolves. Most tests open a window
 * from the main menu after signing in and end by signing out, so the next test in the "Player"
 * collection starts signed out. Every wait is a FrameLoop.RunUntil poll with a bound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxvoNo.Server;
using UnityEngine;
using Xunit;
using Program = IxvoNo.Player.Program;
using static IxvoNo.Tests.PlayerStartTests;

namespace IxvoNo.Tests
{
    /// <summary>The teams, users, teammates and documents windows, driven through the player as a user drives them,
    /// signed in as the seeded administrator.</summary>
    [Collection("Player")]
    public class WindowsTests
    {
        /// <summary>
        /// Shared with the other tests of the collection; the state's dictionaries here are read
        /// and written under lock on fixture.State.
        /// </summary>
        private readonly PlayerFixture fixture;

        public WindowsTests(PlayerFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// The overlay's search field, shared by the list windows.
        /// </summary>
        private const string Search = Overlay + "SearchByTextInputField";

        /// <summary>The window's list of rows (the team picker's is under its list state's root).</summary>
        private static string Content(string window) =>
            Overlay + (window.Contains('/') ? window : window + (window == "MoveUserToTeam" ? "(Clone)/ListRoot" : "(Clone)")) + "/List/Content";

        /// <summary>The names that the window's rows show, in their order (the create-new tile has none).</summary>
        private static List<string> Names(string window)
        {
            // A content that is not shown gives an empty list, so polling callers keep waiting
            // instead of throwing.
            var content = Shown(Content(window));
            if (content == null) return new List<string>();
            // Only TMP texts named "Text" under a "Name" object count, so other labels in a row,
            // and the create-new tile, add nothing.
            return content.GetComponentsInChildren<TMPro.TMP_Text>()
                .Where(text => text.name == "Text" && text.transform.parent.name == "Name")
                .Select(text => text.text).ToList();
        }

        /// <summary>
        /// Order and count must both match. The message argument is evaluated after RunUntil
        /// returns, so a failure reports what the window shows after the wait.
        /// </summary>
        private static void ShowsExactly(string window, params string[] names) =>
            Assert.True(FrameLoop.RunUntil(() => Names(window).SequenceEqual(names), 20), window + " shows " + string.Join(", ", Names(window)));

        /// <summary>The row of the window that shows that name.</summary>
        private static string Row(string window, string name)
        {
            // Waits for the name first, so the walk below runs over rows that already show it.
            Assert.True(FrameLoop.RunUntil(() => Names(window).Contains(name), 20), window + " does not show " + name);
            var content = Program.Find(Content(window)).transform;
            // Counts the active rows passed before the match. A count above 0 becomes the
            // "[index]" suffix that tells same-named sibling rows apart. Inactive rows are neither
            // matched nor counted.
            int index = 0;
            foreach (Transform row in content)
            {
                if (!row.gameObject.activeSelf) continue;
                var existing = row.Find("Existing") ?? row; // a document's row has no create-new part
                // The Existing part must also be active, so a row that shows only its create-new
                // tile is passed over. A match on the third active row with an Existing part gives
                // ".../Content/Row(Clone)[2]/Existing".
                if (existing.Find("Name/Text")?.GetComponent<TMPro.TMP_Text>().text == name && existing.gameObject.activeSelf)
                    return Content(window) + "/" + row.name + (index > 0 ? $"[{index}]" : "") + (existing == row ? "" : "/Existing");
                index++;
            }
            // Null only when the name was gone again by the time of the walk.
            return null;
        }

        private ServerState.Team AddTeam(string name)
        {
            // A fresh id, so teams seeded by different tests never collide; it goes straight into
            // the server's state, not through the UI.
            var team = new ServerState.Team { id = Guid.NewGuid(), name = name };
            lock (fixture.State) fixture.State.teams[team.id] = team;
            return team;
        }

        private void OpenFromTheMainMenu(string entry, string window)
        {
            SignInAndOpenTheMainMenu();
            Program.Click(MenuEntry(entry));
            Reach(Overlay + window + "(Clone)");
        }

        private static void CloseAndSignOut()
        {
            // Empties the search before leaving, so a filter typed in this test is not left in the
            // field.
            Program.Type(Reach(Search), "");
            Program.Click(Reach(Overlay + "MainMenuButton"));
            SignOutFromTheMainMenu();
        }

        [Fact]
        public void TheTeamsWindowListsFiltersAndOpensATeamsTeammates()
        {
            AddTeam("Logistics North");
            OpenFromTheMainMenu("My teams", "Teams");
            // The signed-in administrator's own team must come before the seeded ones.
            Assert.True(FrameLoop.RunUntil(() => Names("Teams").FirstOrDefault() == "IxvoNo Demo Team" && Names("Teams").Contains("Logistics North"), 20),
                "the current team does not come first: " + string.Join(", ", Names("Teams")));

            // A lowercase fragment is enough: "logist" keeps "Logistics North" and hides the demo
            // team.
            Program.Type(Program.Find(Search), "logist");
            ShowsExactly("Teams", "Logistics North");
            Program.Type(Program.Find(Search), "");
            Program.Click(Program.Find(Row("Teams", "IxvoNo Demo Team")));
            Reach(Overlay + "Teammates(Clone)");
            Assert.Contains("Ada Admin", Names("Teammates"));
            CloseAndSignOut();
        }

        private ServerState.User AddUser(string name, Guid teamId)
        {
            var user = new ServerState.User { id = Guid.NewGuid(), teamId = teamId, displayName = name, eMail = name.Replace(" ", ".").ToLowerInvariant() + "@ixvono.test", password = "pw", accessLevel = 10 };
            lock (fixture.State) fixture.State.users[user.id] = user;
            return user;
        }

        /// <summary>
        /// True while a team or a user with that id is still in the server's state, which is how a
        /// deletion is checked server-side.
        /// </summary>
        private bool Exists(Guid id) { lock (fixture.State) return fixture.State.teams.ContainsKey(id) || fixture.State.users.ContainsKey(id); }

        /// <summary>In delete mode: the row's click, the confirmation's button; the row and the server's entity go.</summary>
        private void ConfirmTheDeletion(string window, string name, Guid id)
        {
            Program.Click(Program.Find(Row(window, name)));
            Program.Click(Reach(Overlay + "DeleteConfirmation(Clone)/ConfirmButton"));
            Assert.True(FrameLoop.RunUntil(() => !Names(window).Contains(name), 20), "the deleted one stays listed");
            Assert.False(Exists(id));
            // A second click on the delete widget leaves delete mode before the window is closed.
            Program.Click(Program.Find(Overlay + "DeleteWidgetBottomCenter"));
            CloseAndSignOut();
        }

        [Fact]
        public void ATeamIsDeletedOnlyOnceTheDeletionIsConfirmed()
        {
            var team = AddTeam("Short Lived");
            OpenFromTheMainMenu("My teams", "Teams");
            // In delete mode a row's click asks for confirmation instead of opening the team.
            Program.Click(Reach(Overlay + "DeleteWidgetBottomCenter"));
            Program.Click(Program.Find(Row("Teams", "Short Lived")));
            Assert.Equal("Short Lived", TextOf(Overlay + "DeleteConfirmation(Clone)/InfoRoots/Team(Clone)/Existing/Name/Text"));
            // Cancelling must close the confirmation and leave the team on the server.
            Program.Click(Program.Find(Overlay + "CancelButtonBottomCenter"));
            Assert.True(FrameLoop.RunUntil(() => Shown(Overlay + "DeleteConfirmation(Clone)") == null, 20), "the confirmation stays");
            Assert.True(Exists(team.id));

            // Delete mode is still on after the cancel, so the row click inside ConfirmTheDeletion
            // asks again.
            ConfirmTheDeletion("Teams", "Short Lived", team.id);
        }

        [Fact]
        public void UsersAreMovedOneAndSeveralAtATimeThroughTheTeamPicker()
        {
            var from = AddTeam("Move From");
            var to = AddTeam("Move To");
            var one = AddUser("Mover One", from.id);
            var two = AddUser("Mover Two", from.id);
            var three = AddUser("Mover Three", from.id);
            OpenFromTheMainMenu("My teams", "Teams");
            Program.Click(Program.Find(Row("Teams", "Move From")));
            Reach(Overlay + "Teammates(Clone)");

            // The team picker's path; its detail view is under DetailRoot.
            const string Picker = Overlay + "MoveUserToTeam(Clone)/";
            Program.Click(Program.Find(Row("Teammates", "Mover One") + "/MoveToTeamButton"));
            // Choosing the source team shows its detail with "3 members", the three movers before
            // any move; Back returns to the list without moving anyone.
            Program.Click(Program.Find(Row("MoveUserToTeam", "Move From")));
            Assert.True(FrameLoop.RunUntil(() => TextOf(Picker + "DetailRoot/MembersCount") == "3 members", 20), "the team's members are not counted");
            Program.Click(Program.Find(Picker + "DetailRoot/BackButton"));
            Program.Click(Program.Find(Row("MoveUserToTeam", "Move To")));
            Program.Click(Reach(Picker + "DetailRoot/ConfirmButton"));
            // one is the same object the state stores, so the poll sees the server's change to its
            // team without a lookup.
            Assert.True(FrameLoop.RunUntil(() => one.teamId == to.id && Shown(Picker) == null, 20), "the user is not moved");
            Assert.True(FrameLoop.RunUntil(() => !Names("Teammates").Contains("Mover One"), 20), "the moved user stays listed");

            // several: select mode, mark two rows, move the selection
            Program.Click(Reach(Overlay + "SelectMoveWidgetBottomCenter"));
            // In select mode a row's click marks the row instead of opening the picker.
            Program.Click(Program.Find(Row("Teammates", "Mover Two")));
            Program.Click(Program.Find(Row("Teammates", "Mover Three")));
            Program.Click(Reach(Overlay + "MoveSelectedButtonBottomCenter"));
            Program.Click(Program.Find(Row("MoveUserToTeam", "Move To")));
            Program.Click(Reach(Picker + "DetailRoot/ConfirmButton"));
            Assert.True(FrameLoop.RunUntil(() => two.teamId == to.id && three.teamId == to.id, 20), "the selected users are not moved");
            CloseAndSignOut();
        }

        [Fact]
        public void AUserIsDeletedAfterTheConfirmationAndLeavesItsTeam()
        {
            var team = AddTeam("Keeps Going");
            var user = AddUser("Leaving User", team.id);
            OpenFromTheMainMenu("Accounts", "Users");
            // The search also filters users: "leaving" leaves only "Leaving User".
            Program.Type(Reach(Search), "leaving");
            ShowsExactly("Users", "Leaving User");
            Program.Click(Reach(Overlay + "DeleteWidgetBottomCenter"));
            ConfirmTheDeletion("Users", "Leaving User", user.id);
        }

        /// <summary>A document of the team's client with one revision of that name, written by that user (by default another).</summary>
        private ServerState.Document AddDocument(string name, Guid author = default)
        {
            lock (fixture.State)
            {
                var client = fixture.State.clients.Values.First();
                // With no author given, the creator is a fresh id that matches no user, so the
                // document is not the signed-in user's own.
                var document = new ServerState.Document { id = Guid.NewGuid(), clientId = client.id, creatorId = author == default ? Guid.NewGuid() : author, createdDate = 1, lastModifiedDate = 1 };
                var revision = new ServerState.Revision { id = Guid.NewGuid(), documentId = document.id, authorId = document.creatorId, name = name, json = IxvoNo.API.DocumentRevisionSerializator.ToJson(new IxvoNo.DTS.Products.RevisionData
                    { name = name, saveTimeStampUTC = 1767225600, floorArtboardInfo = "", floorMaterial = "oak", products = new IxvoNo.DTS.Products.ProductData[0] }) };
                // The revision is linked to the document, stored, and the document is listed under
                // the first client, all under the same lock.
                document.revisionIds.Add(revision.id);
                fixture.State.revisions[revision.id] = revision;
                fixture.State.documents[document.id] = document;
                client.documentIds.Add(document.id);
                return document;
            }
        }

        /// <summary>
        /// The name holds a '/', so Content uses it as given: Overlay +
        /// "Documents(Clone)/Grid/List/Content".
        /// </summary>
        private const string Grid = "Documents(Clone)/Grid";

        private static bool BundlesLoaded()
        {
            // An empty id set is used as the readiness probe; any exception counts as not ready,
            // so RunUntil keeps polling.
            try { return Core_old.GetProductsBank().AvailableInCache(new HashSet<Guid>()); }
            catch (Exception) { return false; }
        }

        [Fact]
        public void TheDocumentsWindowListsCreatesDeletesAndOpensDocuments()
        {
            var kitchen = AddDocument("Kitchen Plan");
            AddDocument("Office Plan");
            // The lock is re-entrant, so AddDocument's own lock on the same object inside it does
            // not block.
            lock (fixture.State) AddDocument("My Plan", fixture.State.FindUserByEMail(ServerTestBase.AdminEMail).id);
            OpenFromTheMainMenu("My documents", "Documents");
            Assert.True(FrameLoop.RunUntil(() => Names(Grid).Contains("My Plan"), 20), "my documents: " + string.Join(", ", Names(Grid)));
            // "My documents" lists only documents created by the signed-in user, and Kitchen
            // Plan's creator is another id.
            Assert.DoesNotContain("Kitchen Plan", Names(Grid)); // written by someone else
            Program.Click(Reach(Overlay + "MainMenuButton"));
            Program.Click(MenuEntry("All documents"));
            Assert.True(FrameLoop.RunUntil(() => Names(Grid).Contains("Kitchen Plan") && Names(Grid).Contains("Office Plan"), 20), "all documents: " + string.Join(", ", Names(Grid)));

            // the grid/list switcher shows the other layout
            Program.Click(Program.Find(Overlay + "CollectionStyleSwitcher/Button"));
            // "Documents(Clone)/ListView" also holds a '/', so it is likewise taken as a full
            // window path.
            Assert.True(FrameLoop.RunUntil(() => Names("Documents(Clone)/ListView").Contains("Kitchen Plan") && Shown(Overlay + Grid) == null, 20), "the list layout is not shown");
            Program.Click(Program.Find(Overlay + "CollectionStyleSwitcher/Button"));

            // deleting after the confirmation
            Program.Click(Reach(Overlay + "DeleteWidgetBottomCenter"));
            Program.Click(Program.Find(Row(Grid, "Office Plan")));
            Program.Click(Reach(Overlay + "DeleteConfirmation(Clone)/ConfirmButton"));
            Assert.True(FrameLoop.RunUntil(() => !Names(Grid).Contains("Office Plan") && Shown(Overlay + "DeleteConfirmation(Clone)") == null, 20), "the deleted document stays listed");
            // After the deletion the refreshed window must have turned the delete widget off.
            Assert.False(Core.Core.WindowsManager.Overlay.DeleteWidgetBottomCenter.State.Value); // the refreshed window leaves delete mode

            // opening one (once the products bank has its bundles) closes the window and makes it the current document
            Assert.True(FrameLoop.RunUntil(BundlesLoaded, 20), "the products bank has no bundles");
            Program.Click(Program.Find(Row(Grid, "Kitchen Plan")));
            Assert.True(FrameLoop.RunUntil(() => Shown(Overlay + "Documents(Clone)") == null, 20), "the document is not opened");
            // The opened document id is cast to Guid to compare it with the seeded document's id.
            Assert.Equal(kitchen.id, (Guid)Core.Core.Scenario.OpenedDocumentId);
            Assert.True(FrameLoop.RunUntil(() => TextOf("Document(Clone)/Canvas/DocumentName") == "Kitchen Plan", 20), "the document form does not name it");
            Program.Click(Reach(Overlay + "MainMenuButton"));
            Program.Click(MenuEntry("All documents"));
            // a new document goes to the server and is opened
            int count;
            // Taken under lock just before the click, so count + 1 means exactly one document was
            // created by it.
            lock (fixture.State) count = fixture.State.documents.Count;
            Program.Click(Reach(Overlay + "CreateNewDocumentButton"));
            Assert.True(FrameLoop.RunUntil(() => { lock (fixture.State) return fixture.State.documents.Count == count + 1; }, 20), "no document created");
            Assert.True(FrameLoop.RunUntil(() => Shown(Overlay + "Documents(Clone)") == null, 20), "the new document is not opened");

            // (a new document opens with its scene settings)
            Assert.True(FrameLoop.RunUntil(() => Interactable("OptionsMenu(Clone)/Canvas/Accept(Clone)"), 20), "no scene settings");
            // The scene settings that a new document opens with are accepted, so the main menu can
            // be reached again.
            Program.Click(Program.Find("OptionsMenu(Clone)/Canvas/Accept(Clone)"));

            Program.Click(Reach(Overlay + "MainMenuButton"));
            SignOutFromTheMainMenu();
        }

        /// <summary>
        /// The popup layout shared by the team and user forms; VerticalLayoutGroup[1] is the second
        /// column of the first row, where the fields are.
        /// </summary>
        private const string SignUp = "SignUp(Clone)/OneColumnPopup(Clone)/Panel/";
        private const string SignUpAccept = "SignUp(Clone)/Canvas/Accept(Clone)";
        private const string SignUpFields = SignUp + "HorizontalLayoutGroup/VerticalLayoutGroup[1]/";

        /// <summary>Types into the form's field once it is there, and accepts the form once it lets the user.</summary>
        private static void Fill(params (string field, string text)[] fields)
        {
            // Each field is waited for until interactable before typing, since the form may still
            // be opening.
            foreach (var (field, text) in fields)
            {
                Assert.True(FrameLoop.RunUntil(() => Interactable(field), 20), "no field " + field);
                Program.Type(Program.Find(field), text);
            }
        }

        private static string InputText(string path)
        {
            var shown = Shown(path);
            // Reads either a legacy InputField or a TMP_InputField, and gives null when the path
            // is not shown.
            return shown?.GetComponent<UnityEngine.UI.InputField>()?.text ?? shown?.GetComponent<TMPro.TMP_InputField>()?.text;
        }

        private static void Accept()
        {
            // Waits until the form lets the user accept, clicks, then waits for the form to close
            // so the next step sees the result.
            Assert.True(FrameLoop.RunUntil(() => Interactable(SignUpAccept), 20), "the form cannot be accepted");
            Program.Click(Program.Find(SignUpAccept));
            Assert.True(FrameLoop.RunUntil(() => Shown("SignUp(Clone)") == null, 20), "the form stays");
        }

        /// <summary>
        /// Single throws on no team or on several with that name, so the name must be unique in the
        /// state.
        /// </summary>
        private Guid TeamId(string name) { lock (fixture.State) return fixture.State.teams.Values.Single(team => team.name == name).id; }

        [Fact]
        public void ATeamIsCreatedEditedAndAnotherMergedIntoItByDraggingItOntoIt()
        {
            var donor = AddTeam("Donor Team");
            var member = AddUser("Donor Member", donor.id);
            OpenFromTheMainMenu("My teams", "Teams");
            // The create-new tile sits in the first row of the teams list.
            Program.Click(Reach(Content("Teams") + "/Row(Clone)/CreateNew"));
            Fill((SignUpFields + "TitledInput(Clone)/Input", "Research"));
            Accept();
            Assert.True(FrameLoop.RunUntil(() => Names("Teams").Contains("Research"), 20), "the new team is not listed");

            // The row's settings button opens the same form, filled with the team's current name.
            Program.Click(Program.Find(Row("Teams", "Research") + "/SettingsButton"));
            Assert.True(FrameLoop.RunUntil(() => InputText(SignUpFields + "TitledInput(Clone)/Input") == "Research", 20), "the team's name is not shown");
            Fill((SignUpFields + "TitledInput(Clone)/Input", "Research Lab"));
            Accept();
            Assert.True(FrameLoop.RunUntil(() => Names("Teams").Contains("Research Lab"), 20), "the edited name is not listed");
            var lab = TeamId("Research Lab");

            // the donor's row dropped on the lab's: the form asks which team stays
            Program.Drag(Program.Find(Row("Teams", "Donor Team")), Program.Find(Row("Teams", "Research Lab")));
            const string Merge = "MergeTeams(Clone)/OneColumnPopup(Clone)/Panel/";
            // The first button names the dragged-onto team, the second the dragged one. Clicking
            // the first keeps "Research Lab", deletes the donor and moves its member over.
            Assert.True(FrameLoop.RunUntil(() => TextOf(Merge + "CenteredButton(Clone)/Label") == "Research Lab"
                && TextOf(Merge + "CenteredButton(Clone)[1]/Label") == "Donor Team", 20), "the merge form does not name the two teams");
            Program.Click(Program.Find(Merge + "CenteredButton(Clone)"));
            Assert.True(FrameLoop.RunUntil(() => !Exists(donor.id) && member.teamId == lab, 20), "not merged");
            Assert.True(FrameLoop.RunUntil(() => Names("Teams").Contains("Research Lab") && !Names("Teams").Contains("Donor Team"), 20), "the teams window does not show the merge");
            CloseAndSignOut();
        }

        [Fact]
        public void UsersAreListedFilteredCreatedAsAccountsAndTeammatesAndEdited()
        {
            var team = AddTeam("Field Staff");
            OpenFromTheMainMenu("Accounts", "Users");
            // The signed-in user's own account must come first in the users list.
            Assert.True(FrameLoop.RunUntil(() => Names("Users").FirstOrDefault() == "Ada Admin", 20), "the user herself does not come first");
            Program.Click(Program.Find(Content("Users") + "/Row(Clone)/CreateNew"));
            // The fourth field, in the second row of the layout, names a team. It is checked below
            // to have been created with that name and given the new user.
            Fill((SignUpFields + "TitledInput(Clone)/Input", "Nora New"), (SignUpFields + "TitledInput(Clone)[1]/Input", "nora@ixvono.test"),
                (SignUpFields + "TitledInput(Clone)[2]/Input", "pw-nora"), (SignUp + "HorizontalLayoutGroup[1]/VerticalLayoutGroup[1]/TitledInput(Clone)/Input", "Nora's Team"));
            Accept();
            Program.Type(Reach(Search), "nora@");
            ShowsExactly("Users", "Nora New");
            // FindUserByEMail gives the new user, whose teamId must point at a team named as
            // typed.
            lock (fixture.State) Assert.Equal("Nora's Team", fixture.State.teams[fixture.State.FindUserByEMail("nora@ixvono.test").teamId].name);

            // edited from its row
            Program.Click(Program.Find(Row("Users", "Nora New")));
            Assert.True(FrameLoop.RunUntil(() => InputText(SignUpFields + "TitledInput(Clone)/Input") == "Nora New", 20), "the user's name is not shown");
            Fill((SignUpFields + "TitledInput(Clone)/Input", "Nora Renamed"));
            Accept();
            Assert.True(FrameLoop.RunUntil(() => Names("Users").Contains("Nora Renamed") && !Names("Users").Contains("Nora New"), 20), "the edited name is not listed");

            // a teammate, created from a team's teammates
            Program.Click(Reach(Overlay + "MainMenuButton"));
            Program.Click(MenuEntry("My teams"));
            Program.Click(Program.Find(Row("Teams", "Field Staff")));
            // Created from a team's teammates, the form has no team field, and the new user lands
            // in that team.
            Program.Click(Reach(Content("Teammates") + "/Row(Clone)/CreateNew"));
            Fill((SignUpFields + "TitledInput(Clone)/Input", "Tom Teammate"), (SignUpFields + "TitledInput(Clone)[1]/Input", "tom@ixvono.test"),
                (SignUpFields + "TitledInput(Clone)[2]/Input", "pw-tom"));
            Accept();
            Assert.True(FrameLoop.RunUntil(() => Names("Teammates").Contains("Tom Teammate"), 20), "the teammate is not listed");
            lock (fixture.State) Assert.Equal(team.id, fixture.State.FindUserByEMail("tom@ixvono.test").teamId);
            CloseAndSignOut();
        }

        [Fact]
        public void TheRendererJobTypeSwitcherFollowsTheRendererAndTheWindowsFollowTheConnection()
        {
            ServerState.Team team;
            // The team is taken under lock, and its flag is set on the same stored object; the
            // finally below turns it off again for the other tests.
            lock (fixture.State) team = fixture.State.teams[fixture.State.FindUserByEMail(ServerTestBase.AdminEMail).teamId];
            team.externalRendererEnabled = true;
            try
            {
                // the document form's picture button opens the screenshot editor, which shows the switcher:
                // with no renderer online only the picture job is offered
                SignInAndOpenTheMainMenu();
                Program.Click(MenuEntry("Document"));
                Assert.True(FrameLoop.RunUntil(() => Interactable("Document(Clone)/Canvas/PDF(Clone)"), 20), "no picture button");
                Program.Click(Program.Find("Document(Clone)/Canvas/PDF(Clone)"));
                const string Switcher = Overlay + "ExternalRendererJobTypeSwitcher/";
                var switcher = Core.Core.WindowsManager.Overlay.ExternalRendererJobTypeSwitcher;
                Reach(Switcher + "Image/On");
                // With no renderer online the switcher offers only the picture job.
                Assert.True(FrameLoop.RunUntil(() => Shown(Switcher + "Video") == null, 20), "the video job is offered with no renderer");

                // A renderer's name in the server's online set should make the video job appear
                // within the wait.
                lock (fixture.State) fixture.State.renderersOnline.Add("test-renderer");
                Assert.True(FrameLoop.RunUntil(() => Interactable(Switcher + "Video"), 30), "the video job is not offered with a renderer online");
                Program.Click(Program.Find(Switcher + "Video"));
                Assert.Equal(IxvoNo.DTS.Enums.ExternalRendererJobType.Video360, switcher.SelectedValue.Value);
                Assert.NotNull(Shown(Switcher + "Video/On"));

                lock (fixture.State) fixture.State.renderersOnline.Remove("test-renderer");
                Assert.True(FrameLoop.RunUntil(() => Shown(Switcher + "Video") == null, 30), "the video job stays offered");
                // Once the renderer is gone, the selection falls back from Video360 to Image.
                Assert.Equal(IxvoNo.DTS.Enums.ExternalRendererJobType.Image, switcher.SelectedValue.Value);
                Program.Click(Program.Find("ScreenshotEditor(Clone)/Canvas/Cancel(Clone)"));
                Assert.True(FrameLoop.RunUntil(() => Shown("ScreenshotEditor(Clone)") == null, 20), "the screenshot editor stays");

                // a window's connection widget is up, its warning hidden while connected
                Program.Click(Reach(Overlay + "MainMenuButton"));
                Program.Click(MenuEntry("My teams"));
                Reach(Overlay + "ServerConnectionStateWidgetBottomCenter");
                // The widget's warning view stays hidden while the connection is up.
                Assert.Null(Shown(Overlay + "ServerConnectionStateWidgetBottomCenter/View"));

                // the server goes away: the window, which needs the signed-in connection, closes
                fixture.StopServer();
                try
                {
                    Assert.True(FrameLoop.RunUntil(() => Shown(Overlay + "Teams(Clone)") == null, 30), "the teams window stays without the server");
                }
                finally
                {
                    fixture.StartServer();
                }
                // Waits for the connector to sign in again before signing out.
                Assert.True(FrameLoop.RunUntil(() => Root.Root.ServerConnector.State.Value == IxvoNo.DTS.Enums.ConnectionState.Online, 30), "no sign-in again");
            }
            finally
            {
                team.externalRendererEnabled = false;
            }
            Program.Click(Reach(Overlay + "MainMenuButton"));
            SignOutFromTheMainMenu();
        }

        [Fact]
        public void AListShowsAPageOfRowsAndScrollingToItsEndShowsTheNext()
        {
            int perPage = Root.Root.GlobalConfig.maxElementsCountInCollectionWindow;
            // perPage + 10 extra teams, with two-digit names such as "Bulk Team 07", so more than
            // a page exists.
            var bulk = Enumerable.Range(0, perPage + 10).Select(i => AddTeam($"Bulk Team {i:00}")).ToList();
            try
            {
                OpenFromTheMainMenu("My teams", "Teams");
                // the create-new tile counts in the page
                Assert.True(FrameLoop.RunUntil(() => Names("Teams").Count == perPage - 1, 20), "a page shows " + Names("Teams").Count);
                // A normalized position of zero is the end of the scroll, which should load the
                // next page.
                Program.Find(Content("Teams")).GetComponent<UnityEngine.UI.ScrollRect>().normalizedPosition = Vector2.zero;
                // More than perPage + 10 names cannot fit in a single page, so a second page has
                // been added.
                Assert.True(FrameLoop.RunUntil(() => Names("Teams").Count > perPage + 10, 20), "two pages show " + Names("Teams").Count);
                CloseAndSignOut();
            }
            finally
            {
                // Removed in the finally, so the bulk teams cannot spill into other tests' lists.
                lock (fixture.State) foreach (var team in bulk) fixture.State.teams.Remove(team.id);
            }
        }
    }
}
