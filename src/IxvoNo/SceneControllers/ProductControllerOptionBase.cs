/*
 * Keeps a product option's value as a string and applies it to the scene on a later frame.
 * Assigning Value only records a pending string, and the next Update passes it to the subclass's
 * SetValue, then runs any callbacks that were waiting for it. Subclasses decide the string
 * encoding through GetValue and SetValue, and can react to product scale changes through
 * ProductScaleChanged.
 */
namespace IxvoNo.SceneControllers
{
    using System.Collections.Generic;
    using UnityEngine;
    using IxvoNo.Interfaces.Products.Options;
    using IxvoNo.Interfaces.Products;
    using ProductCreator.Runtime.Shared;
    using System;
    [AddComponentMenu("")]
    public abstract class ProductControllerOptionBase : MonoBehaviour, IBaseOption
    {
        [Readonly]
        public string ID;

        /// <summary>
        /// Callbacks from ExecuteWhenValueSetted that arrive while a value is pending; Update runs
        /// them in the order they were added.
        /// </summary>
        private List<Action> executeListAfterValueSet = new List<Action>();

        public string GetOptionId()
        {
            return ID;
        }

        /// <summary>
        /// Starts true, so the first Update always calls SetValue, with null if Value was never
        /// assigned.
        /// </summary>
        private bool needToSetValue = true;


        public ProductController ProductController { get; private set; }

        public IProduct_old Product { get { return ProductController; } }

        private string valueToSet;

        public bool HasUnsetValue { get { return needToSetValue; } }

        private bool initValueSetted = false;

        public void ExecuteWhenValueSetted(Action a)
        {
            if (needToSetValue == false)
            {
                a();
            }
            else
            {
                executeListAfterValueSet.Add(a);
            }
        }

        public string Value
        {
            get
            {
                if (needToSetValue == true)
                {
                    // While a write is pending, the string waiting to be applied is returned, so a
                    // read straight after a write gives the same string back.
                    return valueToSet;
                }
                else
                {
                    return GetValue();
                }
            }
            set
            {
                valueToSet = value;
                needToSetValue = true;
            }
        }



        protected abstract string GetValue();


        protected abstract void SetValue(string newValue);

        protected virtual void Awake()
        {
            ProductController = GetComponent<ProductController>();
        }

        protected virtual void Update()
        {
            if (needToSetValue == true)
            {
                // SetValue is skipped when the pending string equals the current one, except on
                // the first application, which always runs.
                if (valueToSet != GetValue() || initValueSetted == false)
                {
                    SetValue(valueToSet);
                    initValueSetted = true;
                }
                needToSetValue = false;
                valueToSet = null;
            }
            // The count is checked again on each pass, so callbacks added while this loop runs are
            // run in the same Update.
            while (executeListAfterValueSet.Count > 0)
            {
                Action a = executeListAfterValueSet[0];
                executeListAfterValueSet.RemoveAt(0);
                a();
            }
        }

        public virtual void ProductScaleChanged(Vector3 newScale)
        {

        }

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor, so each option
        /// gets a new GUID as its ID.
        /// </summary>
        private void Reset()
        {
            ID = System.Guid.NewGuid().ToString();
        }
    }
}
