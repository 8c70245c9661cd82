using IxvoNo.DTS.Enums;

namespace IxvoNo.Interfaces.Legacy
{
    public interface ILocalization
    {
        string Localize(LocalizationKey key);
    }
}
