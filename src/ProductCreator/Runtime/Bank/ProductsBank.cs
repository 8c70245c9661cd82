using System;
using System.Collections.Generic;
using System.IO;
using ProductCreator.Runtime.Bank.Data;
using ProductCreator.Runtime.Bank.Transcoding;
using ProductCreator.Runtime.Shared;
using UnityEngine;

namespace ProductCreator.Runtime.Bank
{
    /// <summary>
    /// A products bank in a folder: products.json is the index (ProductsStorage), each product body is a ProductComposite
    /// in Unity's JSON form under products/, each texture a PNG under textures/. It reads the bank (IBankReader, and
    /// ITextureBank for unpacking) and writes it (Pack).
    /// </summary>
    public class ProductsBank : IBankReader, ITextureBank
    {
        private const string IndexFileName = "products.json";

        private readonly string folder;
        private readonly ProductsStorage storage;
        private readonly Dictionary<string, Texture2D> loadedTextures = new Dictionary<string, Texture2D>();

        public ProductsBank(string folder)
        {
            this.folder = folder;
            var indexPath = Path.Combine(folder, IndexFileName);
            // Without products.json the bank starts empty. Only Pack writes the index file.
            storage = File.Exists(indexPath) ? JsonUtility.FromJson<ProductsStorage>(File.ReadAllText(indexPath)) : new ProductsStorage();
        }

        /// <summary>The bank in the folder that the ProductsBankSettings asset names (under the persistent data path when relative).</summary>
        public static ProductsBank FromSettings()
        {
            var settings = Resources.Load<ProductsBankSettings>(nameof(ProductsBankSettings));
            // Path.Combine returns settings.folder alone when it is rooted, so an absolute folder
            // ignores the persistent data path.
            return new ProductsBank(Path.Combine(Application.persistentDataPath, settings.folder));
        }

        public IEnumerable<ProductSummary> ReadProducts() => storage.GetProductsSummary();

        public ProductComposite ReadProductComposite(SerializableGuid productId)
        {
            if (!storage.TryGetProduct(productId, out var product))
                throw new KeyNotFoundException($"product {productId} is not in the bank");
            // productBodyPath is stored relative to the bank folder, so it resolves wherever the
            // folder is.
            return JsonUtility.FromJson<ProductComposite>(File.ReadAllText(Path.Combine(folder, product.productBodyPath)));
        }

        public Texture2D ReadTexture2D(SerializableGuid textureId)
        {
            // A null id or one missing from the index gives null here, whereas
            // ReadProductComposite throws for an unknown id.
            if (textureId is null || !storage.TryGetTextureBodyPath(textureId, out var bodyPath)) return null;
            // The cache is keyed by the id's string form. Unity's bool test is false for a
            // destroyed texture, so a destroyed one is loaded again from disk.
            if (loadedTextures.TryGetValue(textureId.ToString(), out var texture) && texture) return texture;
            // The 2x2 size is only a placeholder. LoadImage resizes the texture to the PNG it
            // reads.
            texture = new Texture2D(2, 2) { name = textureId.ToString() };
            texture.LoadImage(File.ReadAllBytes(Path.Combine(folder, bodyPath)));
            loadedTextures[textureId.ToString()] = texture;
            return texture;
        }

        public Texture2D IdToTexture(SerializableGuid textureId) => ReadTexture2D(textureId);

        /// <summary>A texture that came from this bank keeps its id.</summary>
        public SerializableGuid TextureToId(Texture2D texture2d)
        {
            // This is a linear scan. Only textures loaded or packed through this bank are found;
            // any other texture gives null.
            foreach (var pair in loadedTextures)
                if (pair.Value == texture2d) return pair.Key;
            return null;
        }

        /// <summary>
        /// Packs the product under productRoot (a root object with a Product component) into the bank. Nothing is written
        /// unless the whole product packs: on failure the transcoder's exception is thrown and the bank stays as it was.
        /// </summary>
        public SerializableGuid Pack(UnityEngine.GameObject productRoot, string developersName)
        {
            var textures = new PackedTextures(this);
            var task = new ProductToBankTask(productRoot, textures);
            // The whole product is transcoded before any write, so a failure leaves the bank
            // folder and products.json untouched.
            if (!Root.TryTranscodeProductToBank(ref task))
                throw task.exception;

            Directory.CreateDirectory(Path.Combine(folder, "products"));
            Directory.CreateDirectory(Path.Combine(folder, "textures"));
            foreach (var (textureId, texture) in textures.added)
            {
                var texturePath = Path.Combine("textures", textureId + ".png");
                File.WriteAllBytes(Path.Combine(folder, texturePath), texture.EncodeToPNG());
                storage.SetTextureBodyPath(textureId, texturePath);
                // Caching packed textures lets a later Pack reuse their ids instead of generating
                // new ones.
                loadedTextures[textureId.ToString()] = texture;
            }
            // The body file is named by product id, so packing the same id again overwrites its
            // body.
            var bodyPath = Path.Combine("products", task.productId + ".json");
            File.WriteAllText(Path.Combine(folder, bodyPath), JsonUtility.ToJson(task.result));
            storage.SetProduct(new ProductsStorage.Product
            {
                productId = task.productId,
                productBodyPath = bodyPath,
                thumbnailId = task.productThumbnailId,
                developersName = developersName
            });
            // The index is written last. Until then the files written above are not listed in
            // products.json on disk.
            File.WriteAllText(Path.Combine(folder, IndexFileName), JsonUtility.ToJson(storage));
            return task.productId;
        }

        /// <summary>The textures of a product being packed: each new texture gets an id, kept aside until the product is written.</summary>
        private class PackedTextures : ITextureBank
        {
            private readonly ProductsBank bank;
            public readonly List<(SerializableGuid id, Texture2D texture)> added = new List<(SerializableGuid, Texture2D)>();

            public PackedTextures(ProductsBank bank) { this.bank = bank; }

            /// <summary>
            /// Ids are resolved in this order: the bank's known textures, then this pack's new
            /// ones, then a fresh id. A texture used twice in one product gets one id. A null or
            /// destroyed texture gives null.
            /// </summary>
            public SerializableGuid TextureToId(Texture2D texture2d)
            {
                if (!texture2d) return null;
                var known = bank.TextureToId(texture2d);
                if (known is not null) return known;
                foreach (var (id, texture) in added)
                    if (texture == texture2d) return id;
                var newId = SerializableGuid.GenerateNew();
                added.Add((newId, texture2d));
                return newId;
            }

            public Texture2D IdToTexture(SerializableGuid textureId) => bank.IdToTexture(textureId);
        }
    }

    /// <summary>Names the folder of the products bank.</summary>
    public class ProductsBankSettings : ScriptableObject
    {
        public string folder = "ProductsBank";
    }
}
