namespace IxvoNo.uGUIForms.Controls {
    //=== TYPES =========================================
    public class InfoMessage : Notification {
    }
}
