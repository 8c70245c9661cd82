/*
 * Edits one artboard element as an on-screen decal that can be moved, resized and rotated with
 * pointer drags, in one of two modes chosen once in Initialize. In flat mode the root
 * RectTransform holds the live state: tasks change it, and SendUpdatedDataBack copies it to the
 * two images and the handle container, then converts it back into the element's data. In projected
 * mode the element's logical data holds the live state: tasks write it directly, and
 * SynchronizeProjectedVisuals rebuilds the graphics, hit area and handles through the coordinate
 * mapper. Every handler shares currentHandleTask: a Down with no task starts one, Drag events feed
 * it, and an Up clears it. Initialize must run before any other call, because it sets the fields
 * and moves the images and handles under their own parents.
 */
using System;
using System.Collections.Generic;
using IxvoNo.Configuration;
using IxvoNo.Data;
using IxvoNo.Data.Enums;
using IxvoNo.DTS.Products;
using static IxvoNo.Root.Root;
using IxvoNo.uGUIForms.Overrides;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityExtensions.Extensions;

namespace IxvoNo.uGUIForms.Controls
{
    public class Decal : Base
    {
        /// <summary>
        /// The same texture is shown twice: Initialize moves the opaque copy under the masked root
        /// and the transparent copy under the unmasked root.
        /// </summary>
        public RawImage opaqueImage;
        public RectTransform opaqueImageTransform;
        public RawImage transparentImage;
        public RectTransform transparentImageTransform;
        public RectTransform rectTransform;
        public ButtonDraggable button;
        public GameObject selectionIndicator;
        /// <summary>
        /// Initialize moves this container out from under the decal root and into the work area, so
        /// it does not follow the root on its own; flat mode copies the root's rect into it after
        /// every change.
        /// </summary>
        public RectTransform handlesContainer;
        /// <summary>
        /// When rotation is not allowed, Initialize destroys this handle, which is why the
        /// projected code checks it for null before use.
        /// </summary>
        public ButtonDraggable rotationHandle;
        public ButtonDraggable handleR;
        public ButtonDraggable handleL;
        public ButtonDraggable handleT;
        public ButtonDraggable handleB;
        public ButtonDraggable handleTR;
        public ButtonDraggable handleTL;
        public ButtonDraggable handleBR;
        public ButtonDraggable handleBL;

        /// <summary>
        /// This is the record the decal edits. Flat mode writes it from rectTransform; projected
        /// mode's tasks write it directly and derive every visual from it.
        /// </summary>
        private ArtboardElement baseImageElement;
        private Canvas canvas;
        /// <summary>
        /// In flat mode the UI position is (data - positionOffset) * uiEditorScale, and
        /// SendUpdatedDataBack applies the inverse. For example, position (110,60), offset (10,10)
        /// and scale 2 give anchoredPosition (200,100).
        /// </summary>
        private float uiEditorScale;
        private Vector2 positionOffset;
        private IArtboardCoordinateMapper coordinateMapper;
        /// <summary>
        /// Set once in Initialize, and true only when a mapper is supplied and reports IsProjected.
        /// Every handler branches on it at event time.
        /// </summary>
        private bool projectedMode;
        private RectTransform workAreaRoot;
        /// <summary>
        /// In projected mode these graphics take over rendering from the disabled RawImages;
        /// SetTexture and SynchronizeProjectedVisuals feed them.
        /// </summary>
        private ProjectedDecalGraphic opaqueProjectedImage;
        private ProjectedDecalGraphic transparentProjectedImage;
        private ProjectedDecalRaycastFilter projectedRaycastFilter;

        /// <summary>
        /// In display-local units: the rotation handle's square size, and how far above the
        /// projected top-centre point it sits.
        /// </summary>
        private const float ProjectedRotationHandleSize = 24f;
        private const float ProjectedRotationHandleOffset = 28f;

        public ArtboardElement BaseImageElement => baseImageElement;
        protected override TMP_Text MainTextLabel => null;

