/*
 * Holds the working state for turning a live product hierarchy into a storable composite. The
 * constructor queues the root's objects and components, including inactive ones. Transcoders
 * dequeue items, register ids in the shared generators and append records to result. After Root's
 * passes stop, leftovers in any queue become an unsupported-item exception.
 */
using System;
using System.Collections.Generic;
using ProductCreator.Runtime.Bank.Data;
using ProductCreator.Runtime.Shared;
using UnityEngine;
using AnimationClip = UnityEngine.AnimationClip;
using Component = UnityEngine.Component;
using GameObject = UnityEngine.GameObject;
using Material = UnityEngine.Material;
using Mesh = UnityEngine.Mesh;
using Sprite = UnityEngine.Sprite;

namespace ProductCreator.Runtime.Bank.Transcoding
{
    class ProductToBankTask : TranscodeTaskBase
    {
        internal readonly Queue<AnimationClip> remainingAnimationClips;
        internal readonly Queue<Component> remainingComponents;
        internal readonly Queue<GameObject> remainingGameObjects;
        internal readonly Queue<Material> remainingMaterials;
        internal readonly Queue<Mesh> remainingMeshes;
        internal readonly Queue<Sprite> remainingSprites;
        /// <summary>
        /// Product and thumbnail ids for the composite being built.
        /// </summary>
        internal SerializableGuid productId;
        internal SerializableGuid productThumbnailId;
        /// <summary>
        /// Created empty with the task; transcoders append their records to its lists.
        /// </summary>
        internal ProductComposite result = new ProductComposite();

        internal ProductToBankTask(GameObject productRoot, ITextureBank textureBank)
            : base(textureBank)
        {
            // Collecting transforms with includeInactive true yields the root and every
            // descendant, active or not, each turned into its GameObject.
            var productRootObjects = Array.ConvertAll(productRoot.GetComponentsInChildren<Transform>(true), x => x.gameObject);
            remainingAnimationClips = new Queue<AnimationClip>();
            // Every component on the root and its descendants, Transform included, so a transcoder
            // must consume each one or the run fails.
            remainingComponents = new Queue<Component>(productRoot.GetComponentsInChildren<Component>(true));
            remainingGameObjects = new Queue<GameObject>(productRootObjects);
            // Materials, meshes, sprites and clips start empty, so they are queued during the run
            // by transcoders that meet them on other objects.
            remainingMaterials = new Queue<Material>();
            remainingMeshes = new Queue<Mesh>();
            remainingSprites = new Queue<Sprite>();
        }

        /// <summary>
        /// Checks queues in a fixed order and reports only the first leftover found; a clean run
        /// leaves exception null.
        /// </summary>
        internal override void GenerateExceptionIfNotCompleted()
        {
            if (remainingAnimationClips.Count > 0)
            {
                exception = new NotSupportedException($"ProductToBankTask: AnimationClip {remainingAnimationClips.Dequeue().name} not supported");
                return;
            }
            if (remainingComponents.Count > 0)
            {
                // Components are named by their runtime type, since the live object carries one.
                exception = new NotSupportedException($"ProductToBankTask: Component {remainingComponents.Dequeue().GetType()} not supported");
                return;
            }
            if (remainingGameObjects.Count > 0)
            {
                exception = new NotSupportedException($"ProductToBankTask: GameObject {remainingGameObjects.Dequeue().name} not supported");
                return;
            }
            if (remainingMaterials.Count > 0)
            {
                exception = new NotSupportedException($"ProductToBankTask: Material {remainingMaterials.Dequeue().name} not supported");
                return;
            }
            if (remainingMeshes.Count > 0)
            {
                exception = new NotSupportedException($"ProductToBankTask: Mesh {remainingMeshes.Dequeue().name} not supported");
                return;
            }
            if (remainingSprites.Count > 0)
            {
                exception = new NotSupportedException($"ProductToBankTask: Sprite {remainingSprites.Dequeue().name} not supported");
                return;
            }
        }
    }
}
