/*
 * Client lookup with a synchronous cache check beside promise-based Get and Add. Get takes a flag
 * to force a server update.
 */
using System;
using IxvoNo.Common.Promises;
using IxvoNo.DTS;

namespace IxvoNo.Interfaces {

	public interface IClients {

		bool TryGetCached (Guid clientId, out ClientInfo clientInfo);
		
		IPromise<ClientInfo> Get (Guid clientId, bool forceUpdateFromServer);
		IPromise Add (ClientCreationKit clientCreationKit);

	}

}
