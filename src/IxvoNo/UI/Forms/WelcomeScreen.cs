/*
 * Splash screen that fades in a background and then either plays a configured video clip into a
 * RenderTexture or fades in a sprite. Four deferreds report progress. OnInit resolves at the end
 * of Initialize and OnShow once the visual starts. OnAnimationCompleted resolves when the video
 * ends or the sprite fade finishes. OnHide resolves after the fade-out and also destroys the form.
 * Hiding needs both timeToHide, set after waitTime following show or on any key, and
 * allowedToHide, set by the caller through AllowToHide. Update checks these every frame and starts
 * Finish only once. The screen can also show a waiting text and a restart message with a button
 * that closes the application and starts the installer.
 */
using System.Collections;
using IxvoNo.Attributes.LocalResources;
using IxvoNo.Extensions;
using IxvoNo.UI.Common;
using IxvoNo.UI.Controls;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;
using TMPro;
using IxvoNo.Common.Timers;
using IxvoNo.Common.Promises;
using IxvoNo.UI.Results;
using IxvoNo.Data.Enums;
using UnityExtensions;
using IxvoNo.Root;
using IxvoNo.Utility;

namespace IxvoNo.UI.Forms
{
    [ResourcesPath("UI/Forms/WelcomeScreen")]
    public class WelcomeScreen : Base
    {
		/// <summary>
		/// Durations passed to the value animator and to Timers.Wait for the fade-in, the hold
		/// after show, the image fade-out and the background fade-out.
		/// </summary>
		[SerializeField] private float showTime = 0.5f;
		[SerializeField] private float waitTime = 1f;
		[SerializeField] private float hideTime = 1.5f;
		[SerializeField] private float hideBackgroundTime = 0.5f;

		[SerializeField] RawImage imageControlForTexture;
        [SerializeField] Image background;
		[SerializeField] Image imageControlForSprite;
        [SerializeField] private TMP_Text waitingForNICText;
        [SerializeField] private TMP_Text appShouldBeRestartedText;

		/// <summary>
		/// Set by the timer after show or by any key press.
		/// </summary>
		private bool timeToHide = false;
        /// <summary>
        /// Set only by AllowToHide, so the caller decides when hiding may begin.
        /// </summary>
        private bool allowedToHide = false;
		/// <summary>
		/// Keeps Finish from starting more than once across frames.
		/// </summary>
		private bool hideProcessStarted = false;

		/// <summary>
		/// Created in Initialize before the setup region, because PlayVideo and ShowSprite resolve
		/// and attach to them.
		/// </summary>
		private Deferred onInit = null;
        private Deferred onShow = null;
        private Deferred onAnimationCompleted = null;
        private Deferred onHide = null;


        public static IPromise<WelcomeScreen> Create()
        {
            return Base.Create<WelcomeScreen>();
        }

        public override UILayers myUILayer => UILayers.SplashScreen;


        public WelcomeScreenResult Initialize()
        {
            onInit = new Deferred();
            onShow = new Deferred();
            onAnimationCompleted = new Deferred();
            onHide = new Deferred();

            #region Setup

            var spashScreenAnimation = Core_old.GetConfiguration().GetSplashScreenAnimation();
            var spashScreenSprite = Core_old.GetConfiguration().GetSplashScreenSprite();

            waitingForNICText.enabled = false;
            appShouldBeRestartedText.enabled = false;
            background.enabled = true;
            Core_old.GetValueAnimator().AnimateAlpha(background, 1, 1, showTime);

            //Image control size relies on the Image for this fadeing/hiding process
            imageControlForSprite.enabled = false;
            imageControlForTexture.enabled = false;

			// WebGL always uses the sprite, even when a clip is configured.
			if (spashScreenAnimation != null && Application.platform != RuntimePlatform.WebGLPlayer)
				PlayVideo(spashScreenAnimation);
			else
				ShowSprite(spashScreenSprite);

			#endregion

			// Starts the hold timer only after the visual is shown; when it elapses, hiding
			// becomes possible.
			onShow.Then(() => Timers.Wait(waitTime)).Done(() =>
            {
                timeToHide = true;
            });

            // Registered here so the form is destroyed whichever path resolves onHide.
            onHide.Done(() =>
            {
                DestroyForm();
            });

            onInit.Resolve();
            return new WelcomeScreenResult
            {
                OnInit = onInit,
				OnShow = onShow,
				OnAnimationCompleted = onAnimationCompleted,
				OnHide = onHide
			};
        }
        
