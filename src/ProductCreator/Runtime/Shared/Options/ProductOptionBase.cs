/*
 * Base component for product options, carrying the option's SerializableGuid id.
 */
using UnityEngine;

namespace ProductCreator.Runtime.Shared.Options
{
    public class ProductOptionBase : MonoBehaviour
    {
        public SerializableGuid optionId;
    }
}
