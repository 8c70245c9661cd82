/*
 * Drives a jointed arm toward a target transform every frame. First, the target's local height is
 * mapped onto preset rotations, blending each joint between a minimum and a maximum pose. Next,
 * the first two horizontal links are solved as a planar two-link chain using the law of cosines.
 * Finally, the target's rotation is copied onto the end joint. Update runs the steps in that fixed
 * order, so the horizontal solve reads the joint positions after this frame's height rotations
 * have been applied.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using UnityEngine;

namespace IxvoNo.SceneControllers
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public class MultistageArm : MonoBehaviour
    {
        [SerializeField] private Transform target;
        [SerializeField] private HeightAdjuster heightAdjuster;
        [SerializeField] private LengthAdjuster lengthAdjuster;
        [SerializeField] private Transform rotationReceiver;

        private void Update()
        {
            AdjustVertical();
            AdjustHorizontal();
            RotateLastJoint();
        }

        private void AdjustVertical()
        {
            float heightCurrent = target.localPosition.y;
            // The height becomes a 0 to 1 blend factor. For example, with a range of 0 to 2 and a
            // height of 0.5, t is 0.25, so every listed joint sits a quarter of the way from its
            // minimum to its maximum rotation.
            float t = Mathf.Clamp01(Mathf.InverseLerp(heightAdjuster.heightMin, heightAdjuster.heightMax, heightCurrent));
            foreach (HeightAdjuster.TransformRotation pair in heightAdjuster.transformRotations)
            {
                Quaternion rotationMin = Quaternion.Euler(pair.rotationMin);
                Quaternion rotationMax = Quaternion.Euler(pair.rotationMax);
                pair.transform.localRotation = Quaternion.Lerp(rotationMin, rotationMax, t);
            }
        }

        private void AdjustHorizontal()
        {
            Vector3 J1toJ2 = lengthAdjuster.joint2.position - lengthAdjuster.joint1.position;
            Vector3 J2toJ3 = lengthAdjuster.joint3.position - lengthAdjuster.joint2.position;
            Vector3 J1toTarget = target.position - lengthAdjuster.joint1.position;

            //Horizontalize
            J1toJ2.y = 0;
            J2toJ3.y = 0;
            J1toTarget.y = 0;

            float lengthA = J1toJ2.magnitude;
            float lengthB = J2toJ3.magnitude;
            float lengthC = J1toTarget.magnitude;

            // If the target is beyond the two links' combined length, the first link points
            // straight at it and the second lines up with the first.
            if ((lengthA + lengthB) < lengthC) //Can't reach
            {
                lengthAdjuster.joint1.rotation = Quaternion.LookRotation(J1toTarget);
                lengthAdjuster.joint2.localRotation = Quaternion.identity;
                return;
            }

            // If the target is closer than the difference of the two lengths, no triangle can be
            // formed, so the second link folds back 180 degrees along the first.
            if (Math.Abs(lengthA - lengthB) > lengthC) //Too close
            {
                lengthAdjuster.joint1.rotation = Quaternion.LookRotation(J1toTarget);
                lengthAdjuster.joint2.localRotation = Quaternion.Euler(0, 180, 0);
                return;
            }

            // With links A=1 and B=1 and a distance C=1, both triangle angles are 60 degrees. The
            // first joint is turned 60 degrees away from the target direction, and the second
            // joint gets a local angle of 240 degrees (180 plus the 60-degree interior angle).
            float angleJ1 = TriangleAngle(lengthA, lengthC, lengthB);
            float angleJ2 = 180 + TriangleAngle(lengthA, lengthB, lengthC);
            lengthAdjuster.joint1.rotation = Quaternion.LookRotation(J1toTarget) * Quaternion.Euler(0, angleJ1, 0);
            lengthAdjuster.joint2.localRotation = Quaternion.Euler(0, angleJ2, 0);
        }

        private void RotateLastJoint()
        {
            rotationReceiver.rotation = target.rotation;
        }

        //w/x,y,z - lengths : https://en.wikipedia.org/wiki/File:Triangulo_001.svg
        private static float TriangleAngle(float sideA, float sideB, float sideOpposite) //x, y, z
        {
            // By the law of cosines, the cosine of the angle opposite sideOpposite is (a² + b² −
            // c²) / (2ab). For sides 3, 4 and 5 this gives 0, which is 90 degrees.
            float numerator = sideA * sideA + sideB * sideB - sideOpposite * sideOpposite;
            float denominator = 2 * sideA * sideB;
            float radians = Mathf.Acos(numerator / denominator);
            return radians * Mathf.Rad2Deg;
        }

        [Serializable]
        private struct HeightAdjuster
        {
            /// <summary>
            /// This range of the target's local y is mapped onto 0 to 1. Heights outside it are
            /// clamped to the end poses.
            /// </summary>
            public float heightMin;
            public float heightMax;
            public TransformRotation[] transformRotations;

            [Serializable]
            public struct TransformRotation
            {
                public Transform transform;
                public Vector3 rotationMin;
                public Vector3 rotationMax;
            }
        }

        [Serializable]
        private struct LengthAdjuster
        {
            public Transform joint1;
            public Transform joint2;
            public Transform joint3;
        }
    }
}
