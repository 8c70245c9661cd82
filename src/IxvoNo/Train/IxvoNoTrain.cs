// The IxvoNo1 Christmas train: joints and carriages that run along the product's loop of path markers, halted while the product is dragged.
using System.Collections.Generic;
using UnityEngine;

namespace IxvoNo.Train
{
    /// <summary>A point of the track; the next point is the nearest marker within maxDistanceToNextMarker.</summary>
    public class PathMarker : MonoBehaviour
    {
        public float maxDistanceToNextMarker;
    }

    /// <summary>A point of the train that rides on the track.</summary>
    public class TrainJointPoint : MonoBehaviour
    {
    }

    /// <summary>A carriage, held between its front and rear joint points.</summary>
    public class TrainCarriage : MonoBehaviour
    {
        public Transform frontJointPoint;
        public Transform rearJointPoint;
    }

    /// <summary>
    /// Moves every registered point by the same distance along the track each frame, keeping the
    /// gaps measured at the last rebuild. Each carriage is placed from its two joint points.
    /// </summary>
    public class TrainController : MonoBehaviour
    {
        public float speed;
        public TrainJointPoint[] joints;

        private readonly List<Vector3> path = new List<Vector3>();   // in this transform's space
        /// <summary>
        /// Cumulative track length up to each path point. For example, the points (0,0,0), (3,0,0),
        /// (3,4,0) give 0, 3, 7.
        /// </summary>
        private readonly List<float> pathDistances = new List<float>();
        private bool pathIsLoop;
        private float pathLength;
        private float travelled;
        private bool dragging;

        private readonly Dictionary<Transform, float> pointOffsets = new Dictionary<Transform, float>();
        private readonly List<CarriagePose> carriages = new List<CarriagePose>();

        private struct CarriagePose
        {
            public TrainCarriage carriage;
            public Vector3 localPosition;      // relative to the frame between its joint points
            public Quaternion localRotation;
        }

        private void Start() => Rebuild();

        /// <summary>The product is picked up: the train halts.</summary>
        public void DragStarted() => dragging = true;

        /// <summary>The product is put down: the track is read again and the train runs on from where it stands.</summary>
        public void DragFinished()
        {
            dragging = false;
            Rebuild();
        }

        private void Update()
        {
            // No movement while the product is dragged, or when there is no track: fewer than two
            // markers, or all markers at one spot.
            if (dragging || pathLength <= 0f) return;
            travelled += speed * Time.deltaTime;
            PlaceTrain();
        }

        private void Rebuild()
        {
            BuildPath();
            // Offsets are measured again from where the points now stand, so travel restarts from
            // zero without any jump.
            travelled = 0f;
            pointOffsets.Clear();
            carriages.Clear();
            // With no track, nothing is registered, and Update leaves everything where it is.
            if (pathLength <= 0f) return;

            if (joints != null)
                foreach (var joint in joints)
                    if (joint) AddPoint(joint.transform);

            foreach (var carriage in GetComponentsInChildren<TrainCarriage>(true))
            {
                if (!carriage.frontJointPoint || !carriage.rearJointPoint) continue;
                AddPoint(carriage.frontJointPoint);
                AddPoint(carriage.rearJointPoint);
                // Stores the carriage pose relative to the frame between its joints, so it can be
                // replayed wherever the joints move.
                Frame(carriage.frontJointPoint.position, carriage.rearJointPoint.position, out var framePosition, out var frameRotation);
                var inverse = Quaternion.Inverse(frameRotation);
                carriages.Add(new CarriagePose
                {
                    carriage = carriage,
                    localPosition = inverse * (carriage.transform.position - framePosition),
                    localRotation = inverse * carriage.transform.rotation
                });
            }
        }

        private void AddPoint(Transform point)
        {
            // A point listed both as a joint and on a carriage keeps the offset from its first
            // registration.
            if (!pointOffsets.ContainsKey(point))
                pointOffsets.Add(point, DistanceAlongPath(transform.InverseTransformPoint(point.position)));
        }

