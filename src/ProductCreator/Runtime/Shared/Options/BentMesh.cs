/*
 * Option data for a bendable mesh: the mesh filter and its edge transforms, a bend shape, a value
 * range with default and step, the mesh length, and per-element settings. Strip settings and tube
 * settings are each grouped in a struct, and both are serialized side by side whatever
 * elementsMode holds.
 */
using System;
using ProductCreator.Runtime.Shared.Enums;
using UnityEngine;

namespace ProductCreator.Runtime.Shared.Options
{
    public class BentMesh : ProductOptionBaseWithLocalizationKey
    {
        [Serializable]
        public enum ElementsMode : byte
        {
            /// <summary>
            /// Unity serializes enums by number, so renumbering 10 or 20 would change what saved
            /// assets read back.
            /// </summary>
            Strips = 10,
            Tubes = 20,
        }

        [Serializable]
        public struct StripsConfig
        {
            public float meshHeight;
            
            public Transform element;
            public int elementsCount;
            public float elementHeight;
            public float elementDeepOffset;
        }

        [Serializable]
        public struct TubesConfig
        {
            public float meshHeightDefault1;
            public float meshHeightDefault2;
            
            public float radius;
            public MeshFilter topTubeMeshFilter;
            public MeshFilter bottomTubeMeshFilter;
        }
        
        public MeshFilter bentMeshFilter;
        public Transform leftEdgeTransform;
        public Transform rightEdgeTransform;

        public MeshBendMode bendMode;
        public float defaultValue;
        public float minValue;
        public float maxValue;
        public float stepValue;

        public float meshLength;

        public ElementsMode elementsMode;
        public StripsConfig strips;
        public TubesConfig tubes;
    }
}
