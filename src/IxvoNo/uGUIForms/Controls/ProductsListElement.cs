/*
 * Fills one product tile with a name and a preview, and turns pointer events from its draggable
 * button into open, long-press drag and list-scrolling actions. When the global unit is meters or
 * feet, the shown name is fetched asynchronously in that unit; otherwise it is taken from the
 * product info. A long tap sets a flag that routes later drag and release events to the drag
 * callbacks until the release clears it.
 */
using System;
using static IxvoNo.DTS.ProductsList;
using IxvoNo.uGUIForms.Overrides;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using IxvoNo.Data.Enums;
using UnityEngine.EventSystems;
using UnityExtensions.Extensions;
using IxvoNo.Common;
using BelnoMex.Core;
using BelnoMex.Common;

namespace IxvoNo.uGUIForms.Controls {
    public class ProductsListElement : Base {
        private bool sentLongTap;

        protected override TMP_Text MainTextLabel => Name;

        public RawImage PreviewRawImage;
        public TMP_Text Name;
        public ButtonDraggable ButtonOpen;

        public void SetDataFromProduct(
            ProductInfo productInfo,
            Action onOpenProductCommand,
            Action onOpenProductWithDragCommand,
            Action<PointerEventTypes, PointerEventData> onDragProductButton,
            Action onDragFinishedCommand,
            ScrollRect scrollRect) {

            // Needs a current team id; the label changes only once the request's Done callback
            // runs.
            if ((BelnoMex.Core.MetaController.GetMeasurementUnit() == MeasurementUnits.Meters)) {
                Root.Root.Data.Products
                    .GetCustomizedName((Guid)Root.Root.Profile.CurrentTeamInfo.Value.id,
                        (Guid)productInfo.id, MeasurementUnit.m)
                    .Done((name) => {
                        SetLabel(name);
                    });
            }
            else if (BelnoMex.Core.MetaController.GetMeasurementUnit() == MeasurementUnits.Feet) {
                Root.Root.Data.Products
                    .GetCustomizedName((Guid)Root.Root.Profile.CurrentTeamInfo.Value.id,
                        (Guid)productInfo.id, MeasurementUnit.ft)
                    .Done((name) => {
                        SetLabel(name);
                    });
            }
            else {
                SetLabel(productInfo.name);
            }

            // Assignment replaces any handler set by an earlier call, so calling this again does
            // not stack handlers.
            ButtonOpen.onEvent = (eType, eData) => {
                switch (eType) {
                    case PointerEventTypes.Click: {
                        onOpenProductCommand();
                        break;
                    }

                    case PointerEventTypes.LongTap: {
                        onOpenProductWithDragCommand();
                        sentLongTap = true;
                        break;
                    }

                    // A release after a long tap sends the final Up to the drag callback, clears
                    // the flag, then signals the end of the drag; a release without a long tap
                    // does nothing.
                    case PointerEventTypes.Up: {
                        if (sentLongTap) {
                            onDragProductButton(eType, eData);
                            sentLongTap = false;
                            onDragFinishedCommand();
                        }

                        break;
                    }

                    // Drag-related events are forwarded to the scroll rect so the list still
                    // scrolls when a gesture starts on this button.
                    case PointerEventTypes.BeginDrag: {
                        ExecuteEvents.Execute(
                            scrollRect.gameObject, eData, ExecuteEvents.beginDragHandler);
                        break;
                    }

                    case PointerEventTypes.Drag: {
                        ExecuteEvents.Execute(
                            scrollRect.gameObject, eData, ExecuteEvents.dragHandler);

                        // During a long-tap drag the same event also goes to the drag callback, so
                        // both the list and the dragged product receive it.
                        if (sentLongTap) {
                            onDragProductButton(eType, eData);
                        }

                        break;
                    }

                    case PointerEventTypes.EndDrag: {
                        ExecuteEvents.Execute(
                            scrollRect.gameObject, eData, ExecuteEvents.endDragHandler);
                        break;
                    }

                    case PointerEventTypes.Scroll: {
                        ExecuteEvents.Execute(
                            scrollRect.gameObject, eData, ExecuteEvents.scrollHandler);
                        break;
                    }
                }
            };
        }

        public void SetProductImage(Texture2D image) {
            PreviewRawImage.SetTexture(image);
        }
    }
}
