/*
 * Maps floor ids to preview sprites with a linear search, where the first match wins and an
 * unknown id returns null.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace BelnoMex.Scene.Floor
{
    public class FloorPreviews : ScriptableObject
    {
        /// <summary>
        /// Lets serialized data stored under the name floorMaterials still fill this field.
        /// </summary>
        [FormerlySerializedAs("floorMaterials")]
        [SerializeField]
        FloorPreview[] floorMaterialPreviews;

        public Sprite Get(string id)
        {
            foreach (FloorPreview floorMaterialPreview in floorMaterialPreviews)
            {
                if (floorMaterialPreview.floorId == id)
                {
                    return floorMaterialPreview.previewSprite;
                }
            }

            return null;
        }

        [System.Serializable]
        struct FloorPreview
        {
            public string floorId;
            public Sprite previewSprite;
        }
    }
}
