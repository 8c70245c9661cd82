using System;
using IxvoNo.Data.Enums;
using UnityEngine;

namespace UnityExtensions.Extensions
{
	public static class Vector3Extensions
	{
		/// <summary>The vector's component along one axis (X, Y or Z).</summary>
		public static float GetAxisValue(this Vector3 vector, AxisUsed axis)
		{
			// A combination of axis flags is not accepted here. ChangeAxisValue takes several.
			switch (axis)
			{
				case AxisUsed.X:
					return vector.x;
				case AxisUsed.Y:
					return vector.y;
				case AxisUsed.Z:
					return vector.z;
				default:
					throw new ArgumentOutOfRangeException(nameof(axis), axis, "a single axis (X, Y or Z) is expected");
			}
		}

		/// <summary>The vector with the component of each given axis set to the value.</summary>
		public static Vector3 ChangeAxisValue(this Vector3 vector, AxisUsed axis, float value)
		{
			// AxisUsed is used as flags. For example, X | Z sets both; None leaves the vector
			// unchanged.
			if ((axis & AxisUsed.X) != AxisUsed.None)
				vector.x = value;

			if ((axis & AxisUsed.Y) != AxisUsed.None)
				vector.y = value;

			if ((axis & AxisUsed.Z) != AxisUsed.None)
				vector.z = value;

			return vector;
		}

		/// <summary>The point of the segment from lineStart to lineEnd nearest to this point.</summary>
		public static Vector3 GetClosestPointOnLine(this Vector3 point, Vector3 lineStart, Vector3 lineEnd)
		{
			Vector3 line = lineEnd - lineStart;
			float lineSqrLength = line.sqrMagnitude;

			// a bar of no length: its start is its only point
			if (lineSqrLength <= 0.0f)
				return lineStart;

			// t is the projection's fraction of the segment, clamped to 0..1. Example: from
			// (0,0,0) to (10,0,0), the point (15,3,0) gives t = 1.5, which is clamped to 1, so the
			// result is (10,0,0).
			float t = Mathf.Clamp01(Vector3.Dot(point - lineStart, line) / lineSqrLength);
			return lineStart + line * t;
		}
	}
}
