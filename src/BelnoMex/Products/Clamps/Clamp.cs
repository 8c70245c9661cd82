/*
 * Empty component; ClampConfig refers to clamps through this type.
 */
using UnityEngine;

namespace BelnoMex.Products.Clamps
{
    public class Clamp : MonoBehaviour
    {
    }
}
