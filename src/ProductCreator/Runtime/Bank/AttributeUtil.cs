/*
 * Extension helpers that look for a custom attribute of a given type on a reflected method. Root
 * uses them to find transcoder methods by their marker attribute.
 */
using System;
using System.Reflection;

namespace ProductCreator.Runtime.Bank
{
    public static class AttributeUtil
    {
        public static bool AttributeExists<T>(this MethodInfo methodInfo)
            where T : Attribute
        {
            return methodInfo.TryGetAttribute(out T _);
        }

        public static bool TryGetAttribute<T>(this MethodInfo methodInfo, out T typedAttribute)
            where T : Attribute
        {
            // Inherited attributes are not searched. The first attribute that casts to T wins.
            // With no match, the out value is null and the method returns false.
            foreach (var attribute in methodInfo.GetCustomAttributes(false))
            {
                typedAttribute = attribute as T;
                if (typedAttribute != null) {
                    return true;
                }
            }

            typedAttribute = null;
            return default;
        }
    }
}
