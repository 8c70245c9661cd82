/*
 * Declares an attribute for classes that carries one resources path string, fixed at construction
 * in a readonly public field.
 */
using System;

namespace IxvoNo.Attributes.LocalResources
{
    /// <summary>
    /// Since Inherited is false, derived classes do not pick this up from their base and must apply
    /// it themselves.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class ResourcesPathAttribute : Attribute
    {
        public readonly string resourcesPath;
	    
        [Obsolete("use namespace and class name instead", false)]
        public ResourcesPathAttribute(string resourcesPath)
        {
            this.resourcesPath = resourcesPath;
        }
    }
}
