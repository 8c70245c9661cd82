/*
 * Converts an artboard setting between its scene form and the bank's key-value DataObject form, in
 * both directions. TryTranscodeToBank swaps the renderer, button canvas and activator button for
 * game object ids from the task's id generator. It transcodes the predefined elements, optional
 * parts and mirrors with their own converters, saves each list as a separate storage array, and
 * writes the array ids next to the plain fields. TryTranscodeFromBank reverses this: it resolves
 * the ids to game objects, fetches the required components and loads the three arrays by id. Both
 * methods stop at the first result that is not Success and return it unchanged.
 */
using ProductCreator.Runtime.Bank.Data;
using static ProductCreator.Runtime.Shared.Options.Artboards;
using UnityEngine;
using UnityEngine.UI;

namespace ProductCreator.Runtime.Bank.Transcoding.Types.IxvoNo.Options.DataStructures.Artboards
{
    using aBoard = Shared.Options.Artboards.Artboard;
    
    /// <summary>
    /// Stateless converter; the only shared data are the descriptors below, which both directions
    /// use as keys.
    /// </summary>
    internal static class Artboard
    {
        /// <summary>
        /// Each descriptor pairs a key string with a value type, and Write and Read use the same
        /// descriptor instance, so the key text here is what links a written value to its later
        /// Read.
        /// </summary>
        private static readonly ParameterDescriptor<int> ParameterRendererGameObjectId =
            new ParameterDescriptor<int>("renderer_game_object_id");
        private static readonly ParameterDescriptor<int> ParameterMaterialIndex =
            new ParameterDescriptor<int>("material_index");
        private static readonly ParameterDescriptor<bool> ParameterKeepTransparency =
            new ParameterDescriptor<bool>("keep_transparency");
        private static readonly ParameterDescriptor<Vector2> ParameterResolution =
            new ParameterDescriptor<Vector2>("resolution");
        /// <summary>
        /// The two scale-mode fields are enums stored as int: they are cast to int on write, then
        /// narrowed to byte and cast back to the enum on read.
        /// </summary>
        private static readonly ParameterDescriptor<int> ParameterWidthScaleWith =
            new ParameterDescriptor<int>("width_scale_with");
        private static readonly ParameterDescriptor<int> ParameterHeightScaleWith =
            new ParameterDescriptor<int>("height_scale_with");
        private static readonly ParameterDescriptor<int> ParameterButtonCanvasGameObjectId =
            new ParameterDescriptor<int>("button_canvas_game_object_id");
        private static readonly ParameterDescriptor<int> ParameterActivatorButtonGameObjectId =
            new ParameterDescriptor<int>("activator_button_game_object_id");
        /// <summary>
        /// The three array descriptors hold storage ids returned by SaveArray, not the elements
        /// themselves; reading must go through LoadArray with that id.
        /// </summary>
        private static readonly ParameterDescriptor<int> ParameterMirrorsArrayId =
            new ParameterDescriptor<int>("mirrors_array_id");
        private static readonly ParameterDescriptor<int> ParameterOptionalPartsArrayId =
            new ParameterDescriptor<int>("optional_parts_array_id");
        private static readonly ParameterDescriptor<int> ParameterPredefinedElementsArrayId =
            new ParameterDescriptor<int>("predefined_elements_array_id");

