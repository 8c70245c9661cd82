/*
 * Drives a bent mesh from a single float. The option's string is parsed into BendValue, and its
 * setter rebuilds the mesh, moves the left and right edge transforms and lays out strip elements
 * along the bend. GetValue turns the current bend back into a string through Serializator, and
 * that string is what the base class compares against a pending value.
 */
namespace IxvoNo.SceneControllers
{
    using IxvoNo.DTS.Localization;
    using IxvoNo.Helpers;
    using IxvoNo.Utility;
    using UnityEngine;
    using UnityEngine.Serialization;
    [AddComponentMenu("")]
    public class ProductControllerOptionBendedMesh : ProductControllerOptionBase
    {
        public LocalizationKeyKeeper NameKey;

        public BendedMeshGenerator.BendMode BendMode;

        public float DefaultValue;

        public float MeshHeight;

        public float MeshLength;

        public MeshFilter MeshFilterForBendedMesh;


        public Transform RightEdgeTransform;

        public Transform LeftEdgeTransform;

        public int StripElementsCount;

        public float StripElementHeight;

        public float StripElementDeepOffset;
        public Transform StripElement;

        private Transform[] stripElements;


        private float bendValue;

        public float MinValue = -10f;

        public float MaxValue = 10f;

        public float StepValue = 1f;
        public float BendValue
        {
            get
            {
                return bendValue;
            }
            set
            {
                bendValue = value;
                // MeshHeight is passed as both heights, so this mesh keeps one uniform height
                // along its length.
                BendedMeshGenerator.UpdateBendedMesh(BendMode, MeshFilterForBendedMesh, MeshHeight, MeshHeight, MeshLength, bendValue);
                BendedMeshGenerator.SetEdgesTransform(BendMode, MeshLength, bendValue, LeftEdgeTransform, RightEdgeTransform);

                // This runs only on the first set. The StripElement template is cloned
                // StripElementsCount times under its own parent and then destroyed, so later sets
                // move the same clones. With a count of zero the array stays empty, but the
                // template is still removed.
                if (stripElements == null)
                {
                    stripElements = new Transform[StripElementsCount];

                    for (int i = 0; i < StripElementsCount; i++)
                    {
                        stripElements[i] = Instantiate(StripElement);
                        stripElements[i].parent = StripElement.parent;
                    }

                    Destroy(StripElement.gameObject);
                    // The template field is null from here on, and the non-null array keeps this
                    // block from running again.
                    StripElement = null;
                }

                BendedMeshGenerator.SetStripElements(BendMode, MeshLength, bendValue, stripElements, StripElementHeight, StripElementDeepOffset);
            }
        }

        protected override string GetValue()
        {
            return Serializator.FloatToString(BendValue);
        }

        protected override void SetValue(string newValue)
        {
            float val;
            if (Serializator.TryStringToFloat(newValue, out val) == true)
            {
                BendValue = val;
            }
            else
            {
                // A string that Serializator cannot parse falls back to DefaultValue, so the mesh
                // is still built.
                BendValue = DefaultValue;
            }
        }
    }
}
