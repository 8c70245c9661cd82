using System;
using System.Collections.Generic;
using BelnoMex.Common;
using BelnoMex.Scene.Snapping;
using IxvoNo.DTS.Products;
using IxvoNo.Common.Promises;
using IxvoNo.SceneControllers;
using UnityEngine;

namespace BelnoMex.Core
{
	/// <summary>The scene's one instance of a controller: the one in the scene, else a new one on its own object.</summary>
	internal static class SceneInstance<T> where T : Component
	{
		/// <summary>
		/// One instance per closed type T. Unity's bool test below treats a destroyed instance as
		/// missing, so after a scene change the next Get finds or creates a fresh one.
		/// </summary>
		private static T instance;

		/// <summary>
		/// FindObjectOfType and AddComponent are Unity calls, so this is meant to run on Unity's
		/// main thread.
		/// </summary>
		public static T Get()
		{
			// A controller already in the scene wins. A new GameObject, named after T's full type
			// name, is made only when none is found.
			if (!instance) instance = UnityEngine.Object.FindObjectOfType<T>();
			if (!instance) instance = new GameObject(typeof(T).FullName).AddComponent<T>();
			return instance;
		}
	}

	/// <summary>The static front-ends that the legacy code calls; each hands on to the scene's controller.</summary>
	public static class FloorController
	{
		/// <summary>
		/// Every front-end call goes through Get, so even a getter creates the controller when the
		/// scene has none.
		/// </summary>
		private static Scene.Floor.Controller Instance => SceneInstance<Scene.Floor.Controller>.Get();
		public static bool GetFloorEnabled() => Instance.GetFloorEnabled();
		public static void SetFloorEnabled(bool floorEnabled) => Instance.SetFloorEnabled(floorEnabled);
		public static string GetFloorMaterial() => Instance.GetFloorMaterial();
		public static void SetFloorMaterial(string floorMaterial) => Instance.SetFloorMaterial(floorMaterial);
		public static string GetFloorArtboard() => Instance.GetFloorArtboard();
		public static void SetFloorArtboard(string floorArtboard) => Instance.SetFloorArtboard(floorArtboard);
		public static Material GetFloorShadowMaterial() => Instance.GetFloorShadowMaterial();
	}

	public static class MetaController
	{
		private static Scene.Meta.Controller Instance => SceneInstance<Scene.Meta.Controller>.Get();
		public static MeasurementUnits GetMeasurementUnit() => Instance.GetMeasurementUnit();
		public static Guid GetMeasurementUnitId() => Instance.GetMeasurementUnitId();
		public static float GetMeasurementUnitLength() => Instance.GetMeasurementUnitLength();
		public static void SetMeasurementUnitId(Guid unitId) => Instance.SetMeasurementUnitId(unitId);
	}

	public static class SceneController
	{
		private static Scene.Controller Instance => SceneInstance<Scene.Controller>.Get();
		public static RevisionData GetCurrent() => Instance.GetCurrent();
		public static IPromise Apply(RevisionData revisionData) => Instance.Apply(revisionData);
		public static IPromise LoadDocument(RevisionData revisionData) => Instance.LoadDocument(revisionData);
	}

	public static class EnvironmentController
	{
		private static Scene.Environment.Controller Instance => SceneInstance<Scene.Environment.Controller>.Get();
		public static float GetSkyboxBrightness() => Instance.GetSkyboxBrightness();
		public static void SetSkyboxBrightness(float skyboxBrightness) => Instance.SetSkyboxBrightness(skyboxBrightness);
		public static void SetEnvironmentInstance(GameObject environmentInstance) => Instance.SetEnvironmentInstance(environmentInstance);
	}

	public static class UndoHistory
	{
		private static Scene.UndoHistory Instance => SceneInstance<Scene.UndoHistory>.Get();
		public static void RememberState() => Instance.RememberState();
		public static void UndoOneStep() => Instance.UndoOneStep();
		public static void JumpToCustomState(RevisionData state) => Instance.JumpToCustomState(state);
		public static void ClearHistory() => Instance.ClearHistory();
	}

	public static class SnappingController
	{
		private static Scene.Snapping.Controller Instance => SceneInstance<Scene.Snapping.Controller>.Get();
		public static void CreateSnapObjects(IEnumerable<ProductController> movingProducts) => Instance.CreateSnapObjects(movingProducts);
		public static float GetMaxAngleBetweenBarsForParralelMatch() => Instance.GetMaxAngleBetweenBarsForParralelMatch();
		public static void ProductsMovingFinished() => Instance.ProductsMovingFinished();
		public static void RefreshSnapPointsIndicators(out bool snapSuccess, out Vector3 snapOffset) => Instance.RefreshSnapPointsIndicators(out snapSuccess, out snapOffset);
		public static void Register(ProductController productController, string optionInstanceId, IEnumerable<Anchor> snappingAnchors) => Instance.Register(productController, optionInstanceId, snappingAnchors);
		public static void Unregister(string optionInstanceId) => Instance.Unregister(optionInstanceId);
		public static void ScheduleNeighboursRecalculation() => Instance.ScheduleNeighboursRecalculation();
	}

	public static class ImagesSender
	{
		/// <summary>
		/// ImagesSender is a MonoBehaviour, so the first send may create it on a GameObject of its
		/// own.
		/// </summary>
		private static ReportSender.ImagesSender Instance => SceneInstance<ReportSender.ImagesSender>.Get();
		public static void SendImages(Action onExit, Vector2 teamLogoScreenSize, Guid documentRevisionId) => Instance.SendImages(onExit, teamLogoScreenSize, documentRevisionId);
		public static void SendRequestQuote() => Instance.SendRequestQuote();
	}
}
