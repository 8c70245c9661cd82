/*
 * An empty PropertyAttribute marker that carries no data of its own.
 */
using UnityEngine;

namespace IxvoNo.Helpers
{
    public class LayerAttribute : PropertyAttribute
    {

    }
}
