/*
 * Serializable index that maps product ids to body paths, thumbnail ids and developer names, and
 * maps texture ids to texture body paths. The setters drop any entry with an equal id, append the
 * new one and re-sort by id. As a result, both lists stay in id order and a parseable id set twice
 * keeps only its newer entry. Lookups scan the list linearly and return the first match.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProductCreator.Runtime.Shared
{
    [Serializable]
    public class ProductsStorage
    {
        [Serializable]
        public struct Product
        {
            public SerializableGuid productId;
            public string productBodyPath;
            public SerializableGuid thumbnailId;
            public string developersName;

            /// <summary>
            /// Builds a fresh ProductSummary on each access and leaves the body path out.
            /// </summary>
            public ProductSummary Summary =>
                new ProductSummary
                {
                    productId = productId,
                    developersName = developersName,
                    thumbnailId = thumbnailId,
                };
        }

        [Serializable]
        public struct Texture
        {
            public SerializableGuid textureId;
            public string textureBodyPath;
        }

        [SerializeField]
        private List<Product> products;
        [SerializeField]
        private List<Texture> textures;

        public ProductsStorage()
        {
            this.products = new List<Product>();
            this.textures = new List<Texture>();
        }

        /// <summary>
        /// Lazily yields one summary per stored product in list order; changing the list during
        /// enumeration makes the iterator throw.
        /// </summary>
        public IEnumerable<ProductSummary> GetProductsSummary()
        {
            foreach (var product in products)
            {
                yield return product.Summary;
            }
        }

        /// <summary>
        /// On a miss, productOut is default and the method returns false. An id that doesn't parse
        /// never matches, because == needs both sides to parse.
        /// </summary>
        public bool TryGetProduct(SerializableGuid productId, out Product productOut)
        {
            foreach (var product in products)
            {
                if (product.productId == productId)
                {
                    productOut = product;
                    return true;
                }
            }
            productOut = default;
            return false;
        }

        public void SetProduct(Product product)
        {
            products.RemoveAll(x => x.productId == product.productId);
            products.Add(product);
            // Sorting after each insert keeps the list in Guid order, and CompareTo places entries
            // with unparseable ids first.
            products.Sort((a,b) => (a.productId.CompareTo(b.productId)));
        }

        /// <summary>
        /// Uses the same linear lookup as TryGetProduct but returns only the path, which is null on
        /// a miss.
        /// </summary>
        public bool TryGetTextureBodyPath(SerializableGuid textureId, out string textureBodyPath)
        {
            foreach (var texture in textures)
            {
                if (texture.textureId == textureId)
                {
                    textureBodyPath = texture.textureBodyPath;
                    return true;
                }
            }
            textureBodyPath = default;
            return false;
        }

        public void SetTextureBodyPath(SerializableGuid textureId, string textureBodyPath)
        {
            textures.RemoveAll(x => x.textureId == textureId);
            textures.Add(new Texture()
            {
                textureId = textureId,
                textureBodyPath = textureBodyPath,
            });
            textures.Sort((a,b) => (a.textureId.CompareTo(b.textureId)));
        }
    }
}
