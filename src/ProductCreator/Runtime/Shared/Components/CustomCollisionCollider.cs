/*
 * Component that only holds a Collider reference set in the inspector.
 */
using UnityEngine;

namespace ProductCreator.Runtime.Shared.Components
{
    public class CustomCollisionCollider : MonoBehaviour
    {
        public Collider collider;
    }
}
