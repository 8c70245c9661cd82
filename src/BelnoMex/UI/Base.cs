using IxvoNo.Root;
using UnityEngine;

namespace BelnoMex.UI
{
	/// <summary>The root of the BelnoMex UI: forms and controls, which place window parts (views loaded by type) under their containers.</summary>
	public abstract class Base : MonoBehaviour
	{
		/// <summary>
		/// Obtains a part of type T from local resources and places it under parent.
		/// </summary>
		protected T AddWindowPart<T>(RectTransform parent) where T : WindowParts.BaseWindowPart =>
			Root.LocalResources.GetInstance<T>(parent, false);
	}
}
