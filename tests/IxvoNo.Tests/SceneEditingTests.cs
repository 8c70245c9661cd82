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
    public class SceneEditingTests
    {
        private const string ClickThrough = "Core_old/UIController(Clone)/FormsRootBehind/ClickThrough(Clone)";
        private const string Quick = "OptionsMenu(Clone)/Canvas/QuickPanel/Items/";
        private const string Title = Quick + "Header(Clone)/Title", Rotation = Quick + "RotationHandler(Clone)/Input";
        private const string GroupButton = Quick + "SimpleButton(Clone)", Footer = Quick + "SmallButtonsFooterHandler(Clone)/";
        private static readonly Vector2 Sky = new Vector2(100, 1000);

        public SceneEditingTests(PlayerFixture fixture) { }

        private static List<ProductController> Placed() =>
            UnityEngine.Object.FindObjectsOfType<ProductController>().Where(product => product.gameObject.activeInHierarchy).ToList();

        /// <summary>Signed in (once), from the Document form: the catalogue's product with that name is placed.</summary>
        private static ProductController Place(string name)
        {
            if (Shown("Document(Clone)/Canvas/ChooseProductForPlace") == null)
            {
                SignInAndOpenTheMainMenu();
                Program.Click(MenuEntry("Document"));
            }
            var before = Placed();
            // The catalogue shows the products' thumbnails once the products bank is ready: until then, back and again.
            const string Button = "Document(Clone)/Canvas/ChooseProductForPlace", List = "ProductsList(Clone)/Canvas/Products/List";
            GameObject element = null;
            var deadline = DateTime.UtcNow.AddSeconds(40);
            while (true)
            {
                Assert.True(FrameLoop.RunUntil(() => Interactable(Button), 30), "the catalogue's button is not active");
                Program.Click(Program.Find(Button));
                Assert.True(FrameLoop.RunUntil(() => (element = Shown(List)?.GetComponentsInChildren<TMPro.TMP_Text>()
                    .FirstOrDefault(text => text.name == "Name" && text.text == name)?.transform.parent.gameObject) != null, 20), "no " + name);
                if (element.transform.Find("Preview").GetComponent<UnityEngine.UI.RawImage>().texture != null) break;
                Assert.True(DateTime.UtcNow < deadline, "the products bank is not ready");
                Program.Click(Program.Find("ProductsList(Clone)/Canvas/LeftPanel/Back"));
                FrameLoop.RunUntil(() => Shown("ProductsList(Clone)") == null, 20);
                FrameLoop.RunUntil(() => false, 1);
            }
            Program.Click(element);
            Assert.True(FrameLoop.RunUntil(() => Placed().Count == before.Count + 1 && Placed().All(p => p.AllOptions.All(o => !o.HasUnsetValue))
                && Shown("ProductsList(Clone)") == null, 20), name + " is not placed: " + Placed().Count + (Shown("ProductsList(Clone)") != null ? ", the catalogue stays" : ""));
            return Placed().Single(product => !before.Contains(product));
        }

        private static Vector2 At(Component shown) =>
            Program.ScreenPoint(shown.GetComponentInChildren<Collider>()) ?? throw new InvalidOperationException(shown.name + " is not in view");

        private static DateTime lastPress;

        /// <summary>A press on the scene; presses further apart than a double click's time.</summary>
        private static void Press(Vector2 point)
        {
            while (DateTime.UtcNow < lastPress.AddSeconds(0.35)) { FrameLoop.RunFrame(); Thread.Sleep(10); }
            Program.Press(Program.Find(ClickThrough), point);
            lastPress = DateTime.UtcNow;
            FrameLoop.RunFrame();
        }

        private static void Tap(Vector2 point)
        {
            Press(point);
            Program.Release();
            FrameLoop.RunFrame();
        }

        /// <summary>A press on the point, moved by the offset, released.</summary>
        private static void DragOnScene(Vector2 point, Vector2 offset)
        {
            Press(point);
            Program.Move(point + offset * 0.5f);
            Program.Move(point + offset);
            Program.Release();
            FrameLoop.RunFrame();
        }

        private static void ShowsTitle(string title) =>
            Assert.True(FrameLoop.RunUntil(() => Shown(Title) != null && TextOf(Title) == title, 20), "the menu's title is " + (Shown(Title) != null ? TextOf(Title) : "not shown"));

        /// <summary>Everything selected and deleted by the keys; signed out.</summary>
        private static void ClearTheSceneAndSignOut()
        {
            if (Placed().Count > 0)
            {
                Program.Key(KeyCode.LeftControl, KeyCode.A);
                Program.Key(KeyCode.LeftControl, KeyCode.Delete);
            }
            Assert.True(FrameLoop.RunUntil(() => Placed().Count == 0, 20), "the scene is not empty");
            Program.Click(Reach(Overlay + "MainMenuButton"));
            SignOutFromTheMainMenu();
        }

        [Fact]
        public void ClickingAPlacedProductSelectsItAndClickingTheFloorRemovesTheSelection()
        {
            var shelf = Place("Shelf 120");
            Tap(At(shelf));
            ShowsTitle("Shelf 120");
            Assert.NotNull(Reach("RotationRing(Clone)"));
            Assert.Single(UnityEngine.Object.FindObjectsOfType<OptionsMenu>(true)); // one menu, built whole

            Tap(Sky);
            ShowsTitle("Scene settings");
            Assert.Null(Shown("RotationRing(Clone)"));
            ClearTheSceneAndSignOut();
        }
    }
}
