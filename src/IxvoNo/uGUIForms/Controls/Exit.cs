namespace IxvoNo.uGUIForms.Controls {
    //=== TYPES =========================================
    public class Exit : RoundButton {
    }
}
