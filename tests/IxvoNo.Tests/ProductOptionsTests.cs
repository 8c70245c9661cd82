using System.Linq;
using IxvoNo.SceneControllers;
using IxvoNo.SceneControllers.SmartClamps;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Program = IxvoNo.Player.Program;
using static IxvoNo.Tests.PlayerStartTests;
using static IxvoNo.Tests.ProductPlacementTests;

namespace IxvoNo.Tests
{
    /// <summary>The options of a selected product, changed through the options menu's controls as a user does it in the
    /// player: the product is placed from the catalogue, selected (Ctrl+A) and the menu's full panel opened.</summary>
    [Collection("Player")]
    public class ProductOptionsTests
    {
        private const string Full = "OptionsMenu(Clone)/Canvas/FullPanel/Items/";
        private const string Quick = "OptionsMenu(Clone)/Canvas/QuickPanel/Items/";
        private const string Header = "OptionsMenu(Clone)/Canvas/QuickPanel/Items/Header(Clone)/Title";
        private const string Popup = "BelnoMex.UI.Windows/OptionsListPopup(Clone)/";

        public ProductOptionsTests(PlayerFixture fixture) { }

        /// <summary>Places the product from the catalogue's Furniture category beside those on the scene.</summary>
        private static void Place(string name)
        {
            int count = Placed().Count;
            OpenTheCatalogue();
            ChooseCategory("Furniture");
            Program.Click(Reach(Product(name)));
            Holds(count + 1, name + " is not placed");
        }

        /// <summary>Places the two products and selects the second alone, by a click on it; gives it and the first.</summary>
        private static (ProductController second, ProductController first) PlaceBothAndSelectTheSecond(string first, string second)
        {
            Place(first);
            var placedFirst = Placed().Single();
            Place(second);
            var placedSecond = Placed().Single(product => product != placedFirst);
            SceneEditingTests.Tap(SceneEditingTests.At(placedSecond));
            Assert.True(FrameLoop.RunUntil(() => Says(Header) == second, 20), second + " is not selected");
            return (placedSecond, placedFirst);
        }

        /// <summary>Places the product, selects it and opens the full options menu; gives the placed product.</summary>
        private static ProductController PlaceAndSelect(string name)
        {
            Assert.Empty(Placed());
            Place(name);
            Assert.True(FrameLoop.RunUntil(() => { Program.Key(KeyCode.LeftControl, KeyCode.A); return Says(Header) == name; }, 20), "the quick menu shows " + Says(Header));
            OpenTheFullMenu(name);
            return Placed()[0];
        }

        /// <summary>The text shown at the path, or null.</summary>
        private static string Says(string path) =>
            Shown(path) is GameObject shown ? shown.GetComponent<TMPro.TMP_Text>()?.text ?? shown.GetComponent<Text>()?.text : null;

        /// <summary>The quick panel's Full menu button, until the full menu names the selection.</summary>
        private static void OpenTheFullMenu(string name)
        {
            // the menu's controls are made again as the selection settles: a click on the fresh footer's button
            const string FullMenu = "OptionsMenu(Clone)/Canvas/QuickPanel/Items/SmallButtonsFooterHandler(Clone)/FullMenu";
            Assert.True(FrameLoop.RunUntil(() => { if (Shown(FullMenu) is GameObject button) Program.Click(button); return Says("OptionsMenu(Clone)/Canvas/FullPanel/MenuName") == name; }, 20), "the menu does not show " + name);
        }

        /// <summary>Accepts the menu's changes, deletes the products on the scene (all selected, the quick panel's Delete) and signs out.</summary>
        private static void DeleteAndSignOut()
        {
            if (Shown("OptionsMenu(Clone)/Canvas/Accept(Clone)") is GameObject accept) Program.Click(accept);
            // the quick panel is made again as the selection settles: the fresh panel's button
            Assert.True(FrameLoop.RunUntil(() =>
            {
                Program.Key(KeyCode.LeftControl, KeyCode.A);
                if (Shown("OptionsMenu(Clone)/Canvas/QuickPanel/Items/SmallButtonsFooterHandler(Clone)/Delete") is GameObject delete) Program.Click(delete);
                return Placed().Count == 0;
            }, 20), "the product is not deleted");
            SignOut();
        }

        /// <summary>The menu control whose label (its first text) says the text.</summary>
        private static string Control(string label)
        {
            string path = null;
            Assert.True(FrameLoop.RunUntil(() => (path = Find(Full, label)) != null, 20), "no control " + label);
            return path;
        }