        /// <summary>
        /// Sets the decal up once: it reparents the root, images and handles, picks the mode,
        /// places the decal from the element data, and wires the pointer handlers. onElementChanged
        /// already fires here, through the SendUpdatedDataBack call, before any user input.
        /// </summary>
        public void Initialize(Canvas canvas, float uiEditorScale, Vector2 positionOffset, Action onElementClick,
            bool allowRotation, ArtboardElement baseImageElement, Action onElementChanged, RectTransform workArea,
            RectTransform transparentUnmaskedRoot, RectTransform opaqueMaskedRoot,
            IArtboardCoordinateMapper coordinateMapper)
        {
            // The local scale is reset so that sizeDelta and anchoredPosition are measured in
            // work-area units.
            rectTransform.SetParent(workArea);
            rectTransform.localScale = Vector3.one;
            rectTransform.localPosition = Vector3.zero;
            
            // The image copies rectTransform's anchors, so the anchoredPosition values copied
            // later in SendUpdatedDataBack are measured from the same anchor.
            opaqueImageTransform.SetParent(opaqueMaskedRoot);
            opaqueImageTransform.anchorMax = rectTransform.anchorMax;
            opaqueImageTransform.anchorMin = rectTransform.anchorMin;

            transparentImageTransform.SetParent(transparentUnmaskedRoot);
            transparentImageTransform.anchorMax = rectTransform.anchorMax;
            transparentImageTransform.anchorMin = rectTransform.anchorMin;
            
            handlesContainer.SetParent(workArea);
            handlesContainer.anchorMax = rectTransform.anchorMax;
            handlesContainer.anchorMin = rectTransform.anchorMin;

            this.canvas = canvas;
            this.uiEditorScale = uiEditorScale;
            this.positionOffset = positionOffset;
            this.coordinateMapper = coordinateMapper;
            projectedMode = coordinateMapper != null && coordinateMapper.IsProjected;
            workAreaRoot = workArea;
            this.baseImageElement = baseImageElement;
            // ConfigureProjectedMode must run first, because it creates the projected graphics and
            // handle layout that SynchronizeProjectedVisuals writes into.
            if (projectedMode)
            {
                ConfigureProjectedMode(workArea, transparentUnmaskedRoot, opaqueMaskedRoot);
                SynchronizeProjectedVisuals();
            }
            else
            {
                // In flat mode the rect comes from the data, with size scaled but not offset, and
                // rotation in degrees about the z axis.
                rectTransform.anchoredPosition = (baseImageElement.position - positionOffset) * uiEditorScale;
                rectTransform.sizeDelta = baseImageElement.size * uiEditorScale;
                rectTransform.rotation = Quaternion.AngleAxis(baseImageElement.rotation, Vector3.forward);
            }
            // In flat mode this round trip also turns the rotation back into a signed angle
            // through RotationAngleFromQuaternion and syncs the images and handles to the rect.
            SendUpdatedDataBack(onElementChanged);

            // Body handler. A first Down starts a move and reports a click. A Down from a
            // different pointer during a move turns it into a two-finger resize. Drags are
            // forwarded to the task, and an Up from either pointer ends it.
            button.onEvent = (eType, eData) =>
            {
                if (projectedMode)
                {
                    HandleProjectedButtonEvent(eType, eData, onElementClick, onElementChanged);
                    return;
                }

                // Because all handlers share currentHandleTask, a Down on the body while a handle
                // task is running starts nothing.
                if (currentHandleTask == null && eType == PointerEventTypes.Down)
                {
                    currentHandleTask = new HandleTask_Move(rectTransform, canvas.scaleFactor, eData,
                        () => SendUpdatedDataBack(onElementChanged));
                    onElementClick();
                }

                // This also runs on the first Down, right after the move was created;
                // initPointerData is then that same event, so the ids match and no resize starts.
                if (currentHandleTask is HandleTask_Move && eType == PointerEventTypes.Down)
                {
                    PointerEventData initPointerData = (currentHandleTask as HandleTask_Move).initPointerData;
                    if (initPointerData.pointerId != eData.pointerId)
                    {
                        // The pinch uses the first pointer's data as stored at its Down, a
                        // midpoint resize centre (handlerResize false) and an all-axes mask.
                        currentHandleTask = new HandleTask_Resize(rectTransform, canvas.scaleFactor, initPointerData, eData,
                            false, Vector2.one, () => SendUpdatedDataBack(onElementChanged));
                    }
                }

                if ((currentHandleTask is HandleTask_Move || currentHandleTask is HandleTask_Resize) &&
                    eType == PointerEventTypes.Drag)
                {
                    currentHandleTask.HandleDrag(eData);
                }

                if ((currentHandleTask is HandleTask_Move || currentHandleTask is HandleTask_Resize) &&
                    eType == PointerEventTypes.Up)
                {
                    currentHandleTask = null;
                }
            };

            // The second argument is the fixed point in normalized rect coordinates (0 =
            // left/bottom, 1 = right/top), taken from the side opposite the handle; the mask picks
            // the axes that scale. For example, handleR holds the left-edge midpoint (0,0.5) and
            // scales only x.
            SetHandleHandler(handleR, new Vector2(0, 0.5f), new Vector2(1, 0), onElementChanged);
            SetHandleHandler(handleL, new Vector2(1, 0.5f), new Vector2(1, 0), onElementChanged);
            SetHandleHandler(handleT, new Vector2(0.5f, 0), new Vector2(0, 1), onElementChanged);
            SetHandleHandler(handleB, new Vector2(0.5f, 1), new Vector2(0, 1), onElementChanged);

            // Corners scale both axes. In flat mode, HandleTask_Resize gives both axes one shared
            // multiplier, so the aspect ratio holds unless clamping interferes; in projected mode
            // ProjectedResizeTask sizes each axis independently.
            SetHandleHandler(handleTR, new Vector2(0, 0), new Vector2(1, 1), onElementChanged);
            SetHandleHandler(handleTL, new Vector2(1, 0), new Vector2(1, 1), onElementChanged);
            SetHandleHandler(handleBR, new Vector2(0, 1), new Vector2(1, 1), onElementChanged);
            SetHandleHandler(handleBL, new Vector2(1, 1), new Vector2(1, 1), onElementChanged);

            Destroy(selectionIndicator);
            if (allowRotation)
            {
                // The rotate task type is picked at Down time from projectedMode: projected
                // rotation edits the element's angle, while flat rotation edits rectTransform.
                rotationHandle.onEvent = (eType, eData) =>
                {
                    if (currentHandleTask == null && eType == PointerEventTypes.Down)
                    {
                        currentHandleTask = projectedMode
                            ? new ProjectedRotateTask(this, eData, () => SendUpdatedDataBack(onElementChanged))
                            : (IHandleTask) new HandleTask_Rotate(rectTransform, canvas.scaleFactor, eData,
                                () => SendUpdatedDataBack(onElementChanged));
                    }

                    if ((currentHandleTask is HandleTask_Rotate || currentHandleTask is ProjectedRotateTask) &&
                        eType == PointerEventTypes.Drag)
                    {
                        currentHandleTask.HandleDrag(eData);
                    }

                    if ((currentHandleTask is HandleTask_Rotate || currentHandleTask is ProjectedRotateTask) &&
                        eType == PointerEventTypes.Up)
                    {
                        currentHandleTask = null;
                    }
                };
            }
            else
            {
                Destroy(rotationHandle.gameObject);
            }
        }

        /// <summary>
        /// Wires one resize handle. The fixed anchor and mask are captured by the closure and used
        /// on every Down to build the mode's resize task.
        /// </summary>
        private void SetHandleHandler(ButtonDraggable handle, Vector2 localResizeCenterPosition, Vector2 resizeMask, Action onElementChanged)
        {
            handle.onEvent = (eType,eData) =>
            {
                if (projectedMode)
                {
                    // In projected mode the anchor becomes the fixed logical point of
                    // ProjectedResizeTask; the return keeps the flat path from also running.
                    if (currentHandleTask == null && eType == PointerEventTypes.Down)
                    {
                        currentHandleTask = new ProjectedResizeTask(this, eData, localResizeCenterPosition,
                            resizeMask, () => SendUpdatedDataBack(onElementChanged));
                    }

                    if (currentHandleTask is ProjectedResizeTask && eType == PointerEventTypes.Drag)
                    {
                        currentHandleTask.HandleDrag(eData);
                    }

                    if (currentHandleTask is ProjectedResizeTask && eType == PointerEventTypes.Up)
                    {
                        currentHandleTask = null;
                    }
                    return;
                }

                // Flat mode reuses the two-pointer resize by making a synthetic pointer that sits
                // at the fixed anchor's screen position and never moves.
                if (currentHandleTask == null && eType == PointerEventTypes.Down)
                {
                    // p1 is the rect's screen centre: the normalized rect's centre scaled by the
                    // screen size in pixels.
                    Rect normalizedScreenRect = rectTransform.GetScreenRectNormalized();

                    Vector2 scaleFactor = new Vector2(Screen.width, Screen.height);

                    Vector2 p1 = (Vector2.Scale(normalizedScreenRect.center, scaleFactor));
                    // 2*anchor - 1 maps 0..1 to -1..1, and times the half size gives the offset
                    // from the centre to the anchor before rotation. For example, a 200x100 screen
                    // rect with anchor (0,0.5) gives p2 = (-100,0), the left-edge midpoint.
                    Vector2 p2 =
                        (Vector2.Scale(
                            normalizedScreenRect.center
                            + Vector2.Scale(normalizedScreenRect.size * 0.5f, 2 * localResizeCenterPosition - Vector2.one),
                            scaleFactor)) - p1;

                    // The id must differ from the real pointer's, because HandleTask_Resize adds
                    // both ids as dictionary keys. The offset is rotated with the rect so the
                    // anchor lands on the rotated edge.
                    PointerEventData pe = new PointerEventData(null)
                    {
                        pointerId = -123456789,
                        position = p1 + (Vector2) (rectTransform.rotation * p2),
                    };

                    // handlerResize true puts the resize centre on the first pointer, the anchor,
                    // rather than on the midpoint.
                    currentHandleTask = new HandleTask_Resize(rectTransform, canvas.scaleFactor, pe, eData, true, resizeMask,
                        () => SendUpdatedDataBack(onElementChanged));
                }

                if (currentHandleTask is HandleTask_Resize
                    && eType == PointerEventTypes.Drag)
                {
                    currentHandleTask.HandleDrag(eData);
                }

                if (currentHandleTask is HandleTask_Resize
                    && eType == PointerEventTypes.Up)
                {
                    currentHandleTask = null;
                }
            }; 
        }

