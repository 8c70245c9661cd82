/*
 * Adds an IxvoNo.Train.TrainCarriage beside each shared TrainCarriage in a prefab hierarchy,
 * inactive objects included, and copies its front and rear joint points.
 */
using IxvoNo.Train;
using ProductCreator.Runtime.Shared.Misc.ChristmasTrain;
using UnityEngine;

namespace IxvoNo.SceneControllers.IxvoNo1IxvoNo2Converters
{
    internal static class TrainCarriageConverter
    {
        [IxvoNo2ToIxvoNo1]
        internal static void IxvoNo2ToIxvoNo1(ref GameObject prefab)
        {
            // Both imported namespaces define a TrainCarriage, so full names tell the source type
            // from the target type.
            var trainCarriages = prefab.GetComponentsInChildren<ProductCreator.Runtime.Shared.Misc.ChristmasTrain.TrainCarriage>(true);
            foreach (var trainCarriage in trainCarriages)
            {
                var ixvoNo1Carriage = trainCarriage.gameObject.AddComponent<IxvoNo.Train.TrainCarriage>();
                ixvoNo1Carriage.frontJointPoint = trainCarriage.frontJointPoint;
                ixvoNo1Carriage.rearJointPoint = trainCarriage.rearJointPoint;
            }
        }
    }
}