        /// <summary>Orders the markers: from the first, always to the nearest unvisited one within reach; a loop when the last reaches the first.</summary>
        private void BuildPath()
        {
            path.Clear();
            pathDistances.Clear();
            pathLength = 0f;
            pathIsLoop = false;

            var markers = new List<PathMarker>(GetComponentsInChildren<PathMarker>(true));
            if (markers.Count < 2) return;

            var current = markers[0];
            markers.RemoveAt(0);
            var first = current;
            path.Add(transform.InverseTransformPoint(current.transform.position));
            while (markers.Count > 0)
            {
                int nearest = -1;
                // Only markers within the current marker's reach count. With <=, a later marker at
                // the same distance replaces an earlier one.
                float nearestDistance = current.maxDistanceToNextMarker;
                for (int i = 0; i < markers.Count; i++)
                {
                    float distance = Vector3.Distance(current.transform.position, markers[i].transform.position);
                    if (distance <= nearestDistance)
                    {
                        nearest = i;
                        nearestDistance = distance;
                    }
                }
                // Markers that cannot be reached are left off the track, and the path ends here.
                if (nearest < 0) break;
                current = markers[nearest];
                markers.RemoveAt(nearest);
                path.Add(transform.InverseTransformPoint(current.transform.position));
            }

            // A loop needs at least three points, with the last marker within its own reach of the
            // first. The first point is then appended, so the final segment closes the loop.
            pathIsLoop = path.Count > 2 && Vector3.Distance(current.transform.position, first.transform.position) <= current.maxDistanceToNextMarker;
            if (pathIsLoop) path.Add(path[0]);

            pathDistances.Add(0f);
            for (int i = 1; i < path.Count; i++)
                pathDistances.Add(pathDistances[i - 1] + Vector3.Distance(path[i - 1], path[i]));
            pathLength = pathDistances[pathDistances.Count - 1];
        }

        private float DistanceAlongPath(Vector3 localPoint)
        {
            float best = 0f, bestSqrDistance = float.MaxValue;
            for (int i = 1; i < path.Count; i++)
            {
                Vector3 segment = path[i] - path[i - 1];
                // The projection is clamped to the segment, and a zero-length segment uses its
                // start point.
                float t = segment.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(localPoint - path[i - 1], segment) / segment.sqrMagnitude) : 0f;
                float sqrDistance = (path[i - 1] + segment * t - localPoint).sqrMagnitude;
                // With a strict <, the earlier segment wins a tie. So on a loop, a point at the
                // seam gets 0, not pathLength.
                if (sqrDistance < bestSqrDistance)
                {
                    bestSqrDistance = sqrDistance;
                    best = pathDistances[i - 1] + segment.magnitude * t;
                }
            }
            return best;
        }

        /// <summary>The world point at a distance along the track: round the loop, or held at the ends of an open track.</summary>
        private Vector3 PointAt(float distance)
        {
            // On a loop the distance wraps: length 10 and distance 23 give 3. On an open track,
            // points past either end stop there and bunch up.
            distance = pathIsLoop ? Mathf.Repeat(distance, pathLength) : Mathf.Clamp(distance, 0f, pathLength);
            int i = 1;
            while (i < path.Count - 1 && pathDistances[i] < distance) i++;
            float segmentLength = pathDistances[i] - pathDistances[i - 1];
            float t = segmentLength > 0f ? (distance - pathDistances[i - 1]) / segmentLength : 0f;
            return transform.TransformPoint(Vector3.Lerp(path[i - 1], path[i], t));
        }

        private void PlaceTrain()
        {
            var targets = new Dictionary<Transform, Vector3>();
            foreach (var pair in pointOffsets)
                targets[pair.Key] = PointAt(pair.Value + travelled);

            foreach (var pose in carriages)
            {
                if (!pose.carriage) continue;
                Frame(targets[pose.carriage.frontJointPoint], targets[pose.carriage.rearJointPoint], out var framePosition, out var frameRotation);
                pose.carriage.transform.position = framePosition + frameRotation * pose.localPosition;
                pose.carriage.transform.rotation = frameRotation * pose.localRotation;
            }

            // points that ride on their own (not carried by a carriage) go straight to the track, facing along it
            foreach (var pair in targets)
            {
                // Destroyed points are skipped. Points under a carriage move with that carriage
                // instead.
                if (!pair.Key || IsCarried(pair.Key)) continue;
                // Heading is taken from a spot 0.01 further on. At the clamped end of an open
                // track both spots coincide, so the rotation is left unchanged.
                Vector3 ahead = PointAt(pointOffsets[pair.Key] + travelled + 0.01f);
                pair.Key.position = pair.Value;
                if ((ahead - pair.Value).sqrMagnitude > 0f) pair.Key.rotation = Quaternion.LookRotation(ahead - pair.Value, transform.up);
            }
        }

        private bool IsCarried(Transform point)
        {
            foreach (var pose in carriages)
                if (pose.carriage && point.IsChildOf(pose.carriage.transform)) return true;
            return false;
        }

        private void Frame(Vector3 front, Vector3 rear, out Vector3 position, out Quaternion rotation)
        {
            position = (front + rear) * 0.5f;
            // Coincident joints have no direction, so the controller's own rotation is used.
            rotation = (front - rear).sqrMagnitude > 0f ? Quaternion.LookRotation(front - rear, transform.up) : transform.rotation;
        }
    }
}
