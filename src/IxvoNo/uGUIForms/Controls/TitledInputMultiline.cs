/*
 * Adds nothing to TitledInput and behaves exactly like it.
 */
using TMPro;
using UnityEngine;

namespace IxvoNo.uGUIForms.Controls
{
    public class TitledInputMultiline : TitledInput
    {

    }
}
