/*
 * Stores a path of sample points relative to this object and draws it in the scene view as a
 * closed loop, with a short normal tick at each sample. Each sample holds a local position, a 0–1
 * position along the path and a local normal.
 */
using System;
using UnityEngine;

namespace ProductCreator.Runtime.Shared.Components
{
    public class ClipOnTarget : MonoBehaviour
    {
        [Serializable]
        public class PathSample
        {
            public Vector3 localPosition;
            [Range(0f, 1f)]
            public float normalizedPosition;
            public Vector3 localNormal = Vector3.forward;
        }

        public PathSample[] pathSamples = Array.Empty<PathSample>();

        public bool drawGizmos = true;
        public Color gizmoColor = new Color(0.1f, 0.75f, 1f, 0.9f);

        private void OnDrawGizmos()
        {
            if (!drawGizmos || pathSamples == null || pathSamples.Length < 2)
            {
                return;
            }

            Gizmos.color = gizmoColor;
            for (int i = 0; i < pathSamples.Length; i++)
            {
                PathSample current = pathSamples[i];
                // The modulo wraps the last sample back to the first, so N samples draw N segments
                // and close the loop; with exactly 2 samples the same segment is drawn twice.
                PathSample next = pathSamples[(i + 1) % pathSamples.Length];

                Vector3 currentWorldPos = transform.TransformPoint(current.localPosition);
                Vector3 nextWorldPos = transform.TransformPoint(next.localPosition);
                Gizmos.DrawLine(currentWorldPos, nextWorldPos);

                Vector3 worldNormal = transform.TransformDirection(current.localNormal).normalized;
                Gizmos.DrawLine(currentWorldPos, currentWorldPos + worldNormal * 0.08f);
            }
        }
    }
}
