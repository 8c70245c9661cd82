/*
 * Wraps one placed product: it builds the scene object from a prefab, applies stored option
 * values, and turns the live object back into ProductData. The ProductData constructor chains to
 * the positional one and then replaces the generated ID, so a reloaded product keeps its saved
 * identity. Copy goes through GetProductdData and ProductCloneUtility.CloneProduct, which gives
 * the copy a new ID and remapped option links before it is built from the same prefab. The other
 * methods forward to the ProductController found on the instance.
 */
using IxvoNo.Attributes;
using IxvoNo.Common;
using IxvoNo.Common.Extensions;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS;
using IxvoNo.DTS.Products;
using IxvoNo.SceneControllers;
using IxvoNo.SceneControllers.IxvoNo1IxvoNo2Converters;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace IxvoNo.NodeSystem.Nodes.SC
{
    public class Product
    {


        /// <summary>
        /// Scene identity, separate from baseProductId: the positional constructor generates it,
        /// and the data constructor overwrites it with the saved id.
        /// </summary>
        public readonly Guid ID;
        public int groupId;
        public readonly GameObject BasePrefab;
        public readonly ProductController SceneInstance;
        public readonly Guid baseProductId;

        public Product(Guid baseProductId, GameObject productPrefab, Vector3 position, float rotation, KeyValuePairs OptionValues)
        {
            ID = Guid.NewGuid();
            this.baseProductId = baseProductId;
            this.BasePrefab = productPrefab;

            // The clone stays inactive while the converter runs on it. The converter takes the
            // reference by ref, so SceneInstance is read from whatever object it leaves in
            // instance.
            GameObject instance = UnityEngine.Object.Instantiate(productPrefab);
            instance.SetActive(false);
            ConverterRoot.TranscodeIxvoNo2ToIxvoNo1(ref instance);
            instance.SetActive(true);
            SceneInstance = instance.GetComponent<ProductController>();

            SceneInstance.SetSceneProductId(ID);
            SceneInstance.transform.position = position;
            SceneInstance.transform.rotation = rotation.FromYRotation();

            // Each stored pair is matched to an option by ID and removed from the working list
            // once applied, so a duplicate key applies only its first value and unknown keys are
            // ignored. Options left without a pair are reset to null. When values is null, no
            // option is touched.
            if (OptionValues.values != null)
            {
                List<ProductControllerOptionBase> options = new List<ProductControllerOptionBase>(SceneInstance.AllOptions);
                foreach (var value in OptionValues.values)
                {
                    ProductControllerOptionBase option = options.Find(x => x.ID == value.key);
                    if (option != null)
                    {
                        option.Value = value.value;
                        options.Remove(option);
                    }

                }
                options.ForEach(x => x.Value = null);
            }
        }
        /// <summary>
        /// The chained constructor already gave the controller a fresh ID, so the saved id has to
        /// be pushed to it again here.
        /// </summary>
        public Product(ProductData data, GameObject productPrefab) : this(data.baseProductId, productPrefab, data.position, data.rotation, data.options)
        {
            ID = data.id;
            SceneInstance.SetSceneProductId(ID);
        }

        public Product Copy()
        {

            // Cloning one product puts only its own id in the remap table, so option links to
            // other products are cleared or disconnected in the copy.
            return new Product(ProductCloneUtility.CloneProduct(GetProductdData()), BasePrefab);
        }

        public ProductData GetProductdData()
        {
            return new ProductData
            {
                id = ID,
                baseProductId = baseProductId,
                position = SceneInstance.transform.position,
                rotation = SceneInstance.transform.rotation.ToYRotation(),
                groupId = groupId,
                options = SceneInstance.GetProductOptionValues()
            };
        }
        public void CallMeWhenInitialized(Action onInitialized)
        {
            // Unity's bool conversion treats a destroyed controller as missing; the callback then
            // runs at once instead of waiting.
            if(SceneInstance)
                SceneInstance.CallMeWhenInitialized(onInitialized);
            else onInitialized.Invoke();
        }
        internal void ClearAllArtboards()
        {
            SceneInstance.ClearAllArtboards();
        }
        internal void AddArtboardElements(List<ArtboardElement> artboardElements)
        {
            SceneInstance.AddArtboardElements(artboardElements);
        }
        /// <summary>
        /// Adds to the caller's table so that many products can share one count. The base product
        /// adds to (baseProductId, null, null), each enabled geometry switcher adds to
        /// (baseProductId, switcher id, null), and each options item adds to (baseProductId, option
        /// id, key of its current text). For example, two identical products that each have one
        /// enabled switcher end with 2 on both keys.
        /// </summary>
        public void AddProductsAndOptionsCount(Dictionary<(Guid productId, Guid? optionId, string optionValue), ushort> productsAndOptionsCount)
        {
            //add the product
            void addProduct(Guid productId, Guid? optionId, string optionValue)
            {
                var key = (productId, optionId, optionValue);

                // TryAdd inserts 1 for a new key; an existing key is incremented instead.
                if (productsAndOptionsCount.TryAdd(key, 1)) return;
                productsAndOptionsCount[key]++;
            }

            addProduct(baseProductId, null, null);
            foreach (ProductControllerOptionBase item in SceneInstance.AllOptions)
            {
                // Switchers count only when they are on. Option IDs that are not Guids are logged
                // and skipped.
                if (item is ProductControllerOptionGeometrySwitcher geomSwitch && geomSwitch.ValueBool)
                {

                    if (Guid.TryParse(item.ID, out Guid geomSwitchId))
                    {
                        addProduct(baseProductId, geomSwitchId, null);
                    }
                    else
                    {
                        Debug.LogError($"option id '{item.ID}' of product with id '{baseProductId}' can't be parsed to a Guid");
                    }
                }

                if (item is ProductControllerOptionOptions options)
                {
                    if (Guid.TryParse(item.ID, out Guid optionId))
                    {
                        addProduct(baseProductId, optionId, options.ValueTextKey.GetLocalizationKey());
                    }
                    else
                    {
                        Debug.LogError($"option id '{item.ID}' of product with id '{baseProductId}' can't be parsed to a Guid");
                    }
                }
            }
        }

        internal void NotifyAboutDragStart(Collider hitCollider)
        {
            SceneInstance.NotifyAboutDragStart(hitCollider);
        }
    }
}
