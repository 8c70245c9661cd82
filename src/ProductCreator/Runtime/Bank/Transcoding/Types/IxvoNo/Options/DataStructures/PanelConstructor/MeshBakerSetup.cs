/*
 * Converts a mesh baker setup between scene form and bank DataObject form. The root game object
 * becomes a single id from the task's id generator, and the client list becomes an int array
 * through GameObjectsArray; both are written inline. The UV flags and the mirror mode enum are
 * copied directly. On the way back the root id and client array are resolved first, and the setup
 * is filled only when both succeed.
 */
using ProductCreator.Runtime.Bank.Data;
using UnityEngine;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options.DataStructures.PanelConstructor
{
    using mbSetup = Shared.Options.PanelConstructor.MeshBakerSetup;
    
    internal static class MeshBakerSetup
    {
        /// <summary>
        /// The root is stored as one game object id, and the clients as an inline int array rather
        /// than as a storage array id.
        /// </summary>
        private static readonly ParameterDescriptor<int> ParameterRootGameObjectId =
            new ParameterDescriptor<int>("root_game_object_id");
        private static readonly ParameterDescriptor<int[]> ParameterClientsGameObjectIds =
            new ParameterDescriptor<int[]>("clients_game_object_ids");
        private static readonly ParameterDescriptor<bool> ParameterRecalculateUvX =
            new ParameterDescriptor<bool>("recalculate_uv_x");
        private static readonly ParameterDescriptor<bool> ParameterRecalculateUvY =
            new ParameterDescriptor<bool>("recalculate_uv_y");
        /// <summary>
        /// The mirror mode is an enum kept as an int in storage and narrowed to byte on read.
        /// </summary>
        private static readonly ParameterDescriptor<int> ParameterMirrorXMode =
            new ParameterDescriptor<int>("mirror_x_mode");
        
        internal static TranscodeResult TryTranscodeToBank(
            ref ProductToBankTask task,
            mbSetup meshBakerSetup,
            out DataObject meshBakerSetupAsDataObject)
        {
            meshBakerSetupAsDataObject = DataObject.Create();

            TranscodeResult result;

            // rootGameObject is already a GameObject, so it is looked up directly, without going
            // through a component's gameObject.
            result = task.idGenerators.gameObjects.TryGetByUnityObject(meshBakerSetup.rootGameObject,
                out var rootGameObjectId);
            if (result.type != TranscodeResult.ResultType.Success)
            {
                return result;
            }
            
            // The client list is converted only after the root resolves; either failure returns
            // before anything is written.
            result = GameObjectsArray.TryTranscodeToBank(
                ref task, meshBakerSetup.clients, out var clientsGameObjectIds);
            if (result.type != TranscodeResult.ResultType.Success)
            {
                return result;
            }

            // Write returns the same DataObject, so all five values go in one chain; the mirror
            // mode is widened to int.
            meshBakerSetupAsDataObject
                .Write(ParameterRootGameObjectId, rootGameObjectId)
                .Write(ParameterClientsGameObjectIds, clientsGameObjectIds)
                .Write(ParameterRecalculateUvX, meshBakerSetup.recalculateUvX)
                .Write(ParameterRecalculateUvY, meshBakerSetup.recalculateUvY)
                .Write(ParameterMirrorXMode, (int) meshBakerSetup.mirrorXMode);

            return TranscodeResult.Success;
        }
        
        internal static TranscodeResult TryTranscodeFromBank(
            ref BankToProductTask task,
            DataObject meshBakerSetupAsDataObject,
            out mbSetup meshBakerSetup)
        {
            meshBakerSetup = new mbSetup();

            TranscodeResult result;
                
            // The root id is resolved before the clients, so a missing root is reported even if
            // the client list would also fail.
            result = task.idGenerators.gameObjects.TryGetById(
                meshBakerSetupAsDataObject.Read(ParameterRootGameObjectId),out var rootGameObject);
            if (result.type != TranscodeResult.ResultType.Success)
            {
                return result;
            }

            // The int array read here is the one written by TryTranscodeToBank and is handed to
            // GameObjectsArray to rebuild the client list.
            result = GameObjectsArray.TryTranscodeFromBank(
                ref task, meshBakerSetupAsDataObject.Read(ParameterClientsGameObjectIds),
                out var clientGameObjects);
            if (result.type != TranscodeResult.ResultType.Success)
            {
                return result;
            }

            // Assigned only after both the root and the clients resolve, so a failed call leaves
            // the new setup at its defaults.
            meshBakerSetup.rootGameObject = rootGameObject;
            meshBakerSetup.clients = clientGameObjects;
            meshBakerSetup.recalculateUvX = meshBakerSetupAsDataObject.Read(ParameterRecalculateUvX);
            meshBakerSetup.recalculateUvY = meshBakerSetupAsDataObject.Read(ParameterRecalculateUvY);
            // The stored mode is narrowed to byte before the MirrorXMode cast, so only its low
            // eight bits are kept: a stored 1 gives mode value 1.
            meshBakerSetup.mirrorXMode = (Shared.Options.PanelConstructor.MirrorXMode) (byte)
                meshBakerSetupAsDataObject.Read(ParameterMirrorXMode);

            return TranscodeResult.Success;
        }
    }
}
