/*
 * Component that holds the front and rear joint Transforms of a carriage.
 */
using UnityEngine;

namespace ProductCreator.Runtime.Shared.Misc.ChristmasTrain
{
    public class TrainCarriage : MonoBehaviour
    {
        public Transform frontJointPoint;
        public Transform rearJointPoint;
    }
}
