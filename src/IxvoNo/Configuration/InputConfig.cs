/*
 * Maps keys to editor commands, modifier modes and movement axes through three serialized lists.
 * The enums are byte-backed with explicit values, so stored assets keep their meaning when members
 * are added in the gaps.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace IxvoNo.Configuration
{
	public class InputConfig : ScriptableObject
	{
		/// <summary>
		/// Values step by two (10, 12, 14); Unity stores the number, so renumbering changes what
		/// saved assets mean.
		/// </summary>
		public enum Axis : byte
		{
			AxisX = 10,
			AxisY = 12,
			AxisZ = 14,
		}

		/// <summary>
		/// Commands are grouped into numeric ranges, such as clipboard from 10, selection at 30 and
		/// deletion at 230–231, which leaves room to add to a group.
		/// </summary>
		public enum Command : byte
		{
			//////////////// CLIPBOARD
			CopyToClipboard = 10,
			PasteFromClipboard = 11,
			/////////////// SELECTION
			SelectAll = 30,
			///////////// GROUPS
			GroupUngroup = 35,
			/////////////MODIFIERS
			Undo = 170,
			/////////////IN MODE MOVE/ROTATE
			CameraSwitch = 200,
			/////////////// OTHER
			Delete = 230,
			DeleteSelectedGroup = 231,
			/////////////// DROPPED FILES
			IMAGE_DROP = 240,
			/////////////// SCREENSHOT EDITOR
			ScreenshotToggleButtons = 250,
			/////////////// THE SPELLINGS THAT THE LEGACY PART USES
			Copy = CopyToClipboard,
			/// <summary>
			/// Copy and Paste share byte values with CopyToClipboard and PasteFromClipboard, so
			/// they compare equal and one switch cannot have separate cases for each.
			/// </summary>
			Paste = PasteFromClipboard,
		}

		[System.Serializable]
		public struct KeyCommand
		{
			public KeyCode holdKey;
			public KeyCode pressKey;
			public Command command;
		}

		public enum Mode : byte
		{
			Control = 1,
			Alt = 2,
			Shift = 3,
			AddMultipleToSelection = 10,
			AxisRestrictedDrag = 11,
			CopyGroupOnDragging = 12,
			ScaleFromCenter = 13,
			ImageEditor_LockDeltaPosition = 14,
			TouchSingle = 15,
		}

		[System.Serializable]
		public struct KeyMode
		{
			public KeyCode key;
			public Mode mode;
		}

		[System.Serializable]
		public struct KeyAxis
		{
			public KeyCode negativeKey;
			public KeyCode positiveKey;
			public Axis axis;
		}

		/// <summary>
		/// Lets assets saved under the old field name keyCombinations load into keyCommands;
		/// removing it loses those bindings.
		/// </summary>
		[FormerlySerializedAs("keyCombinations")]
		public List<KeyCommand> keyCommands;
		public List<KeyMode> keyModes;
		public List<KeyAxis> keyAxes;
		public float horizontalNavigationPriority = 2;
	}
}
