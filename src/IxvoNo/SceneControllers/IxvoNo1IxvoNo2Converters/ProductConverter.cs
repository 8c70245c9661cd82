/*
 * Adds a ProductController beside every Product in a prefab hierarchy and fills it from sibling
 * components on the same GameObject. Each optional sibling is probed with TryGetComponent. When
 * one is absent, a fixed fallback is used: a null alternate collider, a snap angle of 1, and no
 * transform visual suppression. A jump flag marked as a user option also gains a switcher
 * component whose default and current value start out equal.
 */
using ProductCreator.Runtime.Shared.Components;
using ProductCreator.Runtime.Shared.Options;
using UnityEngine;

namespace IxvoNo.SceneControllers.IxvoNo1IxvoNo2Converters
{
    internal static class ProductConverter
    {
        [IxvoNo2ToIxvoNo1]
        internal static void IxvoNo2ToIxvoNo1(ref GameObject prefab)
        {
            var allProducts = prefab.GetComponentsInChildren<Product>(true);
            foreach (var product in allProducts)
            {
                var productController = product.gameObject.AddComponent<ProductController>();
                productController.ID = product.id.ToString();

                // GetComponent looks only at the product's own GameObject, so the ProductThumbnail
                // is read from that object and not from its children.
                var thumbnail = product.GetComponent<ProductThumbnail>();
                productController.UIThumbnailImage = thumbnail.thumbnail;

                if (product.TryGetComponent<ThingsJumpOnMe>(out var thingsJumpOnMe))
                {
                    // The controller always receives the source default; the switcher below is
                    // added only when the flag is a user option.
                    productController.ThingsJumpOnMe = thingsJumpOnMe.defaultValue;

                    if (thingsJumpOnMe.isUserOption)
                    {
                        var thingsJumpOnMeSwitcher = product.gameObject.AddComponent<ProductControllerOptionThingsJumpOnMeSwitcher>();
                        thingsJumpOnMeSwitcher.ID = thingsJumpOnMe.optionId.ToString();
                        thingsJumpOnMeSwitcher.DefaultValue = thingsJumpOnMe.defaultValue;
                        // DefaultValue and ValueBool both take the source default, so the switcher
                        // starts in its default state.
                        thingsJumpOnMeSwitcher.ValueBool = thingsJumpOnMe.defaultValue;
                    }
                }

                if (product.TryGetComponent<SelfJumpOnThings>(out var selfJumpOnThings))
                {
                    productController.IJumpOnThings = selfJumpOnThings.defaultValue;

                    if (selfJumpOnThings.isUserOption)
                    {
                        var selfJumpOnThingsSwitcher = product.gameObject.AddComponent<ProductControllerOptionIJumpOnThingsSwitcher>();
                        selfJumpOnThingsSwitcher.ID = selfJumpOnThings.optionId.ToString();
                        selfJumpOnThingsSwitcher.DefaultValue = selfJumpOnThings.defaultValue;
                        selfJumpOnThingsSwitcher.ValueBool = selfJumpOnThings.defaultValue;
                    }
                }

                // With no CustomCollisionCollider on the object, the alternate collider is null.
                productController.AlternateCollider = product.TryGetComponent<CustomCollisionCollider>(out var customCollisionCollider) ?
                    customCollisionCollider.collider :
                    null;

                // With no CustomRotationSnapAngle on the object, the snap angle falls back to 1.
                productController.rotationSnapAngle = product.TryGetComponent<CustomRotationSnapAngle>(out var customRotationSnapAngle) ?
                    customRotationSnapAngle.snapAngle :
                    1;

                if (product.TryGetComponent<HideDuringTransform>(out var hideDuringTransform))
                {
                    // This call is made only when HideDuringTransform exists; the renderer list
                    // and the four hide flags are passed straight through.
                    productController.ConfigureTransformVisualSuppression(
                        hideDuringTransform.renderersToHide,
                        hideDuringTransform.hideOnSelection,
                        hideDuringTransform.hideOnMove,
                        hideDuringTransform.hideOnRotate,
                        hideDuringTransform.hideOnScale);
                }
            }
        }
    }
}
