namespace IxvoNo.uGUIForms.Controls {
    //=== TYPES =========================================
    public class ErrorMessage : Notification {
    }
}
