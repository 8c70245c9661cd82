/*
 * Base form for placing image decals on an artboard. Initialize wires the accept and cancel round
 * buttons, which both disable themselves before forwarding, plus the add and delete buttons and
 * the two layer toggles. It must run first, because the element paths invoke onElementsChanged,
 * and calling an unset delegate throws. A derived form then calls SetContent, which fits the base
 * texture into the view, builds the coordinate mapper and rebuilds the decals. Each decal lives in
 * instantiatedElements. Selecting a decal raises it above the others. UpdateSelectionAndPositions
 * then syncs handles, toggles and the delete button, and reorders the siblings to match element
 * order. Elements on the Underground or Ceiling layer can never be deleted or moved to another
 * layer.
 */
using IxvoNo.DTS;
using IxvoNo.DTS.Products;
using IxvoNo.SceneControllers;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Image = IxvoNo.DTS.Image;

namespace IxvoNo.uGUIForms
{
    public abstract class ImageEditor : Base
    {
        #region UI references
        public Button addButton;
        public Button deleteButton;
        public Toggle lockTop;
        public Toggle lockBottom;

        public RectTransform workArea;
        public RectTransform transparentUnmaskedArea;
        public RectTransform opaqueMaskedArea;
        public RectTransform baseTexture;
        #endregion

        #region Parent UI references
        Accept acceptButton;
        RadioButton photoVideoSelector;
        Cancel cancelButton;
        #endregion

        #region state 
        private List<Decal> instantiatedElements = new List<Decal>();
        bool allowElementRotation;
        float uiEditorScale = 1f;
        IArtboardCoordinateMapper coordinateMapper;
        ProjectedArtboardGraphic projectedBaseTexture;
        Vector2 positionOffset = Vector2.zero;

        Decal selectedElement;
        Action onElementsChanged;
        #endregion

        #region properties
        public Button AcceptButton { get { return acceptButton.button; } }
        #endregion

        #region initialization
        public void Initialize(Anchor acceptAnchor, Action<ButtonProcessResultCallbacks> onAccept, Anchor cancelAnchor, Action<ButtonProcessResultCallbacks> onCancel, bool allowElementRotation, Action<Action<System.Guid, Texture2D>> onUploadImageRequest, Action onElementsChanged)
        {
            this.onElementsChanged = onElementsChanged;
            this.allowElementRotation = allowElementRotation;

            acceptButton = AddRoundButton<Accept>(acceptAnchor);
            // Both round buttons are disabled before the handler runs, so neither can be pressed
            // twice; nothing here turns them back on.
            acceptButton.Initialize((ButtonProcessResultCallbacks callbacks) => DisableButtonsAndReturn(() => onAccept(callbacks)));

            cancelButton = AddRoundButton<Cancel>(cancelAnchor);
            cancelButton.Initialize((ButtonProcessResultCallbacks callbacks) => DisableButtonsAndReturn(() => onCancel(callbacks)));

            addButton.onClick.AddListener(() => HandleUploadImage(onUploadImageRequest));
            deleteButton.onClick.AddListener(DeleteSelectedElement);

            // The toggles' old listeners are removed before adding new ones, so calling Initialize
            // again does not stack handlers.
            UpdateSelectionAndPositions();
            lockBottom.onValueChanged.RemoveAllListeners();
            lockBottom.onValueChanged.AddListener(newValue => ChangeLayer(newValue, ArtboardElement.Layer.Background));
            lockTop.onValueChanged.RemoveAllListeners();
            lockTop.onValueChanged.AddListener(newValue => ChangeLayer(newValue, ArtboardElement.Layer.Foreground));
        }

        private void DeleteSelectedElement()
        {
            // A decal can be deleted only when one is selected and its layer is neither
            // Underground nor Ceiling.
            var isSelectedElementDeletable = selectedElement != null && selectedElement.BaseImageElement.layer != ArtboardElement.Layer.Underground && selectedElement.BaseImageElement.layer != ArtboardElement.Layer.Ceiling;

            if (isSelectedElementDeletable)
            {
                // The decal leaves the list and listeners are told before it is destroyed.
                // Clearing the selection and refreshing then disables the delete button and the
                // toggles.
                instantiatedElements.Remove(selectedElement);
                onElementsChanged();
                selectedElement.Destroy();
                selectedElement = null;
                UpdateSelectionAndPositions();
            }
        }

        public List<ArtboardElement> GetCurrentState()
        {
            // Returns the underlying elements in list order, which is the sorted order from the
            // last UpdateSelectionAndPositions.
            return instantiatedElements.ConvertAll(x => x.BaseImageElement);
        }

