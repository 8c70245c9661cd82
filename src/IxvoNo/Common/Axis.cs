namespace IxvoNo.Common
{
	/// <summary>A single axis; the value is the axis' index in a Vector3.</summary>
	public enum Axis
	{
		X = 0,
		Y = 1,
		Z = 2,
		/// <summary>
		/// An alias: y has the same value as Y, so it also indexes component 1.
		/// </summary>
		y = Y
	}
}
