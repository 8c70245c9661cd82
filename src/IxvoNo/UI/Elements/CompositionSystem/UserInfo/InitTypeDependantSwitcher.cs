/*
 * Sets which GameObjects are active on a user card for its current init case. Each matching object
 * is activated and added to a pooled set. Each non-matching object is deactivated unless the set
 * already holds it. So an object in several lists ends active when any of them matches. For
 * example, an object in the empty and existing lists is active in both those states and inactive
 * only for create-new.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Pool;


namespace IxvoNo.UI.Elements.CompositionSystem.UserInfo
{
    public class InitTypeDependantSwitcher : Extension
    {
        [SerializeField]
        GameObject[] rootsEnableWhenEmpty;
        [SerializeField]
        GameObject[] rootsEnableWhenCreateNew;
        [SerializeField]
        GameObject[] rootsEnableWhenExisting;

        protected override void OnRootInit()
        {
            // The set comes from Unity's CollectionPool and goes back to the pool when the
            // method's using scope ends.
            using var _ = CollectionPool<HashSet<GameObject>, GameObject>.Get(out var gameObjectsToKeepActive);
            {
                foreach (var root in rootsEnableWhenEmpty)
                {
                    Switch(root, InfoRoot.InitData.empty != null);
                }

                foreach (var root in rootsEnableWhenCreateNew)
                {
                    Switch(root, InfoRoot.InitData.createNew != null);
                }

                foreach (var root in rootsEnableWhenExisting)
                {
                    Switch(root, InfoRoot.InitData.existing != null);
                }
            }

            void Switch(GameObject root, bool active)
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
