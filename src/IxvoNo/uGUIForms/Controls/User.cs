/*
 * Shows a user avatar with an optional display name and a settings cog. Initialize starts with an
 * empty image and label, applies user data if given, and sizes the layout. UpdateUserData loads
 * the avatar asynchronously and lays out the name.
 */
using System;
using UnityEngine;
using IxvoNo.DTS;
using IxvoNo.Root;
using IxvoNo.Utility;
using TMPro;
using UnityEngine.UI;
using IxvoNo.DTS.Enums;

namespace IxvoNo.uGUIForms.Controls
{
    public class User : BaseImage
    {
        public RectTransform rectContainer;
        public TMP_Text nameText;
        public GameObject cog;
        public LayoutElement layoutElement;

        public void Initialize(UserInfoLight? userData, bool isSignUpForm, Action onClick = null)
        {
            Initialize((Texture2D)null, onClick);

            SetLabel(LocalizationKey.IDS_USER_LABEL);

            if (userData.HasValue)
            {
                UpdateUserData(userData.Value);
            }

            // The cog starts hidden; only SetCogActive shows it.
            cog.SetActive(false);
            layoutElement.minHeight = isSignUpForm ? 200 : 260;
            layoutElement.minWidth = isSignUpForm ? 200 : 260;
        }

        public void SetCogActive(bool value)
        {
            cog.SetActive(value);
        }

        public void UpdateUserData(UserInfoLight userData)
        {
            Root.Root.Data.Images.Get((Guid)userData.avatarId).Done((img) =>
            {
                // The load can finish after this control is destroyed; Unity's boolean check on
                // this skips the update in that case.
                if (this)
                {
                    SetImage(img.Texture);
                }
            }).Fail(() =>
            {
                // A failed load falls back to the generic avatar from the global config.
                if (this)
                {
                    SetImage(Root.Root.GlobalConfig.genericUserAvatar);
                }
            });

            if (string.IsNullOrEmpty(userData.displayName))
            {
                nameText.gameObject.SetActive(false);
                // With no name, the image container fills its parent. With a name, its bottom edge
                // is raised by the name text's height so the two do not overlap.
                rectContainer.offsetMin = Vector2.zero;
                rectContainer.offsetMax = Vector2.zero;
            }
            else
            {
                nameText.gameObject.SetActive(true);
                nameText.text = userData.displayName;

                rectContainer.offsetMin = new Vector2(0, nameText.rectTransform.sizeDelta.y);
                rectContainer.offsetMax = Vector2.zero;
            }
        }
    }
}
