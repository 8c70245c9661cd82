/*
 * Pools window parts of type T under one parent. ClearElements releases and hides every pooled
 * part and resets the count. AddElement shows the next pooled part, creating one through
 * Root.LocalResources only when the pool is used up. Elements yields only the parts added since
 * the last clear, in the order they were added.
 */
using System.Collections.Generic;
using IxvoNo.Root;
using UnityEngine;

namespace BelnoMex.UI.WindowParts
{
	public class WindowPartSet<T> where T : BaseWindowPart
	{
		private readonly List<T> existingElements = new List<T>();
		private readonly RectTransform parent;

		private int currentElementsCount;
		
		public IEnumerable<T> Elements
		{
			get 
			{
				for (var i = 0; i<=currentElementsCount-1; i++)
				{
					yield return existingElements[i];
				}
			}
		}

		public WindowPartSet(RectTransform parent)
		{
			this.parent = parent;
		}
		
		public void ClearElements()
		{
			foreach (var element in existingElements)
			{
				element.Release();
				element.Hide();
			}
			currentElementsCount = 0;
		}

		public T AddElement()
		{
			currentElementsCount++;
			// Each call adds at most one new instance, and instances are kept across clears for
			// reuse.
			while (existingElements.Count < currentElementsCount)
			{
				existingElements.Add(Root.LocalResources.GetInstance<T>(parent, false, null));
			} 
			existingElements[currentElementsCount - 1].Show();

			return existingElements[currentElementsCount - 1];
		}
	}
}
