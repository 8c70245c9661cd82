/*
 * Drives a bent mesh with top and bottom tubes from one string that encodes a Vector3: x is the
 * bend, and y and z are the two mesh heights. Every change goes through UpdateMesh, which rebuilds
 * the bent mesh, both tube meshes and the edge transforms together.
 */
namespace IxvoNo.SceneControllers
{
    using IxvoNo.DTS.Localization;
    using IxvoNo.Helpers;
    using IxvoNo.Utility;
    using UnityEngine;
    using UnityEngine.Serialization;
    [AddComponentMenu("")]
    public class ProductControllerOptionBendedMeshWithTubes : ProductControllerOptionBase
    {
        public LocalizationKeyKeeper NameKey;

        public BendedMeshGenerator.BendMode BendMode;

        public float DefaultValue;

        public float MeshHeightDefault1;
        public float MeshHeightDefault2;

        public float MeshLength;

        public float TubeRadius;

        public MeshFilter MeshFilterForBendedMesh;
        public MeshFilter MeshFilterForBottomTubeMesh;
        public MeshFilter MeshFilterForTopTubeMesh;

        public Transform RightEdgeTransform;

        public Transform LeftEdgeTransform;

        private float bendValue;

        /// <summary>
        /// Both heights stay zero until SetValue runs, so setting BendValue before then builds with
        /// zero heights.
        /// </summary>
        private float meshHeight1;
        private float meshHeight2;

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
                UpdateMesh();
            }
        }

        /// <summary>
        /// The bent mesh, the tubes and the edges all read the same bend and heights, so they are
        /// rebuilt together to stay matched.
        /// </summary>
        private void UpdateMesh()
        {
            BendedMeshGenerator.UpdateBendedMesh(BendMode, MeshFilterForBendedMesh, meshHeight1, meshHeight2, MeshLength, bendValue);
            BendedMeshGenerator.UpdateTubesMesh(BendMode, MeshFilterForTopTubeMesh, MeshFilterForBottomTubeMesh, meshHeight1, meshHeight2, MeshLength, bendValue, TubeRadius);
            BendedMeshGenerator.SetEdgesTransform(BendMode, MeshLength, bendValue, LeftEdgeTransform, RightEdgeTransform);
        }

        protected override string GetValue()
        {
            return Serializator.Vector3ToString(new Vector3(bendValue, meshHeight1, meshHeight2));
        }

        protected override void SetValue(string newValue)
        {
            Vector3 out_value;
            // For example, a string that decodes to (2, 0.5, 0.8) gives a bend of 2 and heights of
            // 0.5 and 0.8. If parsing fails, all three fall back to their defaults.
            if (Serializator.TryStringToVector3(newValue, out out_value) == true)
            {
                bendValue = out_value.x;
                meshHeight1 = out_value.y;
                meshHeight2 = out_value.z;
            }
            else
            {
                bendValue = DefaultValue;
                meshHeight1 = MeshHeightDefault1;
                meshHeight2 = MeshHeightDefault2;
            }
            // The fields are written directly rather than through BendValue, so the mesh is
            // rebuilt once, after both heights are updated, and never with the old heights.
            UpdateMesh();
        }
    }
}
