/*
 * Builds a single vertical truss post whose height alone can change; X and Z stay at InitialSize.
 * The setter snaps Y to one top block plus a whole number of stacked segments. It then puts the
 * top block in place and stacks the segments from y = 0 using a pool of template copies. GetValue
 * and SetValue exchange the size as a string through Serializator.
 */
using IxvoNo.Data.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.Helpers;
using UnityEngine;
using System.Collections.Generic;

namespace IxvoNo.SceneControllers
{
	[AddComponentMenu("")]
	public class ProductControllerOptionTrussConstructorSupport : ProductControllerOptionBase
	{
		/// <summary>
		/// Only Y can be reported as scalable.
		/// </summary>
		public AxisUsed AxisAllowedToScale => AxisYSettings.Resize ? AxisUsed.Y : AxisUsed.None;

		public LocalizationKeyKeeper NameKey;
		public Vector3 InitialSize;

		public BoxCollider CornerElement;
		public BoxCollider YElement;

		public AxisSettings AxisYSettings;

		private List<BoxCollider> cornerElements = new List<BoxCollider>();
		private List<BoxCollider> yElements = new List<BoxCollider>();
		private Vector3 currentValue;

		public Vector3 ValueVecor3Size
		{
			get { return currentValue; }
			set
			{
				currentValue.x = InitialSize.x;
				// Only one block's height forms the minimum, since the block caps the stack
				// instead of ending both sides.
				currentValue.y = ApplySize(AxisYSettings, InitialSize.y, value.y,
					CornerElement.size.y * 1f, YElement.size.y, out int ySidesCount);
				currentValue.z = InitialSize.z;

				ApplyCorners();
				ApplyY(ySidesCount);
			}
		}

		private void ApplyCorners()
		{
			PreparePool(cornerElements, CornerElement, 1);

			// The top block is centred half a block below the snapped height, directly above the
			// last segment.
			float yValue = currentValue.y * 1f - CornerElement.size.y * .5f;

			cornerElements[0].transform.localPosition = new Vector3(0f, yValue, 0f);
		}

		private void ApplyY(int elementsCount)
		{
			PreparePool(yElements, YElement, elementsCount);

			for (int i = 0; i < elementsCount; i++)
			{
				// Segment centres fall at (i + 0.5) steps; with step 1 and three segments they are
				// 0.5, 1.5 and 2.5.
				float yValue = YElement.size.y * (i + .5f);

				yElements[i].transform.localPosition = new Vector3(0f, yValue, 0f);
			}
		}

		/// <summary>
		/// The template doubles as pool entry 0, and a required count of zero hides it.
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
		/// With a top block of 0.5 and a step of 1, a request of 3.2 gives round(2.7) = 3 segments,
		/// clamped to MinElements..MaxElements, for a height of 3.5.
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
			// A string that fails to parse falls back to InitialSize, which still goes through
			// snapping.
			ValueVecor3Size = Serializator.TryStringToVector3(newValue, out Vector3 result) ? result : InitialSize;
		}

		[System.Serializable]
		public struct AxisSettings
		{
			public bool Resize;
			public int MaxElements;
			public int MinElements;
		}
	}
}
