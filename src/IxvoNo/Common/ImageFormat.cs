/*
 * The two encodings a texture can be saved in: PNG or JPEG.
 */
namespace IxvoNo.Common
{
    public enum ImageFormat : byte
    {
        PNG,
        JPG
    }
}
