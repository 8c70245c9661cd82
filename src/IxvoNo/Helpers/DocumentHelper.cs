/*
 * Collects the ids a document revision points to: image ids from the preview and from the elements
 * packed in the floor's and each product option's artboard strings, and the ids of the base
 * products. Each call builds a new set, so an id used several times appears once. Both methods
 * return an empty set when the revision has no data.
 */
using System;
using System.Collections.Generic;
using IxvoNo.DTS;
using IxvoNo.DTS.Products;

namespace IxvoNo.Helpers
{
    /// <summary>What a document revision refers to, so that it can be told whether the revision opens offline.</summary>
    public static class DocumentHelper
    {
        /// <summary>The preview image and the textures of the artboards: the floor's and each product option's.</summary>
        public static HashSet<Guid> GetAllReferencedImages(DocumentRevisionInfo revisionInfo)
        {
            var images = new HashSet<Guid>();
            var data = revisionInfo.data;
            if (data == null) return images;
            if (data.previewImageId != Guid.Empty) images.Add(data.previewImageId);
            AddArtboardTextures(data.floorArtboardInfo, images);
            if (data.products != null)
                foreach (var product in data.products)
                    if (product.options.values != null)
                        foreach (var option in product.options.values)
                            AddArtboardTextures(option.value, images);
            return images;
        }

        public static HashSet<Guid> GetAllReferencedProducts(DocumentRevisionInfo revisionInfo)
        {
            var products = new HashSet<Guid>();
            if (revisionInfo.data?.products != null)
                foreach (var product in revisionInfo.data.products)
                    products.Add(product.baseProductId);
            return products;
        }

        private static void AddArtboardTextures(string value, HashSet<Guid> images)
        {
            // An artboard string that does not parse adds nothing; it does not fail the whole
            // collection.
            if (!Serializator.TryStringToElementsPacks(value, out var packs)) return;
            foreach (var pack in packs)
                foreach (var element in pack.elements)
                    images.Add(element.textureId);
        }
    }
}
