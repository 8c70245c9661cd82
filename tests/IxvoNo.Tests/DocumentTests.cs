/*
 * Drives the player's UI the way a user would: it clicks objects found by their paths in the
 * scene, then waits frame by frame with FrameLoop.RunUntil for the expected result. Each check
 * looks at both sides: the client (the open document, the scene's revision data, the placed
 * products) and the server state held by the shared fixture. Every read or write of that state
 * happens under a lock on it. Each test signs in through the main menu and ends by signing out.
 * Documents a test puts straight into the server state are removed in finally, because the
 * fixture's state is shared with the other tests of the collection.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Program = IxvoNo.Player.Program;
using static IxvoNo.Tests.PlayerStartTests;

namespace IxvoNo.Tests
{
    /// <summary>The document in the scene, driven through the player: its menu, saving, renaming, opening, creating and
    /// closing, signed in as the seeded administrator.</summary>
    [Collection("Player")]
    public class DocumentTests
    {
        /// <summary>
        /// The player fixture of the "Player" collection, shared by these tests; its State is the
        /// server's data.
        /// </summary>
        private readonly PlayerFixture fixture;

        public DocumentTests(PlayerFixture fixture) => this.fixture = fixture;

        /// <summary>
        /// Paths of UI objects in the scene; "(Clone)" is the name Unity gives to an instantiated
        /// prefab.
        /// </summary>
        private const string Options = "OptionsMenu(Clone)/Canvas/";
        private const string Items = Options + "FullPanel/Items/";
        private const string NameInput = Items + "TitledInput(Clone)/Input";
        private const string DocumentForm = "Document(Clone)/Canvas/";
        private const string RenamePopup = "RenameOrSaveAsNew(Clone)/OneColumnPopup(Clone)/Panel/";

        /// <summary>
        /// Null while no document is open. The tests check this after cancelling a new document and
        /// after deleting the open one.
        /// </summary>
        private static Guid? Opened => Core.Core.Scenario.OpenedDocumentId;
        private static IxvoNo.DTS.Products.RevisionData Scene => BelnoMex.Core.SceneController.GetCurrent();

        /// <summary>
        /// Counts the documents on the server, under the fixture's lock.
        /// </summary>
        private int DocumentsCount() { lock (fixture.State) return fixture.State.documents.Count; }

        /// <summary>
        /// False both when the document is not on the server and when it has no revision yet.
        /// </summary>
        private bool HasRevisions(Guid id) { lock (fixture.State) return fixture.State.documents.TryGetValue(id, out var document) && document.revisionIds.Count > 0; }

        private bool OnServer(Guid id) { lock (fixture.State) return fixture.State.documents.ContainsKey(id); }

        /// <summary>
        /// Signs in, opens the main menu, picks the given entry and waits for the documents window.
        /// </summary>
        private void OpenTheDocumentsWindow(string entry)
        {
            SignInAndOpenTheMainMenu();
            Program.Click(MenuEntry(entry));
            Reach(Overlay + "Documents(Clone)");
        }

        /// <summary>From the documents window, a new document: it is made on the server and opened with its full menu.</summary>
        private Guid CreateANewDocument()
        {
            // The count is taken before the click, so the wait below can check that exactly one
            // document was added.
            int count = DocumentsCount();
            Program.Click(Reach(Overlay + "CreateNewDocumentButton"));
            // All three conditions must hold together: the document exists on the server, it is
            // open, and its menu's name field can be typed into. That makes Opened.Value below
            // non-null.
            Assert.True(FrameLoop.RunUntil(() => DocumentsCount() == count + 1 && Opened != null && Interactable(NameInput), 20), "the new document is not opened with its menu");
            return Opened.Value;
        }

        /// <summary>A new document from the documents window, named in its menu and accepted (the menu's Accept saves).</summary>
        private Guid ANewDocumentNamed(string name)
        {
            OpenTheDocumentsWindow("All documents");
            var document = CreateANewDocument();
            // Typing into the menu's name field only works because CreateANewDocument has waited
            // for that field.
            Program.Type(Program.Find(NameInput), name);
            AcceptTheMenu();
            return document;
        }

        private static void OpenTheMenu()
        {
            Program.Click(Reach(DocumentForm + "DocumentOptions"));
            // The menu counts as open once its name field is interactable.
            Assert.True(FrameLoop.RunUntil(() => Interactable(NameInput), 20), "the document's menu does not come");
        }

        private static void AcceptTheMenu()
        {
            Program.Click(Program.Find(Options + "Accept(Clone)"));
            // Accepted once the menu's items are gone and the form shows the document's name
            // again.
            Assert.True(FrameLoop.RunUntil(() => Shown(Items) == null && Shown(DocumentForm + "DocumentName") != null, 20), "the menu stays");
        }

        private static void SignOutFromTheDocument()
        {
            // The main menu is opened from the overlay before the shared sign-out step.
            Program.Click(Reach(Overlay + "MainMenuButton"));
            SignOutFromTheMainMenu();
        }

        [Fact]
        public void ANewDocumentOpensWithItsMenuAndItsCancelDeletesItAndGoesBackToTheList()
        {
            OpenTheDocumentsWindow("All documents");
            var created = CreateANewDocument();
            // A new document starts with an empty scene.
            Assert.Empty(Scene.products);
            Assert.True(FrameLoop.RunUntil(() => Shown(Overlay + "Documents(Clone)") == null, 20), "the documents window stays over the new document");

            Program.Click(Program.Find(Options + "Cancel(Clone)"));
            // Cancelling the new document's first menu removes it from the server and returns to
            // the documents list.
            Assert.True(FrameLoop.RunUntil(() => !OnServer(created) && Shown(Overlay + "Documents(Clone)") != null, 20), "the new document is not deleted or the list does not come back");
            Assert.Null(Opened);
            Program.Click(Reach(Overlay + "MainMenuButton"));
            SignOutFromTheMainMenu();
        }

        [Fact]
        public void TheDocumentsMenuRenamesItAndChangesTheSceneAndItsCancelLeavesTheSceneAsItWas()
        {
            ANewDocumentNamed("Showroom");
            Assert.Equal("Showroom", TextOf(DocumentForm + "DocumentName"));

            OpenTheMenu();
            var before = Scene;
            Program.Type(Program.Find(Items + "Slider(Clone)/ValueRow/Value"), "40");
            // The slider's value of 40 becomes a skybox brightness of 0.4, which is 40 divided by
            // 100.
            Assert.Equal(0.4f, Scene.skyboxBrightness, 3);
            // the light (not a part of the document: Cancel leaves it)
            var light = UnityEngine.Object.FindObjectsOfType<Light>().First();
            float authored = light.intensity;
            Program.Type(Program.Find(Items + "Slider(Clone)[1]/ValueRow/Value"), "50");
            // At 50 the light shines at half its authored intensity; for example, an authored 1.2
            // becomes 0.6.
            Assert.Equal(authored / 2, light.intensity, 3);
            // Set back to 100, since Cancel does not restore the light and later tests would
            // otherwise see it at half intensity.
            Program.Type(Program.Find(Items + "Slider(Clone)[1]/ValueRow/Value"), "100");
            Program.Click(Program.Find(Items + "MeasurementUnitSwitcher(Clone)/Feet"));
            Assert.Equal(BelnoMex.Common.MeasurementUnits.Feet, BelnoMex.Core.MetaController.GetMeasurementUnit());
            // the floor's material from the list that the selector opens
            Program.Click(Reach(Items + "MaterialSelector(Clone)"));
            // The second option of the list; the wait below expects it to be the oak floor.
            Program.Click(Reach("BelnoMex.UI.Windows/OptionsListPopup(Clone)/Options/OptionWithPreviewButton(Clone)[1]"));
            Assert.True(FrameLoop.RunUntil(() => Scene.floorMaterial == "Oak", 20), "the floor's material is not changed");
            Assert.True(FrameLoop.RunUntil(() => TextOf(Items + "MaterialSelector(Clone)/Unity6FallbackText") == "Floor: Oak", 20));
            Program.Click(Program.Find(Items + "ToggleIxvoNoVerticalLayoutGreenBackground(Clone)"));
            Assert.False(Scene.floorEnabled);
            // With the floor switched off, the material selector is taken out of the menu.
            Assert.True(FrameLoop.RunUntil(() => Shown(Items + "MaterialSelector(Clone)") == null, 20), "the floor's material is offered with the floor off");

            Program.Click(Program.Find(Options + "Cancel(Clone)"));
            Assert.True(FrameLoop.RunUntil(() => Shown(Items) == null, 20), "the menu stays");
            var after = Scene;
            // Cancel must undo the floor switch, the floor material, the brightness and the
            // measurement unit, and keep the name accepted earlier.
            Assert.Equal((before.floorEnabled, before.floorMaterial, before.skyboxBrightness, (Guid)before.measurementUnitId, "Showroom"),
                (after.floorEnabled, after.floorMaterial, after.skyboxBrightness, (Guid)after.measurementUnitId, after.name));
            SignOutFromTheDocument();
        }

        [Fact]
        public void AnotherNameOffersToRenameOrToSaveAsANewDocument()
        {
            var original = ANewDocumentNamed("Original");

            OpenTheMenu();
            Program.Type(Program.Find(NameInput), "Renamed");
            // A different name in the menu brings up the rename-or-save-as-new popup; its first
            // button renames the document in place.
            Program.Click(Reach(RenamePopup + "CenteredButton(Clone)"));
            Assert.True(FrameLoop.RunUntil(() => Shown(RenamePopup) == null, 20), "the popup stays");
            // Renaming keeps the same document open under the new name.
            Assert.Equal(("Renamed", original), (Scene.name, Opened.Value));

            int count = DocumentsCount();
            Program.Type(Program.Find(NameInput), "Copy");
            Assert.Equal("Save as new", TextOf(RenamePopup + "CenteredButton(Clone)[1]/Label"));
            Program.Click(Program.Find(RenamePopup + "CenteredButton(Clone)[1]"));
            // "Save as new" opens a different document, and the wait lasts until that document has
            // its revision on the server.
            Assert.True(FrameLoop.RunUntil(() => Opened != null && Opened != original && HasRevisions(Opened.Value), 20), "no new document is opened");
            Assert.Equal(count + 1, DocumentsCount());
            lock (fixture.State)
            {
                var copy = fixture.State.documents[Opened.Value];
                Assert.Equal("Copy", fixture.State.revisions[copy.revisionIds.Last()].name);
                // The original document is still on the server next to the copy.
                Assert.True(fixture.State.documents.ContainsKey(original));
            }
            // The copy opens with its menu, which is accepted so that the test can sign out from
            // the document form.
            Assert.True(FrameLoop.RunUntil(() => Interactable(NameInput), 20), "the copy's menu does not come");
            AcceptTheMenu();
            SignOutFromTheDocument();
        }

        /// <summary>
        /// Uses the indexer, so it throws when the document is not on the server.
        /// </summary>
        private int RevisionsCount(Guid id) { lock (fixture.State) return fixture.State.documents[id].revisionIds.Count; }

        /// <summary>The products on the scene whose options are all set.</summary>
        private static int Placed() =>
            UnityEngine.Object.FindObjectsOfType<IxvoNo.SceneControllers.ProductController>().Count(product => product.gameObject.activeInHierarchy && product.AllOptions.All(option => !option.HasUnsetValue));

        /// <summary>Waits for the products bank to have the shelf's bundle (it updates its bundles at each sign-in).</summary>
        private static void BankHasTheShelf()
        {
            bool ready = false;
            // Asks the bank for just the shelf's bundle and marks the promise's completion in a
            // flag the wait below reads.
            Core_old.GetProductsBank().PrepareProducts(new System.Collections.Generic.List<Guid> { new Guid("a1b2c3d4-0001-4000-8000-000000000001") }).Done(() => ready = true);
            Assert.True(FrameLoop.RunUntil(() => ready, 20), "the products bank does not get the shelf's bundle");
        }

        /// <summary>From the Document form, the catalogue's product of that name.</summary>
        internal static void PlaceAProduct(string name)
        {
            // Counted first, so the final wait can expect exactly one more placed product.
            int placed = Placed();
            BankHasTheShelf();
            Program.Click(Reach(DocumentForm + "ChooseProductForPlace"));
            // the category that holds it (not the recent ones)
            var categories = Reach("ProductsList(Clone)/Canvas/LeftPanel/Categories").transform;
            Assert.True(FrameLoop.RunUntil(() => categories.GetComponentsInChildren<IxvoNo.uGUIForms.Controls.ProductsListCategory>().Any(category => category.label.text == "Furniture"), 20), "no category Furniture");
            var furniture = categories.GetComponentsInChildren<IxvoNo.uGUIForms.Controls.ProductsListCategory>().First(category => category.label.text == "Furniture");
            // Clicked only when the category is not already on.
            if (!furniture.isOn) Program.Click(furniture.gameObject);
            const string List = "ProductsList(Clone)/Canvas/Products/List";
            // (once the bank has its bundle: the product's thumbnail shows)
            GameObject Element() => Shown(List)?.GetComponentsInChildren<TMPro.TMP_Text>().FirstOrDefault(text => text.text == name)?.transform.parent.gameObject;
            Assert.True(FrameLoop.RunUntil(() => Element()?.transform.Find("Preview").GetComponent<UnityEngine.UI.RawImage>().texture != null, 20), "the catalogue does not show " + name);
            var element = Element();
            // The entry is looked up again after the wait, so the click goes to the entry whose
            // thumbnail has loaded.
            Program.Click(element);
            // Placed once the scene holds one more product with every option set and the catalogue
            // has closed.
            Assert.True(FrameLoop.RunUntil(() => Placed() == placed + 1 && Shown("ProductsList(Clone)") == null, 20), name + " is not placed");
        }

        [Fact]
        public void SavingAChangedSceneMakesARevisionAndSavingItUnchangedSendsNothing()
        {
            OpenTheDocumentsWindow("All documents");
            var document = CreateANewDocument();
            AcceptTheMenu();
            PlaceAProduct("Shelf 120");
            // Taken before the click, so it is a lower bound for the revision's save time.
            long before = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            Program.Click(Reach(DocumentForm + "SaveButton(Clone)"));
            Assert.True(FrameLoop.RunUntil(() => RevisionsCount(document) == 1 && TextOf(DocumentForm + "DocumentInfo").StartsWith("Saved "), 20), "not saved");
            Assert.Single(Scene.products);
            // the revision holds the save's time, which the form shows
            long saved = DateTimeOffset.Parse(LastRevision(document).GetProperty("SaveTimeStampUTC").GetString()).ToUnixTimeSeconds();
            // The saved time, in whole seconds, must lie between the click and now.
            Assert.InRange(saved, before, DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            // The form shows the save time converted to local time, after the word "Saved ".
            Assert.True(FrameLoop.RunUntil(() => TextOf(DocumentForm + "DocumentInfo") == "Saved " + DateTimeOffset.FromUnixTimeSeconds(saved).DateTime.ToLocalTime(), 20), "the form shows " + TextOf(DocumentForm + "DocumentInfo"));

            // unchanged: nothing goes to the server
            Program.Click(Reach(DocumentForm + "SaveButton(Clone)"));
            // Twenty frames give a save that should send nothing the time to show whether it would
            // create a revision anyway.
            for (int i = 0; i < 20; i++) FrameLoop.RunFrame();
            Assert.Equal(1, RevisionsCount(document));
            // The button stays usable after the unchanged save.
            Assert.True(Interactable(DocumentForm + "SaveButton(Clone)"));
            SignOutFromTheDocument();
        }

        private const string Grid = Overlay + "Documents(Clone)/Grid/List/Content";

        /// <summary>The row of the documents window that shows that name, once it is there.</summary>
        private static GameObject ListedName(string name)
        {
            // Only texts under an object named "Name" count, and the row is their grandparent.
            // Found runs again after the wait, to return the row as it is at that point.
            GameObject Found() => Shown(Grid)?.GetComponentsInChildren<TMPro.TMP_Text>().FirstOrDefault(text => text.text == name && text.transform.parent.name == "Name")?.transform.parent.parent.gameObject;
            Assert.True(FrameLoop.RunUntil(() => Found() != null, 20), "the documents window does not list " + name);
            return Found();
        }

        /// <summary>
        /// Id of the seeded document, the one its user last opened.
        /// </summary>
        private static readonly Guid Seeded = new Guid("e1f2a3b4-0001-4000-8000-000000000001");

        /// <summary>The JSON of the document's last revision on the server.</summary>
        private System.Text.Json.JsonElement LastRevision(Guid id)
        {
            // Takes the last entry of the document's revisionIds as its latest revision, and
            // parses that revision's JSON while the lock is held.
            lock (fixture.State) return System.Text.Json.JsonDocument.Parse(fixture.State.revisions[fixture.State.documents[id].revisionIds.Last()].json).RootElement;
        }

        /// <summary>The products of the document's last revision on the server.</summary>
        private int SavedProducts(Guid id) => LastRevision(id).GetProperty("ProductsArrangement").GetArrayLength();

        [Fact]
        public void TheSeededDocumentIsListedInMyAndAllDocumentsAndOpeningItLoadsItsProducts()
        {
            // (the user's latest document: the first sign-in opens it, while the products bank updates its bundles)
            OpenTheDocumentsWindow("My documents");
            // The seeded document is listed under "My documents" as well as under "All documents".
            ListedName("Showroom Demo");
            Program.Click(Reach(Overlay + "MainMenuButton"));
            Program.Click(MenuEntry("All documents"));
            Program.Click(ListedName("Showroom Demo"));
            // Opening it loads both of its products, then closes the documents window.
            Assert.True(FrameLoop.RunUntil(() => Opened == Seeded && Placed() == 2 && Shown(Overlay + "Documents(Clone)") == null, 20), "the seeded document is not opened with its products");
            Assert.True(FrameLoop.RunUntil(() => TextOf(DocumentForm + "DocumentName") == "Showroom Demo", 20), "the document form does not name it");
            // its floor as loaded: the floor's renderer has the oak material
            var floor = UnityEngine.Object.FindObjectOfType<IxvoNo.SceneControllers.SceneFloorController>().MaterialSelector.TargetRenderer;
            // StartsWith, so a suffix that Unity adds to the material's name does not break the
            // check.
            Assert.StartsWith("Oak", floor.sharedMaterial.name);
            Assert.Equal(2, SavedProducts(Seeded));
            SignOutFromTheDocument();
        }

        /// <summary>A document of the user's team on the server, with a revision of that JSON (or none); removed again by the test.</summary>
        private Guid AddADocument(string revisionJson)
        {
            var id = Guid.NewGuid();
            lock (fixture.State)
            {
                var seeded = fixture.State.documents[Seeded];
                // Client, creator and dates are copied from the seeded document, so the new one
                // belongs to the same client and is listed for the same user.
                var document = new IxvoNo.Server.ServerState.Document { id = id, clientId = seeded.clientId, creatorId = seeded.creatorId, createdDate = seeded.createdDate, lastModifiedDate = seeded.createdDate };
                if (revisionJson != null)
                {
                    var revision = new IxvoNo.Server.ServerState.Revision { id = Guid.NewGuid(), documentId = id, authorId = seeded.creatorId, name = "Missing Stool", description = "", json = revisionJson };
                    fixture.State.revisions[revision.id] = revision;
                    document.revisionIds.Add(revision.id);
                }
                fixture.State.documents[id] = document;
                // Adding the id to the client's documentIds is what makes the documents window
                // list it.
                fixture.State.clients[seeded.clientId].documentIds.Add(id);
            }
            return id;
        }

        private void RemoveTheDocument(Guid id)
        {
            lock (fixture.State)
            {
                // Undoes both places where AddADocument registered the document: the client's list
                // and the documents map.
                fixture.State.clients[fixture.State.documents[Seeded].clientId].documentIds.Remove(id);
                fixture.State.documents.Remove(id);
            }
        }

        /// <summary>The documents window's row of that document, once it is listed.</summary>
        private static IxvoNo.UI.Elements.CompositionSystem.DocumentInfo.InfoRoot ListedRow(Guid id)
        {
            // Rows without an existing document are skipped by the null-conditional and never
            // match.
            IxvoNo.UI.Elements.CompositionSystem.DocumentInfo.InfoRoot Found() => Shown(Grid)?.GetComponentsInChildren<IxvoNo.UI.Elements.CompositionSystem.DocumentInfo.InfoRoot>().FirstOrDefault(row => row.InitData.existing?.documentId == id);
            Assert.True(FrameLoop.RunUntil(() => Found() != null, 20), "the documents window does not list " + id);
            return Found();
        }

        [Fact]
        public void ADocumentWithNoRevisionIsNotOpenedFromTheList()
        {
            // No revision JSON, so the document has an empty revisionIds list.
            var document = AddADocument(null);
            try
            {
                OpenTheDocumentsWindow("All documents");
                var row = ListedRow(document);
                // (its row, once the window asked for its revision, stands empty)
                Assert.True(FrameLoop.RunUntil(() => row.InitData.empty.HasValue, 20), "the row of the document without a revision does not stand empty");
                Program.Click(row.gameObject);
                // Twenty frames give the list time to open the document, if it were going to.
                for (int i = 0; i < 20; i++) FrameLoop.RunFrame();
                Assert.NotEqual(document, Opened);
                Assert.NotNull(Shown(Overlay + "Documents(Clone)"));
            }
            finally { RemoveTheDocument(document); }
            Program.Click(Reach(Overlay + "MainMenuButton"));
            SignOutFromTheMainMenu();
        }

        [Fact]
        public void OpeningADocumentWithAProductThatTheBankLacksLoadsTheOthersAndNamesIt()
        {
            // the seeded revision with its second shelf as Stool 40 (a product without a bundle)
            const string Shelf = "a1b2c3d4-0001-4000-8000-000000000001", Stool = "a1b2c3d4-0003-4000-8000-000000000003";
            string json;
            lock (fixture.State) json = fixture.State.revisions[fixture.State.documents[Seeded].revisionIds.First()].json;
            // LastIndexOf finds the shelf id's second occurrence; removing it and inserting the
            // stool id at the same index replaces only that one, so the first shelf stays.
            int second = json.LastIndexOf(Shelf, StringComparison.Ordinal);
            // The revision's name is also changed, so the new document cannot be mistaken for the
            // seeded one.
            var document = AddADocument(json.Remove(second, Shelf.Length).Insert(second, Stool).Replace("\"Name\":\"Showroom Demo\"", "\"Name\":\"Missing Stool\""));
            try
            {
                OpenTheDocumentsWindow("All documents");
                Program.Click(ListedRow(document).gameObject);
                const string Message = "MessageOK(Clone)";
                // The document still opens with its one loadable product, and a message box
                // reports the missing one.
                Assert.True(FrameLoop.RunUntil(() => Opened == document && Placed() == 1 && Shown(Message) != null, 20), "the document is not opened with its other product, or the missing one is not reported");
                // The message names the missing product by its id.
                Assert.Contains(Shown(Message).GetComponentsInChildren<TMPro.TMP_Text>(), text => text.text == "The product " + Stool + " can't be loaded");
                Program.Click(Program.Find(Message + "/OneColumnPopup(Clone)/Panel/DottedButton(Clone)"));
                // (the seeded document as the last one again: the next sign-in reopens it)
                Program.Click(Reach(Overlay + "MainMenuButton"));
                Program.Click(MenuEntry("All documents"));
                Program.Click(ListedRow(Seeded).gameObject);
                Assert.True(FrameLoop.RunUntil(() => Opened == Seeded && Placed() == 2, 20), "the seeded document is not opened again");
            }
            finally { RemoveTheDocument(document); }
            SignOutFromTheDocument();
        }

        [Fact]
        public void AChangedSceneIsSavedByItselfOnceThePeriodHasPassedSinceTheLastSave()
        {
            var document = ANewDocumentNamed("Autosaved");
            // Accepting the named document's menu already saves its first revision.
            Assert.True(FrameLoop.RunUntil(() => RevisionsCount(document) == 1, 20), "not saved");
            PlaceAProduct("Shelf 120");
            for (int i = 0; i < 10; i++) FrameLoop.RunFrame();
            // Ten frames after the change, the autosave period has not passed yet, so there is
            // still one revision.
            Assert.Equal(1, RevisionsCount(document));
            // the last save, set back by the autosave's period
            var ui = UnityExtensions.NodeSystem.NodesController.GetExistingNode<NodeSystem.Nodes.UI>();
            // The UI node keeps the last save's time in a private field, which is read through
            // reflection.
            var lastSave = typeof(NodeSystem.Nodes.UI).GetField("lastDocumentSaveTimeUTC", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            // Moves the last save one second further back than the period; with a period of 60
            // seconds, for example, it becomes 61 seconds ago, so the next check sees the period
            // as passed.
            lastSave.SetValue(ui, DateTime.UtcNow.AddSeconds(-IxvoNo.Data.Defaults.DocumentAutosavePeriodInSeconds - 1));
            Assert.True(FrameLoop.RunUntil(() => RevisionsCount(document) == 2, 20), "not saved by itself");
            SignOutFromTheDocument();
        }

        [Fact]
        public void SigningInAgainReopensTheLastDocumentAndDeletingTheOpenDocumentLeavesNoneOpen()
        {
            var document = ANewDocumentNamed("Closing");
            Program.Click(Reach(DocumentForm + "SaveButton(Clone)"));
            // Waits until the document has exactly one revision on the server.
            Assert.True(FrameLoop.RunUntil(() => RevisionsCount(document) == 1, 20), "not saved");
            SignOutFromTheDocument();
            SignInAndOpenTheMainMenu();
            // The next sign-in reopens the last document without any click.
            Assert.True(FrameLoop.RunUntil(() => Opened == document, 20), "the last document is not reopened");

            Program.Click(MenuEntry("All documents"));
            ListedName("Closing");
            // The delete tool is chosen first, so clicking the row below selects it for deletion
            // instead of opening it.
            Program.Click(Reach(Overlay + "DeleteWidgetBottomCenter"));
            Program.Click(ListedName("Closing"));
            Program.Click(Reach(Overlay + "DeleteConfirmation(Clone)/ConfirmButton"));
            // Deleting the open document removes it from the server and leaves no document open.
            Assert.True(FrameLoop.RunUntil(() => !OnServer(document) && Opened == null, 20), "the deleted document stays open");
            Program.Click(Reach(Overlay + "MainMenuButton"));
            SignOutFromTheMainMenu();
        }
    }
}
