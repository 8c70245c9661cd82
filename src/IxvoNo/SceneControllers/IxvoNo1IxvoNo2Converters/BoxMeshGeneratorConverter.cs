/*
 * Adds a ProductControllerOptionBoxMeshGenerator beside every BoxMeshGenerator option in the
 * prefab, inactive objects included. It copies the option's id, mesh filter and corner radius.
 */
using UnityEngine;
using IxvoNo.Interfaces;
using BoxMeshGenerator = ProductCreator.Runtime.Shared.Options.BoxMeshGenerator;

namespace IxvoNo.SceneControllers.IxvoNo1IxvoNo2Converters
{
    internal static class BoxMeshGeneratorConverter
    {
        [IxvoNo2ToIxvoNo1]
        internal static void IxvoNo2ToIxvoNo1( ref GameObject prefab )
        {
            var boxMeshGenerators = prefab.GetComponentsInChildren<BoxMeshGenerator>( true );
            foreach( var boxMeshGenerator in boxMeshGenerators )
            {
                // Unlike most converters here, this one copies no localization key. Only the ID,
                // mesh filter and corner radius are set.
                var productComponent = boxMeshGenerator.gameObject.AddComponent<ProductControllerOptionBoxMeshGenerator>();
                productComponent.ID = boxMeshGenerator.optionId.ToString();

                productComponent.meshFilterForBox = boxMeshGenerator.meshFilter;
                productComponent.cornerRadius = boxMeshGenerator.cornerRadius;
            }
        }
    }
}
