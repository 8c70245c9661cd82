using IxvoNo.Common;
using IxvoNo.Common.StatefulEvent;

namespace IxvoNo.Interfaces.Products.Options
{
	/// <summary>
	/// Allows the product to becom resizable components in SideFilling editor mode
	/// </summary>
	public interface IResizable : IBaseOption
	{
		bool IsAxisResizable(Axis axis);

		/// <summary>
		/// Size is returned as a stateful event per axis, not as a plain value.
		/// </summary>
		IStatefulEvent<float> GetAxisSize(Axis axis);
	}
}