        /// <summary>
        /// Returns Success with a filled DataObject, or the first non-Success result from a game
        /// object lookup or an array transcode.
        /// </summary>
        internal static TranscodeResult TryTranscodeToBank(
            ref ProductToBankTask task,
            Shared.Options.Artboards.Artboard artboard,
            out DataObject artboardAsDataObject)
        {
            // Assigned before any check so the out parameter is set on every return path; on an
            // early return the caller gets this empty object.
            artboardAsDataObject = DataObject.Create();

            TranscodeResult result;

            // The renderer is looked up by its game object, so the stored id refers to the game
            // object, not the Renderer component.
            result = task.idGenerators.gameObjects.TryGetByUnityObject(
                artboard.renderer.gameObject, out int rendererGameObjectId);
            if (result.type != TranscodeResult.ResultType.Success)
            {
                return result;
            }
            
            result = task.idGenerators.gameObjects.TryGetByUnityObject(
                artboard.buttonCanvas.gameObject, out int buttonCanvasGameObjectId);
            if (result.type != TranscodeResult.ResultType.Success)
            {
                return result;
            }
            
            result = task.idGenerators.gameObjects.TryGetByUnityObject(
                artboard.activatorButton.gameObject, out int activatorButtonGameObjectId);
            if (result.type != TranscodeResult.ResultType.Success)
            {
                return result;
            }

            // Each element converter is passed as a delegate, so DataObjectArrayHelper calls
            // PredefinedElement, OptionalPart or Mirror TryTranscodeToBank once per entry and
            // yields their DataObjects.
            result = DataObjectArrayHelper.TryTranscodeArrayToBank<Shared.Options.Artboards.PredefinedElement>(
                ref task, artboard.predefinedElements, PredefinedElement.TryTranscodeToBank,
                out var predefinedElements);
            if (result.type != TranscodeResult.ResultType.Success)
            {
                return result;
            }
            
            result = DataObjectArrayHelper.TryTranscodeArrayToBank<Shared.Options.Artboards.OptionalPart>(
                ref task, artboard.optionalParts, OptionalPart.TryTranscodeToBank,
                out var optionalParts);
            if (result.type != TranscodeResult.ResultType.Success)
            {
                return result;
            }
            
            result = DataObjectArrayHelper.TryTranscodeArrayToBank<Shared.Options.Artboards.Mirror>(
                ref task, artboard.mirrors, Mirror.TryTranscodeToBank,
                out var mirrors);
            if (result.type != TranscodeResult.ResultType.Success)
            {
                return result;
            }
            
            // SaveArray runs only after all three lists have transcoded, so this method adds no
            // arrays to storage when an earlier step fails. The returned ids are the only link
            // from this artboard to its lists.
            int predefinedElementsId = task.result.dataObjectsStorage.SaveArray(predefinedElements);
            int optionalPartsId = task.result.dataObjectsStorage.SaveArray(optionalParts);
            int mirrorsId = task.result.dataObjectsStorage.SaveArray(mirrors);

            // Write returns the same DataObject, which allows chaining; the enums are widened to
            // int to match their int descriptors.
            artboardAsDataObject
                .Write(ParameterRendererGameObjectId, rendererGameObjectId)
                .Write(ParameterMaterialIndex, artboard.materialIndex)
                .Write(ParameterKeepTransparency, artboard.keepTransparency)
                .Write(ParameterResolution, artboard.artboardResolution)
                .Write(ParameterWidthScaleWith, (int) artboard.widthScaleWith)
                .Write(ParameterHeightScaleWith, (int) artboard.heightScaleWith)
                .Write(ParameterButtonCanvasGameObjectId, buttonCanvasGameObjectId)
                .Write(ParameterActivatorButtonGameObjectId, activatorButtonGameObjectId)
                .Write(ParameterPredefinedElementsArrayId, predefinedElementsId)
                .Write(ParameterOptionalPartsArrayId, optionalPartsId)
                .Write(ParameterMirrorsArrayId, mirrorsId);

            return TranscodeResult.Success;
        }
        
