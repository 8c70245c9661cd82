/*
 * Places catalogue products in the open document and edits them with simulated pointer presses,
 * drags and key chords. The results are checked through the options menu's quick panel and the
 * products' transforms. Screen points come from projecting a product's collider or a handler
 * through the scene camera, with the camera controller's raycast confirming that the pointer would
 * hit it; StillCamera must pass before such points are taken. Press keeps consecutive presses at
 * least 0.35 s apart using a static timestamp. Each test ends by clearing the scene and signing
 * out, and Dispose deletes whatever a failed test left placed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using IxvoNo.SceneControllers;
using IxvoNo.uGUIForms;
using UnityEngine;
using Xunit;
using Program = IxvoNo.Player.Program;
using static IxvoNo.Tests.PlayerStartTests;

namespace IxvoNo.Tests
{
    /// <summary>Placed products selected and edited on the scene, through the player's pointer and keys as a user does
    /// it: the pointer goes to the click-through form behind the forms, at the screen points where the camera shows
    /// the products and their handles. Each test leaves the scene empty and signs out.</summary>
    [Collection("Player")]
    public class SceneEditingTests : IDisposable
    {
        /// <summary>
        /// Every press on the scene is sent to this click-through form, at a screen point.
        /// </summary>
        private const string ClickThrough = "Core_old/UIController(Clone)/FormsRootBehind/ClickThrough(Clone)";
        private const string Quick = "OptionsMenu(Clone)/Canvas/QuickPanel/Items/";
        private const string Title = Quick + "Header(Clone)/Title", Rotation = Quick + "RotationHandler(Clone)/Input";
        private const string GroupButton = Quick + "SimpleButton(Clone)", Footer = Quick + "SmallButtonsFooterHandler(Clone)/";
        /// <summary>
        /// A screen point where a tap hits no product. The tests use it to clear the selection,
        /// after which the menu's title reads "Scene settings".
        /// </summary>
        private static readonly Vector2 Sky = new Vector2(100, 1000);

        /// <summary>
        /// The fixture parameter lets xUnit hand over the collection's player; it is not kept.
        /// </summary>
        public SceneEditingTests(PlayerFixture fixture) { }

        /// <summary>A test that failed midway leaves no product behind for the tests that follow.</summary>
        public void Dispose()
        {
            // && binds tighter than ||, so this returns when nothing is placed, or when neither
            // the quick panel's footer nor its title is shown.
            if (Placed().Count == 0 || Shown(Footer.TrimEnd('/')) == null && Shown(Title) == null) return;
            Program.Key(KeyCode.LeftControl, KeyCode.A);
            // These waits do not assert, so Dispose does not throw when the delete cannot be
            // reached.
            if (FrameLoop.RunUntil(() => Interactable(Footer + "Delete"), 10)) Program.Click(Program.Find(Footer + "Delete"));
            FrameLoop.RunUntil(() => Placed().Count == 0, 10);
        }

        /// <summary>The products on the scene (other tests' bare controllers, without a product's ID, are not).</summary>
        private static List<ProductController> Placed() =>
            UnityEngine.Object.FindObjectsOfType<ProductController>().Where(product => product.gameObject.activeInHierarchy && !string.IsNullOrEmpty(product.ID)).ToList();

        /// <summary>Signed in (once), from the Document form: the catalogue's product with that name is placed.</summary>
        private static ProductController Place(string name)
        {
            // Signs in only when the Document form's catalogue button is missing, so several Place
            // calls in one test share one sign-in.
            if (Shown("Document(Clone)/Canvas/ChooseProductForPlace") == null)
            {
                SignInAndOpenTheMainMenu();
                Program.Click(MenuEntry("Document"));
            }
            // A snapshot of the products already placed, used to find the new one and to check
            // that exactly one was added.
            var before = Placed();
            // The catalogue shows the products' thumbnails once the products bank is ready: until then, back and again.
            const string Button = "Document(Clone)/Canvas/ChooseProductForPlace", List = "ProductsList(Clone)/Canvas/Products/List";
            GameObject element = null;
            // A 40-second deadline across all retries; each wait inside the loop also has its own
            // limit.
            var deadline = DateTime.UtcNow.AddSeconds(40);
            while (true)
            {
                Assert.True(FrameLoop.RunUntil(() => Interactable(Button), 30), "the catalogue's button is not active");
                Program.Click(Program.Find(Button));
                // The element is the parent of the TMP text named Name whose text is the product's
                // name. Assigning it inside the lambda carries it out of the wait.
                Assert.True(FrameLoop.RunUntil(() => (element = Shown(List)?.GetComponentsInChildren<TMPro.TMP_Text>()
                    .FirstOrDefault(text => text.name == "Name" && text.text == name)?.transform.parent.gameObject) != null, 20), "no " + name);
                // A preview texture on the element means the bank is ready. Without one, the list
                // is closed and opened again.
                if (element.transform.Find("Preview").GetComponent<UnityEngine.UI.RawImage>().texture != null) break;
                Assert.True(DateTime.UtcNow < deadline, "the products bank is not ready");
                Program.Click(Program.Find("ProductsList(Clone)/Canvas/LeftPanel/Back"));
                FrameLoop.RunUntil(() => Shown("ProductsList(Clone)") == null, 20);
                // A condition that never holds turns RunUntil into a pause of frames for its limit
                // of 1 before the retry.
                FrameLoop.RunUntil(() => false, 1);
            }
            Program.Click(element);
            // The placement is complete when the count has grown by one, every option of every
            // placed product has a value, and the catalogue has closed.
            Assert.True(FrameLoop.RunUntil(() => Placed().Count == before.Count + 1 && Placed().All(p => p.AllOptions.All(o => !o.HasUnsetValue))
                && Shown("ProductsList(Clone)") == null, 20), name + " is not placed: " + Placed().Count + (Shown("ProductsList(Clone)") != null ? ", the catalogue stays" : ""));
            StillCamera();
            // The new product is the one not in the snapshot.
            return Placed().Single(product => !before.Contains(product));
        }

        /// <summary>The screen points are the camera's: once it has stopped moving (it flies to a new pose after a
        /// document opens or a render job ends).</summary>
        private static void StillCamera()
        {
            var camera = Root.Root.CameraController.SceneCamera.transform;
            var pose = (camera.position, camera.rotation);
            int still = 0;
            Assert.True(FrameLoop.RunUntil(() =>
            {
                var now = (camera.position, camera.rotation);
                // Counts consecutive frames with an unchanged position and rotation. Any change
                // resets the count to 0, and 10 still frames in a row count as stopped.
                still = now == pose ? still + 1 : 0;
                pose = now;
                return still >= 10;
            }, 30), "the camera does not stop");
        }

        /// <summary>A screen point where the pointer finds the object: the middle of its collider, or another point of
        /// it when something else is in front there.</summary>
        internal static Vector2 At(Component shown)
        {
            var bounds = shown.GetComponentInChildren<Collider>().bounds;
            // Tries the centre first, then 60% of the extent along each of the six axis
            // directions. With a centre of (0,1,0) and extents of (0.6,1,0.3), the right offset
            // tests (0.36,1,0).
            foreach (var offset in new[] { Vector3.zero, Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
            {
                var point = Root.Root.CameraController.SceneCamera.WorldToScreenPoint(bounds.center + Vector3.Scale(offset, bounds.extents) * 0.6f);
                // A point counts only when it lies in front of the camera (z > 0) and the raycast
                // hits a collider under the object's own transform.
                if (point.z > 0 && Root.Root.CameraController.Raycast(point, out RaycastHit hit) && hit.collider.transform.IsChildOf(shown.transform)) return point;
            }
            throw new InvalidOperationException(shown.name + " is not in view");
        }

        /// <summary>
        /// Shared by every test in the class. It starts at DateTime.MinValue, so the first press
        /// does not wait.
        /// </summary>
        private static DateTime lastPress;

        /// <summary>A press on the scene; presses further apart than a double click's time.</summary>
        private static void Press(Vector2 point)
        {
            // Frames keep running while the press waits, with 10 ms sleeps between them.
            while (DateTime.UtcNow < lastPress.AddSeconds(0.35)) { FrameLoop.RunFrame(); Thread.Sleep(10); }
            Program.Press(Program.Find(ClickThrough), point);
            lastPress = DateTime.UtcNow;
            // One frame runs after the press so the scene sees it before the release or the move.
            FrameLoop.RunFrame();
        }

        internal static void Tap(Vector2 point)
        {
            Press(point);
            Program.Release();
            FrameLoop.RunFrame();
        }

        /// <summary>A press on the point, moved by the offset, released.</summary>
        private static void DragOnScene(Vector2 point, Vector2 offset)
        {
            Press(point);
            // The move passes through the halfway point before the end: point (500,300) with
            // offset (-100,0) goes through (450,300) to (400,300).
            Program.Move(point + offset * 0.5f);
            Program.Move(point + offset);
            Program.Release();
            FrameLoop.RunFrame();
        }

        /// <summary>A click on the menu's control once it takes input (the menu comes in and goes out with the selection).</summary>
        private static void ClickInTheMenu(string path)
        {
            // The menu is animated in and out with the selection, so the test waits until the
            // control takes input.
            Assert.True(FrameLoop.RunUntil(() => Interactable(path), 20), "not active: " + path);
            Program.Click(Program.Find(path));
        }

        private static ProductController PlaceAndSelect(string name, string part = null)
        {
            var product = Place(name);
            // a tap while the scene is still busy with the placement finds no product: once more then, as a user would
            for (int i = 0; i < 3; i++)
            {
                // With a part name, the tap aims at that child of the product rather than at the
                // whole product.
                Tap(At(part == null ? product : product.transform.Find(part)));
                if (FrameLoop.RunUntil(() => Shown(Title) != null && TextOf(Title) == name, 5)) break;
            }
            // The final check uses a longer wait and fails with the title it found.
            ShowsTitle(name);
            return product;
        }

        private static void ShowsTitle(string title) =>
            Assert.True(FrameLoop.RunUntil(() => Shown(Title) != null && TextOf(Title) == title, 20), "the menu's title is " + (Shown(Title) != null ? TextOf(Title) : "not shown"));

        /// <summary>Everything selected and deleted by the keys; signed out.</summary>
        private static void ClearTheSceneAndSignOut()
        {
            // Ctrl+A selects every placed product, and the menu's Delete removes them all in one
            // step.
            if (Placed().Count > 0)
            {
                Program.Key(KeyCode.LeftControl, KeyCode.A);
                ClickInTheMenu(Footer + "Delete");
            }
            Assert.True(FrameLoop.RunUntil(() => Placed().Count == 0, 20), "the scene is not empty");
            Program.Click(Reach(Overlay + "MainMenuButton"));
            SignOutFromTheMainMenu();
        }

        [Fact]
        public void ClickingAPlacedProductSelectsItAndClickingTheFloorRemovesTheSelection()
        {
            var shelf = PlaceAndSelect("Shelf 120");
            Assert.NotNull(Reach("RotationRing(Clone)"));
            // Passing true includes inactive objects, so Single also proves that no second, hidden
            // menu exists.
            Assert.Single(UnityEngine.Object.FindObjectsOfType<OptionsMenu>(true)); // one menu, built whole

            Tap(Sky);
            ShowsTitle("Scene settings");
            // The rotation ring goes away with the selection.
            Assert.Null(Shown("RotationRing(Clone)"));
            ClearTheSceneAndSignOut();
        }

        private static string InputOf(string path) => Reach(path).GetComponent<UnityEngine.UI.InputField>().text;

        /// <summary>A screen point where the pointer finds the handler (on it, or a little further out), if any.</summary>
        private static Vector2? Visible(Component handler, Vector3 outwards)
        {
            // Tries the handler's own position, then points 0.1 and 0.2 world units outwards along
            // the given direction, and returns the first one whose raycast hits the handler or a
            // child of it.
            foreach (var step in new[] { 0f, 0.1f, 0.2f })
            {
                Vector2 point = Root.Root.CameraController.SceneCamera.WorldToScreenPoint(handler.transform.position + outwards.normalized * step);
                if (Root.Root.CameraController.Raycast(point, out RaycastHit hit) && hit.collider.transform.IsChildOf(handler.transform)) return point;
            }
            return null;
        }

        /// <summary>
        /// Mathf.Repeat wraps the yaw into [0, 360), so the angle differences below can be taken
        /// with DeltaAngle.
        /// </summary>
        private static float Yaw(Component product) => Mathf.Repeat(product.transform.eulerAngles.y, 360f);

        [Fact]
        public void TheRingTheScaleHandlersAndTheRotationFieldTransformTheSelection()
        {
            var shelf = PlaceAndSelect("Shelf 120");
            // the nearer side's scale handler, drawn outwards, widens it (the sizer's size)
            Vector2? grip = null;
            // Handlers whose axis has x > 0.5 act along the width. Each one is looked for outwards
            // from the shelf's centre, and the first that is visible is used.
            Assert.True(FrameLoop.RunUntil(() => (grip = shelf.GetComponentsInChildren<ScaleHandler>().Where(h => h.Axis.x > 0.5f)
                .Select(h => Visible(h, h.transform.position - shelf.transform.position)).FirstOrDefault(point => point != null)) != null, 20), "no scale handler in view");
            // A 120-pixel drag in the direction from the shelf's screen point to the grip, which
            // pulls the handler outwards.
            DragOnScene(grip.Value, (grip.Value - At(shelf)).normalized * 120);
            Assert.True(FrameLoop.RunUntil(() => InputOf(Quick + "Dimensions(Clone)/X/Input") != "1.2", 20), "the width stays 1.2");
            // The width is parsed with the invariant culture, so it reads the field's "." decimal
            // point the same way on any machine.
            Assert.True(float.Parse(InputOf(Quick + "Dimensions(Clone)/X/Input"), System.Globalization.CultureInfo.InvariantCulture) > 1.2f);

            // the ring turns the selection by the pointer's sideways move
            var yaw = Yaw(shelf);
            // A 100-pixel move to the left on the ring turns the selection by 30 degrees.
            DragOnScene(At(Reach("RotationRing(Clone)").transform), new Vector2(-100, 0));
            Assert.True(FrameLoop.RunUntil(() => InputOf(Rotation) == "30", 20), "the menu's rotation shows " + InputOf(Rotation));
            // DeltaAngle handles the wrap, so a turn from 350 to 20 counts as 30.
            Assert.Equal(30f, Mathf.Abs(Mathf.DeltaAngle(yaw, Yaw(shelf))), 1);

            // the menu's rotation field sets the angle
            Assert.True(FrameLoop.RunUntil(() => Interactable(Rotation), 20), "the rotation field takes no input");
            Program.Type(Reach(Rotation), "90");
            // The check is made against the yaw from before the ring's turn.
            Assert.True(FrameLoop.RunUntil(() => Mathf.Abs(Mathf.DeltaAngle(yaw, Yaw(shelf))) > 89, 20), "the field does not turn it: " + Yaw(shelf));
            ClearTheSceneAndSignOut();
        }

        [Fact]
        public void ALongPressShowsTheCopyHandlersAndDraggingOneCopiesTheProduct()
        {
            var shelf = Place("Shelf 120");
            var point = At(shelf);
            // The press is held, and the long press shows the two copy handlers without adding a
            // product.
            Press(point);
            Program.LongPress();
            const string CopyHandler = "Document(Clone)/Canvas/ProductCopyHandler1";
            Assert.True(FrameLoop.RunUntil(() => Shown(CopyHandler) != null && Shown("Document(Clone)/Canvas/ProductCopyHandler2") != null, 20), "no copy handlers");
            Assert.Single(Placed());

            // The copy handler is pressed 80 pixels to the right of the product, then dragged in
            // two moves before the release.
            Program.Press(Program.Find(CopyHandler), point + new Vector2(80, 0));
            FrameLoop.RunFrame();
            Program.Move(point + new Vector2(200, 0));
            FrameLoop.RunFrame();
            Program.Move(point + new Vector2(300, 20));
            Program.Release();
            Assert.True(FrameLoop.RunUntil(() => Placed().Count == 2, 20), "no copy");
            var copy = Placed().Single(product => product != shelf);
            // The copy has the same catalogue ID as the original but a different position.
            Assert.Equal(shelf.ID, copy.ID);
            Assert.NotEqual(shelf.transform.position, copy.transform.position);
            ClearTheSceneAndSignOut();
        }

        /// <summary>A tap on the product with the add-to-selection key held.</summary>
        private static void AddToSelection(Component product)
        {
            // The key is held over the tap's frames and released only after it, so the tap adds
            // the product to the selection.
            Input.PressKey(KeyCode.LeftControl);
            FrameLoop.RunFrame();
            Tap(At(product));
            Input.ReleaseKey(KeyCode.LeftControl);
            FrameLoop.RunFrame();
        }

        [Fact]
        public void SeveralSelectedProductsAreGroupedAndUngrouped()
        {
            var shelf = Place("Shelf 120");
            var counter = Place("Counter 80");
            Tap(At(shelf));
            AddToSelection(counter);
            // "(+1)" after the first product's name means one more product is selected.
            ShowsTitle("Shelf 120 (+1)");
            Assert.Equal("Group", TextOf(GroupButton + "/Label"));

            ClickInTheMenu(GroupButton);
            Assert.True(FrameLoop.RunUntil(() => TextOf(GroupButton + "/Label") == "Ungroup", 20), "the label stays " + TextOf(GroupButton + "/Label"));
            // grouped, a click on one selects both
            Tap(Sky);
            ShowsTitle("Scene settings");
            // While the products are grouped, a tap on the counter alone selects both.
            Tap(At(counter));
            ShowsTitle("Shelf 120 (+1)");

            ClickInTheMenu(GroupButton);
            Assert.True(FrameLoop.RunUntil(() => TextOf(GroupButton + "/Label") == "Group", 20), "the label stays " + TextOf(GroupButton + "/Label"));
            Tap(Sky);
            Tap(At(counter));
            // Once ungrouped, the same tap selects the counter alone.
            ShowsTitle("Counter 80");
            ClearTheSceneAndSignOut();
        }

        [Fact]
        public void TheSelectionIsDeletedFromTheMenuAndByItsKeysAndTheKeysCopyPasteSelectAllAndGroup()
        {
            var shelf = PlaceAndSelect("Shelf 120");
            ClickInTheMenu(Footer + "Delete");
            Assert.True(FrameLoop.RunUntil(() => Placed().Count == 0, 20), "the menu's Delete leaves it");
            ShowsTitle("Scene settings");

            shelf = PlaceAndSelect("Shelf 120");
            // Copy, then paste, adds a second Shelf 120.
            Program.Key(KeyCode.LeftControl, KeyCode.C);
            Program.Key(KeyCode.LeftControl, KeyCode.V);
            Assert.True(FrameLoop.RunUntil(() => Placed().Count == 2, 20), "the paste places no copy");
            Program.Key(KeyCode.LeftControl, KeyCode.A);
            ShowsTitle("Shelf 120 (+1)");
            Program.Key(KeyCode.LeftControl, KeyCode.G);
            Assert.True(FrameLoop.RunUntil(() => TextOf(GroupButton + "/Label") == "Ungroup", 20), "the group key does not group them");
            // Ctrl+Delete removes the whole selection, so both products go.
            Program.Key(KeyCode.LeftControl, KeyCode.Delete);
            Assert.True(FrameLoop.RunUntil(() => Placed().Count == 0, 20), "the delete key leaves " + Placed().Count);
            ShowsTitle("Scene settings");
            ClearTheSceneAndSignOut();
        }

        [Fact]
        public void UndoTakesBackEachEditInTurn()
        {
            var shelf = Place("Shelf 120");
            // The placement point, compared after the move and after undoing it.
            var placedAt = shelf.transform.position;
            Tap(At(shelf));
            ShowsTitle("Shelf 120");
            var yaw = Yaw(shelf);
            DragOnScene(At(Reach("RotationRing(Clone)").transform), new Vector2(-100, 0));
            Assert.True(FrameLoop.RunUntil(() => Mathf.Abs(Mathf.DeltaAngle(yaw, Yaw(shelf))) > 29, 20), "not turned");
            // a drag of the product moves it
            DragOnScene(At(shelf), new Vector2(150, 0));
            Assert.True(FrameLoop.RunUntil(() => shelf.transform.position != placedAt, 20), "not moved");
            ClickInTheMenu(Footer + "Delete");
            Assert.True(FrameLoop.RunUntil(() => Placed().Count == 0, 20), "not deleted");

            const string Undo = Quick + "SmallButtonsFooterHandler(Clone)/Undo";
            // The undo runs in reverse order of the edits: first the delete, then the move, then
            // the turn, then the placement.
            ClickInTheMenu(Undo);
            Assert.True(FrameLoop.RunUntil(() => Placed().Count == 1, 20), "Undo does not bring the shelf back");
            shelf = Placed()[0];
            // The shelf comes back where it was last moved to, not at its placement point.
            Assert.NotEqual(placedAt, shelf.transform.position);
            ClickInTheMenu(Undo);
            Assert.True(FrameLoop.RunUntil(() => Placed().Count == 1 && Vector3.Distance(Placed()[0].transform.position, placedAt) < 0.001f, 20), "Undo does not take the move back");
            // Undoing the move must leave the turn in place.
            Assert.True(Mathf.Abs(Mathf.DeltaAngle(yaw, Yaw(Placed()[0]))) > 29, "Undo takes the turn back with the move");
            ClickInTheMenu(Undo);
            Assert.True(FrameLoop.RunUntil(() => Mathf.Abs(Mathf.DeltaAngle(yaw, Yaw(Placed()[0]))) < 1, 20), "Undo does not take the turn back");
            ClickInTheMenu(Undo);
            // Undoing the placement empties the scene.
            Assert.True(FrameLoop.RunUntil(() => Placed().Count == 0, 20), "Undo does not take the placing back");
            ClearTheSceneAndSignOut();
        }

        [Fact]
        public void APressOnTheRigsLampBringsItsMoveHandlersAndDrawingTheTopOneUpRaisesTheLamp()
        {
            // a tap on a 3D mover's part (the lamp) selects the product with that part: the move handlers come up around it
            var rig = PlaceAndSelect("Rig 60", "Lamp");
            var lamp = rig.transform.Find("Lamp");
            var (placedAt, height) = (rig.transform.position, lamp.localPosition.y);
            Vector2? grip = null;
            // Only handlers pointing up (y > 0.5) are wanted. Each is looked for along world up
            // from its own position.
            Assert.True(FrameLoop.RunUntil(() => (grip = lamp.GetComponentsInChildren<MoveHandler>().Where(h => h.ForwardDirection.y > 0.5f)
                .Select(h => Visible(h, Vector3.up)).FirstOrDefault(point => point != null)) != null, 20), "no move handler in view");
            // A drag of 30 pixels on the screen's y axis raises the lamp.
            DragOnScene(grip.Value, new Vector2(0, 30));
            Assert.True(FrameLoop.RunUntil(() => lamp.localPosition.y > height + 0.05f, 20), "the lamp stays at " + lamp.localPosition.y);
            // The lamp moves within the rig, while the rig itself stays where it was placed.
            Assert.True(Vector3.Distance(placedAt, rig.transform.position) < 0.001f, "the rig is moved");
            ClearTheSceneAndSignOut();
        }
    }
}
