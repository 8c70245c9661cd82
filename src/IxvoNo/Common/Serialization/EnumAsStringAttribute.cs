using System;

namespace IxvoNo.Common.Serialization
{
    /// <summary>Marks a text field that holds the name of a member of the given enum (the inspector shows it as that enum).</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class EnumAsStringAttribute : Attribute
    {
        /// <summary>
        /// The enum whose member names the marked field may hold.
        /// </summary>
        public readonly Type enumType;

        public EnumAsStringAttribute(Type enumType)
        {
            this.enumType = enumType;
        }
    }
}