        /// <summary>
        /// Returns Success with a filled artboard, or the first failing result from an id lookup, a
        /// missing component or an array transcode.
        /// </summary>
        internal static TranscodeResult TryTranscodeFromBank(
            ref BankToProductTask task,
            DataObject artboardAsDataObject,
            out aBoard artboard)
        {
            // Created up front so every return path assigns the out value; its fields stay at
            // defaults unless every step below succeeds.
            artboard = new aBoard();

            TranscodeResult result;
            
            // All three ids are resolved to game objects before any component is checked, so a
            // missing id is reported before a missing component.
            result = task.idGenerators.gameObjects.TryGetById(
                artboardAsDataObject.Read(ParameterRendererGameObjectId),
                out UnityEngine.GameObject rendererGameObject);
            if (result.type != TranscodeResult.ResultType.Success)
            {
                return result;
            }
            
            result = task.idGenerators.gameObjects.TryGetById(
                artboardAsDataObject.Read(ParameterButtonCanvasGameObjectId),
                out UnityEngine.GameObject buttonCanvasGameObject);
            if (result.type != TranscodeResult.ResultType.Success)
            {
                return result;
            }
            
            result = task.idGenerators.gameObjects.TryGetById(
                artboardAsDataObject.Read(ParameterActivatorButtonGameObjectId),
                out UnityEngine.GameObject activatorButtonGameObject);
            if (result.type != TranscodeResult.ResultType.Success)
            {
                return result;
            }
            
            // A game object found without the expected component is reported as
            // RequiredReferencesNotReadyYet, with a message naming the missing component type,
            // rather than as success.
            if (!rendererGameObject.TryGetComponent<Renderer>(out var renderer))
            {
                return TranscodeResult.CreateRequiredReferencesNotReadyYet("GetComponent<Renderer> failed");
            }

            if (!buttonCanvasGameObject.TryGetComponent<Canvas>(out var canvas))
            {
                return TranscodeResult.CreateRequiredReferencesNotReadyYet("GetComponent<Canvas> failed");
            }

            if (!activatorButtonGameObject.TryGetComponent<Button>(out var button))
            {
                return TranscodeResult.CreateRequiredReferencesNotReadyYet("GetComponent<Button> failed");
            }

            // These are the storage ids written by TryTranscodeToBank; LoadArray turns each back
            // into the DataObject list passed to the matching element converter.
            int predefinedElementsId = artboardAsDataObject.Read(ParameterPredefinedElementsArrayId);
            int optionalPartsId = artboardAsDataObject.Read(ParameterOptionalPartsArrayId);
            int mirrorsId = artboardAsDataObject.Read(ParameterMirrorsArrayId);
            
            result = DataObjectArrayHelper.TryTranscodeArrayFromBank<Shared.Options.Artboards.PredefinedElement>(
                ref task, task.dataObjectsStorage.LoadArray(predefinedElementsId),
                PredefinedElement.TryTranscodeFromBank, out var predefinedElements);
            if (result.type != TranscodeResult.ResultType.Success)
            {
                return result;
            }
            
            result = DataObjectArrayHelper.TryTranscodeArrayFromBank<Shared.Options.Artboards.OptionalPart>(
                ref task, task.dataObjectsStorage.LoadArray(optionalPartsId),
                OptionalPart.TryTranscodeFromBank, out var optionalParts);
            if (result.type != TranscodeResult.ResultType.Success)
            {
                return result;
            }
            
            result = DataObjectArrayHelper.TryTranscodeArrayFromBank<Shared.Options.Artboards.Mirror>(
                ref task, task.dataObjectsStorage.LoadArray(mirrorsId),
                Mirror.TryTranscodeFromBank, out var mirrors);
            if (result.type != TranscodeResult.ResultType.Success)
            {
                return result;
            }

            // Fields are assigned only after all lookups and array transcodes succeed, so a failed
            // call never leaves a partly filled artboard.
            artboard.renderer = renderer;
            artboard.materialIndex = artboardAsDataObject.Read(ParameterMaterialIndex);
            artboard.keepTransparency = artboardAsDataObject.Read(ParameterKeepTransparency);
            artboard.artboardResolution = artboardAsDataObject.Read(ParameterResolution);
            // The stored int is narrowed to byte before the enum cast, so only its low eight bits
            // survive: a stored 1 gives ScaleMode value 1, and 257 would also give 1.
            artboard.widthScaleWith = (Shared.Options.Artboards.ScaleMode) (byte) artboardAsDataObject.Read(ParameterWidthScaleWith);
            artboard.heightScaleWith = (Shared.Options.Artboards.ScaleMode) (byte) artboardAsDataObject.Read(ParameterHeightScaleWith);
            artboard.buttonCanvas = canvas;
            artboard.activatorButton = button;
            artboard.predefinedElements = predefinedElements;
            artboard.optionalParts = optionalParts;
            artboard.mirrors = mirrors;

            return TranscodeResult.Success;
        }
    }
}