        public void SetWaitingForNICStatus(bool waitingForNIC)
        {
            waitingForNICText.enabled = waitingForNIC;
        }

		/// <summary>
		/// The restart button's handler closes the application, starts the installer and then hands
		/// control back to this form through the callbacks.
		/// </summary>
		public IPromise ShowApplicationRestartDialog()
		{
			var result = new Deferred<ButtonProcessResultCallbacks>();

			appShouldBeRestartedText.enabled = true;

			var restartButton = IxvoNo.UI.Controls.ButtonIxvoNo.CreateRestartFloat(this.transform, uGUIForms.Anchor.LowerLeft);
			restartButton.Initialize(callbacks =>
			{
				Core_old.GetApplicationUpdater().CloseApplicationAndStartInstaller();
				callbacks.ProcessedAndReturnToThisForm();
			});

			return result;
		}

		public void AllowToHide()
		{
			allowedToHide = true;
		}

		#region Video/Sprites

		private void PlayVideo(VideoClip clip)
        {
            // Sized to the clip's pixel dimensions, with depth 0.
            var videoTexture = new RenderTexture((int)clip.width, (int)clip.height, 0);
            imageControlForTexture.texture = videoTexture;
            imageControlForTexture.enabled = true;
            Core_old.GetValueAnimator().AnimateAlpha(imageControlForTexture, 1, 1, showTime);

            // Reuses an existing VideoPlayer on this object if one is already there.
            var videoPlayer = gameObject.AddMissingComponent<VideoPlayer>();
            videoPlayer.renderMode = VideoRenderMode.RenderTexture;
            videoPlayer.targetTexture = videoTexture;
            videoPlayer.source = VideoSource.VideoClip;
            videoPlayer.clip = clip;

            StartCoroutine(PlayWhenReady(videoPlayer));

            // loopPointReached fires when playback reaches the end of the clip.
            videoPlayer.loopPointReached += (source) =>
            {
                onAnimationCompleted.Resolve();
            };

            // The player is removed once the clip ends, while the RenderTexture keeps the last
            // frame visible until onHide destroys it.
            onAnimationCompleted.Done(() =>
            {
                Destroy(videoPlayer);
            });

            onHide.Done(() =>
            {
                Destroy(videoTexture);
            });

            // Resolved before the video is prepared, so the hold timer counts from setup, not from
            // the first frame.
            onShow.Resolve();
        }

        private IEnumerator PlayWhenReady(VideoPlayer videoPlayer)
        {
            videoPlayer.Prepare();
            // Polls once per frame until preparation finishes, then starts playback.
            while (!videoPlayer.isPrepared)
                yield return null;

            videoPlayer.Play();
        }

        private void ShowSprite(Sprite sprite)
        {
            imageControlForSprite.sprite = sprite;
            imageControlForSprite.enabled = true;
            // Fades the sprite from 0 to 1; the end of this fade counts as the animation
            // completing.
            Core_old.GetValueAnimator().AnimateAlpha(imageControlForSprite, 0, 1, showTime).Done(() =>
            {
                onAnimationCompleted.Resolve();
            });

            onShow.Resolve();
            
        }

        #endregion Video/Sprites

        #region Hide

        private void Update()
        {
            // Any held key or mouse button skips the hold timer, but hiding still waits for
            // AllowToHide.
            if (Input.anyKey)
            {
                timeToHide = true;
            }

            if (timeToHide == true && allowedToHide == true && hideProcessStarted == false)
            {
                hideProcessStarted = true;
                Finish();
            }
        }

        private void Finish()
        {
            // Fades both image controls together, including the unused one, then the background;
            // only after that does onHide resolve and the form get destroyed.
            Deferred
                .All(
                    Core_old.GetValueAnimator().AnimateAlpha(imageControlForSprite, null, 0, hideTime),
                    Core_old.GetValueAnimator().AnimateAlpha(imageControlForTexture, null, 0, hideTime)
                )
                .Then(() => Core_old.GetValueAnimator().AnimateAlpha(background, null, 0, hideBackgroundTime))
                .Done(() =>
                {
                    onHide.Resolve();
                });
        }

        #endregion Hide
    }
}
