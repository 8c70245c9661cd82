/*
 * Checks three parts against their behaviour. The first is the Serializator's string round trips
 * for bools, floats, vectors, colours, localization keys and artboard element packs. The second is
 * the LocalResources component loading a scriptable object by name, and a prefab and an instance
 * of the Widget type. The third is OpenedDocument raising its dimensions event on Init and on a
 * real change. Widget is the prefab's script: it counts its Awake calls, so the test can tell the
 * loaded prefab from a live copy.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Configuration;
using IxvoNo.DTS.Products;
using IxvoNo.Helpers;
using IxvoNo.Interfaces;
using UnityEngine;
using Xunit;

namespace IxvoNo.Tests
{
#pragma warning disable 618
    // ResourcesPath is obsolete, so warning 618 is silenced for this attribute only.
    // GetPrefab<Widget> below is given no path, and Widget carries this one.
    [ResourcesPath("Tests/Widget")]
#pragma warning restore 618
    public class Widget : MonoBehaviour
    {
        public Transform label;
        public string caption;
        /// <summary>
        /// Stays 0 on the loaded prefab and is 1 on a fresh instance, because Awake runs once on
        /// instantiation.
        /// </summary>
        public int awakeCount;

        private void Awake() => awakeCount++;
    }

    public class ValuesAndResourcesTests : TestEnvironment
    {
        [Fact]
        public void SerializatorEncodesValuesAsStringsAndBack()
        {
            Assert.True(Serializator.TryStringToBool(Serializator.BoolToString(true), out var flag) && flag);
            Assert.True(Serializator.TryStringToFloat(Serializator.FloatToString(-12.25f), out var number));
            // The third argument rounds both values to 3 decimals before comparing.
            Assert.Equal(-12.25f, number, 3);
            // Surrounding spaces and a comma as the decimal separator are accepted: " 3,5 " reads
            // as 3.5.
            Assert.True(Serializator.TryStringToFloat(" 3,5 ", out number));
            Assert.Equal(3.5f, number, 3);
            // A second minus sign and exponent notation ("1e5") are both rejected rather than
            // partly parsed.
            Assert.False(Serializator.TryStringToFloat("-1-", out _));
            Assert.False(Serializator.TryStringToFloat("1e5", out _));

            Assert.True(Serializator.TryStringToVector3(Serializator.Vector3ToString(new Vector3(1, -2, 3.5f)), out var vector));
            Assert.Equal(new Vector3(1, -2, 3.5f), vector);
            // An alpha of 0 checks that a fully transparent colour keeps its channels through the
            // round trip.
            Assert.True(Serializator.TryStringToColor(Serializator.ColorToString(new Color(0.25f, 0.5f, 1, 0)), out var color));
            Assert.Equal(new Color(0.25f, 0.5f, 1, 0), color);
            Assert.Equal("Title", Serializator.LocalizationKeyToString(Serializator.StringToLocalizationKey("Title")));

            var textureId = Guid.NewGuid();
            var packs = new List<ArtboardElementsPack>
            {
                new ArtboardElementsPack
                {
                    rendererName = "Front", materialIndex = 2,
                    elements = new List<ArtboardElement>
                    {
                        new ArtboardElement(textureId, new Vector2(1, 2)) { layer = ArtboardElement.Layer.Top },
                        new ArtboardElement(textureId, new Vector2(3, 4)) { layer = ArtboardElement.Layer.Bottom, rotation = 90 },
                    }
                }
            };
            Assert.True(Serializator.TryStringToElementsPacks(Serializator.ElementsPacksToString(packs), out var read));
            Assert.Equal(("Front", 2), (read[0].rendererName, read[0].materialIndex));
            // The elements were written Top then Bottom but read back Bottom then Top, so the
            // round trip orders elements by layer, bottom first.
            Assert.Equal(new[] { ArtboardElement.Layer.Bottom, ArtboardElement.Layer.Top }, read[0].elements.ConvertAll(e => e.layer));
            // After that reordering, index 1 is the element written first, with the Top layer.
            Assert.Equal((Guid)textureId, (Guid)read[0].elements[1].textureId);
            // Index 0 is the element written second, the one rotated by 90.
            Assert.Equal(90f, read[0].elements[0].rotation, 3);
            // A string that is not in the packs' format makes the parse fail.
            Assert.False(Serializator.TryStringToElementsPacks("Other|x", out _));
        }

        [Fact]
        public void LocalResourcesLoadsSettingsAndPrefabs()
        {
            ILocalResources resources = new GameObject("LocalResources").AddComponent<IxvoNo.LocalResources.LocalResources>();
            var globalConfig = resources.GetScriptableObject<GlobalConfig>("GlobalConfig");
            Assert.Equal("1.0.0", globalConfig.appVersion);

            var prefab = resources.GetPrefab<Widget>();
            // The prefab asset keeps its serialized caption, and its Awake never ran.
            Assert.Equal(("Hello", 0), (prefab.caption, prefab.awakeCount));

            var parent = new GameObject("Parent").transform;
            // Gives a copy placed under parent, not the prefab itself.
            var instance = resources.GetInstance<Widget>(parent, false);
            Assert.NotSame(prefab, instance);
            Assert.Same(parent, instance.transform.parent);
            Assert.Equal(("Hello", 1), (instance.caption, instance.awakeCount));
            // The label reference on the copy points at the copy's own first child, not at the
            // prefab's.
            Assert.Same(instance.transform.GetChild(0), instance.label);
            Assert.Equal("Label", instance.label.name);
        }

        [Fact]
        public void OpenedDocumentTellsWhenItsDimensionsChange()
        {
            IOpenedDocument document = new GameObject("OpenedDocument").AddComponent<IxvoNo.OpenedDocument.OpenedDocument>();
            var changes = new List<Vector3>();
            // Subscribed before Init, so the value that Init sets is recorded as the first change.
            document.DocumentDimensions.OnValueChanged += changes.Add;

            document.Init(Resources.Load<GlobalConfig>("GlobalConfig"), Resources.Load<ClientConfig>("ClientConfig"));
            Assert.Equal(new Vector3(5, 3, 5), document.DocumentDimensions.Value);
            Assert.Equal(new Vector3(5, 3, 5), document.GetDefaultDocumentDimensions());

            // 5.000001 differs from 5 by less than Unity's Vector3 equality tolerance, so no event
            // is raised. The list then holds only the Init value and (8, 3, 5).
            document.SetDocumentDimensions(new Vector3(5, 3, 5.000001f));
            document.SetDocumentDimensions(new Vector3(8, 3, 5));
            Assert.Equal(new[] { new Vector3(5, 3, 5), new Vector3(8, 3, 5) }, changes);
        }
    }
}
