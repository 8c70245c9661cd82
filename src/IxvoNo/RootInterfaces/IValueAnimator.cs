/*
 * Animates the alpha of a Graphic or a CanvasGroup to a target value over a given time and returns
 * a promise. The start value is optional.
 */
using IxvoNo.Common.Promises;
using UnityEngine.UI;
using UnityEngine;

namespace IxvoNo.RootInterfaces
{
	public interface IValueAnimator
	{
		IPromise AnimateAlpha(Graphic graphicComponent, float? fromValue, float targetValue, float transitionTime);
		IPromise AnimateAlpha(CanvasGroup canvasGroup, float? fromValue, float targetValue, float transitionTime);
	}
}
