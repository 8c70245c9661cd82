/*
 * Component that holds a speed value and an array of joint Transforms.
 */
using UnityEngine;

namespace ProductCreator.Runtime.Shared.Misc.ChristmasTrain
{
    public class TrainController : MonoBehaviour
    {
        public float speed;
        public Transform[] jointPoints;
    }
}
