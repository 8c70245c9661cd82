using System;
using System.IO;
using System.Linq;
using IxvoNo.SceneControllers;
using UnityEngine;
using UnityExtensions.Extensions;
using Xunit;
using Program = IxvoNo.Player.Program;
using static IxvoNo.Tests.PlayerStartTests;
using static IxvoNo.Tests.ProductPlacementTests;

namespace IxvoNo.Tests
{
    /// <summary>Artboards through the player: the seeded banner's artboard opened from its menu, images put on it from a
    /// file named in the file dialog, its decals moved, resized, layered and deleted; the floor's artboard.</summary>
    [Collection("Player")]
    public class ArtboardTests
    {
        /// <summary>
        /// Presses here go through the forms to the scene behind them, as on the sky and on the
        /// copy's banner below.
        /// </summary>
        private const string ClickThrough = "Core_old/UIController(Clone)/FormsRootBehind/ClickThrough(Clone)";
        private const string Form = "Artboard(Clone)/Canvas/", Panel = Form + "RightPanel/", WorkArea = Form + "WorkArea/";
        /// <summary>
        /// Fully red and opaque; the checks below test r == 255 and g == 0.
        /// </summary>
        private static readonly Color32 Red = new Color32(255, 0, 0, 255);

        private readonly PlayerFixture fixture;

        public ArtboardTests(PlayerFixture fixture) => this.fixture = fixture;

        /// <summary>Signed in, an empty document open with the Document form: the one open, or a new one (the sign-in
        /// reopens the last document, which an earlier test may have left with products).</summary>
        private static void OpenADocument()
        {
            // The open document is reused only if its Document form is up and nothing is placed on
            // it.
            if (Shown("Document(Clone)/Canvas/ChooseProductForPlace") != null && Placed().Count == 0) return;
            SignInAndOpenTheMainMenu();
            Program.Click(MenuEntry("All documents"));
            Program.Click(Reach(Overlay + "CreateNewDocumentButton"));
            Assert.True(FrameLoop.RunUntil(() => Interactable("OptionsMenu(Clone)/Canvas/FullPanel/Items/TitledInput(Clone)/Input"), 20), "no new document");
            Program.Click(Reach("OptionsMenu(Clone)/Canvas/Accept(Clone)"));
            Assert.True(FrameLoop.RunUntil(() => Shown("MainMenu(Clone)") == null && Interactable("Document(Clone)/Canvas/ChooseProductForPlace"), 20), "the document does not come");
            for (int i = 0; i < 10; i++) FrameLoop.RunFrame(); // the document's forms settle
        }

        /// <summary>Places Banner 200, selects it, opens its full menu and there its artboard; gives the banner.</summary>
        private static ProductControllerOptionBannerMulti OpenTheBannersArtboard()
        {
            OpenADocument();
            // The document must be empty, so the banner is Placed()[0] at the end.
            Assert.Empty(Placed());
            OpenTheCatalogue();
            ChooseCategory("Signs");
            Program.Click(Reach(Product("Banner 200")));
            Holds(1, "the banner is not placed");
            const string Quick = "OptionsMenu(Clone)/Canvas/QuickPanel/Items/";
            // Ctrl+A is pressed each frame until the selection's header shows.
            Assert.True(FrameLoop.RunUntil(() => { Program.Key(KeyCode.LeftControl, KeyCode.A); return Shown(Quick + "Header(Clone)") != null; }, 20), "the banner is not selected");
            // FullMenu is clicked each frame until the full menu shows the artboard button.
            Assert.True(FrameLoop.RunUntil(() => { if (Shown(Quick + "SmallButtonsFooterHandler(Clone)/FullMenu") is GameObject full) Program.Click(full); return Shown("OptionsMenu(Clone)/Canvas/FullPanel/Items/ArtboardButton(Clone)") != null; }, 20), "the menu has no artboard button");
            Program.Click(Reach("OptionsMenu(Clone)/Canvas/FullPanel/Items/ArtboardButton(Clone)"));
            // the form takes its content a frame after it comes: its base texture gets the artboard's shape (512 x 256)
            Assert.True(FrameLoop.RunUntil(() => Shown(WorkArea + "BaseTexture")?.transform is RectTransform area && Mathf.Approximately(area.sizeDelta.x, 2 * area.sizeDelta.y), 20), "the artboard does not come");
            // an empty artboard starts with the last edited one's elements: each selected and deleted
            while (Shown(WorkArea + "Decal(Clone)") is GameObject decal)
            {
                Program.Press(decal, new Vector2(500, 300));
                Program.Release();
                Program.Click(Reach(Panel + "DeleteImage"));
                FrameLoop.RunFrame();
            }
            return Placed()[0].GetComponent<ProductControllerOptionBannerMulti>();
        }

