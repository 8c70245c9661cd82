/*
 * Keeps the opened document's dimensions in an observable stateful event that starts at
 * Vector3.one until Init loads the client config's dimensions; SetDocumentDimensions can later
 * replace them.
 */
using IxvoNo.Common.StatefulEvent;
using IxvoNo.Configuration;
using IxvoNo.Interfaces;
using UnityEngine;

namespace IxvoNo.OpenedDocument
{
    public class OpenedDocument : MonoBehaviour, IOpenedDocument
    {
        private GlobalConfig globalConfig;
        private ClientConfig clientConfig;

        private readonly StatefulEventInt<Vector3> documentDimensions =
            StatefulEventInt.CreateCustom<Vector3>(Vector3.one, Vector3AreEquals);
        public IStatefulEvent<Vector3> DocumentDimensions => documentDimensions;

        public void Init(GlobalConfig globalConfig, ClientConfig clientConfig)
        {
            this.globalConfig = globalConfig;
            this.clientConfig = clientConfig;
            
            SetDocumentDimensions(clientConfig.documentConfig.documentDimensions);
        }
        

        public void SetDocumentDimensions(Vector3 newDimensions)
        {
            documentDimensions.Set(newDimensions);
        }

        private static bool Vector3AreEquals(Vector3 v1, Vector3 v2)
        {
            // Unity's Vector3 == allows a small tolerance, so vectors differing only by tiny float
            // error count as equal.
            return v1 == v2;
        }

        public Vector3 GetDefaultDocumentDimensions()
        {
            // Reads the config, not the event, so later SetDocumentDimensions calls don't affect
            // it; clientConfig stays null until Init runs.
            return clientConfig.documentConfig.documentDimensions;
        }
    }
}
