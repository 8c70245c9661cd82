/*
 * Init data for a delete confirmation: the entity kind, its id and the message.
 */
using IxvoNo.DTS.Enums;
using System;

namespace IxvoNo.DTS.WindowInit
{
	public struct DeleteConfirmation
	{
		public enum Mode
		{
			User,
			Team,
			Document
		}

		public Mode mode;
		public Guid entityIdToDelete;
		public LocalizationKey confirmationMessage;
	}
}
