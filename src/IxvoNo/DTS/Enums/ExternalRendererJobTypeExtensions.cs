/*
 * Swaps a renderer job type between its picture and video kinds.
 */
namespace IxvoNo.DTS.Enums
{
    public static class ExternalRendererJobTypeExtensions
    {
        public static ExternalRendererJobType Invert(this ExternalRendererJobType value)
        {
            // Only Image and its aliases become Video360; any other value, Screenshot3D included,
            // becomes Image.
            return value == ExternalRendererJobType.Image ? ExternalRendererJobType.Video360 : ExternalRendererJobType.Image;
        }
    }
}
