/*
 * Lightweight product record holding the product id, the thumbnail id and a developer name.
 */
namespace ProductCreator.Runtime.Shared
{
    public struct ProductSummary
    {
        public SerializableGuid productId;
        public SerializableGuid thumbnailId;
        public string developersName;
    }
}
