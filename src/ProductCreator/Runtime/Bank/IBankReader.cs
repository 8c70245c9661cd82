/*
 * Read side of the bank: lists product summaries, loads a product's composite by its guid, and
 * loads a texture by its guid.
 */
using System.Collections.Generic;
using ProductCreator.Runtime.Bank.Data;
using ProductCreator.Runtime.Shared;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace ProductCreator.Runtime.Bank
{
  public interface IBankReader
  {
    IEnumerable<ProductSummary> ReadProducts();
    
    ProductComposite ReadProductComposite(SerializableGuid productId);
    
    Texture2D ReadTexture2D(SerializableGuid textureId);
  }
}
