/*
 * Round button whose busy state lives in a static property, shared by all save buttons and kept
 * when one is recreated. Every IsBusy change is recorded there, and Initialize restores it.
 */
using System;
using IxvoNo.Utility;

namespace IxvoNo.uGUIForms.Controls
{
    public class SaveButton : RoundButton
    {
        public static bool IsBusyPersistent
        {
            get;
            set;
        }


        public override void Initialize(Action<ButtonProcessResultCallbacks> onClick)
        {
            base.Initialize(onClick);
            // Restores the busy state left by an earlier instance, so a new button starts disabled
            // while a save is still running.
            IsBusy = IsBusyPersistent;
        }


        public override bool IsBusy
        {
            set
            {
                IsBusyPersistent = value;
                base.IsBusy = value;
            }
        }
    }
}
