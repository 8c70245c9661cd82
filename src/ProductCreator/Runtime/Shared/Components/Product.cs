/*
 * Component that tags a GameObject with its product SerializableGuid identifier.
 */
using UnityEngine;

namespace ProductCreator.Runtime.Shared.Components
{
    public class Product : MonoBehaviour
    {
        public SerializableGuid id;
    }
}
