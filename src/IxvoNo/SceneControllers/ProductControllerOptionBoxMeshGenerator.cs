/*
 * Rebuilds a rounded box mesh to fit the product whenever the product's scale changes. It keeps no
 * value of its own: GetValue returns an empty string and SetValue does nothing.
 */
namespace IxvoNo.SceneControllers
{
    using IxvoNo.DTS.Localization;
    using IxvoNo.Helpers;
    using IxvoNo.Utility;
    using UnityEngine;
    using UnityEngine.Serialization;
    [AddComponentMenu("")]
    public class ProductControllerOptionBoxMeshGenerator : ProductControllerOptionBase
    {
        /// <summary>
        /// Keeps data saved under the old field name MeshFilterForBendedMesh when the component is
        /// loaded.
        /// </summary>
        [FormerlySerializedAs("MeshFilterForBendedMesh")]
        public MeshFilter meshFilterForBox;

        public float cornerRadius = 0.09f;

        public override void ProductScaleChanged(Vector3 newScale)
        {
            base.ProductScaleChanged(newScale);
            BoxMeshGenerator.UpdateMesh(meshFilterForBox, newScale, cornerRadius);
        }

        protected override string GetValue()
        {
            return string.Empty; //unsupported
        }

        protected override void SetValue(string newValue)
        {

        }
    }
}
