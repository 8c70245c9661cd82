/*
 * Holds an inspector-assigned list of controls and returns the first one of a requested type, or
 * null when none matches.
 */
using System.Collections.Generic;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Data.Enums;
using IxvoNo.uGUIForms.Controls;
using UnityEngine;

namespace IxvoNo.uGUIForms
{
	[ResourcesPath("UI/Forms/ControlsContainer")]
	public class ControlsContainer : Base
	{
		[SerializeField] List<MonoBehaviour> controls;

		public override UILayers myUILayer => UILayers.None;

		public T GetControl<T>() where T : MonoBehaviour
		{
			for (int i = 0; i < controls.Count; i++)
			{
				// When several entries match, list order decides which one is returned.
				if (controls[i] is T)
					return controls[i] as T;
			}

			return null;
		}
	}
}