        /// <summary>
        /// Projected counterpart of the flat body handler, with the same Down/Drag/Up rules, using
        /// tasks that work in the mapper's logical coordinates.
        /// </summary>
        private void HandleProjectedButtonEvent(PointerEventTypes eType, PointerEventData eData, Action onElementClick,
            Action onElementChanged)
        {
            if (currentHandleTask == null && eType == PointerEventTypes.Down)
            {
                currentHandleTask = new ProjectedMoveTask(this, eData, () => SendUpdatedDataBack(onElementChanged));
                onElementClick();
            }

            if (currentHandleTask is ProjectedMoveTask && eType == PointerEventTypes.Down)
            {
                PointerEventData initPointerData = (currentHandleTask as ProjectedMoveTask).initPointerData;
                if (initPointerData.pointerId != eData.pointerId)
                {
                    // The pinch replaces the move. It keeps the element's position and scales both
                    // axes by one factor.
                    currentHandleTask = new ProjectedPinchResizeTask(this, initPointerData, eData,
                        () => SendUpdatedDataBack(onElementChanged));
                }
            }

            if ((currentHandleTask is ProjectedMoveTask || currentHandleTask is ProjectedPinchResizeTask) &&
                eType == PointerEventTypes.Drag)
            {
                currentHandleTask.HandleDrag(eData);
            }

            if ((currentHandleTask is ProjectedMoveTask || currentHandleTask is ProjectedPinchResizeTask) &&
                eType == PointerEventTypes.Up)
            {
                currentHandleTask = null;
            }
        }

        /// <summary>
        /// The image transforms are stretched over their roots and each gets a
        /// ProjectedDecalGraphic configured with the mapper, the work-area root and the colour. The
        /// button, handle container and handles are re-centred on the work area, so their
        /// anchoredPositions can be set straight from LogicalToDisplayLocal.
        /// </summary>
        private void ConfigureProjectedMode(RectTransform workArea, RectTransform transparentUnmaskedRoot,
            RectTransform opaqueMaskedRoot)
        {
            ConfigureFullAreaTransform(opaqueImageTransform, opaqueMaskedRoot);
            ConfigureFullAreaTransform(transparentImageTransform, transparentUnmaskedRoot);
            opaqueProjectedImage =
                ConfigureProjectedGraphic(opaqueImageTransform, opaqueImage.color);
            transparentProjectedImage =
                ConfigureProjectedGraphic(transparentImageTransform, transparentImage.color);
            // The RawImages are disabled so that only the projected graphics show the texture;
            // SetTexture sends it to the graphics in this mode.
            opaqueImage.enabled = false;
            transparentImage.enabled = false;

            ConfigureCenteredTransform(button.transform as RectTransform, workArea);
            // The raycast filter is reused if the button already has one, and added otherwise; it
            // is configured with the mapper and this decal.
            projectedRaycastFilter = button.gameObject.GetComponent<ProjectedDecalRaycastFilter>();
            if (projectedRaycastFilter == null)
            {
                projectedRaycastFilter = button.gameObject.AddComponent<ProjectedDecalRaycastFilter>();
            }
            projectedRaycastFilter.Configure(coordinateMapper, this);

            ConfigureCenteredTransform(handlesContainer, workArea);
            ConfigureHandleTransform(handleR);
            ConfigureHandleTransform(handleL);
            ConfigureHandleTransform(handleT);
            ConfigureHandleTransform(handleB);
            ConfigureHandleTransform(handleTR);
            ConfigureHandleTransform(handleTL);
            ConfigureHandleTransform(handleBR);
            ConfigureHandleTransform(handleBL);
            ConfigureProjectedRotationHandleTransform();
        }

        /// <summary>
        /// Finds or creates a child named "ProjectedGraphic", so repeated calls reuse one object.
        /// There are three cases: found with the component, found without it (the component is
        /// added), or not found (a new object with RectTransform and CanvasRenderer is made on the
        /// target's layer).
        /// </summary>
        private ProjectedDecalGraphic ConfigureProjectedGraphic(RectTransform targetTransform, Color color)
        {
            Transform existingGraphic = targetTransform.Find("ProjectedGraphic");
            ProjectedDecalGraphic graphic = existingGraphic != null
                ? existingGraphic.GetComponent<ProjectedDecalGraphic>()
                : null;
            if (existingGraphic != null && graphic == null)
            {
                graphic = existingGraphic.gameObject.AddComponent<ProjectedDecalGraphic>();
            }
            if (graphic == null)
            {
                GameObject graphicObject = new GameObject("ProjectedGraphic", typeof(RectTransform), typeof(CanvasRenderer))
                {
                    layer = targetTransform.gameObject.layer
                };
                RectTransform graphicTransform = graphicObject.transform as RectTransform;
                graphicTransform.SetParent(targetTransform, false);
                ConfigureFullAreaTransform(graphicTransform, targetTransform);
                graphic = graphicObject.AddComponent<ProjectedDecalGraphic>();
            }
            // Stretching again covers the reused cases, whose transform may have been changed
            // since.
            ConfigureFullAreaTransform(graphic.transform as RectTransform, targetTransform);
            graphic.enabled = true;
            graphic.Configure(coordinateMapper as ProjectedArtboardCoordinateMapper, workAreaRoot, color);
            return graphic;
        }

