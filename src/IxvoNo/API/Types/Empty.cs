namespace IxvoNo.API.Types
{
    /// <summary>The answer of a message whose reply carries nothing after its error byte.</summary>
    public struct Empty
    {
    }
}
