/*
 * Base window part for dialogue lines, holding the text component that subclasses fill in.
 */
using IxvoNo.ExtendedComponents;
using BelnoMex.UI.Animation;
using TMPro;
using UnityEngine;

namespace BelnoMex.UI.WindowParts.Dialogue
{
    public abstract class LineBase : BaseWindowPart
    {
        [SerializeField] protected TextMeshProUGUI textComponent;
    }
}
