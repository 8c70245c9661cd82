/*
 * Wraps a list of serializable ids in a struct that JsonUtility can serialize.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Common.Serialization;

namespace IxvoNo.DTS
{
    [Serializable]
    public struct GuidsList
    {
        public List<GuidSerializable> guids;
    }
}
