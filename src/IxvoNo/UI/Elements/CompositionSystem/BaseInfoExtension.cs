/*
 * Gives UI extension components lazy access to the nearest BaseInfoRoot on their own object or a
 * parent. The root is looked up on first use and cached afterwards.
 */
using System;
using IxvoNo.FenleLin.UI;
using IxvoNo.DTS.Enums;
using UnityEngine;
using Object = System.Object;

namespace IxvoNo.UI.Elements.CompositionSystem
{
    public abstract class BaseInfoExtension : ElementBase
    {
        private BaseInfoRoot infoRoot;

        protected new BaseInfoRoot InfoRoot
        {
            get
            {
                if (infoRoot == null)
                    infoRoot = GetComponentInParent<BaseInfoRoot>();
                return infoRoot;
            }
        }
    }
}
