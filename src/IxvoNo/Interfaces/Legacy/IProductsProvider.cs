/*
 * Reports whether a set of product Guids is available in cache, and is declared partial.
 */
using System;
using System.Collections.Generic;

namespace IxvoNo.Interfaces.Legacy
{
    public partial interface IProductsProvider
    {
        bool AvailableInCache(HashSet<Guid> productIds);
    }
}
