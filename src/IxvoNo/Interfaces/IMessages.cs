/*
 * GetAll yields only message ids, so each Message is fetched separately through GetById.
 */
using System;
using IxvoNo.Common.Promises;
using static IxvoNo.DTS.Inbox;

namespace IxvoNo.Interfaces {

	public interface IMessages {

		IPromise<Guid[]> GetAll (bool forceUpdateFromServer);
		IPromise<Message> GetById (Guid messageId);
		IPromise Send (Guid messageId, Guid[] recipients, string text);
		IPromise Delete (Guid messageId);

	}

}
