using System;
using System.Collections.Generic;

namespace IxvoNo.Interfaces.Legacy
{
    public interface IProductsProvider
    {
        bool AvailableInCache(HashSet<Guid> productIds);
    }
}