        /// <summary>The Add image button, the file dialog answered with the line (a path, or empty to cancel).</summary>
        private static void AddImage(string dialogAnswer)
        {
            // The file dialog takes its answer as a line from standard input; the previous reader
            // is put back in the finally even if the click fails.
            var input = Console.In;
            Console.SetIn(new StringReader(dialogAnswer + "\n"));
            try { Program.Click(Reach(Panel + "AddImage")); }
            finally { Console.SetIn(input); }
        }

        /// <summary>A PNG file of one colour.</summary>
        private static string Picture(Color32 colour, int width, int height)
        {
            var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
            texture.SetPixels32(Enumerable.Repeat(colour, width * height).ToArray());
            // A new name on each call, in the temp folder, so pictures of different tests never
            // share a file.
            var path = Path.Combine(Path.GetTempPath(), $"artboard-{Guid.NewGuid():N}.png");
            File.WriteAllBytes(path, texture.EncodeToPNG());
            return path;
        }

        /// <summary>The banner's colour at a point of its artboard (0..1 each way), as its material shows it.</summary>
        private static Color32? BannerColourAt(ProductControllerOptionBannerMulti banner, float u, float v)
        {
            var texture = banner.transform.Find("Board").GetComponent<Renderer>().sharedMaterials[0].mainTexture as Texture2D;
            // GetPixels32 lists rows left to right, bottom to top, so v counts from the bottom: on
            // a 512 x 256 texture, u = v = 0.5 gives index 128 * 512 + 256 = 65792. Null when the
            // material has no Texture2D.
            return texture ? texture.GetPixels32()[(int)(v * texture.height) * texture.width + (int)(u * texture.width)] : (Color32?)null;
        }

        /// <summary>
        /// Red at half height; blue is not checked.
        /// </summary>
        private static bool RedAt(ProductControllerOptionBannerMulti banner, float u) =>
            BannerColourAt(banner, u, 0.5f) is Color32 c && c.r == 255 && c.g == 0;

        /// <summary>The artboard's one element, as the editor holds it.</summary>
        private static IxvoNo.DTS.Products.ArtboardElement Element() =>
            Assert.Single(Shown("Artboard(Clone)").GetComponent<IxvoNo.uGUIForms.Artboard>().GetCurrentState());

        private static (int, int) Size(byte[] png)
        {
            // The 2 x 2 size is a placeholder: LoadImage gives the texture the PNG's own size.
            var texture = new Texture2D(2, 2);
            texture.LoadImage(png);
            return (texture.width, texture.height);
        }

        private static void Accept()
        {
            Program.Click(Reach(Form + "Accept(Clone)"));
            Assert.True(FrameLoop.RunUntil(() => Shown("Artboard(Clone)") == null, 20), "the artboard stays open");
        }

