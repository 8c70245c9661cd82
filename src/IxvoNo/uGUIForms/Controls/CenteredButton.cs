/*
 * A SimpleButton subclass that adds nothing and only provides a distinct control type.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms.Controls
{
    public class CenteredButton : SimpleButton
    {
    }
}
