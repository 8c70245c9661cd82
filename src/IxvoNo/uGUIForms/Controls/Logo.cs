/*
 * An image control whose Initialize passes the texture and an optional click action, which may be
 * left null, straight to the BaseImage initializer.
 */
using System;
using IxvoNo.Data.Enums;
using UnityEngine;
using UnityEngine.UI;
using IxvoNo.uGUIForms.Overrides;
using UnityEngine.EventSystems;

namespace IxvoNo.uGUIForms.Controls
{
    //=== TYPES =========================================
    public class Logo : BaseImage
    {
        //=== METHODS ==================================
        public void Initialize(Texture2D texture, Action onClick = null)
        {
            base.Initialize(texture, onClick);
        }
    }
}
