/*
 * The values a new client is made from: name, contact details and logo id.
 */
using System;

namespace IxvoNo.DTS
{
    [Serializable]
    public struct ClientCreationKit
    {
        public Guid id;
        public string name;
        public string contactName;
        public string contactInfo;
        public Guid logoId;
    }
}
