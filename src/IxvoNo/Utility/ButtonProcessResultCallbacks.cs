using System;

namespace IxvoNo.Utility
{
    /// <summary>
    /// Holds an optional callback that ProcessedAndReturnToThisForm invokes.
    /// ProcessedAndOpenAnotherForm does nothing, and a default struct has no callback.
    /// </summary>
    public struct ButtonProcessResultCallbacks
    {
        private Action onProcessedAndReturnToThisForm;


        public ButtonProcessResultCallbacks(Action onProcessedAndReturnToThisForm)
        {
            this.onProcessedAndReturnToThisForm = onProcessedAndReturnToThisForm;
        }

        public void ProcessedAndOpenAnotherForm()
        {
        }

        public void ProcessedAndReturnToThisForm()
        {
            onProcessedAndReturnToThisForm?.Invoke();
        }
    }
}
