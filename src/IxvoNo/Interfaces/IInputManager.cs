/*
 * Commands arrive through OnCommand. Axes (sbyte) and modes (bool) are stateful events looked up
 * by InputConfig keys.
 */
using System;
using IxvoNo.Common;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.Configuration;
using UnityEngine.EventSystems;

namespace IxvoNo.Interfaces {

	public interface IInputManager {

		event Action<InputConfig.Command> OnCommand;

		IStatefulEvent<sbyte> GetAxis (InputConfig.Axis axis);
		IStatefulEvent<bool> GetMode (InputConfig.Mode mode);

		void Init (InputConfig inputConfig, IClipboard clipboard, EventSystem eventSystem);

	}

}