        private static string Find(string panel, string label)
        {
            var items = Shown(panel.TrimEnd('/'));
            if (items == null) return null;
            var counts = new System.Collections.Generic.Dictionary<string, int>();
            foreach (Transform item in items.transform)
            {
                if (!item.gameObject.activeSelf) continue;
                counts.TryGetValue(item.name, out int k);
                counts[item.name] = k + 1;
                var text = item.GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text).Concat(item.GetComponentsInChildren<Text>().Select(t => t.text)).FirstOrDefault(t => t.Contains(label));
                if (text != null) return panel + item.name + (k > 0 ? $"[{k}]" : "");
            }
            return null;
        }

        /// <summary>The quick panel's control whose label says the text, once it takes clicks (the menu hides while the
        /// server is busy, and a click then does nothing).</summary>
        private static string QuickControl(string label)
        {
            string path = null;
            Assert.True(FrameLoop.RunUntil(() => (path = Find(Quick, label)) != null && Interactable(path), 20), "no clickable control " + label);
            return path;
        }

        /// <summary>Clicks the options list popup's option that says the text.</summary>
        private static void Choose(string option)
        {
            GameObject button = null;
            Assert.True(FrameLoop.RunUntil(() => (button = Shown(Popup + "Options")?.GetComponentsInChildren<BelnoMex.UI.WindowParts.Width270.OptionWithPreviewButton>()
                .FirstOrDefault(b => b.GetComponentsInChildren<Text>().Any(t => t.text == option))?.gameObject) != null, 20), "the list does not offer " + option);
            Program.Click(button);
        }

        [Fact]
        public void TheDoorsToggleAndTheOptionsAndMaterialListsChangeTheShelfsPartsAndMaterials()
        {
            var shelf = PlaceAndSelect("Shelf 120");
            try
            {
                var doors = shelf.transform.Find("Doors").gameObject;
                Assert.True(doors.activeSelf);
                Program.Click(Reach(Control("Doors")));
                Assert.True(FrameLoop.RunUntil(() => !doors.activeSelf, 20), "the doors are still shown");

                Program.Click(Reach(Control("Top")));
                Choose("Rail");
                Assert.True(FrameLoop.RunUntil(() => shelf.transform.Find("TopRail").gameObject.activeSelf && !shelf.transform.Find("TopFlat").gameObject.activeSelf, 20), "the top is not switched");
                Assert.Equal("Rail", TextOf(Control("Top") + "/Label3"));

                Program.Click(Reach(Control("Shelves")));
                Choose("Walnut");
                Assert.True(FrameLoop.RunUntil(() => shelf.transform.Find("Body").GetComponent<Renderer>().sharedMaterials[1].name == "walnut", 20), "the shelves' material is not switched");
            }
            finally { DeleteAndSignOut(); }
        }

        [Fact]
        public void TheColourSelectorsColourGoesOnTheShelfsMaterial()
        {
            var shelf = PlaceAndSelect("Shelf 120");
            try
            {
                Program.Click(Reach(Control("Colour")));
                // the palette: one button for each of the option's colours; the third is brown
                var colours = Reach("ColorSelector(Clone)/SelectorPopup(Clone)/Panel");
                Assert.True(FrameLoop.RunUntil(() => colours.transform.childCount == 3, 20), "the palette does not show three colours");
                Program.Click(colours.transform.GetChild(2).gameObject);
                var brown = new Color(0.63f, 0.32f, 0.18f, 1);
                Assert.True(FrameLoop.RunUntil(() => shelf.GetComponent<ProductControllerOptionColor>().ValueColor == brown, 20), "the colour is not applied");
                Assert.Equal(brown, shelf.transform.Find("Body").GetComponent<Renderer>().sharedMaterials[0].GetColor("_Color"));
                Assert.True(FrameLoop.RunUntil(() => Shown("ColorSelector(Clone)") == null, 20), "the palette stays open");
            }
            finally { DeleteAndSignOut(); }
        }

        [Fact]
        public void TheDimensionsResizeTheShelfAndTheDrawersSliderMovesItsDrawer()
        {
            var shelf = PlaceAndSelect("Shelf 120");
            try
            {
                var size = Control("Size");
                Program.Type(Reach(size + "/X/Input"), "1.5");
                Assert.True(FrameLoop.RunUntil(() => shelf.GetComponent<ProductControllerOptionSizer>().ValueVecor3Size.x == 1.5f, 20), "the width is not applied");
                Assert.Equal(1.5f / 1.2f, shelf.transform.localScale.x, 3);

                var drawer = shelf.transform.Find("Drawer");
                Program.Type(Reach(Control("Drawer") + "/Input"), "100");
                Assert.True(FrameLoop.RunUntil(() => Mathf.Abs(drawer.localPosition.z - 0.35f) < 0.001f, 20), "the drawer is at " + drawer.localPosition);
            }
            finally { DeleteAndSignOut(); }
        }

