/*
 * Keeps movableTransform at local (0, document height, 0), following the opened document's
 * dimensions from Awake until OnDestroy.
 */
using UnityEngine;

namespace IxvoNo.SceneControllers
{
    public class StickToDocumentTop : MonoBehaviour 
    {
        [SerializeField]
        Transform movableTransform = null;
        
        void Awake() {
            Root.Root.OpenedDocument.DocumentDimensions.OnValueChanged += OnDocumentDimensionsChanged;
            // Applied once right away so the position is correct before any change event.
            OnDocumentDimensionsChanged(Root.Root.OpenedDocument.DocumentDimensions.Value);
        }
        void OnDestroy() {
            Root.Root.OpenedDocument.DocumentDimensions.OnValueChanged -= OnDocumentDimensionsChanged;
        }
        void OnDocumentDimensionsChanged(Vector3 documentSize) {
            var targetPosition = new Vector3(0, documentSize.y, 0);
            // Writes only when the squared offset exceeds about 1e-6, that is, when it is off by
            // more than roughly 0.001 units.
            if ((movableTransform.localPosition - targetPosition).sqrMagnitude > 1.0000001e-06f)
                movableTransform.localPosition = targetPosition;
        }
    }
}
