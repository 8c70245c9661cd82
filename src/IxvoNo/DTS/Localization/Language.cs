namespace IxvoNo.DTS.Localization
{
    public enum Language : byte
    {
        /// <summary>
        /// 0 and 1 are also SystemLanguage values, so a cast from it can land on these.
        /// </summary>
        Undefined = 0,
        Any = 1,
        // the languages' values are Unity's SystemLanguage ones: Localization compares a pack's language with Application.systemLanguage
        English = 10,
        German = 15,
    }
}
