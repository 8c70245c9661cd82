/*
 * Builds a horizontal truss beam whose X length alone can change; Y and Z always stay at
 * InitialSize. The setter snaps X to two end blocks plus a whole number of segments. It then
 * places the two ends and a single row of segments from pooled copies of their templates. GetValue
 * and SetValue pass that size through Serializator as a string.
 */
using IxvoNo.Data.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.Helpers;
using System;
using UnityEngine;
using System.Collections.Generic;

namespace IxvoNo.SceneControllers
{
	[AddComponentMenu("")]
	public class ProductControllerOptionTrussConstructorHorizontal : ProductControllerOptionBase
	{
		/// <summary>
		/// Only X can ever be reported as scalable.
		/// </summary>
		public AxisUsed AxisAllowedToScale => AxisXSettings.Resize ? AxisUsed.X : AxisUsed.None;

		public LocalizationKeyKeeper NameKey;
		public Vector3 InitialSize;

		public BoxCollider CornerElement;
		public BoxCollider XElement;

		public AxisSettings AxisXSettings;


		private List<BoxCollider> cornerElements = new List<BoxCollider>();
		private List<BoxCollider> xElements = new List<BoxCollider>();
		private Vector3 currentValue;

		public Vector3 ValueVecor3Size
		{
			get { return currentValue; }
			set
			{
				// The two end blocks form the fixed minimum length; the Y and Z of the request are
				// ignored.
				currentValue.x = ApplySize(AxisXSettings, InitialSize.x, value.x,
					CornerElement.size.x * 2f, XElement.size.x, out int xElementsRequired);
				currentValue.y = InitialSize.y;
				currentValue.z = InitialSize.z;

				ApplyCorners();

				ApplyX(xElementsRequired);
			}
		}

		private void ApplyCorners()
		{
			PreparePool(cornerElements, CornerElement, 2);

			// Ends sit at ±(half length minus half a block) on z = 0, raised by half a block so
			// the beam rests on y = 0.
			float xValue = currentValue.x * .5f - CornerElement.size.x * .5f;
			float yValue = CornerElement.size.y * .5f;

			cornerElements[0].transform.localPosition = new Vector3(xValue, yValue, 0f);
			cornerElements[1].transform.localPosition = new Vector3(-xValue, yValue, 0f);
		}

		private void ApplyX(int elementsCount)
		{
			// A single row, so the pool needs exactly the count rather than a multiple of it.
			PreparePool(xElements, XElement, elementsCount);

			float yValue = CornerElement.size.y * .5f;

			for (int i = 0; i < elementsCount; i++)
			{
				// Centres the row on the origin; two segments of length 2 get centres -1 and 1.
				float xValue = XElement.size.x * (-(elementsCount - 1) * .5f + i);
				xElements[i].transform.localPosition = new Vector3(xValue, yValue, 0f);
			}
		}

		/// <summary>
		/// The template is reused as entry 0, clones share its parent and local transform, and
		/// extra entries are deactivated.
		/// </summary>
		private void PreparePool(List<BoxCollider> pool, BoxCollider prefab, int elementsRequired)
		{
			if (pool.Count == 0)
				pool.Add(prefab);

			while (pool.Count < elementsRequired)
			{
				var newElement = Instantiate(prefab);
				newElement.transform.SetParent(prefab.transform.parent);

				newElement.transform.localRotation = prefab.transform.localRotation;
				newElement.transform.localScale = prefab.transform.localScale;
				newElement.transform.localPosition = prefab.transform.localPosition;

				pool.Add(newElement);
			}

			for (int i = 0; i < pool.Count; i++)
			{
				pool[i].gameObject.SetActive(i < elementsRequired);
			}
		}

		/// <summary>
		/// With an end block of 0.5 and a step of 1, a request of 4.4 gives round(3.4) = 3
		/// segments, then the limit clamp, and a length of 4.
		/// </summary>
		private float ApplySize(AxisSettings settings, float initialValue, float newSizeValue, float minSize, float sizeStep, out int elementsCount)
		{
			if (!settings.Resize)
				newSizeValue = initialValue;

			float clampedValue = (newSizeValue - minSize) / sizeStep;

			elementsCount = Mathf.Clamp(Mathf.RoundToInt(clampedValue), settings.MinElements, settings.MaxElements);

			return minSize + sizeStep * elementsCount;
		}

		protected override string GetValue()
		{
			return Serializator.Vector3ToString(ValueVecor3Size);
		}

		protected override void SetValue(string newValue)
		{
			ValueVecor3Size = Serializator.TryStringToVector3(newValue, out Vector3 result) ? result : InitialSize;
		}

		[Serializable]
		public struct AxisSettings
		{
			public bool Resize;
			public int MaxElements;
			public int MinElements;
		}
	}
}
