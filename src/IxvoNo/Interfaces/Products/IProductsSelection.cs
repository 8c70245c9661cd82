/*
 * Returns a selection's center, its bounds center and its Unity Bounds, and is declared partial.
 */
using UnityEngine;

namespace IxvoNo.Interfaces.Products
{
    public partial interface IProductsSelection
    {
        Vector3 GetCenter();
        Vector3 GetBoundsCenter();
        Bounds GetBounds();
    }
}
