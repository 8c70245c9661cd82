/*
 * Builds a resizable four-legged truss frame out of box-collider pieces. A requested size is
 * snapped on each axis to a whole number of repeated segments plus corner blocks. Pooled copies of
 * each template piece are then shown, hidden and placed to match that size. The ValueVecor3Size
 * setter drives all of this: it snaps X, Y and Z through ApplySize, then lays out the corners, top
 * X beams, vertical legs and top Z beams. GetValue and SetValue exchange the snapped size as a
 * string through Serializator.
 */
using IxvoNo.Data.Enums;
using IxvoNo.DTS.Localization;
using IxvoNo.Helpers;
using UnityEngine;
using System.Collections.Generic;

namespace IxvoNo.SceneControllers
{
	/// <summary>
	/// An empty AddComponentMenu path keeps this component out of Unity's Add Component menu.
	/// </summary>
	[AddComponentMenu("")]
	public class ProductControllerOptionTrussConstructor4Supports : ProductControllerOptionBase
	{
		/// <summary>
		/// Combines, as flags, the axes whose settings allow resizing; an axis with Resize off adds
		/// AxisUsed.None.
		/// </summary>
		public AxisUsed AxisAllowedToScale => 
			(AxisXSettings.Resize ? AxisUsed.X : AxisUsed.None) | (AxisYSettings.Resize ? AxisUsed.Y : AxisUsed.None) |
			(AxisZSettings.Resize ? AxisUsed.Z : AxisUsed.None);

		public LocalizationKeyKeeper NameKey;
		/// <summary>
		/// Used instead of the request for any axis with Resize off, and in full when SetValue
		/// cannot parse its input.
		/// </summary>
		public Vector3 InitialSize;

		/// <summary>
		/// Template pieces: each becomes the first entry of its pool, later copies are cloned from
		/// it, and its size sets the corner and segment lengths.
		/// </summary>
		public BoxCollider CornerElement;
		public BoxCollider XElement;
		public BoxCollider YElement;
		public BoxCollider ZElement;

		public AxisSettings AxisXSettings;
		public AxisSettings AxisYSettings;
		public AxisSettings AxisZSettings;

		/// <summary>
		/// Live pieces of each kind; entries beyond the number needed are deactivated rather than
		/// destroyed.
		/// </summary>
		private List<BoxCollider> cornerElements = new List<BoxCollider>();
		private List<BoxCollider> xElements = new List<BoxCollider>();
		private List<BoxCollider> yElements = new List<BoxCollider>();
		private List<BoxCollider> zElements = new List<BoxCollider>();
		/// <summary>
		/// Holds the last snapped size, which the getter returns in place of the raw requested
		/// value.
		/// </summary>
		private Vector3 currentValue;

		public Vector3 ValueVecor3Size
		{
			get { return currentValue; }
			// All three axes are snapped before any layout runs, because each Apply method reads
			// the other axes from currentValue; X and Z reserve two corner blocks of length, Y
			// only one, since the corners sit on top of the legs.
			set
			{
				currentValue.x = ApplySize(AxisXSettings, InitialSize.x, value.x,
					CornerElement.size.x * 2f, XElement.size.x, out int xElementsRequired);
				currentValue.y = ApplySize(AxisYSettings, InitialSize.y, value.y,
					CornerElement.size.y * 1f, YElement.size.y, out int ySidesCount);
				currentValue.z = ApplySize(AxisZSettings, InitialSize.z, value.z,
					CornerElement.size.z * 2f, ZElement.size.z, out int zElementsRequired);

				ApplyCorners();

				ApplyX(xElementsRequired);
				ApplyY(ySidesCount);
				ApplyZ(zElementsRequired);
			}
		}

		private void ApplyCorners()
		{
			PreparePool(cornerElements, CornerElement, 4);

			// Corners sit at the top, inset by half a corner so their outer faces meet the snapped
			// bounds; with width 7 and corner width 0.5, xValue is 3.25.
			float xValue = currentValue.x * .5f - CornerElement.size.x * .5f;
			float yValue = currentValue.y * 1f - CornerElement.size.y * .5f;
			float zValue = currentValue.z * .5f - CornerElement.size.z * .5f;

			cornerElements[0].transform.localPosition = new Vector3(xValue, yValue, zValue);
			cornerElements[1].transform.localPosition = new Vector3(-xValue, yValue, zValue);
			cornerElements[2].transform.localPosition = new Vector3(xValue, yValue, -zValue);
			cornerElements[3].transform.localPosition = new Vector3(-xValue, yValue, -zValue);
		}

		private void ApplyX(int elementsCount)
		{
			// Each segment along X appears twice, on the top edges at +z and -z, so the pool holds
			// pairs.
			PreparePool(xElements, XElement, elementsCount * 2);

			float yValue = currentValue.y * 1f - CornerElement.size.y * .5f;
			float zValue = currentValue.z * .5f - CornerElement.size.z * .5f;

			for (int i = 0; i < elementsCount; i++)
			{
				// Centres the run on the origin: three segments of length 2 give centres -2, 0 and
				// 2, spanning -3 to 3 and leaving room for corners at ±3.25.
				float xValue = XElement.size.x * (-(elementsCount - 1) * .5f + i);

				xElements[i * 2].transform.localPosition = new Vector3(xValue, yValue, zValue);
				xElements[i * 2 + 1].transform.localPosition = new Vector3(xValue, yValue, -zValue);
			}
		}

		private void ApplyZ(int elementsCount)
		{
			PreparePool(zElements, ZElement, elementsCount * 2);

			float xValue = currentValue.x * .5f - CornerElement.size.x * .5f;
			float yValue = currentValue.y * 1f - CornerElement.size.y * .5f;


			for (int i = 0; i < elementsCount; i++)
			{
				float zValue = ZElement.size.z * (-(elementsCount - 1) * .5f + i);

				zElements[i * 2].transform.localPosition = new Vector3(xValue, yValue, zValue);
				zElements[i * 2 + 1].transform.localPosition = new Vector3(-xValue, yValue, zValue);
			}
		}

		private void ApplyY(int elementsCount)
		{
			// Legs stand at all four vertical edges, so each level needs four pieces.
			PreparePool(yElements, YElement, elementsCount * 4);

			float xValue = currentValue.x * .5f - CornerElement.size.x * .5f;
			float zValue = currentValue.z * .5f - CornerElement.size.z * .5f;

			for (int i = 0; i < elementsCount; i++)
			{
				// Segment i is centred at (i + 0.5) steps, so n segments fill y = 0 to n steps and
				// the corner above them tops out at the snapped height.
				float yValue = YElement.size.y * (i + .5f);

				yElements[i * 4].transform.localPosition = new Vector3(xValue, yValue, zValue);
				yElements[i * 4 + 1].transform.localPosition = new Vector3(-xValue, yValue, zValue);
				yElements[i * 4 + 2].transform.localPosition = new Vector3(xValue, yValue, -zValue);
				yElements[i * 4 + 3].transform.localPosition = new Vector3(-xValue, yValue, -zValue);
			}
		}

		/// <summary>
		/// Leaves exactly elementsRequired pieces active; clones take the template's parent and
		/// local transform, and a count of zero also hides the template.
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
		/// Snaps a length to minSize plus whole steps: with minSize 1, step 2 and a request of 6.2,
		/// (6.2 - 1) / 2 = 2.6 rounds to 3, is clamped to MinElements..MaxElements, and gives 7.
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

		[System.Serializable]
		public struct AxisSettings
		{
			public bool Resize;
			public int MaxElements;
			public int MinElements;
		}
	}
}
