/*
 * Read-only lookup contract: list product summaries, and load a product or a texture by its
 * SerializableGuid.
 */
using System.Collections.Generic;
using ProductCreator.Runtime.Shared.Components;
using UnityEngine;

namespace ProductCreator.Runtime.Shared.Interfaces
{
    public interface IBankWrapperReadOnly
    {
        IEnumerable<ProductSummary> LoadProducts();
        Product LoadProduct(SerializableGuid productId);
        Texture2D LoadTexture(SerializableGuid textureId);
    }
}
