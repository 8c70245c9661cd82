/*
 * Two memberless PropertyAttribute markers that tag serialized fields for custom editor drawing.
 */
using UnityEngine;

namespace ProductCreator.Runtime.Shared
{
    public class LocalizationKeyAttribute : PropertyAttribute { }

    public class ReadonlyAttribute : PropertyAttribute { }
}
