/*
 * Converts each BentMesh option under the prefab into one of two legacy components, chosen by its
 * elements mode. Strips produce a ProductControllerOptionBendedMesh, and tubes produce a
 * ProductControllerOptionBendedMeshWithTubes. Both branches copy the shared mesh filter, edge
 * transforms, bend mode, slider range and mesh length. Each branch then adds the fields of its own
 * mode from the strips or tubes settings block. The private Convert maps the bend-mode enum from
 * the shared library onto the generator's enum.
 */
using UnityEngine;
using IxvoNo.Interfaces;
using ProductCreator.Runtime.Shared.Options;
using BendedMesh = ProductCreator.Runtime.Shared.Options.BentMesh;

namespace IxvoNo.SceneControllers.IxvoNo1IxvoNo2Converters
{
    internal static class BentMeshWithTubesConverter
    {
        [IxvoNo2ToIxvoNo1]
        internal static void IxvoNo2ToIxvoNo1( ref GameObject prefab )
        {
            var bendedMeshes = prefab.GetComponentsInChildren<BendedMesh>( true );
            foreach( var bendedMesh in bendedMeshes )
            {
                // Only the two listed modes add a component. A BentMesh with any other elements
                // mode gets nothing and is passed over without an error.
                switch( bendedMesh.elementsMode )
                {
                    case BendedMesh.ElementsMode.Strips:
                        {
                            // The strip branch reads only the strips block, so any values in the
                            // tubes block of the same component are ignored here.
                            var productComponent = bendedMesh.gameObject.AddComponent<ProductControllerOptionBendedMesh>();
                            productComponent.ID = bendedMesh.optionId.ToString();
                            productComponent.NameKey = new DTS.Localization.LocalizationKeyKeeper( bendedMesh.localizationKey );
                            productComponent.MeshFilterForBendedMesh = bendedMesh.bentMeshFilter;
                            productComponent.LeftEdgeTransform = bendedMesh.leftEdgeTransform;
                            productComponent.RightEdgeTransform = bendedMesh.rightEdgeTransform;

                            // DefaultValue, MinValue, MaxValue and StepValue are copied as they
                            // are. Nothing checks that the default lies inside the range or that
                            // the step is positive.
                            productComponent.BendMode = Convert( bendedMesh.bendMode );
                            productComponent.DefaultValue = bendedMesh.defaultValue;
                            productComponent.MinValue = bendedMesh.minValue;
                            productComponent.MaxValue = bendedMesh.maxValue;
                            productComponent.StepValue = bendedMesh.stepValue;
                            productComponent.MeshLength = bendedMesh.meshLength;
                            // In this branch the height comes from the strips block. The tubes
                            // branch takes two default heights from its own block instead.
                            productComponent.MeshHeight = bendedMesh.strips.meshHeight;
                            productComponent.StripElementsCount = bendedMesh.strips.elementsCount;
                            productComponent.StripElementHeight = bendedMesh.strips.elementHeight;
                            productComponent.StripElementDeepOffset = bendedMesh.strips.elementDeepOffset;
                            productComponent.StripElement = bendedMesh.strips.element;
                        }
                        break;
                    case BendedMesh.ElementsMode.Tubes:
                        {
                            // Besides the main mesh filter, the tube branch wires separate mesh
                            // filters for the top and bottom tubes.
                            var productComponent = bendedMesh.gameObject.AddComponent<ProductControllerOptionBendedMeshWithTubes>();
                            productComponent.ID = bendedMesh.optionId.ToString();
                            productComponent.NameKey = new DTS.Localization.LocalizationKeyKeeper( bendedMesh.localizationKey );
                            productComponent.MeshFilterForBendedMesh = bendedMesh.bentMeshFilter;
                            productComponent.MeshFilterForTopTubeMesh = bendedMesh.tubes.topTubeMeshFilter;
                            productComponent.MeshFilterForBottomTubeMesh = bendedMesh.tubes.bottomTubeMeshFilter;
                            productComponent.LeftEdgeTransform = bendedMesh.leftEdgeTransform;
                            productComponent.RightEdgeTransform = bendedMesh.rightEdgeTransform;

                            productComponent.BendMode = Convert( bendedMesh.bendMode );
                            productComponent.DefaultValue = bendedMesh.defaultValue;
                            productComponent.MinValue = bendedMesh.minValue;
                            productComponent.MaxValue = bendedMesh.maxValue;
                            productComponent.StepValue = bendedMesh.stepValue;
                            productComponent.MeshLength = bendedMesh.meshLength;
                            productComponent.MeshHeightDefault1 = bendedMesh.tubes.meshHeightDefault1;
                            productComponent.MeshHeightDefault2 = bendedMesh.tubes.meshHeightDefault2;
                            productComponent.TubeRadius = bendedMesh.tubes.radius;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Maps MeshBendMode onto the generator's BendMode by matching names: UShape maps to UShape
        /// and SShape maps to SShape. Any other value falls back to UShape, so an unmapped mode
        /// becomes a U bend instead of an error.
        /// </summary>
        private static Utility.BendedMeshGenerator.BendMode Convert( ProductCreator.Runtime.Shared.Enums.MeshBendMode bendMode )
        {
            switch( bendMode )
            {
                case ProductCreator.Runtime.Shared.Enums.MeshBendMode.UShape: return Utility.BendedMeshGenerator.BendMode.UShape;
                case ProductCreator.Runtime.Shared.Enums.MeshBendMode.SShape: return Utility.BendedMeshGenerator.BendMode.SShape;
                default: return Utility.BendedMeshGenerator.BendMode.UShape;
            }
        }
    }
}
