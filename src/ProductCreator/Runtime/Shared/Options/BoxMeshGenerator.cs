/*
 * Option that holds a mesh filter and a corner radius value.
 */
using UnityEngine;

namespace ProductCreator.Runtime.Shared.Options
{
    public class BoxMeshGenerator : ProductOptionBase
    {
        public MeshFilter meshFilter;

        public float cornerRadius;
    }
}
