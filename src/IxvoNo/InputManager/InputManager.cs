/*
 * Turns keyboard state into commands, held modes and three-state axes, driven by the InputConfig
 * that Init receives. Init groups the configured bindings by their command, mode or axis value.
 * Each frame, Update walks those groups: it fires OnCommand on key presses and sets the per-mode
 * and per-axis stateful events that GetMode and GetAxis hand out. Those events are created on
 * first use, so a caller may fetch one before any key is bound or pressed. Key reading is
 * suppressed while an InputField is selected, and Tab moves the UI selection. A dropped image is
 * placed on the clipboard and reported as an IMAGE_DROP command.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using IxvoNo.Common.StatefulEvent;
using IxvoNo.Configuration;
using IxvoNo.Interfaces;
using IxvoNo.DTS;

namespace IxvoNo.InputManager
{
	public class InputManager : MonoBehaviour, IInputManager
	{
		private InputConfig inputConfig;
		private IClipboard clipboard;
		private EventSystem eventSystem;

		/// <summary>
		/// Bindings grouped by the byte value of their target, so several keys can drive one
		/// command, mode or axis.
		/// </summary>
		private readonly Dictionary<byte, List<InputConfig.KeyCommand>> indexCommands = new Dictionary<byte, List<InputConfig.KeyCommand>>();
		private readonly Dictionary<byte, List<InputConfig.KeyMode>> indexModes = new Dictionary<byte, List<InputConfig.KeyMode>>();
		private readonly Dictionary<byte, List<InputConfig.KeyAxis>> indexAxes = new Dictionary<byte, List<InputConfig.KeyAxis>>();

		/// <summary>
		/// Entries are added by MakeSureExists and never removed here, so a handle returned by
		/// GetMode or GetAxis keeps receiving updates.
		/// </summary>
		private readonly Dictionary<byte, StatefulEventInt<bool>> modes = new Dictionary<byte, StatefulEventInt<bool>>();
		private readonly Dictionary<byte, StatefulEventInt<sbyte>> axes = new Dictionary<byte, StatefulEventInt<sbyte>>();

		/// <summary>
		/// True after a frame with no key held; it lets Update skip idle frames until a key goes
		/// down.
		/// </summary>
		private bool sleeping;

		public event Action<InputConfig.Command> OnCommand = c => { };

		public void Init(InputConfig inputConfig, IClipboard clipboard, EventSystem eventSystem)
		{
			this.inputConfig = inputConfig;
			this.clipboard = clipboard;
			this.eventSystem = eventSystem;

			FillIndexes();

			// Reuses an ImageDropHandler already on this object or adds one, then routes its
			// textures to ImageDropHandler_OnTextureDrop.
			ImageDropHandler iDropHandler = GetComponent<ImageDropHandler>();
			if (iDropHandler == null)
			{
				iDropHandler = gameObject.AddComponent<ImageDropHandler>();
			}
			iDropHandler.OnTextureDrop += ImageDropHandler_OnTextureDrop;
		}

		public IStatefulEvent<sbyte> GetAxis(InputConfig.Axis axis)
		{
			MakeSureExists(axis);
			return axes[(byte)axis];
		}

		public IStatefulEvent<bool> GetMode(InputConfig.Mode mode)
		{
			MakeSureExists(mode);
			return modes[(byte)mode];
		}

		private void FillIndexes()
		{
			foreach (InputConfig.KeyCommand kc in inputConfig.keyCommands)
			{
				byte indexCommand = (byte)kc.command;
				if (!indexCommands.ContainsKey(indexCommand))
				{
					indexCommands.Add(indexCommand, new List<InputConfig.KeyCommand>());
				}
				indexCommands[indexCommand].Add(kc);
			}

			foreach (InputConfig.KeyMode km in inputConfig.keyModes)
			{
				byte indexMode = (byte)km.mode;
				if (!indexModes.ContainsKey(indexMode))
				{
					indexModes.Add(indexMode, new List<InputConfig.KeyMode>());
				}
				indexModes[indexMode].Add(km);
			}

			foreach (InputConfig.KeyAxis ka in inputConfig.keyAxes)
			{
				byte indexAxis = (byte)ka.axis;
				if (!indexAxes.ContainsKey(indexAxis))
				{
					indexAxes.Add(indexAxis, new List<InputConfig.KeyAxis>());
				}
				indexAxes[indexAxis].Add(ka);
			}
		}

		private void Update()
		{
			// Skipping is safe because the frame on which the last key was released still ran, and
			// it reset every mode to false and every axis to 0.
			if (sleeping && UnityEngine.Input.anyKey == false)
			{
				return;
			}

			SendTabToUISelectalbes();

			// With an InputField selected, commands are skipped, while modes and axes are still
			// sent as false and 0.
			bool readInput = !KeyboardLockedInInputField();
			SendCommands(readInput && UnityEngine.Input.anyKeyDown);
			SendModes(readInput && UnityEngine.Input.anyKey);
			SendAxes(readInput && UnityEngine.Input.anyKey);

			sleeping = UnityEngine.Input.anyKey == false;
		}

		private bool KeyboardLockedInInputField()
		{
			GameObject active = eventSystem.currentSelectedGameObject;
			return active != null && active.GetComponent<InputField>() != null;
		}

		private void SendCommands(bool readInput)
		{
			if (readInput)
			{
				foreach (KeyValuePair<byte, List<InputConfig.KeyCommand>> list in indexCommands)
				{
					// Any binding in the group can trigger the command, but it fires at most once
					// per frame.
					bool fire = false;

					foreach (InputConfig.KeyCommand command in list.Value)
					{
						if (UnityEngine.Input.GetKeyDown(command.pressKey))
						{
							// KeyCode.None means no modifier is required; otherwise the hold key
							// must already be down when the press key goes down.
							if (command.holdKey == KeyCode.None || UnityEngine.Input.GetKey(command.holdKey))
							{
								fire = true;
							}
						}
					}

					if (fire)
					{
						OnCommand((InputConfig.Command)list.Key);
					}
				}
			}
		}

		private void SendModes(bool readInput)
		{
			foreach (KeyValuePair<byte, List<InputConfig.KeyMode>> list in indexModes)
			{
				bool state = false;

				if (readInput)
				{
					foreach (InputConfig.KeyMode mode in list.Value)
					{
						if (UnityEngine.Input.GetKey(mode.key))
						{
							state = true;
						}
					}
				}

				MakeSureExists((InputConfig.Mode)list.Key);
				modes[list.Key].Set(state);
			}
		}

		private void SendAxes(bool readInput)
		{
			foreach (KeyValuePair<byte, List<InputConfig.KeyAxis>> list in indexAxes)
			{
				sbyte state = 0;

				if (readInput)
				{
					foreach (InputConfig.KeyAxis axis in list.Value)
					{
						if (UnityEngine.Input.GetKey(axis.negativeKey))
						{
							state -= 1;
						}
						if (UnityEngine.Input.GetKey(axis.positiveKey))
						{
							state += 1;
						}
					}

					// Clamped to -1..1. Two bindings with positive keys held sum to 2 and are
					// reported as 1; one negative and one positive held give 0.
					if (state > 1)
					{
						state = 1;
					}
					if (state < -1)
					{
						state = -1;
					}
				}

				MakeSureExists((InputConfig.Axis)list.Key);
				axes[list.Key].Set(state);
			}
		}

		private void MakeSureExists(InputConfig.Axis axis)
		{
			byte key = (byte)axis;
			if (!axes.ContainsKey(key))
			{
				axes.Add(key, StatefulEventInt.Create((sbyte)0));
			}
		}

		private void MakeSureExists(InputConfig.Mode mode)
		{
			byte key = (byte)mode;
			if (!modes.ContainsKey(key))
			{
				modes.Add(key, StatefulEventInt.Create(false));
			}
		}

		private void SendTabToUISelectalbes()
		{
			if (UnityEngine.Input.GetKeyDown(KeyCode.Tab) && eventSystem.currentSelectedGameObject != null)
			{
				Selectable curSel = eventSystem.currentSelectedGameObject.GetComponent<Selectable>();
				Selectable cand1;
				Selectable cand2;

				// Tab moves right or down; with left Shift held it moves left or up.
				if (!UnityEngine.Input.GetKey(KeyCode.LeftShift))
				{
					cand1 = curSel.FindSelectableOnRight();
					cand2 = curSel.FindSelectableOnDown();
				}
				else
				{
					cand1 = curSel.FindSelectableOnLeft();
					cand2 = curSel.FindSelectableOnUp();
				}

				Selectable next = ChooseBetterNextSelectable(curSel, cand1, cand2);
				if (next != null)
				{
					next.Select();
				}
			}
		}

		private Selectable ChooseBetterNextSelectable(Selectable current, Selectable candidate1, Selectable candidate2)
		{
			if (candidate1 == null)
			{
				return candidate2;
			}
			else if (candidate2 == null)
			{
				return candidate1;
			}
			else
			{
				Vector3 movement1 = candidate1.transform.position - current.transform.position;
				// The vertical offset is scaled before squared distances are compared. With a
				// priority of 2, a right neighbour at (3,0) gives 9 and a down neighbour at (0,-2)
				// gives 16, so right wins.
				movement1.y *= inputConfig.horizontalNavigationPriority;
				float length1 = movement1.sqrMagnitude;
				Vector3 movement2 = candidate2.transform.position - current.transform.position;
				movement2.y *= inputConfig.horizontalNavigationPriority;
				float length2 = movement2.sqrMagnitude;

				// On equal distances the second candidate, the vertical one, is chosen.
				if (length1 < length2)
				{
					return candidate1;
				}
				else
				{
					return candidate2;
				}
			}
		}

		private void ImageDropHandler_OnTextureDrop(Texture2D tex)
		{
			// The clipboard is filled before the command fires, so an IMAGE_DROP handler finds the
			// texture there.
			clipboard.Set(new ClipboardContent(tex));
			OnCommand(InputConfig.Command.IMAGE_DROP);
		}
	}
}