        /// <summary>
        /// With anchors 0..1 and a zero sizeDelta, the transform fills its parent exactly, whatever
        /// the parent's size.
        /// </summary>
        private static void ConfigureFullAreaTransform(RectTransform targetTransform, RectTransform parent)
        {
            targetTransform.SetParent(parent);
            targetTransform.localScale = Vector3.one;
            targetTransform.localRotation = Quaternion.identity;
            targetTransform.anchorMin = Vector2.zero;
            targetTransform.anchorMax = Vector2.one;
            targetTransform.pivot = Vector2.one * 0.5f;
            targetTransform.anchoredPosition = Vector2.zero;
            targetTransform.sizeDelta = Vector2.zero;
        }

        /// <summary>
        /// Anchors and pivot sit at the parent's centre, so anchoredPosition is an offset from that
        /// centre; sizeDelta is left as it was.
        /// </summary>
        private static void ConfigureCenteredTransform(RectTransform targetTransform, RectTransform parent)
        {
            targetTransform.SetParent(parent);
            targetTransform.localScale = Vector3.one;
            targetTransform.localRotation = Quaternion.identity;
            targetTransform.anchorMin = Vector2.one * 0.5f;
            targetTransform.anchorMax = Vector2.one * 0.5f;
            targetTransform.pivot = Vector2.one * 0.5f;
            targetTransform.anchoredPosition = Vector2.zero;
        }

        private void ConfigureHandleTransform(ButtonDraggable handle)
        {
            ConfigureCenteredTransform(handle.transform as RectTransform, handlesContainer);
        }

        /// <summary>
        /// In projected mode the rotation handle gets a fixed 24-unit square and the top handle's
        /// look.
        /// </summary>
        private void ConfigureProjectedRotationHandleTransform()
        {
            if (rotationHandle == null)
            {
                return;
            }
            RectTransform rotationHandleTransform = rotationHandle.transform as RectTransform;
            ConfigureCenteredTransform(rotationHandleTransform, handlesContainer);
            rotationHandleTransform.sizeDelta = Vector2.one * ProjectedRotationHandleSize;
            CopyProjectedRotationHandleStyle();
        }

        /// <summary>
        /// Copies the sprite and drawing settings from the top handle's Image and keeps the
        /// rotation handle clickable; it returns without change if any piece is missing.
        /// </summary>
        private void CopyProjectedRotationHandleStyle()
        {
            if (rotationHandle == null || handleT == null)
            {
                return;
            }
            Image verticalHandleImage = handleT.GetComponent<Image>();
            Image rotationHandleImage = rotationHandle.GetComponent<Image>();
            if (verticalHandleImage == null || rotationHandleImage == null)
            {
                return;
            }
            rotationHandleImage.sprite = verticalHandleImage.sprite;
            rotationHandleImage.type = verticalHandleImage.type;
            rotationHandleImage.preserveAspect = verticalHandleImage.preserveAspect;
            rotationHandleImage.fillCenter = verticalHandleImage.fillCenter;
            rotationHandleImage.color = verticalHandleImage.color;
            rotationHandleImage.raycastTarget = true;
        }

        /// <summary>
        /// Rebuilds every projected visual from baseImageElement: the graphics, the button's hit
        /// rect and the handle positions. rectTransform then receives the raw logical values,
        /// without the flat mode's scale or offset.
        /// </summary>
        private void SynchronizeProjectedVisuals()
        {
            if (!projectedMode || coordinateMapper == null)
            {
                return;
            }
            if (opaqueProjectedImage != null)
            {
                opaqueProjectedImage.SetElement(baseImageElement);
            }
            if (transparentProjectedImage != null)
            {
                transparentProjectedImage.SetElement(baseImageElement);
            }
            UpdateProjectedButtonRect();
            UpdateProjectedHandles();
            rectTransform.anchoredPosition = baseImageElement.position;
            rectTransform.sizeDelta = baseImageElement.size;
            rectTransform.rotation = Quaternion.AngleAxis(baseImageElement.rotation, Vector3.forward);
        }

