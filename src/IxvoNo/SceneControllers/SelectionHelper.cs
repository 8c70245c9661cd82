/*
 * Marks MeshRenderers across a transform hierarchy as selected by appending a shared selection
 * material to their material list, and unmarks them by removing it. SetSelectedRecursively walks
 * the hierarchy depth-first and adds a SelectionHelper only when selecting. Each helper edits its
 * own renderer's shared materials.
 */
using UnityEngine;
using UnityEngine.Pool;
using UnityEngine.Rendering;

namespace IxvoNo.SceneControllers
{
    public class SelectionHelper : MonoBehaviour
    {
        MeshRenderer meshRenderer;
        void Init() {
            meshRenderer = GetComponent<MeshRenderer>();
        }
        void SetSelected(bool selected) {
            var selectionMaterial = Root.Root.GlobalConfig.scene.selectionMaterial;
            // A pooled list is cleared before use and released after ToArray has copied it into
            // the renderer.
            var materials = CollectionPool<System.Collections.Generic.List<Material>, Material>.Get();
            materials.Clear();
            meshRenderer.GetSharedMaterials(materials);
            // Remove if contains
            for (int i = materials.Count - 1; i >= 0 ; i--)
            {
                if(materials[i] == selectionMaterial)
                    materials.RemoveAt(i);
            }
            // Every copy is removed first, so repeated calls never stack the material.
            if (selected && ShouldReceiveSelectionMaterial(selectionMaterial))
                materials.Add(selectionMaterial);
            
            meshRenderer.sharedMaterials = materials.ToArray();
            CollectionPool<System.Collections.Generic.List<Material>, Material>.Release(materials);
        }

        /// <summary>
        /// True when at least one material is non-null, is not the selection material, has a shader
        /// name without "Glow" or "Artboard" and has a render queue below Transparent.
        /// </summary>
        bool ShouldReceiveSelectionMaterial(Material selectionMaterial) {
            var materials = meshRenderer.sharedMaterials;
            bool isValid = false;
            for (int i = 0; i < materials.Length; i++) {
                Material material = materials[i];
                if (material == null || material == selectionMaterial)
                    continue;

                if (material.shader != null) {
                    var shaderName = material.shader.name;
                    if (shaderName.Contains("Glow") || shaderName.Contains("Artboard"))
                        continue;
                }

                if (material.renderQueue < (int)RenderQueue.Transparent)
                    isValid = true;
            }

            return isValid;
        }

        internal static void SetSelectedRecursively(Transform transform, bool selected) {
            // When deselecting, renderers that never got a helper are left untouched.
            if (transform.GetComponent<MeshRenderer>() != null) {
                var helper = transform.GetComponent<SelectionHelper>();
                if (helper == null) {
                    if (selected) {
                        helper = transform.gameObject.AddComponent<SelectionHelper>();
                        helper.Init();
                    }
                }
                if (helper != null)
                    helper.SetSelected(selected);
            }
            
            foreach (Transform child in transform) {
                SetSelectedRecursively(child, selected);
            }
        }
    }
}
