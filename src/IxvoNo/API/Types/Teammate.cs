/*
 * Streams a teammate's user id, e-mail and name, and converts them to the DTS TeamInfo.Teammate
 * type. The wire order is id, e-mail, name, and ReadFromStream and WriteToStream must keep it
 * matched. ToTeammate copies the three fields unchanged.
 */
using System;

using IxvoNo.DTS;
using static IxvoNo.DTS.TeamInfo;

using IxvoNo.Common;
using IxvoNo.Common.Stream;

namespace IxvoNo.API.Types
{
    public struct Teammate : IStreamable
    {
        public Guid userId;
        public string eMail;
        public string name;

        public void ReadFromStream(IxvoNo.Common.Stream.RawStream stream)
        {
            userId = stream.ReadGuid();
            eMail = stream.ReadText();
            name = stream.ReadText();
        }

        public void WriteToStream(IxvoNo.Common.Stream.RawStream stream)
        {
            stream.WriteGuid(userId);
            stream.WriteText(eMail);
            stream.WriteText(name);
        }

        public IxvoNo.DTS.TeamInfo.Teammate ToTeammate()
        {
            return new IxvoNo.DTS.TeamInfo.Teammate
            {
                userId = userId,
                name = name,
                eMail = eMail
            };
        }
    }
}
