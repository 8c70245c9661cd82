using UnityEngine;

namespace IxvoNo.CameraController
{
	/// <summary>Projection matrices whose frustum is shifted by a correction given in parts of the whole view: the view center moves by -2 × correction in normalized device coordinates.</summary>
	public static class ProjectionMatrixUtility
	{
		public static Matrix4x4 GetMatrixOrthographic(float near, float far, float aspect, float orthographicSize, Vector2 correction)
		{
			float halfWidth = orthographicSize * aspect;
			float shiftX = correction.x * 2f * halfWidth;
			float shiftY = correction.y * 2f * orthographicSize;
			return Matrix4x4.Ortho(-halfWidth + shiftX, halfWidth + shiftX, -orthographicSize + shiftY, orthographicSize + shiftY, near, far);
		}

		public static Matrix4x4 GetMatrixPerspective(float near, float far, float aspect, float fieldOfView, Vector2 correction)
		{
			var matrix = Matrix4x4.Perspective(fieldOfView, aspect, near, far);
			// These terms scale with view depth, so the center moves by -2 × correction at every
			// depth: 0.1 shifts it by a tenth of the view width.
			matrix.m02 = correction.x * 2f;
			matrix.m12 = correction.y * 2f;
			return matrix;
		}
	}
}