        /// <summary>
        /// The button is an axis-aligned box around the projected corners, so it stays unrotated
        /// even when the element is rotated.
        /// </summary>
        private void UpdateProjectedButtonRect()
        {
            Rect displayBounds = GetProjectedDisplayBounds();
            RectTransform buttonTransform = button.transform as RectTransform;
            buttonTransform.anchoredPosition = displayBounds.center;
            buttonTransform.sizeDelta = displayBounds.size;
            buttonTransform.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// Maps the four rotated logical corners to display space and takes their min and max.
        /// Taking all four matters because rotation and projection can move any corner to the
        /// extreme.
        /// </summary>
        private Rect GetProjectedDisplayBounds()
        {
            Vector2 p00 = coordinateMapper.LogicalToDisplayLocal(GetLogicalPoint(new Vector2(0, 0)));
            Vector2 p10 = coordinateMapper.LogicalToDisplayLocal(GetLogicalPoint(new Vector2(1, 0)));
            Vector2 p11 = coordinateMapper.LogicalToDisplayLocal(GetLogicalPoint(new Vector2(1, 1)));
            Vector2 p01 = coordinateMapper.LogicalToDisplayLocal(GetLogicalPoint(new Vector2(0, 1)));

            float minX = Mathf.Min(Mathf.Min(p00.x, p10.x), Mathf.Min(p11.x, p01.x));
            float maxX = Mathf.Max(Mathf.Max(p00.x, p10.x), Mathf.Max(p11.x, p01.x));
            float minY = Mathf.Min(Mathf.Min(p00.y, p10.y), Mathf.Min(p11.y, p01.y));
            float maxY = Mathf.Max(Mathf.Max(p00.y, p10.y), Mathf.Max(p11.y, p01.y));
            return Rect.MinMaxRect(minX, minY, maxX, maxY);
        }

        /// <summary>
        /// Here the anchors are each handle's own side or corner, for example (1,0.5) for the right
        /// handle; SetHandleHandler instead passes the opposite side as the fixed point.
        /// </summary>
        private void UpdateProjectedHandles()
        {
            PositionProjectedHandle(handleR, new Vector2(1, 0.5f));
            PositionProjectedHandle(handleL, new Vector2(0, 0.5f));
            PositionProjectedHandle(handleT, new Vector2(0.5f, 1));
            PositionProjectedHandle(handleB, new Vector2(0.5f, 0));
            PositionProjectedHandle(handleTR, new Vector2(1, 1));
            PositionProjectedHandle(handleTL, new Vector2(0, 1));
            PositionProjectedHandle(handleBR, new Vector2(1, 0));
            PositionProjectedHandle(handleBL, new Vector2(0, 0));
            PositionProjectedRotationHandle();
        }

        private void PositionProjectedHandle(ButtonDraggable handle, Vector2 anchor)
        {
            if (handle == null)
            {
                return;
            }
            RectTransform handleTransform = handle.transform as RectTransform;
            handleTransform.anchoredPosition = coordinateMapper.LogicalToDisplayLocal(GetLogicalPoint(anchor));
            handleTransform.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// The rotation handle sits a fixed distance straight up in display space above the
        /// projected top-centre point, not along the element's rotated up axis.
        /// </summary>
        private void PositionProjectedRotationHandle()
        {
            if (rotationHandle == null)
            {
                return;
            }
            Vector2 topCenter = coordinateMapper.LogicalToDisplayLocal(GetLogicalPoint(new Vector2(0.5f, 1)));
            RectTransform rotationHandleTransform = rotationHandle.transform as RectTransform;
            rotationHandleTransform.anchoredPosition = topCenter + Vector2.up * ProjectedRotationHandleOffset;
            rotationHandleTransform.localRotation = Quaternion.identity;
        }

        /// <summary>
        /// Converts a normalized anchor to a logical point: its offset from the centre is scaled by
        /// the size, rotated, and added to the position. For example, position (200,100), size
        /// (100,50), rotation 90 and anchor (1,0.5) give (50,0), rotated to (0,50), so the result
        /// is (200,150).
        /// </summary>
        private Vector2 GetLogicalPoint(Vector2 anchor)
        {
            Vector2 localPoint = Vector2.Scale(anchor - Vector2.one * 0.5f, baseImageElement.size);
            return baseImageElement.position +
                   (Vector2) (Quaternion.AngleAxis(baseImageElement.rotation, Vector3.forward) * localPoint);
        }

        /// <summary>
        /// Clamps the centre so the unrotated box stays inside the view, but only on axes where the
        /// view is wider than the element; other axes are returned unchanged. For example, view x
        /// 0..1000 and width 200 limit x to 100..900.
        /// </summary>
        private Vector2 ClampLogicalPosition(Vector2 position, Vector2 size)
        {
            Rect bounds = coordinateMapper.LogicalViewBounds;
            Vector2 halfSize = size * 0.5f;
            if (bounds.width > size.x)
            {
                position.x = Mathf.Clamp(position.x, bounds.xMin + halfSize.x, bounds.xMax - halfSize.x);
            }
            if (bounds.height > size.y)
            {
                position.y = Mathf.Clamp(position.y, bounds.yMin + halfSize.y, bounds.yMax - halfSize.y);
            }
            return position;
        }

        /// <summary>
        /// Only this object's transform is reparented; the images, the handles and, in projected
        /// mode, the button live under other parents.
        /// </summary>
        public void SetParent(Transform parent)
        {
            transform.SetParent(parent);
        }

        /// <summary>
        /// Each object uses Unity's object truth test, so missing or destroyed ones are skipped
        /// instead of throwing.
        /// </summary>
        public void SetHandlesState(bool selected)
        {
            if (handlesContainer)
                handlesContainer.gameObject.SetActive(selected);
            
            if (rotationHandle)
                rotationHandle.gameObject.SetActive(selected);
            
            if (selectionIndicator)
                selectionIndicator.SetActive(selected);
        }

        /// <summary>
        /// Flat mode treats rectTransform as the source: its rect is copied to both images and the
        /// handle container, then converted back into element data. Projected mode already holds
        /// the data in the element, so it only refreshes the visuals before notifying.
        /// </summary>
        private void SendUpdatedDataBack(Action onElementChanged)
        {
            if (projectedMode)
            {
                SynchronizeProjectedVisuals();
                onElementChanged();
                return;
            }
            // Update the images.
            opaqueImageTransform.anchoredPosition = rectTransform.anchoredPosition;
            opaqueImageTransform.sizeDelta = rectTransform.sizeDelta;
            opaqueImageTransform.rotation = rectTransform.rotation;

            transparentImageTransform.anchoredPosition = rectTransform.anchoredPosition;
            transparentImageTransform.sizeDelta = rectTransform.sizeDelta;
            transparentImageTransform.rotation = rectTransform.rotation;

            handlesContainer.anchoredPosition = rectTransform.anchoredPosition;
            handlesContainer.sizeDelta = rectTransform.sizeDelta;
            handlesContainer.rotation = rectTransform.rotation;

            // Update the data.
            baseImageElement.position = rectTransform.anchoredPosition / uiEditorScale + positionOffset;
            baseImageElement.size = rectTransform.sizeDelta / uiEditorScale;
            baseImageElement.rotation = RotationAngleFromQuaternion(rectTransform.rotation);

            onElementChanged();
        }

        /// <summary>
        /// Measures the unsigned angle from up to the rotated up vector and signs it by -x,
        /// matching AngleAxis about forward. For example, +30 degrees turns up to (-0.5,0.87); x is
        /// negative, so the result is +30, and a turn of -30 returns -30.
        /// </summary>
        private float RotationAngleFromQuaternion(Quaternion q)
        {
            Vector3 newUp = q * Vector3.up;
            return Vector3.Angle(Vector3.up, newUp) * Mathf.Sign(-newUp.x);
        }

        /// <summary>
        /// The texture goes to whichever pair renders in the current mode.
        /// </summary>
        public void SetTexture(Texture texture)
        {
            if (projectedMode)
            {
                if (opaqueProjectedImage != null)
                {
                    opaqueProjectedImage.SetTexture(texture);
                }
                if (transparentProjectedImage != null)
                {
                    transparentProjectedImage.SetTexture(texture);
                }
                return;
            }
            opaqueImage.SetTexture(texture);
            transparentImage.SetTexture(texture);
        }


        /// <summary>
        /// The images, the handle container and the button were moved under other parents, so each
        /// is destroyed explicitly besides this object.
        /// </summary>
        public void Destroy()
        {
            Destroy(opaqueImageTransform.gameObject);
            Destroy(transparentImageTransform.gameObject);
            Destroy(handlesContainer.gameObject);
            if (button != null)
            {
                Destroy(button.gameObject);
            }
            Destroy(gameObject);
        }

        /// <summary>
        /// Each part is brought to the front under its own parent. In projected mode the button
        /// sits directly in the work area, so it is moved too; the handles are brought forward
        /// separately by SetAsLastSiblingHandles.
        /// </summary>
        public void SetAsLastSibling()
        {
            rectTransform.SetAsLastSibling();
            opaqueImageTransform.SetAsLastSibling();
            transparentImageTransform.SetAsLastSibling();
            if (projectedMode && button != null)
            {
                button.transform.SetAsLastSibling();
            }
        }

        public void SetAsLastSiblingHandles()
        {
            handlesContainer.SetAsLastSibling();
        }

        /// <summary>
        /// Only the data changes here; the visual order comes from the sibling calls.
        /// </summary>
        public void SetLayer(ArtboardElement.Layer layer)
        {
            baseImageElement.layer = layer;
        }

        public void SetOrderInLayer(int orderInLayer)
        {
            baseImageElement.orderInLayer = orderInLayer;
        }

        #region Data layers

        /// <summary>
        /// Holds the one interaction that is running, shared by the body, resize handles and
        /// rotation handle; it is null when idle, which lets a new Down start a task.
        /// </summary>
        private IHandleTask currentHandleTask;

        private interface IHandleTask
        {
            void HandleDrag(PointerEventData data);
        }

        /// <summary>
        /// Base class for flat-mode tasks that edit the RectTransform. Drags from pointers outside
        /// the task's id list are ignored, and each accepted drag is followed by the sync callback,
        /// SendUpdatedDataBack.
        /// </summary>
        private abstract class HandleTask : IHandleTask
        {
            protected RectTransform elementTransform;
            protected float canvasScale;

            private int[] pointerIDsToHandle;
            private Action synchronizeRenderDecal;

            public HandleTask(RectTransform elementTransform, float canvasScale, int[] pointerIDsToHandle, Action synchronizeRenderDecal)
            {
                this.elementTransform = elementTransform;
                this.canvasScale = canvasScale;
                this.pointerIDsToHandle = pointerIDsToHandle;
                this.synchronizeRenderDecal = synchronizeRenderDecal;
            }

            public void HandleDrag(PointerEventData data)
            {
                for (int i = 0; i < pointerIDsToHandle.Length; i++)
                {
                    if (pointerIDsToHandle[i] == data.pointerId)
                    {
                        HandleDrag_int(data);
                        synchronizeRenderDecal();

                        break;
                    }
                }
            }

            protected abstract void HandleDrag_int(PointerEventData eData);
        }

        /// <summary>
        /// Rotates around the element's screen centre, captured at Down. The pointer angle is
        /// measured from up, positive to the right, and applied about Vector3.back, which turns
        /// clockwise on screen. For example, a pointer moving from straight above to straight right
        /// turns the element 90 degrees clockwise.
        /// </summary>
        private class HandleTask_Rotate : HandleTask
        {
            private Vector2 elementScreenCenter;
            private Quaternion initElementRotation;
            private float initUserPointerAngle;

            public HandleTask_Rotate(RectTransform elementTransform, float canvasScale, PointerEventData eData, Action synchronizeRenderDecal)
                : base(elementTransform, canvasScale, new[] {eData.pointerId}, synchronizeRenderDecal)
            {
                elementScreenCenter =
                    Vector2.Scale(
                        elementTransform.GetScreenRectNormalized().center,
                        new Vector2(Screen.width, Screen.height));

                initElementRotation = elementTransform.rotation;
                initUserPointerAngle = GetAngle(eData);
            }

            protected override void HandleDrag_int(PointerEventData eData)
            {
                elementTransform.rotation =
                    initElementRotation * Quaternion.AngleAxis(GetAngle(eData) - initUserPointerAngle, Vector3.back);
            }

            /// <summary>
            /// Vector2.Angle gives 0..180, and the x sign makes it signed. A pointer exactly on the
            /// vertical axis counts as positive, because Mathf.Sign(0) is 1.
            /// </summary>
            private float GetAngle(PointerEventData data)
            {
                Vector2 projectedPointerDirection = data.position - elementScreenCenter;
                return Vector2.Angle(Vector2.up, projectedPointerDirection) * Mathf.Sign(projectedPointerDirection.x);
            }
        }

        /// <summary>
        /// Screen-pixel deltas are divided by the canvas scale factor to get canvas units. For
        /// example, factor 2 and a 100 px drag move the element 50 units.
        /// </summary>
        private class HandleTask_Move : HandleTask
        {
            private Vector2 initElementPosition;
            private Vector2 initUserPointerPosition;
            /// <summary>
            /// Public so the body handler can spot a second pointer and pass this first Down to the
            /// pinch resize.
            /// </summary>
            public PointerEventData initPointerData;


            public HandleTask_Move(RectTransform elementTransform, float canvasScale, PointerEventData eData, Action synchronizeRenderDecal)
                : base(elementTransform, canvasScale, new[] {eData.pointerId}, synchronizeRenderDecal)
            {
                initElementPosition = elementTransform.anchoredPosition;
                initUserPointerPosition = eData.position;
                initPointerData = eData;
            }

            protected override void HandleDrag_int(PointerEventData eData)
            {
                var delta = eData.position - initUserPointerPosition;
                // The axis lock keeps only the larger component of the delta; on a tie, x is
                // zeroed.
                if (Root.Root.InputManager.GetMode(InputConfig.Mode.ImageEditor_LockDeltaPosition).Value)
                {
                    if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                    {
                        delta.y = 0;
                    }
                    else
                    {
                        delta.x = 0;
                    }
                }
                elementTransform.anchoredPosition = initElementPosition + (delta / canvasScale);
            }
        }

        /// <summary>
        /// Resizes by how far apart two pointers are, measured along their starting direction,
        /// while a chosen local point stays fixed. The mask lerps each axis's multiplier toward 1,
        /// so a masked-out axis keeps its size.
        /// </summary>
        private class HandleTask_Resize : HandleTask
        {
            private Vector2 initElementSize;
            private Vector2 initElementPosition;
            private Vector2 resizeMask;

            private float initUserPointerScale;
            private Vector2 initUserPointerDirection;
            private int pointerID1;
            private int pointerID2;
            private Dictionary<int, Vector2> pointerPositions;

            private Vector2 elementResizeCenter;


            public HandleTask_Resize(RectTransform elementTransform, float canvasScale, PointerEventData eData1, PointerEventData eData2,
                bool handlerResize, Vector2 resizeMask, Action synchronizeRenderDecal)
                : base(elementTransform, canvasScale, new[] {eData1.pointerId, eData2.pointerId}, synchronizeRenderDecal)
            {
                initElementSize = elementTransform.sizeDelta;
                initElementPosition = elementTransform.anchoredPosition;
                this.resizeMask = resizeMask;

                // The separation is projected onto the starting direction, so moving the pointers
                // sideways does not change the scale.
                initUserPointerDirection = (eData2.position - eData1.position).normalized;
                initUserPointerScale = Vector2.Dot(eData2.position - eData1.position, initUserPointerDirection);

                pointerID1 = eData1.pointerId;
                pointerID2 = eData2.pointerId;

                pointerPositions = new Dictionary<int, Vector2>();
                pointerPositions.Add(pointerID1, eData1.position);
                pointerPositions.Add(pointerID2, eData2.position);

                // The resize centre is the first pointer when resizing from a handle, or the
                // midpoint of the two fingers for a pinch; it is stored in the element's local
                // space, measured from its pivot.
                Vector2 elementScreenCenter = Vector2.Lerp(eData1.position, eData2.position, handlerResize ? 0f : 0.5f);
                RectTransformUtility.ScreenPointToLocalPointInRectangle(elementTransform, elementScreenCenter,
                    null, out elementResizeCenter);
            }

            protected override void HandleDrag_int(PointerEventData eData)
            {
                // Only the moving pointer's entry is updated; the other keeps its last position,
                // and the synthetic anchor pointer never moves.
                pointerPositions[eData.pointerId] = eData.position;
                float newUserPointerScale = Vector2.Dot(pointerPositions[pointerID2] - pointerPositions[pointerID1],
                    initUserPointerDirection);

                // For example, a starting scale of 100 and a new scale of 150 give multiplier 1.5
                // on a masked axis. With a width of 100, a centred pivot and the centre at local x
                // -50, the new width is 150 and the offset is -50*(1-1.5) = 25, so the left edge
                // stays at 25-75 = -50.
                Vector2 newElementSize = Vector2.zero;
                Vector2 newElementPosition = Vector2.zero;
                for (int i = 0; i < 2; i++)
                {
                    float multiplier = Mathf.Lerp(1, newUserPointerScale / initUserPointerScale, resizeMask[i]);

                    // Each axis is clamped on its own, so a corner resize can lose its aspect
                    // ratio at the limits.
                    newElementSize[i] = Mathf.Clamp(initElementSize[i] * multiplier,
                        Defaults.ImageEditorSpriteSizeMin[i], Defaults.ImageEditorSpriteSizeMax[i]);
                    // Keeps the resize center in place.
                    newElementPosition[i] = elementResizeCenter[i] * (1 - newElementSize[i] / initElementSize[i]);
                }

                elementTransform.sizeDelta = newElementSize;
                // The offset was computed in element-local axes, so it is rotated into parent
                // space before being added.
                elementTransform.anchoredPosition =
                    initElementPosition + (Vector2) (elementTransform.rotation * newElementPosition);
            }
        }

        /// <summary>
        /// Base class for projected-mode tasks that write baseImageElement in logical coordinates.
        /// Each accepted drag rebuilds the visuals and then calls the sync callback, which in this
        /// mode refreshes the visuals again and notifies.
        /// </summary>
        private abstract class ProjectedHandleTask : IHandleTask
        {
            protected Decal decal;

            private int[] pointerIDsToHandle;
            private Action synchronizeRenderDecal;

            protected ProjectedHandleTask(Decal decal, int[] pointerIDsToHandle, Action synchronizeRenderDecal)
            {
                this.decal = decal;
                this.pointerIDsToHandle = pointerIDsToHandle;
                this.synchronizeRenderDecal = synchronizeRenderDecal;
            }

            public void HandleDrag(PointerEventData data)
            {
                for (int i = 0; i < pointerIDsToHandle.Length; i++)
                {
                    if (pointerIDsToHandle[i] == data.pointerId)
                    {
                        HandleDragProjected(data);
                        decal.SynchronizeProjectedVisuals();
                        synchronizeRenderDecal();
                        break;
                    }
                }
            }

            protected abstract void HandleDragProjected(PointerEventData data);

            protected Vector2 ScreenToLogical(PointerEventData data)
            {
                return decal.coordinateMapper.ScreenToLogical(data.position, data.pressEventCamera);
            }

            protected Vector2 ScreenToInteractionLogical(PointerEventData data)
            {
                return decal.coordinateMapper.ScreenToInteractionLogical(data.position, data.pressEventCamera);
            }
        }

        /// <summary>
        /// Moves by the change in the pointer's logical interaction position since Down, with the
        /// same axis lock as the flat move, tie included.
        /// </summary>
        private class ProjectedMoveTask : ProjectedHandleTask
        {
            private Vector2 initElementPosition;
            private Vector2 initPointerLogical;
            public PointerEventData initPointerData;

            public ProjectedMoveTask(Decal decal, PointerEventData data, Action synchronizeRenderDecal)
                : base(decal, new[] {data.pointerId}, synchronizeRenderDecal)
            {
                initElementPosition = decal.baseImageElement.position;
                initPointerLogical = ScreenToInteractionLogical(data);
                initPointerData = data;
            }

            protected override void HandleDragProjected(PointerEventData data)
            {
                Vector2 delta = ScreenToInteractionLogical(data) - initPointerLogical;
                if (Root.Root.InputManager.GetMode(InputConfig.Mode.ImageEditor_LockDeltaPosition).Value)
                {
                    if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                    {
                        delta.y = 0;
                    }
                    else
                    {
                        delta.x = 0;
                    }
                }
                decal.baseImageElement.position = initElementPosition + delta;
            }
        }

        /// <summary>
        /// Scales both axes by the ratio of the current to the starting finger separation along the
        /// starting direction, keeping the position. For example, 40 to 60 turns size (100,50) into
        /// (150,75) before clamping.
        /// </summary>
        private class ProjectedPinchResizeTask : ProjectedHandleTask
        {
            private Vector2 initElementSize;
            private Vector2 initElementPosition;
            private Vector2 initPointerDirection;
            private float initPointerScale;
            private int pointerID1;
            private int pointerID2;
            private Dictionary<int, Vector2> pointerPositions;

            public ProjectedPinchResizeTask(Decal decal, PointerEventData first, PointerEventData second,
                Action synchronizeRenderDecal)
                : base(decal, new[] {first.pointerId, second.pointerId}, synchronizeRenderDecal)
            {
                initElementSize = decal.baseImageElement.size;
                initElementPosition = decal.baseImageElement.position;
                pointerID1 = first.pointerId;
                pointerID2 = second.pointerId;
                pointerPositions = new Dictionary<int, Vector2>();
                pointerPositions[pointerID1] = ScreenToInteractionLogical(first);
                pointerPositions[pointerID2] = ScreenToInteractionLogical(second);
                initPointerDirection = (pointerPositions[pointerID2] - pointerPositions[pointerID1]).normalized;
                initPointerScale = Vector2.Dot(pointerPositions[pointerID2] - pointerPositions[pointerID1],
                    initPointerDirection);
            }

            protected override void HandleDragProjected(PointerEventData data)
            {
                pointerPositions[data.pointerId] = ScreenToInteractionLogical(data);
                float pointerScale = Vector2.Dot(pointerPositions[pointerID2] - pointerPositions[pointerID1],
                    initPointerDirection);
                // A starting separation near zero would blow up the ratio, so the multiplier stays
                // 1.
                float multiplier = Mathf.Abs(initPointerScale) < 0.0001f ? 1f : pointerScale / initPointerScale;
                Vector2 newElementSize = new Vector2(
                    Mathf.Clamp(initElementSize.x * multiplier, Defaults.ImageEditorSpriteSizeMin.x,
                        Defaults.ImageEditorSpriteSizeMax.x),
                    Mathf.Clamp(initElementSize.y * multiplier, Defaults.ImageEditorSpriteSizeMin.y,
                        Defaults.ImageEditorSpriteSizeMax.y));
                decal.baseImageElement.size = newElementSize;
                decal.baseImageElement.position = initElementPosition;
            }
        }

        /// <summary>
        /// Sets the size from where the pointer is, not from a drag delta, so the dragged edge
        /// jumps to the pointer. The fixed anchor keeps its logical position, and each masked axis
        /// is sized independently.
        /// </summary>
        private class ProjectedResizeTask : ProjectedHandleTask
        {
            private Vector2 fixedAnchor;
            private Vector2 resizeMask;
            private Vector2 fixedLogicalPoint;
            private Quaternion rotation;
            private float rotationAngle;
            private Vector2 initSize;

            public ProjectedResizeTask(Decal decal, PointerEventData data, Vector2 fixedAnchor, Vector2 resizeMask,
                Action synchronizeRenderDecal)
                : base(decal, new[] {data.pointerId}, synchronizeRenderDecal)
            {
                this.fixedAnchor = fixedAnchor;
                this.resizeMask = resizeMask;
                initSize = decal.baseImageElement.size;
                rotationAngle = decal.baseImageElement.rotation;
                rotation = Quaternion.AngleAxis(rotationAngle, Vector3.forward);
                fixedLogicalPoint = decal.GetLogicalPoint(fixedAnchor);
            }

            protected override void HandleDragProjected(PointerEventData data)
            {
                Vector2 pointerLogical = ScreenToInteractionLogical(data);
                // The pointer is expressed in element-local axes relative to the fixed point by
                // undoing the element's rotation.
                Vector2 pointerInElementLocal = (Vector2) (Quaternion.AngleAxis(-rotationAngle, Vector3.forward) *
                                                           (pointerLogical - fixedLogicalPoint));
                Vector2 newSize = initSize;
                for (int i = 0; i < 2; i++)
                {
                    if (resizeMask[i] <= 0f)
                    {
                        continue;
                    }
                    // When the fixed point is on the max side, the dragged edge is in the negative
                    // direction, so the sign is flipped; a pointer past the fixed point gives a
                    // negative length, which the clamp raises to the minimum.
                    float signFactor = fixedAnchor[i] < 0.5f ? 1f : -1f;
                    float from = pointerInElementLocal[i] * signFactor;
                    newSize[i] = Mathf.Clamp(from, Defaults.ImageEditorSpriteSizeMin[i],
                        Defaults.ImageEditorSpriteSizeMax[i]);
                }

                // Keeps the fixed anchor point of the element at its logical position.
                Vector2 localCenterOffset = Vector2.Scale(fixedAnchor - Vector2.one * 0.5f, newSize);
                decal.baseImageElement.size = newSize;
                // For example, right handle, fixed point (150,100) and pointer (270,110): the
                // local point is (120,10), so the width is 120 and the offset is (-60,0), giving
                // position (210,100) with the left edge still at 150.
                decal.baseImageElement.position = fixedLogicalPoint - (Vector2) (rotation * localCenterOffset);
            }
        }

        /// <summary>
        /// Rotates around the element's logical centre, captured at Down. Angles come from
        /// SignedAngle, which is counterclockwise-positive like AngleAxis about forward. For
        /// example, a pointer moving from straight above to straight left adds 90 degrees.
        /// </summary>
        private class ProjectedRotateTask : ProjectedHandleTask
        {
            private Vector2 centerLogical;
            private float initElementRotation;
            private float initPointerAngle;

            public ProjectedRotateTask(Decal decal, PointerEventData data, Action synchronizeRenderDecal)
                : base(decal, new[] {data.pointerId}, synchronizeRenderDecal)
            {
                centerLogical = decal.baseImageElement.position;
                initElementRotation = decal.baseImageElement.rotation;
                initPointerAngle = GetAngle(ScreenToInteractionLogical(data));
            }

            protected override void HandleDragProjected(PointerEventData data)
            {
                float pointerAngle = GetAngle(ScreenToInteractionLogical(data)) - initPointerAngle;
                decal.baseImageElement.rotation = NormalizeAngle(initElementRotation + pointerAngle);
            }

            private float GetAngle(Vector2 pointerLogical)
            {
                Vector2 direction = pointerLogical - centerLogical;
                // Too close to the centre, a direction angle is unreliable, so the starting angle
                // is returned and the rotation does not change; in the constructor that value is
                // still 0.
                if (direction.sqrMagnitude < 0.0001f)
                {
                    return initPointerAngle;
                }
                return Vector2.SignedAngle(Vector2.up, direction);
            }

            /// <summary>
            /// Wraps into -180..180. For example, 190 becomes -170 and -200 becomes 160.
            /// </summary>
            private static float NormalizeAngle(float angle)
            {
                while (angle > 180f)
                {
                    angle -= 360f;
                }
                while (angle < -180f)
                {
                    angle += 360f;
                }
                return angle;
            }
        }

        #endregion

    }
}
