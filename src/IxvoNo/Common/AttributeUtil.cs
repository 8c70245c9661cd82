/*
 * Reflection lookups of attributes on a type, including those inherited from base classes.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace IxvoNo.Common
{
    public static class AttributeUtil
    {
        /// <summary>
        /// Null when absent; more than one match throws.
        /// </summary>
        public static TAttribute GetAttributeOfType<TAttribute, T>() where TAttribute : Attribute =>
            typeof(T).GetCustomAttribute<TAttribute>(true);

        public static IEnumerable<TAttribute> GetAttributesOfType<TAttribute>(Type type) where TAttribute : Attribute =>
            type.GetCustomAttributes<TAttribute>(true);
    }
}
