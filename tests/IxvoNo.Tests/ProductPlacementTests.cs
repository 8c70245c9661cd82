/*
 * Drives the running player through the product catalogue the way a user would: signing in,
 * opening the catalogue from the Document form, choosing categories, searching, and clicking
 * products to place them, then checking the placed ProductControllers and undoing them. Most waits
 * go through FrameLoop.RunUntil with a limit of 20 and fail the test with a message if the
 * condition never holds. The helpers keep no state of their own and read the live scene each time.
 * Each test therefore opens the catalogue again before every placement and signs out at its end.
 * Product, Placed, Holds, ChooseCategory, OpenTheCatalogue and SignOut are internal so that other
 * tests can use them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxvoNo.SceneControllers;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Program = IxvoNo.Player.Program;
using static IxvoNo.Tests.PlayerStartTests;

namespace IxvoNo.Tests
{
    /// <summary>The catalogue and placing its products on the scene, through the player as a user does it, against the
    /// stand-in server's seeded products and their bundles.</summary>
    [Collection("Player")]
    public class ProductPlacementTests
    {
        /// <summary>
        /// List is the parent of the shown product entries, and Products builds each entry's path
        /// from it.
        /// </summary>
        private const string Catalogue = "ProductsList(Clone)/Canvas/", List = Catalogue + "Products/List";
        private const string Undo = "OptionsMenu(Clone)/Canvas/QuickPanel/Items/SmallButtonsFooterHandler(Clone)/Undo";

        /// <summary>The quick panel's Undo once it takes input (the menu comes in with the scene's changes).</summary>
        private static void ClickUndo()
        {
            // If the button does not become interactable within the wait, the test fails with
            // "Undo is not active" instead of clicking it anyway.
            Assert.True(FrameLoop.RunUntil(() => Interactable(Undo), 20), "Undo is not active");
            Program.Click(Program.Find(Undo));
        }
        /// <summary>
        /// These are the product IDs that OpenTheCatalogue asks the bank to prepare, and the tests
        /// compare the placed products' IDs against them.
        /// </summary>
        private const string Shelf = "a1b2c3d4-0001-4000-8000-000000000001", Counter = "a1b2c3d4-0002-4000-8000-000000000002", Rig = "a1b2c3d4-0004-4000-8000-000000000004", Clip = "a1b2c3d4-0005-4000-8000-000000000005",
            Panels = "a1b2c3d4-0006-4000-8000-000000000006", Clamp = "a1b2c3d4-0007-4000-8000-000000000007";

        /// <summary>
        /// The fixture parameter only lets xUnit share the "Player" collection's fixture with this
        /// class, and the constructor keeps nothing from it.
        /// </summary>
        public ProductPlacementTests(PlayerFixture fixture) { }

        /// <summary>The catalogue's products, each by the name it shows, in their order.</summary>
        private static List<(string name, string path, Texture thumbnail)> Products()
        {
            // A missing list gives an empty result, so callers polling through RunUntil keep
            // waiting instead of throwing.
            var list = Shown(List);
            var result = new List<(string, string, Texture)>();
            if (list == null) return result;
            // Only active entries count. The first shown entry's path is List plus its object
            // name, and each later one gets a suffix equal to the number already added, so the
            // third shown entry's path ends in its name followed by [2].
            foreach (Transform element in list.transform)
                if (element.gameObject.activeSelf)
                    result.Add((element.Find("Name").GetComponent<TMPro.TMP_Text>().text, List + "/" + element.name + (result.Count > 0 ? $"[{result.Count}]" : ""),
                        element.Find("Preview").GetComponent<RawImage>().texture));
            return result;
        }

        internal static string Product(string name)
        {
            // RunUntil only reports whether the condition held, so the list is read again to get
            // the matching path.
            Assert.True(FrameLoop.RunUntil(() => Products().Any(product => product.name == name), 20), "the catalogue does not show " + name);
            return Products().First(product => product.name == name).path;
        }

        /// <summary>
        /// Only products active in the hierarchy count, so inactive ones drop out of the counts
        /// that Holds and the tests check.
        /// </summary>
        internal static List<ProductController> Placed() =>
            UnityEngine.Object.FindObjectsOfType<ProductController>().Where(product => product.gameObject.activeInHierarchy).ToList();

        /// <summary>Waits until the scene holds that many products, their options with their values, and a frame more (the
        /// scene remembers its state for Undo then).</summary>
        internal static void Holds(int count, string what)
        {
            // The scene counts as settled only when the count matches and every option of every
            // product has a value.
            Assert.True(FrameLoop.RunUntil(() => Placed().Count == count && Placed().All(product => product.AllOptions.All(option => !option.HasUnsetValue)), 20), what);
            FrameLoop.RunFrame();
            FrameLoop.RunFrame();
        }

        /// <summary>Shows the category's products (a click on its button, unless it is the one shown).</summary>
        internal static void ChooseCategory(string name)
        {
            var categories = Reach(Catalogue + "LeftPanel/Categories").transform;
            // Category buttons may be built after the catalogue opens, so the button is waited for
            // by its label text.
            Assert.True(FrameLoop.RunUntil(() => categories.GetComponentsInChildren<IxvoNo.uGUIForms.Controls.ProductsListCategory>().Any(category => category.label.text == name), 20), "no category " + name);
            var button = categories.GetComponentsInChildren<IxvoNo.uGUIForms.Controls.ProductsListCategory>().First(category => category.label.text == name);
            // Clicking only when isOn is false means two calls for the same category produce a
            // single click.
            if (!button.isOn) Program.Click(button.gameObject);
        }

        private static void Settles(IxvoNo.Common.Promises.IPromise promise)
        {
            bool settled = false;
            // Always runs whether the promise resolves or rejects, so this only waits for an
            // answer and does not check the outcome.
            promise.Always(() => settled = true);
            Assert.True(FrameLoop.RunUntil(() => settled, 20), "no answer from the server");
        }

        /// <summary>Signed in, from the Document form: its button opens the catalogue.</summary>
        internal static void OpenTheCatalogue()
        {
            // When the Document form's catalogue button is already shown, the sign-in and main
            // menu steps are skipped, which lets a test open the catalogue several times in one
            // session.
            if (Shown("Document(Clone)/Canvas/ChooseProductForPlace") == null)
            {
                SignInAndOpenTheMainMenu();
                Program.Click(MenuEntry("Document"));
                Assert.True(FrameLoop.RunUntil(() => Shown("MainMenu(Clone)") == null, 20), "the main menu stays open");
            }
            // the bank has its bundles (it updates them at each sign-in; the busy indicator shows how far)
            bool ready = false;
            // Done fires only on success, so a failed preparation leaves ready false and the
            // assertion below fails. The stool's product is not in this list.
            Core_old.GetProductsBank().PrepareProducts(new List<Guid> { new Guid(Shelf), new Guid(Counter), new Guid(Rig), new Guid(Clip), new Guid(Panels), new Guid(Clamp) }).Done(() => ready = true);
            Assert.True(FrameLoop.RunUntil(() => ready, 20), "the bank does not get its bundles");
            Program.Click(Reach("Document(Clone)/Canvas/ChooseProductForPlace"));
            // Reaching the Back button confirms the catalogue is open before the caller reads its
            // contents.
            Reach(Catalogue + "LeftPanel/Back");
        }

        internal static void SignOut()
        {
            Program.Click(Reach(Overlay + "MainMenuButton"));
            SignOutFromTheMainMenu();
        }

        [Fact]
        public void TheCatalogueShowsTheCategoriesProductsAndThumbnailsFiltersByNameAndClosesWithBack()
        {
            OpenTheCatalogue();
            ChooseCategory("Furniture");
            // The test waits for seven thumbnails, because eight products are shown and Stool 40
            // has none. The failure message lists what is shown and marks the entries that have
            // thumbnails.
            Assert.True(FrameLoop.RunUntil(() => Products().Count(product => product.thumbnail != null) == 7, 20),
                "the catalogue shows " + string.Join(", ", Products().Select(product => product.name + (product.thumbnail != null ? " (thumbnail)" : ""))));
            Assert.Equal(new[] { "Shelf 120", "Counter 80", "Stool 40", "Rig 60", "Clip lamp", "Panel wall", "Smart clamp", "Roof panel" }, Products().Select(product => product.name));
            Assert.Equal(64, Products().First(product => product.name == "Shelf 120").thumbnail.width);
            Assert.Null(Products().First(product => product.name == "Stool 40").thumbnail); // no bundle, so no thumbnail

            // The search matches part of a name regardless of case, so "count" keeps only Counter
            // 80.
            Program.Type(Reach(Catalogue + "LeftPanel/Search"), "count");
            Assert.True(FrameLoop.RunUntil(() => Products().Select(product => product.name).SequenceEqual(new[] { "Counter 80" }), 20));
            // Clearing the search restores the full list.
            Program.Type(Reach(Catalogue + "LeftPanel/Search"), "");

            Program.Click(Reach(Catalogue + "LeftPanel/Back"));
            Assert.True(FrameLoop.RunUntil(() => Shown("ProductsList(Clone)") == null, 20), "the catalogue stays open");

            // once the team has categories of its own (an administrator adds one), the catalogue shows those instead
            var teamId = Root.Root.Profile.CurrentTeamInfo.Value.id;
            // The team category holds only the counter and gets a fresh ID, so the later delete
            // removes just this category.
            var picks = new IxvoNo.DTS.CategoriesList.CategoryInfo { id = Guid.NewGuid(), name = "Team picks", order = 1, products = new IxvoNo.Common.Serialization.GuidSerializable[] { new Guid(Counter) } };
            Settles(Root.Root.Data.Categories.AddTeam(teamId, picks));
            // The finally block deletes the team category even if an assertion fails, so later
            // tests see the default categories again.
            try
            {
                OpenTheCatalogue();
                ChooseCategory("Team picks");
                Assert.True(FrameLoop.RunUntil(() => Products().Select(product => product.name).SequenceEqual(new[] { "Counter 80" }), 20),
                    "the catalogue shows " + string.Join(", ", Products().Select(product => product.name)));
                // While the team has its own category, Furniture is gone from the category labels.
                Assert.DoesNotContain("Furniture", Reach(Catalogue + "LeftPanel/Categories").GetComponentsInChildren<TMPro.TMP_Text>().Select(label => label.text));
                Program.Click(Reach(Catalogue + "LeftPanel/Back"));
            }
            finally { Settles(Root.Root.Data.Categories.DeleteTeam(teamId, picks.id)); }
            SignOut();
        }

        [Fact]
        public void ChoosingAProductPlacesItBuiltFromItsBundleASecondBesideItAndUndoRemovesTheLast()
        {
            OpenTheCatalogue();
            Program.Click(Reach(Product("Shelf 120")));
            Holds(1, "the shelf is not placed");
            // Placed()[0] is the shelf, because Holds(1) has confirmed it is the only product.
            var shelf = Placed()[0];
            Assert.Equal(Shelf, shelf.ID);
            Assert.True(FrameLoop.RunUntil(() => Shown("ProductsList(Clone)") == null, 20), "the catalogue stays open");
            // its options, initialised: the material switcher's default on the body's second material, the doors shown
            Assert.Equal(7, shelf.AllOptions.Count);
            Assert.Equal("oak", shelf.transform.Find("Body").GetComponent<Renderer>().sharedMaterials[1].name);
            Assert.True(shelf.GetComponent<ProductControllerOptionGeometrySwitcher>().ValueBool);

            OpenTheCatalogue();
            Program.Click(Reach(Product("Counter 80")));
            Holds(2, "the counter is not placed");
            // Selecting the product that is not the shelf finds the counter whatever order
            // FindObjectsOfType returns.
            var counter = Placed().Single(product => product != shelf);
            // a ProductCreator product: the converters gave it its controller, thumbnail and snapping option
            Assert.Equal(Counter, counter.ID);
            Assert.NotNull(counter.UIThumbnailImage);
            Assert.Single(counter.AllOptions.OfType<ProductControllerOptionSnappingSwitcher>());
            // The second product must be placed at a different position from the first.
            Assert.NotEqual(shelf.transform.position, counter.transform.position);

            // Undo removes the most recent placement first, which is the counter, and leaves the
            // shelf.
            ClickUndo();
            Holds(1, "Undo does not remove the counter");
            Assert.Equal(Shelf, Placed()[0].ID);
            ClickUndo();
            // The second Undo removes the shelf, so the scene ends empty.
            Assert.True(FrameLoop.RunUntil(() => Placed().Count == 0, 20), "Undo does not remove the shelf");
            SignOut();
        }

        [Fact]
        public void AProductWithoutABundleIsNotPlacedTheBankSaysWhyAndTheProgramGoesOn()
        {
            // Console.Error is swapped for a StringWriter to capture the bank's message, and the
            // finally block restores it even if the click throws.
            var error = Console.Error;
            var log = new StringWriter();
            OpenTheCatalogue();
            try
            {
                Console.SetError(log);
                Program.Click(Reach(Product("Stool 40")));
                // There is no product to wait for, so a fixed 30 frames give the bank time to
                // report before the checks run.
                for (int i = 0; i < 30; i++) FrameLoop.RunFrame();
            }
            finally { Console.SetError(error); }
            Assert.Empty(Placed());
            // The logged ID is the stool's, which is not among the six IDs that OpenTheCatalogue
            // prepares.
            Assert.Contains("asset bundle for product ID a1b2c3d4-0003-4000-8000-000000000003 can't be found", log.ToString());

            OpenTheCatalogue();
            // Placing the shelf afterwards shows that the failed placement left the catalogue and
            // the scene usable.
            Program.Click(Reach(Product("Shelf 120")));
            Holds(1, "the shelf is not placed after the stool");
            ClickUndo();
            Assert.True(FrameLoop.RunUntil(() => Placed().Count == 0, 20));
            SignOut();
        }
    }
}
