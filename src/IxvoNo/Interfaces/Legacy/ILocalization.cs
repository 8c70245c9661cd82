/*
 * Turns a LocalizationKey into a localized string, and is declared partial.
 */
using IxvoNo.DTS.Enums;

namespace IxvoNo.Interfaces.Legacy
{
    public partial interface ILocalization
    {
        string Localize(LocalizationKey key);
    }
}
