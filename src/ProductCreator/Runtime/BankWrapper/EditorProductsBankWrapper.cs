using System.Collections.Generic;
using ProductCreator.Runtime.Bank;
using ProductCreator.Runtime.Shared;
using ProductCreator.Runtime.Shared.Components;
using ProductCreator.Runtime.Shared.Interfaces;
using UnityEngine;

namespace ProductCreator.Runtime.BankWrapper
{
    /// <summary>The products bank that the settings name, read through the bank reader and rebuilt with ProductPacker.</summary>
    public class EditorProductsBankWrapper : IBankWrapperReadOnly
    {
        /// <summary>
        /// The settings are read once, when the wrapper is created.
        /// </summary>
        private readonly ProductsBank bank = ProductsBank.FromSettings();

        public IEnumerable<ProductSummary> LoadProducts() => bank.ReadProducts();

        /// <summary>
        /// The same bank serves as both sources Unpack takes.
        /// </summary>
        public Product LoadProduct(SerializableGuid productId) => ProductPacker.Unpack(productId, null, bank, bank);

        public Texture2D LoadTexture(SerializableGuid textureId) => bank.ReadTexture2D(textureId);
    }
}
