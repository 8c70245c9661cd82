// The IxvoNo2 clip-on option data the converter reads: a clip-on target's "clipped on" switch and a clip-on's "stuck" switch.
namespace ProductCreator.Runtime.Shared.Options
{
    /// <summary>On a clip-on target: lets the user switch whether things can be clipped on; defaultValue is the initial state.</summary>
    public class ClippedOn : ProductOptionBaseWithLocalizationKey
    {
        /// <summary>
        /// Clipping on is allowed unless set otherwise.
        /// </summary>
        public bool defaultValue = true;
    }

    /// <summary>On a clip-on: lets the user stick the clipped product to its target (kept within the target's width); defaultValue is the initial state.</summary>
    public class ClipOnStuck : ProductOptionBaseWithLocalizationKey
    {
        /// <summary>
        /// Starts unstuck.
        /// </summary>
        public bool defaultValue;
    }
}