        private static void DeleteTheBanner()
        {
            // The menu is closed first; then Ctrl+A and Ctrl+Delete are pressed each frame until
            // nothing is placed.
            Program.Click(Reach("OptionsMenu(Clone)/Canvas/Accept(Clone)"));
            Assert.True(FrameLoop.RunUntil(() =>
            {
                Program.Key(KeyCode.LeftControl, KeyCode.A);
                Program.Key(KeyCode.LeftControl, KeyCode.Delete);
                return Placed().Count == 0;
            }, 20), "the banner is not deleted");
            SignOut();
        }

        [Fact]
        public void AnImageFromAFileGoesOnTheBannerAndToTheServer()
        {
            var banner = OpenTheBannersArtboard();
            Assert.Equal("Banner 200", TextOf(Panel + "Header"));
            var file = Picture(Red, 40, 20);
            AddImage(file);
            Reach(WorkArea + "Decal(Clone)");
            // Its centre turns red once the banner's material has the image.
            Assert.True(FrameLoop.RunUntil(() => BannerColourAt(banner, 0.5f, 0.5f) is Color32 c && c.r == 255 && c.g == 0, 20), "the banner does not show the image");
            // sent to the server under the decal's image id, as a PNG of the file's picture
            // (an empty artboard starts with the last edited one's elements: the new image is the last)
            var imageId = (Guid)Shown("Artboard(Clone)").GetComponent<IxvoNo.uGUIForms.Artboard>().GetCurrentState().Last().textureId;
            Assert.True(FrameLoop.RunUntil(() => { lock (fixture.State) return fixture.State.images.ContainsKey(imageId); }, 20), "the image is not on the server");
            lock (fixture.State)
                Assert.Equal((40, 20), Size(fixture.State.images[imageId].body));
            Accept();
            // After Accept the banner's own details end with the same image.
            Assert.Equal(imageId, (Guid)banner.GetDetails(0).Last().textureId);
            Assert.True(FrameLoop.RunUntil(() => BannerColourAt(banner, 0.5f, 0.5f) is Color32 c && c.r == 255 && c.g == 0, 20), "the banner loses the image");
            DeleteTheBanner();
        }
    
        [Fact]
        public void ADecalMovedResizedLayeredAndDeletedOnTheArtboardChangesTheBanner()
        {
            var banner = OpenTheBannersArtboard();
            AddImage(Picture(Red, 40, 20));
            // the image (350 x 175 on the 512 x 256 artboard) at the middle: red from x 81 to 431
            Assert.True(FrameLoop.RunUntil(() => RedAt(banner, 0.2f) && !RedAt(banner, 0.95f), 20), "the banner does not show the image in its middle");

            // moved right by 20 screen points: the work area shows the artboard at 100/512 of the canvas's scale
            float scale = Shown("Artboard(Clone)").GetComponent<IxvoNo.uGUIForms.Artboard>().Canvas.scaleFactor * 100f / 512;
            Program.Press(Reach(WorkArea + "Decal(Clone)"), new Vector2(500, 300));
            Program.Move(new Vector2(520, 300));
            Program.Release();
            // With a scale factor of 1, scale is 100 / 512 ≈ 0.195, so 20 screen points move the
            // element 20 / 0.195 = 102.4 artboard units, checked to one decimal.
            Assert.Equal(20 / scale, Element().position.x, 1);
            // Moved by 102.4, the red runs from x 183 to 533: gone at u 0.2, there at u 0.95.
            Assert.True(FrameLoop.RunUntil(() => !RedAt(banner, 0.2f) && RedAt(banner, 0.95f), 20), "the banner does not follow the move");

            // its upper right handle pulled out to half as far again from the lower left corner: half as big again
            var corner = ((RectTransform)Reach(WorkArea + "Decal(Clone)").transform).GetScreenRect();
            Program.Press(Reach(WorkArea + "Handles/HandleTR"), corner.max);
            Program.Move(corner.min + corner.size * 1.5f);
            Program.Release();
            // 525 = 350 * 1.5; the height, 175 * 1.5 = 262.5, now passes the artboard's 256, so
            // the red reaches the top and the right edge.
            Assert.Equal(525f, Element().size.x, 1);
            Assert.True(FrameLoop.RunUntil(() => RedAt(banner, 0.99f) && BannerColourAt(banner, 0.8f, 0.95f) is Color32 top && top.r == 255, 20), "the banner does not follow the resize");

            // on top, then back to the normal layer
            Program.Click(Reach(Panel + "LockTop"));
            Assert.Equal(IxvoNo.DTS.Products.ArtboardElement.Layer.Foreground, Element().layer);
            Program.Click(Reach(Panel + "LockTop"));
            Assert.Equal(IxvoNo.DTS.Products.ArtboardElement.Layer.Normal, Element().layer);

            Program.Click(Reach(Panel + "DeleteImage"));
            // The decal goes at once; the banner follows a few frames later.
            Assert.Null(Shown(WorkArea + "Decal(Clone)"));
            Assert.True(FrameLoop.RunUntil(() => !RedAt(banner, 0.95f), 20), "the banner keeps the deleted image");
            Accept();
            // No element is left on the banner after Accept.
            Assert.Empty(banner.GetDetails(0));
            DeleteTheBanner();
        }

