/*
 * Bend shapes for a bent mesh, stored as the byte values 10 and 20.
 */
namespace ProductCreator.Runtime.Shared.Enums
{
    public enum MeshBendMode : byte
    {
        UShape = 10,
        SShape = 20,
    }
}
