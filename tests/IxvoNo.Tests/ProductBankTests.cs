/*
 * Tests the products bank end to end with a chair built in code that has a thumbnail, a meshed
 * seat with a material and a collider, and several option components. The chair is packed into a
 * bank folder under the test environment's data path and read back. One test checks the listing,
 * the thumbnail and the product file written by id. Another checks that the rebuilt product keeps
 * its hierarchy, transforms, mesh, materials, a sprite icon, and its options' references to its
 * own parts. The last checks that a pack which fails leaves no product and no folder behind.
 */
using System;
using System.IO;
using System.Linq;
using ProductCreator.Runtime.Bank;
using ProductCreator.Runtime.BankWrapper;
using ProductCreator.Runtime.Shared;
using ProductCreator.Runtime.Shared.Components;
using ProductCreator.Runtime.Shared.Enums;
using ProductCreator.Runtime.Shared.Options;
using UnityEngine;
using Xunit;
using Color = ProductCreator.Runtime.Shared.Options.Color;

namespace IxvoNo.Tests
{
    using ProductsBank = ProductCreator.Runtime.Bank.ProductsBank;

    public class ProductBankTests : TestEnvironment
    {
        /// <summary>
        /// The wrapper in the tests below is built with no folder, and the tests expect it to find
        /// the products packed here.
        /// </summary>
        private string BankFolder => Path.Combine(dataPath, "ProductsBank");

        /// <summary>A chair: the root with Product and a thumbnail, a seat with a mesh, a material and a collider, and its options.</summary>
        private static GameObject Chair(Guid productId)
        {
            var root = new GameObject("Chair");
            root.AddComponent<Product>().id = productId;
            // Four by four, so the thumbnail's size after a round trip can be checked against
            // these numbers.
            root.AddComponent<ProductThumbnail>().thumbnail = new Texture2D(4, 4) { name = "chair-thumbnail" };

            var seat = new GameObject("Seat");
            seat.transform.SetParent(root.transform, false);
            // These transform values are compared exactly after the rebuild.
            seat.transform.localPosition = new Vector3(0, 0.45f, 0);
            seat.transform.localRotation = Quaternion.Euler(0, 90, 0);
            seat.AddComponent<MeshFilter>().sharedMesh = new Mesh
            {
                name = "seat-mesh",
                vertices = new[] { Vector3.zero, Vector3.right, Vector3.forward },
                normals = new[] { Vector3.up, Vector3.up, Vector3.up },
                uv = new[] { Vector2.zero, Vector2.one, Vector2.zero },
                triangles = new[] { 0, 1, 2 }
            };
            seat.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "oak" };
            seat.AddComponent<BoxCollider>().size = new Vector3(0.5f, 0.1f, 0.5f);

            // Back has no components of its own. It is the sizer's exclusion and the switcher's
            // part, so a rebuild must point those references at the new Back.
            var back = new GameObject("Back");
            back.transform.SetParent(root.transform, false);

            // Each option gets a fresh id; the mover moves the seat, which the rebuild test checks
            // by reference.
            var mover = root.AddComponent<Mover>();
            (mover.optionId, mover.localizationKey, mover.transformToMove, mover.valueMax, mover.localPositionMax) = (SerializableGuid.GenerateNew(), "height", seat.transform, 0.2f, new Vector3(0, 0.6f, 0));
            // This Color is the options component named by the file's alias, while its values are
            // UnityEngine colours.
            var color = root.AddComponent<Color>();
            (color.optionId, color.targetRenderer, color.defaultValue, color.predefinedColors, color.materialColorPropertyName) =
                (SerializableGuid.GenerateNew(), seat.GetComponent<MeshRenderer>(), new UnityEngine.Color(1, 0, 0, 1), new[] { UnityEngine.Color.white }, "_Color");
            var sizer = root.AddComponent<PartSizer>();
            (sizer.optionId, sizer.transformToScale, sizer.defaultValue) = (SerializableGuid.GenerateNew(), seat.transform, Vector3.one);
            // One X axis setting limited to 2, checked after the rebuild; the dependencies are an
            // empty array rather than null.
            sizer.axesSettings = new[] { new PartSizer.AxisSetting { axes = AxesMask.X, hasMaxLimit = true, maxLimit = 2 } };
            sizer.axesDependencies = new PartSizer.AxisDependency[0];
            sizer.exclusions = new[] { new PartSizer.Exclusion { transform = back.transform, applyFilter = AxesMask.X } };
            var switcher = root.AddComponent<GeometrySwitcher>();
            (switcher.optionId, switcher.switchablePart, switcher.defaultValue) = (SerializableGuid.GenerateNew(), back, true);
            return root;
        }

        [Fact]
        public void PacksAProductAndListsItWithItsThumbnail()
        {
            var productId = Guid.NewGuid();
            var bank = new ProductsBank(BankFolder);
            // Pack returns the id in another type, so the comparison goes through its string form
            // to check that it is the Guid set on Product.
            Assert.Equal(productId, Guid.Parse(bank.Pack(Chair(productId), "chair").ToString()));

            var wrapper = new EditorProductsBankWrapper();
            // Single passes only when the bank folder holds no other product.
            var summary = Assert.Single(wrapper.LoadProducts());
            Assert.Equal(("chair", productId.ToString()), (summary.developersName, summary.productId.ToString()));
            var thumbnail = wrapper.LoadTexture(summary.thumbnailId);
            Assert.Equal((4, 4), (thumbnail.width, thumbnail.height));
            // The product's file is named by its id under the products folder.
            Assert.True(File.Exists(Path.Combine(BankFolder, "products", productId + ".json")));
        }

