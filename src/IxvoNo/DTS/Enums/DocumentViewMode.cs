namespace IxvoNo.DTS.Enums
{
    public enum DocumentViewMode : byte
    {
        /// <summary>
        /// Model3d is 0, so a default value is the 3D view.
        /// </summary>
        Model3d = 0,
        Model2d = 1,

        // the plan seen from above is the orthographic view
        Orthographic = Model2d,
    }
}
