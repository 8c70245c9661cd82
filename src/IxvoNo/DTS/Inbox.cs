/*
 * An inbox: the ids of all its messages, plus the messages loaded so far, each with its id, sender
 * id and text.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Serialization;

namespace IxvoNo.DTS
{
    [Serializable]
    public struct Inbox
    {
        [Serializable]
        public struct Message
        {
            public GuidSerializable id;
            public GuidSerializable senderId;
            public string text;
        }

        public GuidSerializable[] allMessages;
        public List<Message> loadedMessages;
    }
}
