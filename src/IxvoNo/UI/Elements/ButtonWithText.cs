/*
 * A ButtonSimple that also holds a serialized TMP_Text label reference.
 */
using TMPro;
using UnityEngine;

namespace IxvoNo.UI.Elements;

public class ButtonWithText : ButtonSimple
{
	[SerializeField] private TMP_Text textLabel;
}