        [Fact]
        public void TheSnappingToggleSwitchesTheShelfsSnapping()
        {
            var shelf = PlaceAndSelect("Shelf 120");
            try
            {
                var snapping = shelf.GetComponent<ProductControllerOptionSnappingSwitcher>();
                Assert.True(snapping.ValueBool);
                Program.Click(Reach(Control("Snapping")));
                Assert.True(FrameLoop.RunUntil(() => !snapping.ValueBool, 20), "snapping is still on");
            }
            finally { DeleteAndSignOut(); }
        }

        [Fact]
        public void TheRigsFrameHeightBeamWidthAndSlidersResizeRebuildAndMoveItsParts()
        {
            var rig = PlaceAndSelect("Rig 60");
            try
            {
                // the partial sizer: the frame's height only
                Program.Type(Reach(Control("Frame") + "/Y/Input"), "2.5");
                Assert.True(FrameLoop.RunUntil(() => Mathf.Abs(rig.transform.Find("Frame").localScale.y - 1.25f) < 0.001f, 20), "the frame is not resized");
                // the truss constructor: the beam gets the segments that its width takes (corners 0.2 each, segments 0.3)
                Program.Type(Reach(Control("Beam") + "/X/Input"), "1.6");
                var beam = rig.transform.Find("Beam");
                Assert.True(FrameLoop.RunUntil(() => beam.GetComponentsInChildren<BoxCollider>().Count(c => c.name.StartsWith("Segment")) == 4, 20),
                    "the beam has " + beam.GetComponentsInChildren<BoxCollider>().Count(c => c.name.StartsWith("Segment")) + " segments");
                // the two-support truss: its posts, two for each 0.3 of height above its corners (0.2)
                Program.Type(Reach(Control("Arch") + "/Y/Input"), "1.7");
                var arch = rig.transform.Find("Arch");
                Assert.True(FrameLoop.RunUntil(() => arch.GetComponentsInChildren<BoxCollider>().Count(c => c.name.StartsWith("Post")) == 10, 20),
                    "the arch has " + arch.GetComponentsInChildren<BoxCollider>().Count(c => c.name.StartsWith("Post")) + " posts");

                // the 3D mover's height, the transform shifter and the animation's steps
                Program.Type(Reach(Control("Lamp height") + "/Input"), "1.8");
                Assert.True(FrameLoop.RunUntil(() => Mathf.Abs(rig.transform.Find("Lamp").localPosition.y - 1.8f) < 0.001f, 20), "the lamp is not moved");
                Program.Type(Reach(Control("Shelf position") + "/Input"), "1");
                Assert.True(FrameLoop.RunUntil(() => Mathf.Abs(rig.transform.Find("Board").localPosition.y - 1.5f) < 0.001f, 20), "the board is not moved");
                Program.Type(Reach(Control("Hook") + "/Input"), "2");
                Assert.True(FrameLoop.RunUntil(() => rig.transform.Find("HookTop").gameObject.activeSelf, 20), "the hook's last step is not taken");
                Assert.Equal(1.5f, rig.transform.Find("Hook").localPosition.y, 3);
                Assert.Equal("30", Says(Control("Hook") + "/Input/Text") ?? Shown(Control("Hook") + "/Input").GetComponent<InputField>().text);
            }
            finally { DeleteAndSignOut(); }
        }

