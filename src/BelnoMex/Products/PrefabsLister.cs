/*
 * ScriptableObject asset that exposes its serialized PrefabInfo list read-only as an enumerable,
 * with a count.
 */
using System.Collections.Generic;

using UnityEngine;

using IxvoNo.DTS;

namespace BelnoMex.Products
{
    public class PrefabsLister : ScriptableObject
    {
        [SerializeField]
        List<PrefabInfo> allProducts;

        public IEnumerable<PrefabInfo> Products => allProducts;
        public int ProductsCount => allProducts.Count;
    }
}
