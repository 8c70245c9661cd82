namespace IxvoNo.uGUIForms.Controls {
    //=== TYPES =========================================
    public class PDF : RoundButton {
    }
}
