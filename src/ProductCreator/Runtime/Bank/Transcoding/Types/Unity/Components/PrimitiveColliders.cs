/*
 * Converts box, sphere and capsule colliders between Unity and bank records. Each shape has a pair
 * of public methods that only name the collider type and its type code, plus a lambda that copies
 * that shape's size, radius, height or center into or out of the record's data. Shared generic
 * helpers run the queue loop and the id lookups. On the way back, each new collider is also
 * registered in task.idGenerators.colliders under the id stored in the record, so code that runs
 * later can find it by that id.
 */
using ProductCreator.Runtime.Bank.Data;

using UnityEngine;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.Unity.Components
{
    internal static partial class PrimitiveCollider
    {
        /// <summary>
        /// One type code per shape; the generic helper uses it to pick only records of its own
        /// shape from the shared queue.
        /// </summary>
        private const Data.Component.TypeCode MyTypeCodeBox = Data.Component.TypeCode.BoxCollider;
        private const Data.Component.TypeCode MyTypeCodeSphere = Data.Component.TypeCode.SphereCollider;
        private const Data.Component.TypeCode MyTypeCodeCapsule = Data.Component.TypeCode.CapsuleCollider;

        /// <summary>
        /// Key for the collider's own id in the record data; BankToProduct reads it to register the
        /// rebuilt collider.
        /// </summary>
        private static readonly ParameterDescriptor<int> ParameterColliderId = new("collider_id");

        /// <summary>
        /// Parameter keys are separate for each shape, and each writer and reader lambda pair must
        /// use the same keys for values to survive the round trip.
        /// </summary>
        private static readonly ParameterDescriptor<Vector3> ParameterBoxSize = new("box_size");
        private static readonly ParameterDescriptor<Vector3> ParameterBoxCenter = new("box_center");

        private static readonly ParameterDescriptor<float> ParameterSphereRadius = new("sphere_radius");
        private static readonly ParameterDescriptor<Vector3> ParameterSphereCenter = new("sphere_center");

        private static readonly ParameterDescriptor<float> ParameterCapsuleRadius = new("capsule_radius");
        private static readonly ParameterDescriptor<float> ParameterCapsuleHeight = new("capsule_height");
        private static readonly ParameterDescriptor<Vector3> ParameterCapsuleCenter = new("capsule_center");

        #region ProductToBank

        [ProductToBank]
        internal static TranscodeResult ProductToBankBoxCollider(ref ProductToBankTask task)
        {
            // Only the collider type, the type code and the copy lambda vary between shapes; this
            // lambda chains Write calls for the box's size and center.
            return ProductToBank<BoxCollider>(ref task, MyTypeCodeBox,
                (unityBoxCollider, component) =>
                {
                    component.data
                        .Write(ParameterBoxSize, unityBoxCollider.size)
                        .Write(ParameterBoxCenter, unityBoxCollider.center);
                });
        }

        [ProductToBank]
        internal static TranscodeResult ProductToBankSphereCollider(ref ProductToBankTask task)
        {
            return ProductToBank<SphereCollider>(ref task, MyTypeCodeSphere,
                (unitySphereCollider, component) =>
                {
                    component.data
                        .Write(ParameterSphereRadius, unitySphereCollider.radius)
                        .Write(ParameterSphereCenter, unitySphereCollider.center);
                });
        }

        [ProductToBank]
        internal static TranscodeResult ProductToBankCapsuleCollider(ref ProductToBankTask task)
        {
            return ProductToBank<CapsuleCollider>(ref task, MyTypeCodeCapsule,
                (unityCapsuleCollider, component) =>
                {
                    // The capsule stores radius, height and center, and
                    // BankToProductCapsuleCollider reads the same three keys back.
                    component.data
                        .Write(ParameterCapsuleRadius, unityCapsuleCollider.radius)
                        .Write(ParameterCapsuleHeight, unityCapsuleCollider.height)
                        .Write(ParameterCapsuleCenter, unityCapsuleCollider.center);
                });
        }

        #endregion

        #region BankToProduct

        [BankToProduct]
        internal static TranscodeResult BankToProductBoxCollider(ref BankToProductTask task)
        {
            return BankToProduct<BoxCollider>(ref task, MyTypeCodeBox,
                (component, unityBoxCollider) =>
                {
                    // Values are read with the keys the matching ProductToBank lambda wrote, so a
                    // key mismatch here would break the round trip.
                    unityBoxCollider.size = component.data.Read(ParameterBoxSize);
                    unityBoxCollider.center = component.data.Read(ParameterBoxCenter);
                });
        }

        [BankToProduct]
        internal static TranscodeResult BankToProductSphereCollider(ref BankToProductTask task)
        {
            return BankToProduct<SphereCollider>(ref task, MyTypeCodeSphere,
                (component, unitySphereCollider) =>
                {
                    unitySphereCollider.radius = component.data.Read(ParameterSphereRadius);
                    unitySphereCollider.center = component.data.Read(ParameterSphereCenter);
                });
        }

        [BankToProduct]
        internal static TranscodeResult BankToProductCapsuleCollider(ref BankToProductTask task)
        {
            return BankToProduct<CapsuleCollider>(ref task, MyTypeCodeCapsule,
                (component, unityCapsuleCollider) =>
                {
                    unityCapsuleCollider.radius = component.data.Read(ParameterCapsuleRadius);
                    unityCapsuleCollider.height = component.data.Read(ParameterCapsuleHeight);
                    unityCapsuleCollider.center = component.data.Read(ParameterCapsuleCenter);
                });
        }

        #endregion

        /// <summary>
        /// Generic loop that rebuilds one collider shape. Each record present at entry is checked
        /// once against typeCode, and its game object is looked up. A collider of type T is then
        /// added, and propertiesWriter fills it in. Records with other codes, or whose game object
        /// has no id yet, are put back on the queue.
        /// </summary>
        private static TranscodeResult BankToProduct<T>(ref BankToProductTask task,
            Data.Component.TypeCode typeCode,
            System.Action<Data.Component, T> propertiesWriter) where T : Collider
        {
            TranscodeResultAggregator results = new();

            // n is taken once at entry; with 4 queued records of which 2 are requeued, the loop
            // still runs 4 times and 2 records remain afterward.
            for (int i = 0, n = task.remainingComponents.Count - 1; i <= n; i++)
            {
                var component = task.remainingComponents.Dequeue();

                if (component.componentTypeCode != typeCode)
                {
                    task.remainingComponents.Enqueue(component);
                    results.AddResult(TranscodeResult.NoneOfMyBusiness);
                    continue;
                }

                var result =
                    task.idGenerators.gameObjects.TryGetById(component.gameObjectId, out UnityEngine.GameObject gameObject);
                if (result.type != TranscodeResult.ResultType.Success)
                {
                    task.remainingComponents.Enqueue(component);
                    results.AddResult(result);
                    continue;
                }

                // The collider is added before propertiesWriter runs, because the writer sets its
                // values on the live component.
                var unityComponent = gameObject.AddComponent<T>();
                propertiesWriter(component, unityComponent);
                // Maps the stored collider id to this new component in the collider id generator,
                // after its shape values have been applied.
                task.idGenerators.colliders.Add(component.data.Read(ParameterColliderId), unityComponent);

                results.AddResult(TranscodeResult.Success);
            }

            return results.GetAggregatedResult();
        }
    }
}
