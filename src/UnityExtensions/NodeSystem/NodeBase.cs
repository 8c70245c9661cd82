using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace UnityExtensions.NodeSystem
{
	/// <summary>
	/// A node of the scene: it registers itself with the NodesController, waits (a frame at a time) until everything it
	/// needs is ready, then initializes once and runs what was asked to run after its initialization.
	/// </summary>
	public abstract class NodeBase : MonoBehaviour
	{
		private readonly List<Action> afterInitialization = new List<Action>();

		public bool IsInitialized { get; private set; }

		protected abstract bool[] EverythingIsReadyForInit();
		protected abstract void Initialize();

		protected virtual void Awake()
		{
			// Registration happens before initialization, so GetExistingNode can return a node
			// whose IsInitialized is still false.
			NodesController.Register(this);
			StartCoroutine(InitializeWhenReady());
		}

		protected virtual void OnDestroy()
		{
			NodesController.Unregister(this);
		}

		protected void ExecuteAfterInitialization(Action action)
		{
			if (IsInitialized) action();
			else afterInitialization.Add(action);
		}

		private IEnumerator InitializeWhenReady()
		{
			// Readiness is checked again each frame. An empty array counts as ready.
			while (!Array.TrueForAll(EverythingIsReadyForInit(), ready => ready))
				yield return null;
			// The flag is set before Initialize and the queued actions run. Actions requested from
			// inside them then run at once instead of changing the list during the loop.
			IsInitialized = true;
			Initialize();
			foreach (var action in afterInitialization) action();
			afterInitialization.Clear();
		}
	}

	/// <summary>The nodes of the scene, one per type.</summary>
	public static class NodesController
	{
		private static readonly Dictionary<Type, NodeBase> nodes = new Dictionary<Type, NodeBase>();

		/// <summary>
		/// A later node of the same type replaces the earlier one.
		/// </summary>
		internal static void Register(NodeBase node) => nodes[node.GetType()] = node;

		internal static void Unregister(NodeBase node)
		{
			// The entry is removed only if it is this node, so destroying a replaced node keeps
			// the newer one registered.
			if (nodes.TryGetValue(node.GetType(), out var registered) && registered == node) nodes.Remove(node.GetType());
		}

		/// <summary>The node of the type, or null when the scene has none.</summary>
		public static T GetExistingNode<T>() where T : NodeBase =>
			nodes.TryGetValue(typeof(T), out var node) && node ? (T)node : null;

		/// <summary>
		/// The new object's Awake registers it.
		/// </summary>
		public static T GetExistingNodeOrCreateNew<T>() where T : NodeBase =>
			GetExistingNode<T>() ?? new GameObject(typeof(T).Name).AddComponent<T>();
	}
}