        [Fact]
        public void CancellingTheFileDialogLeavesTheArtboardAsItWas()
        {
            var banner = OpenTheBannersArtboard();
            var editor = Shown("Artboard(Clone)").GetComponent<IxvoNo.uGUIForms.Artboard>();
            int elements = editor.GetCurrentState().Count, decals = Reach(Form + "WorkArea").GetComponentsInChildren<IxvoNo.uGUIForms.Controls.Decal>().Length, images;
            lock (fixture.State) images = fixture.State.images.Count;
            // An empty line cancels the dialog.
            AddImage("");
            // A few frames for anything the cancel might bring; nothing may change.
            for (int i = 0; i < 5; i++) FrameLoop.RunFrame();
            Assert.Equal(elements, editor.GetCurrentState().Count);
            Assert.Equal(decals, Reach(Form + "WorkArea").GetComponentsInChildren<IxvoNo.uGUIForms.Controls.Decal>().Length);
            lock (fixture.State) Assert.Equal(images, fixture.State.images.Count);
            Assert.True(Interactable(Panel + "AddImage"));
            Accept();
            // GetDetails can give null for a banner without elements, counted as 0.
            Assert.Equal(elements, banner.GetDetails(0)?.Count ?? 0);
            DeleteTheBanner();
        }

        [Fact]
        public void AnImageGoesOnTheFloorsArtboard()
        {
            // nothing selected: the document's menu, in full, offers the floor's artboard
            const string Items = "OptionsMenu(Clone)/Canvas/FullPanel/Items/", Footer = "OptionsMenu(Clone)/Canvas/QuickPanel/Items/SmallButtonsFooterHandler(Clone)/";
            OpenADocument();
            Assert.Empty(Placed());
            // a tap on the sky: the scene's settings
            Program.Press(Reach("Core_old/UIController(Clone)/FormsRootBehind/ClickThrough(Clone)"), new Vector2(100, 1000));
            Program.Release();
            Assert.True(FrameLoop.RunUntil(() => { if (Shown(Footer + "FullMenu") is GameObject full) Program.Click(full); return Shown(Items + "ArtboardButton(Clone)") != null; }, 20), "the scene's settings offer no floor artboard");
            Program.Click(Program.Find(Items + "ArtboardButton(Clone)"));
            Assert.True(FrameLoop.RunUntil(() => Shown(Panel + "Header")?.GetComponent<TMPro.TMP_Text>().text == "Floor artboard", 20), "the floor's artboard does not come");
            for (int i = 0; i < 3; i++) FrameLoop.RunFrame(); // its content comes a frame after its header
            AddImage(Picture(Red, 20, 20));
            var floor = GameObject.Find("SceneFloor").GetComponent<Renderer>();
            // The floor's texture is red at its centre once the 20 x 20 image is on it.
            Assert.True(FrameLoop.RunUntil(() => floor.sharedMaterials[0].mainTexture is Texture2D t && t.GetPixels32()[t.height / 2 * t.width + t.width / 2].r == 255, 20), "the floor does not show the image");
            // (an empty artboard starts with the last edited one's elements: the new image is the last)
            var imageId = Shown("Artboard(Clone)").GetComponent<IxvoNo.uGUIForms.Artboard>().GetCurrentState().Last().textureId.ToString();
            Accept();
            // The floor's artboard, read back as text, names the image id.
            Assert.Contains(imageId, BelnoMex.Core.FloorController.GetFloorArtboard());
            // Closes the scene's settings before signing out.
            Program.Click(Reach("OptionsMenu(Clone)/Canvas/Accept(Clone)"));
            SignOut();
        }
    
