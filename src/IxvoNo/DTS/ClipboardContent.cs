/*
 * Holds one kind of clipboard payload: a product list, an artboard element list or a texture. Each
 * constructor sets type to match its argument and sets the other two fields to null. Readers
 * should switch on type and read only the field that belongs to it.
 */
using System;

using System.Collections.Generic;

using UnityEngine;

using IxvoNo.DTS.Products;

namespace IxvoNo.DTS
{
    public struct ClipboardContent
    {
        /// <summary>
        /// Byte-sized tag. The singular and lowercase names are aliases with the same values, so
        /// they compare equal to the main names.
        /// </summary>
        public enum Type : byte
        {
            Products,
            ArtboardElements,
            Texture,

            // the spellings that the legacy part uses for the same kinds
            Product = Products,
            ArtboardElement = ArtboardElements,
            Image = Texture,
            artboard = ArtboardElements,
            image = Texture
        }
        
        /// <summary>
        /// The fields are readonly, so only a constructor sets them. A default instance has type
        /// Products (0) with products null.
        /// </summary>
        public readonly Type type;
        public readonly List<ProductData> products;
        public readonly List<ArtboardElement> artboardElements;
        public readonly Texture2D texture;

        public ClipboardContent(List<ProductData> products)
        {
            this.type = Type.Products;
            this.products = products;

            this.artboardElements = null;
            this.texture = null;
        }
        public ClipboardContent(List<ArtboardElement> artboardElements)
        {
            this.type = Type.ArtboardElements;
            this.artboardElements = artboardElements;

            this.products = null;
            this.texture = null;
        }
        public ClipboardContent(Texture2D texture)
        {
            this.type = Type.Texture;
            this.texture = texture;

            this.products = null;
            this.artboardElements = null;
        }
    }
}
