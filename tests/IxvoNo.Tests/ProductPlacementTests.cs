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
        private const string Catalogue = "ProductsList(Clone)/Canvas/", List = Catalogue + "Products/List";
        private const string Undo = "OptionsMenu(Clone)/Canvas/QuickPanel/Items/SmallButtonsFooterHandler(Clone)/Undo";
        private const string Shelf = "a1b2c3d4-0001-4000-8000-000000000001", Counter = "a1b2c3d4-0002-4000-8000-000000000002";

        public ProductPlacementTests(PlayerFixture fixture) { }

        /// <summary>The catalogue's products, each by the name it shows, in their order.</summary>
        private static List<(string name, string path, Texture thumbnail)> Products()
        {
            var list = Shown(List);
            var result = new List<(string, string, Texture)>();
            if (list == null) return result;
            foreach (Transform element in list.transform)
                if (element.gameObject.activeSelf)
                    result.Add((element.Find("Name").GetComponent<TMPro.TMP_Text>().text, List + "/" + element.name + (result.Count > 0 ? $"[{result.Count}]" : ""),
                        element.Find("Preview").GetComponent<RawImage>().texture));
            return result;
        }

        private static string Product(string name)
        {
            Assert.True(FrameLoop.RunUntil(() => Products().Any(product => product.name == name), 20), "the catalogue does not show " + name);
            return Products().First(product => product.name == name).path;
        }

        private static List<ProductController> Placed() =>
            UnityEngine.Object.FindObjectsOfType<ProductController>().Where(product => product.gameObject.activeInHierarchy).ToList();

        /// <summary>Signed in, from the Document form: its button opens the catalogue.</summary>
        private static void OpenTheCatalogue()
        {
            if (Shown("Document(Clone)/Canvas/ChooseProductForPlace") == null)
            {
                SignInAndOpenTheMainMenu();
                Program.Click(MenuEntry("Document"));
            }
            Program.Click(Reach("Document(Clone)/Canvas/ChooseProductForPlace"));
            Reach(Catalogue + "LeftPanel/Back");
        }

        private static void SignOut()
        {
            Program.Click(Reach(Overlay + "MainMenuButton"));
            SignOutFromTheMainMenu();
        }

        [Fact]
        public void TheCatalogueShowsTheCategoriesProductsAndThumbnailsFiltersByNameAndClosesWithBack()
        {
            OpenTheCatalogue();
            Assert.True(FrameLoop.RunUntil(() => Products().Count(product => product.thumbnail != null) == 2, 20),
                "the catalogue shows " + string.Join(", ", Products().Select(product => product.name + (product.thumbnail != null ? " (thumbnail)" : ""))));
            // (the products placed before come first, in the recent ones)
            Assert.Equal(new[] { "Counter 80", "Shelf 120", "Stool 40" }, Products().Select(product => product.name).OrderBy(name => name));
            Assert.Equal(64, Products().First(product => product.name == "Shelf 120").thumbnail.width);
            Assert.Null(Products().First(product => product.name == "Stool 40").thumbnail); // no bundle, so no thumbnail
            Assert.Contains("Furniture", Reach(Catalogue + "LeftPanel/Categories").GetComponentsInChildren<TMPro.TMP_Text>().Select(label => label.text));

            Program.Type(Reach(Catalogue + "LeftPanel/Search"), "count");
            Assert.True(FrameLoop.RunUntil(() => Products().Select(product => product.name).SequenceEqual(new[] { "Counter 80" }), 20));
            Program.Type(Reach(Catalogue + "LeftPanel/Search"), "");

            Program.Click(Reach(Catalogue + "LeftPanel/Back"));
            Assert.True(FrameLoop.RunUntil(() => Shown("ProductsList(Clone)") == null, 20), "the catalogue stays open");
            SignOut();
        }

        [Fact]
        public void ChoosingAProductPlacesItBuiltFromItsBundleASecondBesideItAndUndoRemovesTheLast()
        {
            OpenTheCatalogue();
            Program.Click(Reach(Product("Shelf 120")));
            Assert.True(FrameLoop.RunUntil(() => Placed().Count == 1 && Placed()[0].AllOptions.All(option => !option.HasUnsetValue), 20), "the shelf is not placed");
            var shelf = Placed()[0];
            Assert.Equal(Shelf, shelf.ID);
            Assert.True(FrameLoop.RunUntil(() => Shown("ProductsList(Clone)") == null, 20), "the catalogue stays open");
            // its options, initialised: the material switcher's default on the body's second material, the doors shown
            Assert.Equal(7, shelf.AllOptions.Count);
            Assert.Equal("oak", shelf.transform.Find("Body").GetComponent<Renderer>().sharedMaterials[1].name);
            Assert.True(shelf.GetComponent<ProductControllerOptionGeometrySwitcher>().ValueBool);

            OpenTheCatalogue();
            Program.Click(Reach(Product("Counter 80")));
            Assert.True(FrameLoop.RunUntil(() => Placed().Count == 2, 20), "the counter is not placed");
            var counter = Placed().Single(product => product != shelf);
            // a ProductCreator product: the converters gave it its controller, thumbnail and snapping option
            Assert.Equal(Counter, counter.ID);
            Assert.NotNull(counter.UIThumbnailImage);
            Assert.Single(counter.AllOptions.OfType<ProductControllerOptionSnappingSwitcher>());
            Assert.NotEqual(shelf.transform.position, counter.transform.position);

            Program.Click(Reach(Undo));
            Assert.True(FrameLoop.RunUntil(() => Placed().Count == 1, 20), "Undo does not remove the counter");
            Assert.Equal(Shelf, Placed()[0].ID);
            Program.Click(Reach(Undo));
            Assert.True(FrameLoop.RunUntil(() => Placed().Count == 0, 20), "Undo does not remove the shelf");
            SignOut();
        }

        [Fact]
        public void AProductWithoutABundleIsNotPlacedTheBankSaysWhyAndTheProgramGoesOn()
        {
            var error = Console.Error;
            var log = new StringWriter();
            OpenTheCatalogue();
            try
            {
                Console.SetError(log);
                Program.Click(Reach(Product("Stool 40")));
                for (int i = 0; i < 30; i++) FrameLoop.RunFrame();
            }
            finally { Console.SetError(error); }
            Assert.Empty(Placed());
            Assert.Contains("asset bundle for product ID a1b2c3d4-0003-4000-8000-000000000003 can't be found", log.ToString());

            OpenTheCatalogue();
            Program.Click(Reach(Product("Shelf 120")));
            Assert.True(FrameLoop.RunUntil(() => Placed().Count == 1, 20), "the shelf is not placed after the stool");
            Program.Click(Reach(Undo));
            Assert.True(FrameLoop.RunUntil(() => Placed().Count == 0, 20));
            SignOut();
        }
    }
}