        [Fact]
        public void SavingAsNewWithoutArtboardsClearsTheBanners()
        {
            var banner = OpenTheBannersArtboard();
            AddImage(Picture(Red, 40, 20));
            Assert.True(FrameLoop.RunUntil(() => RedAt(banner, 0.5f), 20), "the banner does not show the image");
            Accept();
            Program.Click(Reach("OptionsMenu(Clone)/Canvas/Accept(Clone)"));

            // nothing selected (a tap on the sky): the document named, then named again and saved as a new one without artboards
            const string Items = "OptionsMenu(Clone)/Canvas/FullPanel/Items/", Footer = "OptionsMenu(Clone)/Canvas/QuickPanel/Items/SmallButtonsFooterHandler(Clone)/";
            const string Name = Items + "TitledInput(Clone)/Input", Popup = "RenameOrSaveAsNew(Clone)/OneColumnPopup(Clone)/Panel/";
            Program.Press(Program.Find(ClickThrough), new Vector2(100, 1000));
            Program.Release();
            Assert.True(FrameLoop.RunUntil(() => { if (Shown(Footer + "FullMenu") is GameObject full) Program.Click(full); return Interactable(Name); }, 20), "the scene's settings do not come");
            Program.Type(Reach(Name), "Signs " + Guid.NewGuid().ToString("N"));
            Program.Type(Reach(Name), "Signs without artboards");
            // The label is checked before the click so that no other button is pressed.
            Assert.Equal("Save as new without artboards", TextOf(Popup + "CenteredButton(Clone)[2]/Label"));
            Program.Click(Reach(Popup + "CenteredButton(Clone)[2]"));
            ProductControllerOptionBannerMulti copy = null;
            // The new document is open when one product is placed, it is another object than the
            // old banner, its values are set and the name field takes input.
            Assert.True(FrameLoop.RunUntil(() => Placed().Count == 1 && (copy = Placed()[0].GetComponent<ProductControllerOptionBannerMulti>()) != banner
                && !copy.HasUnsetValue && Interactable(Name), 20), "the new document does not open");
            // No details, or an empty list, and no red: the copy has no artboard image.
            Assert.Empty(copy.GetDetails(0) ?? new System.Collections.Generic.List<IxvoNo.DTS.Products.ArtboardElement>());
            Assert.False(RedAt(copy, 0.5f));

            // the copy's banner selected with a tap on it and deleted
            Program.Click(Reach("OptionsMenu(Clone)/Canvas/Accept(Clone)"));
            Assert.True(FrameLoop.RunUntil(() =>
            {
                // ScreenPoint gives null while the banner is not on screen; the loop then only
                // retries.
                var at = Program.ScreenPoint(copy.GetComponent<Collider>());
                if (at != null) { Program.Press(Program.Find(ClickThrough), at.Value); Program.Release(); }
                FrameLoop.RunFrame();
                Program.Key(KeyCode.LeftControl, KeyCode.Delete);
                return Placed().Count == 0;
            }, 20), "the copy's banner is not deleted");
            SignOut();
        }
    }
}
