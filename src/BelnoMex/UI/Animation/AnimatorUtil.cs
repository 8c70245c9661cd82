using UnityEngine;

namespace BelnoMex.UI.Animation
{

	public static class AnimatorParameterNames
	{
		/// <summary>
		/// Hashes are computed once from Strings; Animator setters accept them in place of names.
		/// </summary>
		public static class Bool
		{
			//Note: for built in methods, search: Animator.StringToHash
			public static int Visible = Animator.StringToHash(Strings.Visible);

			/// <summary>
			/// Must match the controller's parameter names exactly.
			/// </summary>
			public static class Strings
			{
				public const string Visible = "Visible";
			}
		}

		public static class Trigger
		{
			//Note: for built in methods, search: Animator.StringToHash
			public static int Show = Animator.StringToHash(Strings.Show);
			public static int Hide = Animator.StringToHash(Strings.Hide);

			public static class Strings
			{
				public const string Show = "Show";
				public const string Hide = "Hide";
			}
		}
	}
}
