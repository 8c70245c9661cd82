/*
 * Converts a mirror setting between scene form and bank DataObject form. On the way to the bank,
 * the mirror's renderer is replaced by the id the task's id generator gives for its game object,
 * and the material index and two flags are copied. On the way back, the id is resolved to a game
 * object and its Renderer is fetched. Artboard's converter passes these methods as delegates, so
 * they run once for each entry in an artboard's mirrors list.
 */
using ProductCreator.Runtime.Bank.Data;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options.DataStructures.Artboards
{
    using mirror = Shared.Options.Artboards.Mirror;
    
    internal static class Mirror
    {
        private static readonly ParameterDescriptor<int> ParameterRendererGameObjectId =
            new ParameterDescriptor<int>("renderer_game_object_id");
        private static readonly ParameterDescriptor<int> ParameterMaterialIndex =
            new ParameterDescriptor<int>("material_index");
        private static readonly ParameterDescriptor<bool> ParameterDecreaseResolution =
            new ParameterDescriptor<bool>("decrease_resolution");
        private static readonly ParameterDescriptor<bool> ParameterUpdateWhileEditing =
            new ParameterDescriptor<bool>("update_while_editing");
        
        internal static TranscodeResult TryTranscodeToBank(
            ref ProductToBankTask task,
            mirror mirror,
            out DataObject mirrorAsDataObject)
        {
            // Assigned first so the out parameter is set even when the lookup below fails.
            mirrorAsDataObject = DataObject.Create();

            TranscodeResult result;

            // The renderer is the only scene reference; if its game object has no id, that result
            // goes back to the caller and nothing is written.
            result = task.idGenerators.gameObjects.TryGetByUnityObject(
                mirror.renderer.gameObject, out var rendererGameObjectId);
            if (result.type != TranscodeResult.ResultType.Success)
            {
                return result;
            }

            mirrorAsDataObject
                .Write(ParameterRendererGameObjectId, rendererGameObjectId)
                .Write(ParameterMaterialIndex, mirror.materialIndex)
                .Write(ParameterDecreaseResolution, mirror.decreaseResolution)
                .Write(ParameterUpdateWhileEditing, mirror.updateWhileEditing);
            
            return TranscodeResult.Success;
        }

        internal static TranscodeResult TryTranscodeFromBank(
            ref BankToProductTask task,
            DataObject mirrorAsDataObject,
            out mirror mirror)
        {
            mirror = new mirror();

            TranscodeResult result;
            
            // The stored id names the renderer's game object, so resolving it yields a GameObject,
            // not the Renderer itself.
            result = task.idGenerators.gameObjects.TryGetById(
                mirrorAsDataObject.Read(ParameterRendererGameObjectId), out var rendererGameObject);
            if (result.type != TranscodeResult.ResultType.Success)
            {
                return result;
            }

            // A resolved game object without a Renderer yields RequiredReferencesNotReadyYet, and
            // the mirror keeps its defaults.
            if (!rendererGameObject.TryGetComponent<UnityEngine.Renderer>(out var renderer))
            {
                return TranscodeResult.CreateRequiredReferencesNotReadyYet("GetComponent<Renderer> failed");
            }

            // Assigned only after the Renderer is found, so a failure never leaves a half-filled
            // mirror.
            mirror.renderer = renderer;
            mirror.materialIndex = mirrorAsDataObject.Read(ParameterMaterialIndex);
            mirror.decreaseResolution = mirrorAsDataObject.Read(ParameterDecreaseResolution);
            mirror.updateWhileEditing = mirrorAsDataObject.Read(ParameterUpdateWhileEditing);
            
            return TranscodeResult.Success;
        }
    }
}
