namespace IxvoNo.DTS.Enums
{
    public enum CameraShotType : byte
    {
        Perspective,
        Orthographic,
        RectangularTopDownOrthogonal,
        RectangularTopDown,
        RectangularBottomUp,
        RectangularSideViewXAxisLeft,
        RectangularSideViewXAxisRight,
        RectangularSideViewZAxisForward,
    }
}
