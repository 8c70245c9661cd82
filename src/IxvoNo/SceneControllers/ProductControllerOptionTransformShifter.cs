/*
 * Moves one transform along a local direction in proportion to a numeric option value. Awake
 * records the transform's starting local position as the point for DefaultValue. ValueNumeric then
 * offsets from that point, and GetLocalPositionMin/Max compute the positions for MinValue and
 * MaxValue the same way.
 */
using System.ComponentModel;
using IxvoNo.DTS.Localization;
using IxvoNo.Interfaces.Products.Options;
using UnityEngine;
using IxvoNo.Helpers;
using UnityExtensions;

namespace IxvoNo.SceneControllers
{
    [AddComponentMenu("")]
    public class ProductControllerOptionTransformShifter : ProductControllerOptionBase
    {
        public LocalizationKeyKeeper NameKey;
        public float DefaultValue = 0.5f;
        public float MinValue;
        public float MaxValue = 1f;
        public Transform TransformToMove;
        public Vector3 LocalSpaceMoveDirection = Vector3.up;
        
        private Vector3 defaultLocalPosition;
        
        private float currentValue;

        protected override void Awake()
        {
            base.Awake();
            if (TransformToMove == null)
            {
                Debug.LogError("TransformShifter can't find transform to move. Product ID: " + ProductController.ID);
                // Without a target the component removes itself and returns before any position is
                // recorded.
                Destroy(this);
                return;
            }
            
            defaultLocalPosition = TransformToMove.localPosition;
            // Applying DefaultValue gives a zero offset, so the transform stays where it was.
            ValueNumeric = DefaultValue;
        }

        public float ValueNumeric
        {
            get => currentValue;
            set
            {
                currentValue = value;
                // Offset is (value - DefaultValue) along the normalized direction; e.g.
                // DefaultValue 0.5, value 0.8 and direction up move it 0.3 up. In this class
                // MinValue and MaxValue are used only by the two getters below.
                TransformToMove.localPosition = defaultLocalPosition + LocalSpaceMoveDirection.normalized * (currentValue - DefaultValue);
            }
        }

        internal Vector3 GetLocalPositionMin()
        {
            // With the defaults Min 0, Default 0.5 and Max 1, this is 0.5 below the starting
            // position, and the max is 0.5 above it.
            return defaultLocalPosition + LocalSpaceMoveDirection.normalized * (MinValue - DefaultValue);
        }

        internal Vector3 GetLocalPositionMax()
        {
            return defaultLocalPosition + LocalSpaceMoveDirection.normalized * (MaxValue - DefaultValue);
        }

        protected override string GetValue()
        {
            return Serializator.FloatToString(ValueNumeric);
        }

        protected override void SetValue(string newValue)
        {
            ValueNumeric = Serializator.TryStringToFloat(newValue, out float newValueFloat)
                ? newValueFloat
                : DefaultValue;
        }
    }
}
