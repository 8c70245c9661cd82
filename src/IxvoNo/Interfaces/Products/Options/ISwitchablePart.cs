using IxvoNo.Common.StatefulEvent;

namespace IxvoNo.Interfaces.Products.Options
{
	/// <summary>
	/// Allows the product to change its configuration
	/// </summary>
	public interface ISwitchablePart : IBaseOption
	{
		/// <summary>
		/// State is exposed as a stateful event rather than as a plain bool.
		/// </summary>
		IStatefulEvent<bool> GetPartState();
	}
}
