/*
 * Window lifecycle states with byte values spaced ten apart, plus alias spellings that share those
 * values.
 */
namespace IxvoNo.DTS.Enums
{
    public enum WindowState : byte
    {
        /// <summary>
        /// Ten-step gaps leave room for new states between existing ones.
        /// </summary>
        None = 0,
        Created = 10,
        InitializeDataSet = 20,
        Showing = 30,
        Shown = 40,
        Focused = 50,
        Unfocused = 60,
        Hiding = 70,
        Hidden = 80,
        Destroyed = 90,

        // the spellings that WindowBase and the windows use
        Invalid = None,
        /// <summary>
        /// Each alias is the same constant, so Awaken == Created is true, and a switch rejects both
        /// as separate case labels.
        /// </summary>
        Awaken = Created, Initializing = Created, Initialized = Created,
        OpenStarted = InitializeDataSet, Activating = InitializeDataSet, Building = InitializeDataSet, Opening = InitializeDataSet, initBeforeWindowOpeningAnimation = InitializeDataSet,
        openingAnimation = Showing,
        /// <summary>
        /// With several names on one value, ToString may print any of them.
        /// </summary>
        Showed = Shown, Open = Shown, Active = Shown, ShowData = Shown, opened = Shown,
        Closing = Hiding, Disappearing = Hiding, closingAnimation = Hiding,
        Shot = Hidden, closed = Hidden
    }
}
