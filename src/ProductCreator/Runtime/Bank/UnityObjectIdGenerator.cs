/*
 * Keeps a two-way registry between Unity objects of type T and integer ids, held as a list of
 * pairs searched linearly. Lookups by id or by object, singly or over arrays, return a transcode
 * result. When an entry is absent they report that references are not ready yet rather than
 * throwing. Entries come from Add with a given id, or from GenerateIdAndAdd, which draws an unused
 * random id. A null object always maps to the reserved id -1.
 */
using ProductCreator.Runtime.Bank.Transcoding;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProductCreator.Runtime.Bank
{
    class UnityObjectIdGenerator<T> where T : UnityEngine.Object
    {
        /// <summary>
        /// Reserved id for a null reference; both lookups translate it directly without searching
        /// the list.
        /// </summary>
        const int NULL_OBJECT_ID = -1;

        /// <summary>
        /// Add rejects a duplicate id or object, so each lookup finds at most one match.
        /// </summary>
        readonly List<IdObjectPair> idObjectPairs = new List<IdObjectPair>();

        internal TranscodeResult TryGetById(int id, out T unityObject)
        {
            if (id == NULL_OBJECT_ID) {
                unityObject = null;
                return TranscodeResult.Success;
            }
            foreach (var pair in idObjectPairs) {
                if (pair.id == id)
                {
                    unityObject = pair.unityObject;
                    return TranscodeResult.Success;
                }
            }
            unityObject = null;
            return TranscodeResult.CreateRequiredReferencesNotReadyYet($"TryGetById: reference to object type '{typeof(T).Name}' and id '{id}' not registered yet");
        }

        internal TranscodeResult TryGetByUnityObject(T unityObject, out int id)
        {
            // Unity's overloaded equality also sends destroyed objects down this branch, so they
            // get -1.
            if (unityObject == null) {
                id = NULL_OBJECT_ID;
                return TranscodeResult.Success;
            }
            foreach (var pair in idObjectPairs) {
                if (pair.unityObject == unityObject)
                {
                    id = pair.id;
                    return TranscodeResult.Success;
                }
            }
            // On failure the id is 0, not the null id.
            id = 0;
            return TranscodeResult.CreateRequiredReferencesNotReadyYet("TryGetByUnityObject: reference to object type '" + typeof(T).Name + "' and name '" + unityObject.name + "' not registered yet");
        }

        internal TranscodeResult TryGetByIds(int[] ids, out T[] unityObjects)
        {
            // The output array is allocated first, and the method returns at the first failing
            // element. Earlier slots are then filled and later slots stay null.
            unityObjects = new T[ids.Length];
            for (int i = 0; i < ids.Length; i++) {
                var result = TryGetById(ids[i], out unityObjects[i]);
                if (result.type != TranscodeResult.ResultType.Success)
                    return result;
            }
            return TranscodeResult.Success;
        }

        internal TranscodeResult TryGetByUnityObjects(T[] unityObjects, out int[] ids)
        {
            // As in TryGetByIds, a failure leaves the remaining ids at 0.
            ids = new int[unityObjects.Length];
            for (int i = 0; i < unityObjects.Length; i++) {
                var result = TryGetByUnityObject(unityObjects[i], out ids[i]);
                if (result.type != TranscodeResult.ResultType.Success)
                    return result;
            }
            return TranscodeResult.Success;
        }

        internal void Add(int id, T unityObject) {
            var idIsNull = id == NULL_OBJECT_ID;
            var objectIsNull = unityObject == null;
            // A -1 id must come with a null object and vice versa; any mismatch throws.
            if (idIsNull != objectIsNull) {
                throw new Exception($"idIsNull: {idIsNull} ({id}) objectIsNull: {objectIsNull} ({unityObject})");
            }
            // A duplicate in either direction throws.
            if (TryGetById(id, out _).type == TranscodeResult.ResultType.Success) {
                throw new Exception($"id {id} already exists");
            }
            if (TryGetByUnityObject(unityObject, out _).type == TranscodeResult.ResultType.Success)
            {
                throw new Exception("unityObject " + unityObject.name + " already exists");
            }
            IdObjectPair pair;
            pair.id = id;
            pair.unityObject = unityObject;
            idObjectPairs.Add(pair);
        }

        internal void GenerateIdAndAdd(T unityObject, out int id) {
            // Null gets -1 and is not stored.
            if (unityObject == null) {
                id = NULL_OBJECT_ID;
                return;
            }
            if (TryGetByUnityObject(unityObject, out _).type == TranscodeResult.ResultType.Success)
            {
                throw new Exception("unityObject " + unityObject.name + " already exists");
            }
            id = GenerateNewId();
            Add(id, unityObject);
        }

        int GenerateNewId() {
            int newId;
            do {
                // The int overload excludes its upper bound, so ids fall in 1000 to 9999. Draws
                // repeat until one is not already registered.
                newId = UnityEngine.Random.Range(1000, 10000);
            } while (TryGetById(newId, out _).type == TranscodeResult.ResultType.Success);
            return newId;
        }

        struct IdObjectPair {
            internal int id;
            internal T unityObject;
        }
    }
}
