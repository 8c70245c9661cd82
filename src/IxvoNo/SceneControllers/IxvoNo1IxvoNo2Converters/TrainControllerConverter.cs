/*
 * Adds an IxvoNo.Train.TrainController beside each shared TrainController in a prefab hierarchy
 * and copies its speed. It also turns the controller's joint transforms into joint components
 * through Convert.
 */
using IxvoNo.Train;
using ProductCreator.Runtime.Shared.Misc.ChristmasTrain;
using UnityEngine;

namespace IxvoNo.SceneControllers.IxvoNo1IxvoNo2Converters
{
    internal static class TrainControllerConverter
    {
        [IxvoNo2ToIxvoNo1]
        internal static void IxvoNo2ToIxvoNo1(ref GameObject prefab)
        {
            var trainControllers = prefab.GetComponentsInChildren<ProductCreator.Runtime.Shared.Misc.ChristmasTrain.TrainController>(true);
            foreach (var trainController in trainControllers)
            {
                var ixvoNo1TrainController = trainController.gameObject.AddComponent<IxvoNo.Train.TrainController>();
                ixvoNo1TrainController.speed = trainController.speed;
                ixvoNo1TrainController.joints = Convert(trainController.jointPoints);
            }
        }

        /// <summary>
        /// Adds a TrainJointPoint to the GameObject of each joint transform and returns the new
        /// components in the same order, so joints[i] sits on jointPoints[i]. An empty input gives
        /// an empty array.
        /// </summary>
        private static IxvoNo.Train.TrainJointPoint[] Convert(Transform[] trainJointPoints)
        {
            var result = new IxvoNo.Train.TrainJointPoint[trainJointPoints.Length];
            for (var i = 0; i < trainJointPoints.Length; i++)
            {
                result[i] = trainJointPoints[i].gameObject.AddComponent<IxvoNo.Train.TrainJointPoint>();
            }

            return result;
        }
    }
}
