using BelnoMex.UI.Animation;
using IxvoNo.Common.Promises;
using IxvoNo.Root;
using UnityEngine;

namespace BelnoMex.UI.WindowParts
{
	/// <summary>
	/// A part of a window: shown and hidden through its show/hide animator when it has one (else by activating its
	/// object), released when its window gives it back, and able to place parts of its own.
	/// </summary>
	public abstract class BaseWindowPart : MonoBehaviour
	{
		private ShowHideAnimator showHideAnimator;

		protected virtual void Awake()
		{
			showHideAnimator = GetComponent<ShowHideAnimator>();
		}

		public virtual IPromise Show()
		{
			// With an animator, the animator controls visibility, and the promise finishes with
			// its animation.
			if (showHideAnimator) return showHideAnimator.Show();
			gameObject.SetActive(true);
			// Without an animator the change is immediate, and an already resolved promise is
			// returned.
			return Deferred.Resolved();
		}

		public virtual IPromise Hide()
		{
			if (showHideAnimator) return showHideAnimator.Hide();
			gameObject.SetActive(false);
			return Deferred.Resolved();
		}

		/// <summary>Given back by its window: its running work stops (parts that bind to data also let go of it).</summary>
		public virtual void Release()
		{
			StopAllCoroutines();
		}

		protected T AddWindowPart<T>(RectTransform parent) where T : BaseWindowPart =>
			Root.LocalResources.GetInstance<T>(parent, false);
	}

	/// <summary>
	/// A window part that is a button: a press of its uGUI button raises OnButtonPressed once; the button stays
	/// inactive until Reactivate (a press opens or closes something, as the popups and the dialogue choices do) or until
	/// given back (Release), ready for its next use.
	/// </summary>
	public abstract class BaseButton : BaseWindowPart
	{
		[SerializeField] protected UnityEngine.UI.Button button;

		/// <summary>
		/// Starts as an empty delegate so raising it needs no null check. Release resets it the
		/// same way.
		/// </summary>
		public event System.Action OnButtonPressed = () => { };

		protected override void Awake()
		{
			base.Awake();
			if (button == null) button = GetComponent<UnityEngine.UI.Button>();
			if (button != null) button.onClick.AddListener(Press);
		}

		private void Press()
		{
			// The button is disabled before the event is raised, so a second click cannot fire
			// until Reactivate or Release.
			button.interactable = false;
			OnButtonPressed();
		}

		protected void Reactivate() => button.interactable = true;

		public override void Release()
		{
			// All subscribers are dropped, so the next user of this part starts with none.
			OnButtonPressed = () => { };
			if (button != null) button.interactable = true;
			base.Release();
		}
	}

	/// <summary>A window-part button with modes (normal, selected, delete), shown by its multimode button.</summary>
	public abstract class BaseMultimodeButton : BaseButton
	{
		protected void SetMode(Extensions.MultimodeButton.Mode mode)
		{
			// Does nothing when the button is not a MultimodeButton.
			if (button is Extensions.MultimodeButton multimode) multimode.SetMode(mode);
		}
	}
}
