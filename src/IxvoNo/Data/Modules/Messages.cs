/*
 * Serves message ids and message bodies from a single cached inbox. It answers from memory when it
 * can, otherwise asks the server and writes the server result back into the same cache. If a
 * server read fails with DisconnectException, the on-disk copy is used instead, and any other
 * failure rejects the returned promise. Delete changes the cache only after the server call
 * succeeds, while Send goes straight to the server and leaves the cache alone.
 */
using System;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS;
using IxvoNo.DTS.Exceptions;
using IxvoNo.Interfaces;

namespace IxvoNo.Data.Modules
{
	public class Messages : IMessages
	{
		private readonly Data data;

		/// <summary>
		/// One Inbox shared by every method here: allMessages holds the id list, and loadedMessages
		/// holds the bodies fetched so far.
		/// </summary>
		private readonly ISmartCacheSingle<Inbox> inboxCache;

		public Messages(Data data, ILocalCache localCache)
		{
			this.data = data;

			inboxCache = localCache.CreateSmartCacheSingleJson<Inbox>("inbox.json");
		}

		public IPromise<Guid[]> GetAll(bool forceUpdateFromServer = false)
		{
			// forceUpdateFromServer skips the memory copy here and also the disk fallback on
			// failure, so a forced call resolves only with server data or rejects.
			if (!forceUpdateFromServer && inboxCache.TryLoadFromMemory(out Inbox inbox))
			{
				return Deferred<Guid[]>.Resolved(inbox.allMessages.ConvertArray());
			}

			Deferred<Guid[]> resultPromise = Deferred<Guid[]>.GetFromPool();
			data.ServerAPI.GetMessagesList()
			.Done(messagesList =>
			{
				inboxCache.Edit(inbox =>
				{
					inbox.allMessages = messagesList.ConvertArray();
					return inbox;
				});

				resultPromise.Resolve(messagesList);
			})
			.Fail(ex =>
			{
				if (!forceUpdateFromServer && ex is DisconnectException && inboxCache.TryLoadFromDisk(out Inbox inboxContainer))
				{
					resultPromise.Resolve(inboxContainer.allMessages.ConvertArray());
				}
				else
				{
					resultPromise.Reject(ex);
				}
			});

			return resultPromise;
		}

		public IPromise<Inbox.Message> GetById(Guid messageId)
		{
			// Bodies are found by a linear scan, so an id missing from loadedMessages goes to the
			// server even when the inbox is in memory.
			if (inboxCache.TryLoadFromMemory(out Inbox inbox))
			{
				foreach (Inbox.Message message in inbox.loadedMessages)
				{
					if (message.id == messageId)
					{
						return Deferred<Inbox.Message>.Resolved(message);
					}
				}
			}

			Deferred<Inbox.Message> resultPromise = Deferred<Inbox.Message>.GetFromPool();
			data.ServerAPI.GetMessage(messageId)
			.Done(message =>
			{
				inboxCache.Edit(inbox =>
				{
					inbox.loadedMessages.Add(message);
					return inbox;
				});

				resultPromise.Resolve(message);
			})
			.Fail(ex =>
			{
				if (ex is DisconnectException && inboxCache.TryLoadFromDisk(out Inbox inboxContainer))
				{
					foreach (Inbox.Message message in inboxContainer.loadedMessages)
					{
						if (message.id == messageId)
						{
							resultPromise.Resolve(message);
							return;
						}
					}
				}

				// Reached for non-disconnect errors and also when the disk copy lacks the id, so
				// the caller gets the original server error rather than a not-found.
				resultPromise.Reject(ex);
			});

			return resultPromise;
		}

		public IPromise Send(Guid messageId, Guid[] recipients, string text)
		{
			return data.ServerAPI.SendMessage(messageId, recipients, text);
		}

		public IPromise Delete(Guid messageId)
		{
			IPromise result = data.ServerAPI.DeleteMessage(messageId);
			
			result.Done(() =>
			{
				inboxCache.Edit(inbox =>
				{
					// Both the body and the id are removed, so the two lists stay in step after a
					// delete.
					inbox.loadedMessages.RemoveAll(x => x.id == messageId);
					inbox.allMessages = Array.FindAll(inbox.allMessages, x => x != messageId);
					return inbox;
				});
			});

			return result;
		}
	}
}