        public List<ArtboardElement> GetSelectedElements()
        {
            // With nothing selected, every element is returned; otherwise only the selected one.
            if (selectedElement == null) return instantiatedElements.ConvertAll(x => x.BaseImageElement);

            var elements = new List<ArtboardElement>();
            elements.Add(selectedElement.BaseImageElement);
            return elements;
        }
        #endregion

        #region handle commands
        void HandleUploadImage(Action<Action<Guid, Texture2D>> onUploadImageRequest)
        {
            // AddTexture is handed to the requester, which calls it later with the uploaded
            // texture's id and the texture.
            onUploadImageRequest(AddTexture);
        }

        protected void AddTexture(Guid localUploadedTextureID, Texture2D texture)
        {
            // The upload can finish after the form is destroyed; a destroyed Unity object compares
            // equal to false.
            if (this == false) return;

            // The new decal is selected at once, which also puts it above all others.
            var imageElement = SceneControllers.Helpers.ToArtboardElement(localUploadedTextureID, texture);
            var addedElement = AddImage(imageElement, onElementsChanged, texture);
            SelectElement(addedElement);
        }

        private void ChangeLayer(bool setGoalLayer, ArtboardElement.Layer goalLayer)
        {
            var isSelectedElementSelectable = selectedElement != null && selectedElement.BaseImageElement.layer != ArtboardElement.Layer.Underground && selectedElement.BaseImageElement.layer != ArtboardElement.Layer.Ceiling;

            if (isSelectedElementSelectable)
            {
                // Every decal already on the goal layer drops to Normal first. The selected one
                // then takes the goal layer if the toggle is on, or Normal if it is off. Example:
                // A is Foreground and B is selected; ticking the top toggle makes A Normal and B
                // Foreground.
                instantiatedElements.FindAll(x => x.BaseImageElement.layer == goalLayer).ForEach(x => x.SetLayer(ArtboardElement.Layer.Normal));
                selectedElement.SetLayer(setGoalLayer ? goalLayer : ArtboardElement.Layer.Normal);
                onElementsChanged();
            }
            
            // Runs even when nothing changed, so the toggle the user clicked snaps back to the
            // selected element's real layer.
            UpdateSelectionAndPositions();
        }

        void DisableButtonsAndReturn(Action onDone)
        {
            acceptButton.button.interactable = false;
            cancelButton.button.interactable = false;
            onDone();
        }
        #endregion

        #region content handling
        protected void SetContent(Vector2Int textureSize, List<DTS.Products.ArtboardElement> elements)
        {
            // The whole texture is viewable. For 1024x512 the viewable rect is (0,0,1024,512), so
            // its centre equals the image centre and the offset in the next overload is zero.
            var artboardSize = new ArtboardSize
            {
                FullImageResolution = textureSize,
                ViewableArea = new RectInt(Vector2Int.zero, textureSize)
            };
            SetContent(artboardSize, elements);
        }

        protected void SetContent(ArtboardSize artboardSize, List<DTS.Products.ArtboardElement> elements)
        {
            SetContent(artboardSize, elements, null);
        }

        protected void SetContent(ArtboardSize artboardSize, List<DTS.Products.ArtboardElement> elements, ArtboardProjectionData.Entry projectionEntry)
        {
            var viewableArea = artboardSize.ViewableArea.size;
            var textRectSize = baseTexture.parent.GetComponent<RectTransform>().rect;
            // The scale fits the viewable area inside the parent rect and never enlarges it. For a
            // 800x600 parent and 1600x900 area, the scale is min(1, 0.5, 0.667) = 0.5, so the base
            // texture becomes 800x450.
            uiEditorScale = Mathf.Min(1, textRectSize.width / viewableArea.x, textRectSize.height / viewableArea.y);
            // The offset is the viewable centre measured from the image centre. For a 2000x1000
            // image with a viewable rect at x=200 of 1000x1000, the result is (700,500) -
            // (1000,500) = (-300,0).
            positionOffset = artboardSize.ViewableArea.center - ((Vector2)artboardSize.FullImageResolution) / 2;

            var artboardViewport = baseTexture.parent.GetComponent<RectTransform>();
            var rectangularMapper = new RectangularArtboardCoordinateMapper(
                workArea,
                artboardSize,
                uiEditorScale,
                positionOffset);
            // A projection is used only when an entry is given and reports itself valid.
            var projectedMapper = (projectionEntry != null && projectionEntry.IsValid)
                ? new ProjectedArtboardCoordinateMapper(workArea, artboardViewport, artboardSize, projectionEntry)
                : null;

            // In both branches the decals get the rectangular mapper. The projected mapper only
            // drives the base-texture graphic, with the rectangular mapper passed as its guide.
            if (projectedMapper != null)
            {
                coordinateMapper = rectangularMapper;
                ConfigureProjectedBaseTexture(projectedMapper, rectangularMapper);
            }
            else
            {
                coordinateMapper = rectangularMapper;
                ConfigureRectangularBaseTexture(Vector2Int.RoundToInt((Vector2)viewableArea * uiEditorScale));
            }

            // All existing decals are destroyed and the list emptied before the new ones are added
            // unselected.
            instantiatedElements.ForEach(x => x.Destroy());
            instantiatedElements.Clear();
            
            // Decals read uiEditorScale, positionOffset and coordinateMapper when created, so
            // these must be set above first.
            AddElements(elements, false);
        }

