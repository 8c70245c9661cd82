/*
 * Manipulator whose value has a minimum, a maximum and a change step.
 */
namespace BelnoMex.UI.Interfaces
{
	public interface IUXManipulatorRanged<T> : IUXManipulator<T>
	{
		void SetRange(T minValue, T maxValue, T valueChangeStep);
	}
}
