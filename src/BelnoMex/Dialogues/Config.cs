/*
 * Asset holding a dialogue script: bot and user lines keyed by string id, plus timeout and result
 * settings. A bot line lists the ids of the user answers offered after it, and a user line names
 * the bot line that replies. GetById searches both lists by id. GetUserChoices resolves a bot
 * line's answer ids to user lines.
 */
using IxvoNo.DTS.Localization;
using System.Collections.Generic;
using UnityEngine;

namespace BelnoMex.Dialogues
{
	public class Config : ScriptableObject
	{
		[SerializeField] [Header("First dialogue line")]
		public string firstLineId;

		[SerializeField]
		public float noActionTimeOut = 10f;

		[SerializeField]
		public Results noActionResult = Results.NoAnswer;

		[SerializeField] [Header("Auto hide when no action happened")]
		public bool autoHideOnNoAction = false;

		[SerializeField] [Header("End of dialogue")]
		public float endDialogueHideTimeOut = 5f;

		[SerializeField]
		public Results endDialogueResult = Results.None;
		[SerializeField]
		public float delayBeforeReplyToUser = 1.5f;

		[SerializeField] [Header("Content config")]
		public DialogueLineBot[] botPhrases;

		[SerializeField]
		public DialogueLineUser[] userPhrases;

		/// <summary>
		/// Linear search with bot lines first, so a bot line wins when an id is duplicated. Returns
		/// null when nothing matches.
		/// </summary>
		public DialogueLine GetById(string lineId)
		{
			foreach (var botPhrase in botPhrases)
				if (string.Equals(botPhrase.id, lineId))
					return botPhrase;
			foreach (var userPhrase in userPhrases)
				if (string.Equals(userPhrase.id, lineId))
					return userPhrase;
			return null;
		}

		/// <summary>
		/// Yields in userAnswerIds order. Ids with no matching user line are skipped, and an id
		/// shared by several user lines yields each of them.
		/// </summary>
		public IEnumerable<DialogueLineUser> GetUserChoices(DialogueLineBot lineBot)
		{
			foreach (var userLineId in lineBot.userAnswerIds)
				foreach (var userPhrase in userPhrases)
					if (string.Equals(userPhrase.id, userLineId))
						yield return userPhrase;
		}
	}

	public abstract class DialogueLine
	{
		[SerializeField]
		public string id;

		[SerializeField]
		public LocalizationKeyKeeper localizationKey;

		[SerializeField]
		public bool finishDialogue;
		[SerializeField]
		public bool finishDialogueImmediately;
		[SerializeField]
		public Results finishDialogueResult = Results.None;
	}

	[System.Serializable]
	public class DialogueLineBot : DialogueLine
	{
		[SerializeField]
		public bool blocksAutoHide;
		/// <summary>
		/// Resolved against userPhrases by GetUserChoices.
		/// </summary>
		[SerializeField]
		public string[] userAnswerIds;

	}


	[System.Serializable]
	public class DialogueLineUser : DialogueLine
	{
		[SerializeField]
		public string botAnswerId;

		[SerializeField]
		public Color answerButtonBackgroundColor;
		[SerializeField]
		public Color answerButtonTextColor;
	}
}
