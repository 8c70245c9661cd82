/*
 * Runs a branching dialogue inside a window part. It shows the Config's first line, then adds bot
 * lines and user lines as child window parts, following user choices until a line or choice
 * finishes the dialogue. The outcome goes to the Deferred<Results> returned by ShowDialogue; it is
 * resolved once and then set to null, so later paths skip it. An optional countdown in Update
 * resolves with the no-action result and hides. Hide can also destroy the object once its own
 * promise completes.
 */
using IxvoNo.Common.Promises;
using IxvoNo.Common.Timers;
using BelnoMex.Dialogues;
using System;
using UnityEngine;

namespace BelnoMex.UI.WindowParts.Dialogue
{
    public class Dialogue : BaseWindowPart
    {
        [SerializeField] private RectTransform dialogueLinesParent;

        private Config dialogueConfig;
        private Deferred<Results> resultAwaiter;
        /// <summary>
        /// Remaining seconds of the no-action countdown; null means no countdown is running.
        /// </summary>
        private float? secondsBeforeAutoHide;
        private bool destroySelfOnComplete;

        private void Update()
        {
            if (secondsBeforeAutoHide.HasValue)
            {
                // Unscaled delta keeps the countdown running even when Time.timeScale is zero.
                secondsBeforeAutoHide -= Time.unscaledDeltaTime;
                if (secondsBeforeAutoHide < 0)
                {
                    // A finishing line or choice may already have resolved and cleared the
                    // awaiter; in that case only the hide happens.
                    if (resultAwaiter != null)
                    {
                        resultAwaiter.Resolve(dialogueConfig.noActionResult);
                        resultAwaiter = null;
                    }

                    secondsBeforeAutoHide = null;
                    Hide();
                }
            }
        }

        public IPromise<Results> ShowDialogue(Config dialogueConfig, bool destroySelfOnComplete)
        {
            // The awaiter must exist before ShowFirst, because a finishing first line resolves it
            // immediately.
            Show();

            resultAwaiter = new Deferred<Results>();
            this.dialogueConfig = dialogueConfig;
            ShowFirst();

            this.destroySelfOnComplete = destroySelfOnComplete;
            return resultAwaiter;
        }

        private void ShowFirst()
        {
            Show(dialogueConfig.firstLineId);
        }

        private IPromise Show(string lineId)
        {
            // Looks the line up by id and dispatches on its runtime type. Only DialogueLineBot is
            // handled; a missing id or any other type gives an already rejected promise.
            DialogueLine dialogueLine = dialogueConfig.GetById(lineId);

            if (dialogueLine == null)
            {
                return new Deferred()
                    .Reject(new EntryPointNotFoundException(string.Format("dialogue line with id {0} not found", lineId)));
            }

            if (dialogueLine is DialogueLineBot)
            {
                return ShowBotLine(dialogueLine as DialogueLineBot);
            }

            return new Deferred()
                .Reject(new EntryPointNotFoundException(string.Format("unknown dialogue config type: {0}", dialogueLine.GetType())));
        }

        private IPromise ShowBotLine(DialogueLineBot dialogueLine)
        {
            LineBot dialogueLineBot = AddWindowPart<LineBot>(dialogueLinesParent);
            dialogueLineBot.Init(dialogueLine);

            // A finishing bot line resolves with its own result and clears the awaiter, so
            // WaitAndClose only schedules the delayed hide and never applies the end-dialogue
            // result here.
            if (dialogueLine.finishDialogue)
            {
                resultAwaiter.Resolve(dialogueLine.finishDialogueResult);
                resultAwaiter = null;
                WaitAndClose();

                return dialogueLineBot.Show();
            }
            else
            {
                dialogueLineBot.ShowUserChoices(dialogueConfig.GetUserChoices(dialogueLine));
                dialogueLineBot.OnUserChoice += (DialogueLineUser userChoice) =>
                {
                    // A finishing choice resolves with its result. finishDialogueImmediately hides
                    // at once, finishDialogue closes after the end delay, and both may apply. Any
                    // other choice hides the buttons and continues with a user line.
                    if (userChoice.finishDialogueImmediately ||
                        userChoice.finishDialogue)
                    {
                        resultAwaiter.Resolve(userChoice.finishDialogueResult);
                        resultAwaiter = null;

                        if (userChoice.finishDialogueImmediately)
                        {
                            Hide();
                        }

                        if (userChoice.finishDialogue)
                        {
                            WaitAndClose();
                        }
                    }
                    else
                    {
                        dialogueLineBot.HideUserChoices();
                        ShowUserLine(userChoice);
                    }
                };
            }

            // Reached only by non-finishing lines, which return below. The countdown restarts from
            // noActionTimeOut on each new bot line. It is cleared when the config has no auto-hide
            // or the line sets blocksAutoHide.
            if (dialogueConfig.autoHideOnNoAction && !dialogueLine.blocksAutoHide)
            {
                secondsBeforeAutoHide = dialogueConfig.noActionTimeOut;
            }
            else
            {
                secondsBeforeAutoHide = null;
            }

            return dialogueLineBot.Show();
        }

        private IPromise ShowUserLine(DialogueLineUser userChoice)
        {
            LineUser dialogueUserLine = AddWindowPart<LineUser>(dialogueLinesParent);
            dialogueUserLine.Init(userChoice);

            IPromise promise = dialogueUserLine.Show();
            // With an empty botAnswerId the branch stops at the user line. Otherwise the bot reply
            // is shown after the user line's Show completes and a further delayBeforeReplyToUser
            // seconds pass.
            if (!string.IsNullOrEmpty(userChoice.botAnswerId))
            {
                promise = promise
                    .Then(() => Timers.Wait(dialogueConfig.delayBeforeReplyToUser))
                    .Then(() => Show(userChoice.botAnswerId));
            }

            return promise;
        }

        private void WaitAndClose()
        {
            // Stops the no-action countdown, so it can neither hide early nor resolve the outcome
            // a second time.
            secondsBeforeAutoHide = null;

            // Both calls above clear the awaiter before calling, so this branch does not run from
            // them.
            if (resultAwaiter != null)
            {
                resultAwaiter.Resolve(dialogueConfig.endDialogueResult);
                resultAwaiter = null;
            }

            Timers.Wait(dialogueConfig.endDialogueHideTimeOut).Done(() =>
            {
                // Unity's overloaded equality makes this false once the component is destroyed, so
                // a timer firing after destruction does nothing.
                if (this != null)
                {
                    Hide();
                }
            });
        }

        public override IPromise Hide()
        {
            IPromise promise = base.Hide();
            // Destruction waits for the hide promise, letting the hide transition finish first.
            if (destroySelfOnComplete)
            {
                promise.Done(() =>
                {
                    if (gameObject != null)
                    {
                        Destroy(gameObject);
                    }
                });
            }

            return promise;
        }
    }
}
