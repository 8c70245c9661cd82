/*
 * Contract for UI controls that edit a value of type T. A control can be given a name label and a
 * value. It reports edits through OnValueChange, where isFinalValue marks a committed value, and
 * signals release through OnManipulatorRelease.
 */
using System;
using IxvoNo.DTS.Enums;

namespace BelnoMex.UI.Interfaces
{
	public delegate void ValueChanged<T>(T newValue, bool isFinalValue);

	public interface IUXManipulator<T>
	{
		event Action<IUXManipulator<T>> OnManipulatorRelease;
		event ValueChanged<T> OnValueChange;

		void SetManipulatorName(LocalizationKey textKey);

		void SetValueName(string valueName);

		void SetValue(T value);
	}
}
