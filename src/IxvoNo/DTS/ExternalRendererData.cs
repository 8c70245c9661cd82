using System;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS.Enums;
using UnityEngine;

namespace IxvoNo.DTS
{
    /// <summary>What an external renderer needs to render a document revision as the user saw it.</summary>
    [Serializable]
    public struct ExternalRendererData
    {
        public GuidSerializable teamLogoId;
        public GuidSerializable documentRevisionId;
        public Vector3 cameraPosition;
        public Vector3 cameraRotation;
        public float orthographicSize;
        public float fieldOfView;
        /// <summary>
        /// If left unset, this is 0, which names no job type.
        /// </summary>
        public ExternalRendererJobType externalRendererJobType;
    }
}
