namespace IxvoNo.DTS.Enums
{
    /// <summary>
    /// Stored as one byte: every member, the 64 bit included, must stay below 256.
    /// </summary>
    public enum CameraShotType : byte
    {
        Perspective,
        Orthographic,
        RectangularTopDownOrthogonal,
        RectangularTopDown,
        RectangularBottomUp,
        RectangularSideViewXAxisLeft,
        RectangularSideViewXAxisRight,
        /// <summary>
        /// This is 7, so App starts the legacy run at 8 and srgb ends it at 15.
        /// </summary>
        RectangularSideViewZAxisForward,

        // the legacy part's names: distinct members, since the report picks the projections by the first letter of their
        // names ("TLRFB"); the camera controller takes each as the view it means (App and srgb* as the camera's own view,
        // TopDown/BirdEye from above, Left/Right/FrontDown from the sides, BackDown looking back); CustomPerspective is the
        // bit of the shots that the external renderer makes again from the camera's perspective
        App = 8,
        TopDown,
        BirdEye,
        FrontDown,
        BackDown,
        LeftDown,
        RightDown,
        srgb,
        /// <summary>
        /// Members 0 to 15 never have bit 64 set, so a test with &amp; CustomPerspective finds only
        /// this bit. For example, srgb_video_encoding is 64 | 15 = 79.
        /// </summary>
        CustomPerspective = 64,
        srgb_video_encoding = CustomPerspective | srgb,
    }
}
