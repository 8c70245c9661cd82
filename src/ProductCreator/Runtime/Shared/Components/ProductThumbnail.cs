/*
 * Component that holds a Texture2D thumbnail for the object it sits on.
 */
using UnityEngine;

namespace ProductCreator.Runtime.Shared.Components
{
    public class ProductThumbnail : MonoBehaviour
    {
        public Texture2D thumbnail;
    }
}
