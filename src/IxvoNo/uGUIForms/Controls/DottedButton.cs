namespace IxvoNo.uGUIForms.Controls {
    //=== TYPES =========================================
    public class DottedButton : SimpleButton {
    }
}