        [Fact]
        public void TheRigsColourPickerAndStackingTogglesChangeItsFinishAndStacking()
        {
            var rig = PlaceAndSelect("Rig 60");
            try
            {
                var colour = rig.GetComponent<ProductControllerOptionColor>();
                var before = colour.ValueColor;
                // no palette: the picker; a drag over its area changes the colour, Submit applies it
                Program.Click(Reach(Control("Finish")));
                var area = Reach("ColorPicker(Clone)/Canvas/HueSlider");
                Program.Press(area, new Vector2(960, 540));
                Program.Move(new Vector2(900, 600));
                Program.Release();
                Program.Click(Reach("ColorPicker(Clone)/Canvas/Submit"));
                Assert.True(FrameLoop.RunUntil(() => colour.ValueColor != before, 20), "the colour is not changed");
                Assert.Equal(colour.ValueColor, rig.transform.Find("Frame").GetComponent<Renderer>().sharedMaterials[0].GetColor("_Color"));
                Assert.True(FrameLoop.RunUntil(() => Shown("ColorPicker(Clone)") == null, 20), "the picker stays open");

                Program.Click(Reach(Control("Others stack on it")));
                Assert.True(FrameLoop.RunUntil(() => !rig.GetComponent<ProductControllerOptionThingsJumpOnMeSwitcher>().ValueBool, 20), "others still stack on it");
                Program.Click(Reach(Control("Stacks on others")));
                Assert.True(FrameLoop.RunUntil(() => rig.GetComponent<ProductControllerOptionIJumpOnThingsSwitcher>().ValueBool, 20), "it does not stack on others");
                // its snapping bar and its side that clip-ons clip onto, switched off
                Program.Click(Reach(Control("Rail snapping")));
                Assert.True(FrameLoop.RunUntil(() => !rig.GetComponent<ProductControllerOptionSnappingBar>().ValueBool, 20), "the rail still snaps");
                Assert.NotNull(rig.transform.Find("BarStart").GetComponentInChildren<BelnoMex.Scene.Snapping.AnchorBar>(true));
                Program.Click(Reach(Control("Clip-ons")));
                Assert.True(FrameLoop.RunUntil(() => !rig.GetComponent<ProductControllerClipOnTarget>().ClippedOnEnabled, 20), "clip-ons still clip on");
            }
            finally { DeleteAndSignOut(); }
        }

        [Fact]
        public void AClipLampClipsOntoTheRigAndSlidesAlongItWithItsPositionSlider()
        {
            Assert.Empty(Placed());
            try
            {
                var (lamp, rig) = PlaceBothAndSelectTheSecond("Rig 60", "Clip lamp");
                OpenTheFullMenu("Clip lamp");

                // placed, it clipped onto the rig's front; its toggle takes it off and clips it on again
                var clipOn = lamp.GetComponent<ProductControllerOptionClipOn>();
                Assert.Equal(rig.GetComponent<ProductControllerClipOnTarget>(), clipOn.AttachedTarget);
                Program.Click(Reach(Control("Clip on")));
                Assert.True(FrameLoop.RunUntil(() => !clipOn.ValueBool && clipOn.AttachedTarget == null, 20), "the lamp stays clipped on");
                Program.Click(Reach(Control("Clip on")));
                Assert.True(FrameLoop.RunUntil(() => clipOn.AttachedTarget == rig.GetComponent<ProductControllerClipOnTarget>(), 20), "the lamp does not clip onto the rig");
                Assert.True(Mathf.Abs(rig.transform.InverseTransformPoint(clipOn.ClipPoint.position).z - 0.3f) < 0.01f, "the lamp is not on the rig's front");

                // the position slider slides it along the front, from one end to the other
                Program.Type(Reach(Control("Clip position") + "/Input"), "0");
                Assert.True(FrameLoop.RunUntil(() => Mathf.Abs(rig.transform.InverseTransformPoint(clipOn.ClipPoint.position).x + 0.3f) < 0.01f, 20),
                    "the lamp is at " + rig.transform.InverseTransformPoint(clipOn.ClipPoint.position));
                Program.Type(Reach(Control("Clip position") + "/Input"), "50");
                Assert.True(FrameLoop.RunUntil(() => Mathf.Abs(rig.transform.InverseTransformPoint(clipOn.ClipPoint.position).x - 0.3f) < 0.01f, 20),
                    "the lamp is at " + rig.transform.InverseTransformPoint(clipOn.ClipPoint.position));
            }
            finally { DeleteAndSignOut(); }
        }

        [Fact]
        public void ThePanelWallsCountsAndBendRebuildIt()
        {
            var wall = PlaceAndSelect("Panel wall");
            try
            {
                int Panels(string part) => wall.transform.Find(part).GetComponentsInChildren<BoxCollider>().Count(c => c.name.StartsWith("Full"));
                Program.Type(Reach(Control("Panels across") + "/Input"), "3");
                Assert.True(FrameLoop.RunUntil(() => Panels("Panels") == 3, 20), "the wall has " + Panels("Panels") + " panels");
                Assert.Equal(3f, wall.GetComponent<BoxCollider>().size.x, 3);
                Program.Type(Reach(Control("Panels high") + "/Input"), "2");
                Assert.True(FrameLoop.RunUntil(() => Panels("Panels") == 6, 20), "the wall has " + Panels("Panels") + " panels");

                Program.Type(Reach(Control("Curved across") + "/Input"), "4");
                Assert.True(FrameLoop.RunUntil(() => Panels("Curved") == 4, 20), "the curved wall has " + Panels("Curved") + " panels");

                var right = wall.transform.Find("Canopy/Right");
                var straight = right.localPosition;
                Program.Type(Reach(Control("Bend") + "/Input"), "45");
                Assert.True(FrameLoop.RunUntil(() => wall.GetComponent<ProductControllerOptionBendedMesh>().BendValue == 45f, 20), "the canopy is not bent");
                Assert.NotEqual(straight, right.localPosition);
            }
            finally { DeleteAndSignOut(); }
        }