        [Fact]
        public void RebuildsTheSameProductFromTheBank()
        {
            var productId = Guid.NewGuid();
            var chair = Chair(productId);
            // Back is made inactive, yet the checks below still find it as the second child, so
            // inactive parts must be packed too.
            chair.transform.GetChild(1).gameObject.SetActive(false);
            var seatRenderer = chair.transform.GetChild(0).GetComponent<MeshRenderer>();
            // The seat's second material is also given to a SkinnedMeshRenderer on Back, so both
            // renderers must come back with both materials in order.
            seatRenderer.sharedMaterials = new[] { seatRenderer.sharedMaterial, new Material(Shader.Find("Standard")) { name = "steel" } };
            chair.transform.GetChild(1).gameObject.AddComponent<SkinnedMeshRenderer>().sharedMaterials = seatRenderer.sharedMaterials;
            var legs = chair.AddComponent<Options>();
            // The icon's pivot of zero and 50 pixels per unit differ from the unpacking fallbacks
            // of centre and 100. A pivot of (0, 0) on the 8x4 rect is stored as 0/8 and 0/4 and
            // comes back as (0, 0), so the check at the end shows that the stored values were
            // used.
            var icon = Sprite.Create(new Texture2D(8, 8) { name = "legs-icon" }, new Rect(0, 0, 8, 4), Vector2.zero, 50, 0, SpriteMeshType.FullRect, Vector4.zero);
            (legs.optionId, legs.localizationKey, legs.options) = (SerializableGuid.GenerateNew(), "legs", new[] { new Options.Option { localizationKey = "four", icon = icon } });
            new ProductsBank(BankFolder).Pack(chair, "chair");

            var product = new EditorProductsBankWrapper().LoadProduct(productId);
            Assert.True(product.id == productId);
            var root = product.gameObject;
            Assert.Equal("Chair", root.name);
            Assert.Equal(new[] { "Seat", "Back" }, Enumerable.Range(0, root.transform.childCount).Select(i => root.transform.GetChild(i).name));
            var seat = root.transform.GetChild(0);
            Assert.Equal(new Vector3(0, 0.45f, 0), seat.localPosition);
            Assert.Equal(new Vector3(0, 90, 0), seat.localRotation.eulerAngles);
            var mesh = seat.GetComponent<MeshFilter>().sharedMesh;
            Assert.Equal(("seat-mesh", 3), (mesh.name, mesh.vertices.Length));
            Assert.Equal(new[] { 0, 1, 2 }, mesh.triangles);
            Assert.Equal(new[] { "oak", "steel" }, seat.GetComponent<MeshRenderer>().sharedMaterials.Select(m => m.name));
            Assert.Equal(new[] { "oak", "steel" }, root.transform.GetChild(1).GetComponent<SkinnedMeshRenderer>().sharedMaterials.Select(m => m.name));
            var restoredIcon = root.GetComponent<Options>().options.Single().icon;
            Assert.Equal((Vector2.zero, 50f, new Rect(0, 0, 8, 4)), (restoredIcon.pivot, restoredIcon.pixelsPerUnit, restoredIcon.rect));
            Assert.Equal(new Vector3(0.5f, 0.1f, 0.5f), seat.GetComponent<BoxCollider>().size);
            Assert.Equal((4, 4), (root.GetComponent<ProductThumbnail>().thumbnail.width, root.GetComponent<ProductThumbnail>().thumbnail.height));

            var mover = root.GetComponent<Mover>();
            Assert.Equal(("height", 0.2f, new Vector3(0, 0.6f, 0)), (mover.localizationKey, mover.valueMax, mover.localPositionMax));
            // Same, not Equal: the option must refer to the rebuilt seat, not to the original or
            // to a copy.
            Assert.Same(seat, mover.transformToMove);
            var color = root.GetComponent<Color>();
            Assert.Same(seat.GetComponent<MeshRenderer>(), color.targetRenderer);
            Assert.Equal((new UnityEngine.Color(1, 0, 0, 1), "_Color"), (color.defaultValue, color.materialColorPropertyName));
            var sizer = root.GetComponent<PartSizer>();
            Assert.Same(seat, sizer.transformToScale);
            Assert.Equal((AxesMask.X, 2f), (sizer.axesSettings.Single().axes, sizer.axesSettings.Single().maxLimit));
            Assert.Same(root.transform.GetChild(1), sizer.exclusions.Single().transform);
            var switcher = root.GetComponent<GeometrySwitcher>();
            Assert.Same(root.transform.GetChild(1).gameObject, switcher.switchablePart);
            Assert.True(switcher.defaultValue);
        }

        [Fact]
        public void AProductThatCannotBePackedLeavesNoEntry()
        {
            // Both failing packs below share this one bank, so the checks at the end cover both
            // failures.
            var bank = new ProductsBank(BankFolder);
            var holder = new GameObject("Holder");
            var chair = Chair(Guid.NewGuid());
            // A chair placed under another object must be refused.
            chair.transform.SetParent(holder.transform);
            Assert.ThrowsAny<Exception>(() => bank.Pack(chair, "held"));

            var clamped = Chair(Guid.NewGuid());
            // The error for this component must name it.
            clamped.AddComponent<GrandFabricLegClamp>();
            var error = Assert.ThrowsAny<Exception>(() => bank.Pack(clamped, "clamped"));
            Assert.Contains("GrandFabricLegClamp", error.Message);

            // The chair carries a thumbnail texture, yet neither the products folder nor the
            // textures folder may exist after the failed packs.
            Assert.Empty(bank.ReadProducts());
            Assert.False(Directory.Exists(Path.Combine(BankFolder, "products")));
            Assert.False(Directory.Exists(Path.Combine(BankFolder, "textures")));
        }
    }
}
