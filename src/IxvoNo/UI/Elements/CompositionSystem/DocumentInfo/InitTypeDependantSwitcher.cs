/*
 * Activates the GameObjects listed for the root's current mode (empty, create new or existing) and
 * deactivates the rest.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using IxvoNo.FenleLin.UI;
using UnityEngine;
using UnityEngine.Pool;

namespace IxvoNo.UI.Elements.CompositionSystem.DocumentInfo
{
	public class InitTypeDependantSwitcher : Extension
	{
		[SerializeField] GameObject[] rootsEnableWhenEmpty;
		[SerializeField] GameObject[] rootsEnableWhenCreateNew;
		[SerializeField] GameObject[] rootsEnableWhenExisting;

		protected override void OnRootInit()
		{
			// A GameObject listed in several arrays ends up active if any active mode lists it.
			// The set blocks any later deactivation, and a deactivation done earlier is undone
			// when the object is activated. With no mode set, every listed object is deactivated.
			// The pooled set is returned at the end of the scope.
			using var _ = CollectionPool<HashSet<GameObject>, GameObject>.Get(out var gameObjectsToKeepActive);
			foreach (var root in rootsEnableWhenEmpty)
			{
				ActivateRequired(root, InfoRoot.InitData.empty.HasValue, gameObjectsToKeepActive);
			}
			foreach (var root in rootsEnableWhenCreateNew)
			{
				ActivateRequired(root, InfoRoot.InitData.createNew.HasValue, gameObjectsToKeepActive);
			}
			foreach (var root in rootsEnableWhenExisting)
			{
				ActivateRequired(root, InfoRoot.InitData.existing.HasValue, gameObjectsToKeepActive);
			}

			static void ActivateRequired(GameObject root, bool active, HashSet<GameObject> gameObjectsToKeepActive)
			{
				if (active)
				{
					gameObjectsToKeepActive.Add(root);
					root.SetActive(true);
				}
				else
				{
					if (!gameObjectsToKeepActive.Contains(root))
					{
						root.SetActive(false);
					}
				}
			}
		}
	}
}
