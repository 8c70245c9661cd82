/*
 * Snapshots the open document's state into a RevisionData and writes one back. GetCurrent gathers
 * the state node's name, description, preview and parent revision, the document dimensions, floor,
 * measurement unit, skybox brightness and the product list. Apply spreads the same fields back to
 * those holders. LoadDocument empties the undo history before applying, and Apply records an undo
 * state only after product loading reports completion.
 */
using System;
using IxvoNo.Common;
using IxvoNo.Common.Promises;
using IxvoNo.Common.Serialization;
using IxvoNo.DTS.Products;
using IxvoNo.NodeSystem.Nodes;
using IxvoNo.Root;
using UnityEngine;
using UnityExtensions.NodeSystem;

namespace BelnoMex.Scene
{
	public class Controller : MonoBehaviour
	{
		public RevisionData GetCurrent()
		{
			var stateNode = NodesController.GetExistingNode<StateNode>();

			return new RevisionData
			{
				description = stateNode.Description,
				dimensions = IxvoNo.Root.Root.OpenedDocument.DocumentDimensions.Value,
				floorArtboardInfo = BelnoMex.Core.FloorController.GetFloorArtboard(),
				floorEnabled = BelnoMex.Core.FloorController.GetFloorEnabled(),
				floorMaterial = BelnoMex.Core.FloorController.GetFloorMaterial(),
				measurementUnitId = BelnoMex.Core.MetaController.GetMeasurementUnitId(),
				name = stateNode.Name,
				hasParentRevision = stateNode.ParentRevisionId != null,
				parentRevisionId = stateNode.ParentRevisionId ?? Guid.Empty,
				previewImageId = stateNode.PreviewImageId,
				products = NodesController.GetExistingNode<SceneController>().GetDocumentProductsAsCacheInputs(),
				saveTimeStampUTC = stateNode.SaveTimeStampUTC,
				skyboxBrightness = BelnoMex.Core.EnvironmentController.GetSkyboxBrightness()
			};
		}

		public IPromise LoadDocument(RevisionData revisionData)
		{
			Core.UndoHistory.ClearHistory();

			return Apply(revisionData);
		}
		
		public IPromise Apply(RevisionData revisionData) // applies document over already loaded
		{
			var deferred = new Deferred();

			// Product loading finishes through the callback, which resolves the deferred. The
			// settings below are written right away and may land before the products are in place.
			NodesController.GetExistingNode<SceneController>().LoadDocument(revisionData.products, () => deferred.Resolve());

			NodesController.GetExistingNode<StateNode>().SetValuesFromRevisionData(revisionData);

			IxvoNo.Root.Root.OpenedDocument.SetDocumentDimensions(revisionData.dimensions);
			
			BelnoMex.Core.FloorController.SetFloorArtboard(revisionData.floorArtboardInfo);
			BelnoMex.Core.FloorController.SetFloorEnabled(revisionData.floorEnabled);
			BelnoMex.Core.FloorController.SetFloorMaterial(revisionData.floorMaterial);
			BelnoMex.Core.MetaController.SetMeasurementUnitId(revisionData.measurementUnitId);

			BelnoMex.Core.EnvironmentController.SetSkyboxBrightness(revisionData.skyboxBrightness);
			
			// Runs after the products callback resolves the deferred, so the undo snapshot
			// includes the loaded products.
			deferred.Done(() => BelnoMex.Core.UndoHistory.RememberState());

			return deferred;
		}
	}
}
