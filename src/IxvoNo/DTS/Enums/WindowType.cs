/*
 * Window categories on gapped byte values; casting any other byte still compiles.
 */
namespace IxvoNo.DTS.Enums
{
    public enum WindowType : byte
    {
        DocumentHud = 50,

        Fullscreen = 100,

        Popup = 130
    }
}
