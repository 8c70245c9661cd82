namespace IxvoNo.DTS.Enums
{
    public enum WindowState : byte
    {
        None = 0,
        Created = 10,
        InitializeDataSet = 20,
        Showing = 30,
        Shown = 40,
        Focused = 50,
        Unfocused = 60,
        Hiding = 70,
        Hidden = 80,
        Destroyed = 90
    }
}
