/*
 * Holds the working state for turning a stored product composite back into Unity objects. The
 * constructor copies each list of bank records into its own queue. Each transcoder dequeues the
 * records it can handle and registers what it builds in the shared id generators. After Root's
 * passes stop, any record still queued is reported as unsupported.
 */
using System;
using System.Collections.Generic;
using ProductCreator.Runtime.Bank.Data;
using ProductCreator.Runtime.Shared;
using ProductCreator.Runtime.Shared.Components;
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Transcoding
{
    class BankToProductTask : TranscodeTaskBase
    {
        /// <summary>
        /// Inside this namespace, names like AnimationClip and GameObject also match the transcoder
        /// classes, so the bank data types are written fully qualified.
        /// </summary>
        internal readonly Queue<global::ProductCreator.Runtime.Bank.Data.AnimationClip> remainingAnimationClips;
        internal readonly Queue<global::ProductCreator.Runtime.Bank.Data.Component> remainingComponents;
        internal readonly Queue<global::ProductCreator.Runtime.Bank.Data.GameObject> remainingGameObjects;
        internal readonly Queue<global::ProductCreator.Runtime.Bank.Data.Material> remainingMaterials;
        internal readonly Queue<global::ProductCreator.Runtime.Bank.Data.Mesh> remainingMeshes;
        internal readonly Queue<global::ProductCreator.Runtime.Bank.Data.Sprite> remainingSprites;
        /// <summary>
        /// Taken from the composite as is, not queued, so it is never checked for leftovers.
        /// </summary>
        internal readonly DataObjectsStorage dataObjectsStorage;
        /// <summary>
        /// Parent transform the rebuilt product belongs under, passed through from
        /// ProductPacker.Unpack.
        /// </summary>
        internal readonly Transform productRootParent;
        /// <summary>
        /// ProductPacker returns this after a successful run.
        /// </summary>
        internal Product result;

        internal BankToProductTask(ProductComposite productComposite, Transform productRootParent, ITextureBank textureBank)
            : base(textureBank)
        {
            // Each queue is a fresh copy, so dequeuing never changes the composite's own lists.
            remainingAnimationClips = new Queue<global::ProductCreator.Runtime.Bank.Data.AnimationClip>(productComposite.animationClips);
            remainingComponents = new Queue<global::ProductCreator.Runtime.Bank.Data.Component>(productComposite.components);
            remainingGameObjects = new Queue<global::ProductCreator.Runtime.Bank.Data.GameObject>(productComposite.gameObjects);
            remainingMaterials = new Queue<global::ProductCreator.Runtime.Bank.Data.Material>(productComposite.materials);
            remainingMeshes = new Queue<global::ProductCreator.Runtime.Bank.Data.Mesh>(productComposite.meshes);
            remainingSprites = new Queue<global::ProductCreator.Runtime.Bank.Data.Sprite>(productComposite.sprites);
            dataObjectsStorage = productComposite.dataObjectsStorage;
            this.productRootParent = productRootParent;
        }

        /// <summary>
        /// Reports only the first leftover found, checking queues in a fixed order: clips,
        /// components, objects, materials, meshes, sprites. With every queue empty, exception is
        /// left as it was.
        /// </summary>
        internal override void GenerateExceptionIfNotCompleted()
        {
            if (remainingAnimationClips.Count > 0)
            {
                // Dequeue is used only to name the item in the message; it also removes that item
                // from the queue.
                exception = new NotSupportedException($"BankToProductTask: AnimationClip {remainingAnimationClips.Dequeue().name} not supported");
                return;
            }
            if (remainingComponents.Count > 0)
            {
                // Components are named by their stored type code, since bank records carry no
                // Unity type.
                exception = new NotSupportedException($"BankToProductTask: Component {remainingComponents.Dequeue().componentTypeCode} not supported");
                return;
            }
            if (remainingGameObjects.Count > 0)
            {
                exception = new NotSupportedException($"BankToProductTask: GameObject {remainingGameObjects.Dequeue().name} not supported");
                return;
            }
            if (remainingMaterials.Count > 0)
            {
                exception = new NotSupportedException($"BankToProductTask: Material {remainingMaterials.Dequeue().name} not supported");
                return;
            }
            if (remainingMeshes.Count > 0)
            {
                exception = new NotSupportedException($"BankToProductTask: Mesh {remainingMeshes.Dequeue().name} not supported");
                return;
            }
            if (remainingSprites.Count > 0)
            {
                exception = new NotSupportedException($"BankToProductTask: Sprite {remainingSprites.Dequeue().name} not supported");
                return;
            }
        }
    }
}
