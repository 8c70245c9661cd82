/*
 * Groups one id registry per Unity object type. Each task creates its own set, so ids are unique
 * only within one transcoding run. Transcoders use the registries to turn object references into
 * ids and back.
 */
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Transcoding
{
    class IdGenerators
    {
        /// <summary>
        /// A registry for one type knows nothing of the others, so the same number can be in use in
        /// two registries.
        /// </summary>
        internal readonly UnityObjectIdGenerator<AnimationClip> animationClips = new UnityObjectIdGenerator<AnimationClip>();
        internal readonly UnityObjectIdGenerator<Animation> animations = new UnityObjectIdGenerator<Animation>();
        internal readonly UnityObjectIdGenerator<Collider> colliders = new UnityObjectIdGenerator<Collider>();
        internal readonly UnityObjectIdGenerator<GameObject> gameObjects = new UnityObjectIdGenerator<GameObject>();
        internal readonly UnityObjectIdGenerator<Material> materials = new UnityObjectIdGenerator<Material>();
        internal readonly UnityObjectIdGenerator<Mesh> meshes = new UnityObjectIdGenerator<Mesh>();
        internal readonly UnityObjectIdGenerator<Sprite> sprites = new UnityObjectIdGenerator<Sprite>();
        internal readonly UnityObjectIdGenerator<Transform> transforms = new UnityObjectIdGenerator<Transform>();
    }
}
