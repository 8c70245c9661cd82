/*
 * Exposes document dimensions as a stateful Vector3 with a setter and a getter for the defaults.
 * Init takes global and client config.
 */
using IxvoNo.Common;
using IxvoNo.Common.StatefulEvent;
using IxvoNo.Configuration;
using UnityEngine;

namespace IxvoNo.Interfaces {

	public interface IOpenedDocument {

		IStatefulEvent<Vector3> DocumentDimensions { get; }

		void Init (GlobalConfig globalConfig, ClientConfig clientConfig);

		Vector3 GetDefaultDocumentDimensions ();
		void SetDocumentDimensions (Vector3 newDimensions);

	}

}
