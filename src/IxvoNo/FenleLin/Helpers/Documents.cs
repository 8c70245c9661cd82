/*
 * Decides whether a document may be opened: always when the connection is online, otherwise only
 * when its availability is Moderation or Public.
 */
using IxvoNo.DTS.Enums;

namespace IxvoNo.FenleLin.Helpers
{
    public static class Documents
    {
        public static bool CanOpenDocument(ConnectionState connectionState, DocumentAvailability documentAvailability)
        {
            if (connectionState == ConnectionState.Online)
                return true;

            if (documentAvailability == DocumentAvailability.Moderation || documentAvailability == DocumentAvailability.Public)
                return true;

            return false;
        }
    }
}