        /// <summary>A target button of the clamp's menu, then a press on the scene where the camera shows the point.</summary>
        private static void Target(string button, Vector3 point)
        {
            Program.Click(Reach(QuickControl(button)));
            FrameLoop.RunUntil(() => false, 0.3f); // the picker takes presses from the frame after it began
            Program.Press(Program.Find("Core_old/UIController(Clone)/FormsRootBehind/ClickThrough(Clone)"), Camera.main.WorldToScreenPoint(point));
            FrameLoop.RunFrame();
            Program.Release();
        }

        [Fact]
        public void ASmartClampTargetsAWallAndARoofUnlinksThemAndItsTogglesAndFreeHeightChangeIt()
        {
            Assert.Empty(Placed());
            try
            {
                var (clamp, wall) = PlaceBothAndSelectTheSecond("Panel wall", "Smart clamp");
                var option = clamp.GetComponent<ProductControllerOptionSmartClamp>();
                Assert.False(option.HasWallTarget);

                // the wall: its top edge, picked on the scene; the clamp moves onto it
                Target("Target Wall", wall.transform.TransformPoint(new Vector3(0, 2.5f, 0)));
                Assert.True(FrameLoop.RunUntil(() => option.HasWallTarget, 20), "the clamp is not on the wall");
                Assert.Equal("Panel top", option.WallTargetLabel);
                // the roof: the roof panel's back edge, at the height where the clamp's roof socket meets it; seconds later
                // the link holds, and no product is lifted or turned
                Place("Roof panel");
                var roof = Placed().Single(product => product != clamp && product != wall);
                var before = Placed().ToDictionary(product => product, product => (product.transform.position.y, product.transform.rotation));
                Target("Target Roof", roof.transform.TransformPoint(new Vector3(0, 2.694f, 0.5f)));
                Assert.True(FrameLoop.RunUntil(() => option.HasRoofTarget, 20), "the roof is not linked");
                FrameLoop.RunUntil(() => false, 3);
                Assert.True(option.HasRoofTarget, "the roof's link does not hold");
                Assert.Equal("Unlink Roof", Says(QuickControl("Unlink Roof") + "/Label"));
                Assert.All(Placed(), product => Assert.True(Mathf.Abs(product.transform.position.y - before[product].y) < 0.001f &&
                    Quaternion.Angle(product.transform.rotation, before[product].rotation) < 0.1f, product.name + " is lifted or turned"));

                // the facing, drag and wall-only toggles
                // (the quick panel is made again as the roof's link settles: a click on the fresh panel's button)
                Assert.True(FrameLoop.RunUntil(() =>
                {
                    if (option.Facing != SmartClampFacing.Back && Shown(QuickControl("Facing Back")) is GameObject facing) Program.Click(facing);
                    return option.Facing == SmartClampFacing.Back;
                }, 20), "the clamp does not face back");
                Program.Click(Reach(QuickControl("Move connected parts with clamp")));
                Assert.True(FrameLoop.RunUntil(() => option.DragInfluenceMode != SmartClampDragInfluenceMode.ClampOnly, 20), "the drag moves the clamp only");
                Program.Click(Reach(QuickControl("Wall-only movement")));
                Assert.True(FrameLoop.RunUntil(() => option.WallOnlyMovement, 20), "the movement is not wall-only");

                // unlinked, the roof and then the wall; free of the wall, its height is free
                Program.Click(Reach(QuickControl("Unlink Roof")));
                Assert.True(FrameLoop.RunUntil(() => !option.HasRoofTarget && option.HasWallTarget, 20), "the roof stays linked");
                Program.Click(Reach(QuickControl("Unlink Wall")));
                Assert.True(FrameLoop.RunUntil(() => !option.HasWallTarget, 20), "the wall stays linked");
                OpenTheFullMenu("Smart clamp");
                Program.Type(Reach(Control("Height") + "/Input"), "0.8");
                Assert.True(FrameLoop.RunUntil(() => Mathf.Abs(clamp.transform.Find("Body").localPosition.y - 0.8f) < 0.001f, 20), "the free height is not applied");
            }
            finally { DeleteAndSignOut(); }
        }
    }
}
