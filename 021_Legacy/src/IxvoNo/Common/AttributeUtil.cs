using System;
using System.Reflection;

namespace IxvoNo.Common
{
    public static class AttributeUtil
    {
        public static TAttribute GetAttributeOfType<TAttribute, T>() where TAttribute : Attribute =>
            typeof(T).GetCustomAttribute<TAttribute>(true);
    }
}
