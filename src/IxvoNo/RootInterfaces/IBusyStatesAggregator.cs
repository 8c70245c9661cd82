using System;

namespace IxvoNo.RootInterfaces
{
	/// <summary>
	/// display busy dialog in case any connection is going
	/// </summary>
	public interface IBusyStatesAggregator
	{
		/// <summary>
		/// Progress is nullable, so a null value must be handled apart from any number.
		/// </summary>
		event Action<float?> OnBusyProgressChanged;

		float? GetBusyProgress();
	}
}