        private void ConfigureRectangularBaseTexture(Vector2 size)
        {
            SetBaseTextureProjectedMode(false);
            baseTexture.anchoredPosition = Vector2.zero;
            baseTexture.sizeDelta = size;
        }

        private void ConfigureProjectedBaseTexture(ProjectedArtboardCoordinateMapper projectedMapper, IArtboardCoordinateMapper guideMapper)
        {
            SetBaseTextureProjectedMode(true);
            // The base texture takes the guide mapper's display bounds when one is given,
            // otherwise the projected mapper's.
            var displayBounds = guideMapper != null ? guideMapper.DisplayBounds : projectedMapper.DisplayBounds;
            baseTexture.anchoredPosition = displayBounds.center;
            baseTexture.sizeDelta = displayBounds.size;

            // The graphic is cached. On first use, a sibling named "ProjectedBaseTexture" is
            // reused and gets the component if it lacks one. Only when no such sibling exists is a
            // new one created on the base texture's layer.
            if (projectedBaseTexture == null)
            {
                var existingProjectedBaseTexture = baseTexture.parent.Find("ProjectedBaseTexture");
                if (existingProjectedBaseTexture != null)
                {
                    projectedBaseTexture = existingProjectedBaseTexture.GetComponent<ProjectedArtboardGraphic>();
                    if (projectedBaseTexture == null)
                    {
                        projectedBaseTexture = existingProjectedBaseTexture.gameObject.AddComponent<ProjectedArtboardGraphic>();
                    }
                }

                if (projectedBaseTexture == null)
                {
                    // A RectTransform and a CanvasRenderer are what a uGUI graphic needs to be
                    // laid out and drawn.
                    var guideLayer = new GameObject("ProjectedBaseTexture", typeof(RectTransform), typeof(CanvasRenderer));
                    guideLayer.layer = baseTexture.gameObject.layer;
                    var guideRect = guideLayer.transform as RectTransform;
                    guideRect.SetParent(baseTexture.parent, false);
                    ConfigureFullAreaTransform(guideRect);
                    projectedBaseTexture = guideLayer.AddComponent<ProjectedArtboardGraphic>();
                }
            }

            // Re-stretched and reconfigured on every call, so a reused object follows the current
            // mappers.
            ConfigureFullAreaTransform(projectedBaseTexture.transform as RectTransform);
            projectedBaseTexture.enabled = true;
            projectedBaseTexture.Configure(projectedMapper, guideMapper, workArea, Color.white);
        }

        /// <summary>
        /// Projected mode hides the base texture's own graphics and mesh effects and shows the
        /// projected graphic; false reverses both. The projected graphic is touched only once it
        /// exists.
        /// </summary>
        private void SetBaseTextureProjectedMode(bool projected)
        {
            foreach (var graphic in baseTexture.GetComponents<Graphic>())
            {
                graphic.enabled = !projected;
            }

            foreach (var effect in baseTexture.GetComponents<BaseMeshEffect>())
            {
                effect.enabled = !projected;
            }

            if (projectedBaseTexture != null)
            {
                projectedBaseTexture.enabled = projected;
            }
        }

        /// <summary>
        /// Anchors of 0..1 with zero sizeDelta and position make the target exactly cover its
        /// parent rect.
        /// </summary>
        private static void ConfigureFullAreaTransform(RectTransform target)
        {
            target.localScale = Vector3.one;
            target.localRotation = Quaternion.identity;
            target.anchorMin = Vector2.zero;
            target.anchorMax = Vector2.one;
            target.pivot = Vector2.one * 0.5f;
            target.anchoredPosition = Vector2.zero;
            target.sizeDelta = Vector2.zero;
        }

        /// <summary>
        /// Each element becomes a new decal. The last one is selected only when asked and the list
        /// is non-empty, and listeners are notified once at the end, even for an empty list.
        /// </summary>
        public void AddElements(List<DTS.Products.ArtboardElement> elements, bool selectLastElement)
        {
            Decal addedElement = null;
            foreach (var element in elements)
            {
                addedElement = AddImage(element, onElementsChanged); //So that last element has a chance to be selected
            }
            if (selectLastElement && addedElement != null)
            {
                SelectElement(addedElement);
            }

            onElementsChanged();
        }

