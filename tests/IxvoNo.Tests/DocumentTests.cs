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
        private readonly PlayerFixture fixture;

        public DocumentTests(PlayerFixture fixture) => this.fixture = fixture;

        private const string Options = "OptionsMenu(Clone)/Canvas/";
        private const string Items = Options + "FullPanel/Items/";
        private const string NameInput = Items + "TitledInput(Clone)/Input";
        private const string DocumentForm = "Document(Clone)/Canvas/";
        private const string RenamePopup = "RenameOrSaveAsNew(Clone)/OneColumnPopup(Clone)/Panel/";

        private static Guid? Opened => Core.Core.Scenario.OpenedDocumentId;
        private static IxvoNo.DTS.Products.RevisionData Scene => BelnoMex.Core.SceneController.GetCurrent();

        private int DocumentsCount() { lock (fixture.State) return fixture.State.documents.Count; }

        private bool HasRevisions(Guid id) { lock (fixture.State) return fixture.State.documents.TryGetValue(id, out var document) && document.revisionIds.Count > 0; }

        private bool OnServer(Guid id) { lock (fixture.State) return fixture.State.documents.ContainsKey(id); }

        private void OpenTheDocumentsWindow(string entry)
        {
            SignInAndOpenTheMainMenu();
            Program.Click(MenuEntry(entry));
            Reach(Overlay + "Documents(Clone)");
        }

        /// <summary>From the documents window, a new document: it is made on the server and opened with its full menu.</summary>
        private Guid CreateANewDocument()
        {
            int count = DocumentsCount();
            Program.Click(Reach(Overlay + "CreateNewDocumentButton"));
            Assert.True(FrameLoop.RunUntil(() => DocumentsCount() == count + 1 && Opened != null && Interactable(NameInput), 20), "the new document is not opened with its menu");
            return Opened.Value;
        }

        private static void OpenTheMenu()
        {
            Program.Click(Reach(DocumentForm + "DocumentOptions"));
            Assert.True(FrameLoop.RunUntil(() => Interactable(NameInput), 20), "the document's menu does not come");
        }

        private static void AcceptTheMenu()
        {
            Program.Click(Program.Find(Options + "Accept(Clone)"));
            Assert.True(FrameLoop.RunUntil(() => Shown(Items) == null && Shown(DocumentForm + "DocumentName") != null, 20), "the menu stays");
        }

        private static void SignOutFromTheDocument()
        {
            Program.Click(Reach(Overlay + "MainMenuButton"));
            SignOutFromTheMainMenu();
        }

        [Fact]
        public void ANewDocumentOpensWithItsMenuAndItsCancelDeletesItAndGoesBackToTheList()
        {
            OpenTheDocumentsWindow("All documents");
            var created = CreateANewDocument();
            Assert.Empty(Scene.products);
            Assert.True(FrameLoop.RunUntil(() => Shown(Overlay + "Documents(Clone)") == null, 20), "the documents window stays over the new document");

            Program.Click(Program.Find(Options + "Cancel(Clone)"));
            Assert.True(FrameLoop.RunUntil(() => !OnServer(created) && Shown(Overlay + "Documents(Clone)") != null, 20), "the new document is not deleted or the list does not come back");
            Assert.Null(Opened);
            Program.Click(Reach(Overlay + "MainMenuButton"));
            SignOutFromTheMainMenu();
        }

        [Fact]
        public void TheDocumentsMenuRenamesItAndChangesTheSceneAndItsCancelLeavesTheSceneAsItWas()
        {
            OpenTheDocumentsWindow("All documents");
            CreateANewDocument();
            Program.Type(Program.Find(NameInput), "Showroom");
            AcceptTheMenu();
            Assert.Equal("Showroom", TextOf(DocumentForm + "DocumentName"));

            OpenTheMenu();
            var before = Scene;
            Program.Type(Program.Find(Items + "Slider(Clone)/ValueRow/Value"), "40");
            Assert.Equal(0.4f, Scene.skyboxBrightness, 3);
            // the light (not a part of the document: Cancel leaves it)
            var light = UnityEngine.Object.FindObjectsOfType<Light>().First();
            float authored = light.intensity;
            Program.Type(Program.Find(Items + "Slider(Clone)[1]/ValueRow/Value"), "50");
            Assert.Equal(authored / 2, light.intensity, 3);
            Program.Type(Program.Find(Items + "Slider(Clone)[1]/ValueRow/Value"), "100");
            Program.Click(Program.Find(Items + "MeasurementUnitSwitcher(Clone)/Feet"));
            Assert.Equal(BelnoMex.Common.MeasurementUnits.Feet, BelnoMex.Core.MetaController.GetMeasurementUnit());
            // the floor's material from the list that the selector opens
            Program.Click(Reach(Items + "MaterialSelector(Clone)"));
            Program.Click(Reach("BelnoMex.UI.Windows/OptionsListPopup(Clone)/Options/OptionWithPreviewButton(Clone)[1]"));
            Assert.True(FrameLoop.RunUntil(() => Scene.floorMaterial == "Oak", 20), "the floor's material is not changed");
            Assert.True(FrameLoop.RunUntil(() => TextOf(Items + "MaterialSelector(Clone)/Unity6FallbackText") == "Floor: Oak", 20));
            Program.Click(Program.Find(Items + "ToggleIxvoNoVerticalLayoutGreenBackground(Clone)"));
            Assert.False(Scene.floorEnabled);
            Assert.True(FrameLoop.RunUntil(() => Shown(Items + "MaterialSelector(Clone)") == null, 20), "the floor's material is offered with the floor off");

            Program.Click(Program.Find(Options + "Cancel(Clone)"));
            Assert.True(FrameLoop.RunUntil(() => Shown(Items) == null, 20), "the menu stays");
            var after = Scene;
            Assert.Equal((before.floorEnabled, before.floorMaterial, before.skyboxBrightness, (Guid)before.measurementUnitId, "Showroom"),
                (after.floorEnabled, after.floorMaterial, after.skyboxBrightness, (Guid)after.measurementUnitId, after.name));
            SignOutFromTheDocument();
        }

        [Fact]
        public void AnotherNameOffersToRenameOrToSaveAsANewDocument()
        {
            OpenTheDocumentsWindow("All documents");
            var original = CreateANewDocument();
            Program.Type(Program.Find(NameInput), "Original");
            AcceptTheMenu();

            OpenTheMenu();
            Program.Type(Program.Find(NameInput), "Renamed");
            Program.Click(Reach(RenamePopup + "CenteredButton(Clone)"));
            Assert.True(FrameLoop.RunUntil(() => Shown(RenamePopup) == null, 20), "the popup stays");
            Assert.Equal(("Renamed", original), (Scene.name, Opened.Value));

            int count = DocumentsCount();
            Program.Type(Program.Find(NameInput), "Copy");
            Assert.Equal("Save as new", TextOf(RenamePopup + "CenteredButton(Clone)[1]/Label"));
            Program.Click(Program.Find(RenamePopup + "CenteredButton(Clone)[1]"));
            Assert.True(FrameLoop.RunUntil(() => Opened != null && Opened != original && HasRevisions(Opened.Value), 20), "no new document is opened");
            Assert.Equal(count + 1, DocumentsCount());
            lock (fixture.State)
            {
                var copy = fixture.State.documents[Opened.Value];
                Assert.Equal("Copy", fixture.State.revisions[copy.revisionIds.Last()].name);
                Assert.True(fixture.State.documents.ContainsKey(original));
            }
            Assert.True(FrameLoop.RunUntil(() => Interactable(NameInput), 20), "the copy's menu does not come");
            AcceptTheMenu();
            SignOutFromTheDocument();
        }
    }
}
