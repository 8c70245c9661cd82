/*
 * Shared enums for axes, bundle packing, document storage, pointer events, team roles, UI layer
 * order and widget states.
 */
using System;

namespace IxvoNo.Data.Enums
{
	/// <summary>
	/// The flags combine bitwise: XZ is 1|4 = 5 and All is 1|2|4 = 7.
	/// </summary>
	[Flags]
	public enum AxisUsed : byte
	{
		None = 0,
		X = 1,
		Y = 2,
		Z = 4,
		XZ = 1 | 4,
		All = 1 | 2 | 4
	}

	public enum BundlePackMode : Int32
	{
		Online = 0,
		Offline = 1
	}

	public enum DocumentStates : byte
	{
		None = 0,
		CloudOnly = 1,
		AvailableOffline = 2,
		HasOfflinePendingChanges = 3,
	}

	public enum PointerEventTypes : Int32
	{
		BeginDrag,
		Drag,
		EndDrag,
		Down,
		Up,
		Scroll,
		Click,
		DoubleClick,
		LongTap,
		Drop
	}


	public enum TeamMemberTypes : byte
	{
		Error = 0,

		/// <summary>
		/// user belongs to no team
		/// </summary>
		Undefined = 1,

		//created in memory, user should be asked to fill team details
		JustCreated = 2,

		TeamDesigner = 3,

		TeamLead = 4,

		TeamOwner = 5,
	}

	public enum UILayers : int
	{
		None = 0,

		Document = 1,
		ArtboardActivators = 2,
		OptionsMenu = 3,
		UIBackground = 4,
		Windows = 5,
		/// <summary>
		/// Layer5Banners is an alias with the same value as Windows, 5.
		/// </summary>
		Layer5Banners = Windows,
		MainMenu = 6,
		LoginForms = 7,
		/// <summary>
		/// The form-related layers start at 200, above all the base layers, which end at 7.
		/// </summary>
		RootForForms = 200,
		SplashScreen = 201,
		BusyIndicator = 202,
		PopupWindows = 203,
		PopupMessages = 204,
		PopupNotifications = 205,
	}

	public enum WidgetState : int
	{
		Normal = 0,
		Pressed = 1,
		Disabled = 2,
		Deactivated = 3
	}
}