        private Decal AddImage(ArtboardElement imageElement, Action onElementChanged, Texture2D texture = null)
        {
            var element = Instantiate(GetControlPrefab<Decal>());

            // Selects the decal. In single-touch input mode it also creates decals from what
            // GetSelectedElements returns, which here is the just-selected decal's element.
            Action onGraphicTypeChange = () =>
            {
                SelectElement(element);
                if (Root.Root.InputManager.GetMode(Configuration.InputConfig.Mode.TouchSingle).Value)
                {
                    AddElements(GetSelectedElements(), false);
                }
            };
            // The decal receives the scale, offset and mapper from the last SetContent, and the
            // change callback it should call on edits.
            element.Initialize(Canvas, uiEditorScale, positionOffset, onGraphicTypeChange, allowElementRotation, imageElement, onElementChanged, workArea, transparentUnmaskedArea, opaqueMaskedArea, coordinateMapper);
            // Handles stay hidden until the decal is selected.
            element.SetHandlesState(false);

            instantiatedElements.Add(element);

            // load texture
            if (texture == null)
            {
                // Without a texture, the decal stays hidden while its image loads. Always shows it
                // again even if loading fails, and the element checks skip a decal destroyed
                // meanwhile.
                element.gameObject.SetActive(false);
                Root.Root.Data.Images.Get(imageElement.textureId).Done((Image img) =>
                {
                    if (element) element.SetTexture(img.Texture);
                }).Always(() =>
                {
                    if (element) element.gameObject.SetActive(true);
                });
            }
            else
            {
                // A texture passed in, as on the upload path, is used directly with no load.
                element.SetTexture(texture);
            }
            return element;
        }

        private void SelectElement(Decal element)
        {
            selectedElement = element;

            // The decal is raised first so the sort in UpdateSelectionAndPositions puts it last.
            BringSelectedElementOnTopOfOthers();
            
            UpdateSelectionAndPositions();
            onElementsChanged();
        }

        protected void HandleCommandDelete()
        {
            DeleteSelectedElement();
        }

        void BringSelectedElementOnTopOfOthers()
        {
            // The order starts from 0 and takes the highest order among the other decals, and the
            // selected decal gets one more. Others at 2 and 5 give 6; no others give 1.
            var maxExistingOrder = 0;
            instantiatedElements.FindAll(x => x != selectedElement).
                ForEach(x => maxExistingOrder = Mathf.Max(maxExistingOrder, x.BaseImageElement.orderInLayer));

            selectedElement.SetOrderInLayer(maxExistingOrder + 1);
        }

        private void UpdateSelectionAndPositions()
        {
            // This can be reached from callbacks that run after the form is destroyed.
            if (this == false ) return;

            if (instantiatedElements.Count > 0)
            {
                // Only the selected decal shows handles; with no selection, none do.
                instantiatedElements.ForEach(x => x.SetHandlesState(x == selectedElement));
            }

            if (instantiatedElements.Count > 0 && selectedElement != null)
            {
                // SetIsOnWithoutNotify syncs the toggles without firing ChangeLayer.
                lockBottom.SetIsOnWithoutNotify(selectedElement.BaseImageElement.layer == ArtboardElement.Layer.Background);
                lockTop.SetIsOnWithoutNotify(selectedElement.BaseImageElement.layer == ArtboardElement.Layer.Foreground);
            }
            else
            {
                lockBottom.SetIsOnWithoutNotify(false);
                lockTop.SetIsOnWithoutNotify(false);
            }

            // The toggles and delete button use the same rule as deleting and relayering: a
            // selection not on Underground or Ceiling.
            var isSelectedElementInteractable = instantiatedElements.Count > 0 && selectedElement != null && selectedElement.BaseImageElement.layer != ArtboardElement.Layer.Underground && selectedElement.BaseImageElement.layer != ArtboardElement.Layer.Ceiling;

            lockBottom.interactable = isSelectedElementInteractable;
            lockTop.interactable = isSelectedElementInteractable;
            deleteButton.interactable = isSelectedElementInteractable;

            // Sorting by the elements' own comparison and then moving each to last sibling makes
            // hierarchy order match it; in uGUI, later siblings draw on top.
            instantiatedElements.Sort((a, b) => a.BaseImageElement.CompareTo(b.BaseImageElement));
            instantiatedElements.ForEach(x => x.SetAsLastSibling());

            //ensure handles are displayed on top of other elements
            if (selectedElement != null) selectedElement.SetAsLastSiblingHandles();
        }
        #endregion
    }
}
