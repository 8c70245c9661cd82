/*
 * Base class for popup messages shown on the PopupMessages layer. Both initializers build a
 * one-column popup with a canvas scaler, then add a dialogue text whose localized label comes from
 * the key and its arguments. Subclasses add their own controls to Layout.panel afterwards.
 */
using IxvoNo.Common.Promises;
using IxvoNo.Data.Enums;
using IxvoNo.DTS.Enums;
using IxvoNo.uGUIForms.Controls;
using IxvoNo.uGUIForms.Layouts;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.uGUIForms
{
	public abstract class MessageBase : Base
	{
		public override UILayers myUILayer => UILayers.PopupMessages;

		protected OneColumnPopup Layout { get; private set; }

		protected DialogueText dialogueText;

		protected void CreateLayout()
		{
			Layout = CreateLayout<OneColumnPopup>();
			AttachCanvasScaler();
		}

		public void Initialize(LocalizationKey message, string messageArguments = null, float minWidth = 400)
		{
			CreateLayout();
			// With width expansion off, children keep their own width, so the text's minWidth sets
			// how wide the popup is.
			Layout.panel.childForceExpandWidth = false;
			dialogueText = InstantiateControl<DialogueText>(Layout.panel.transform);
			dialogueText.GetComponent<LayoutElement>().minWidth = minWidth;
			dialogueText.SetLabel(message, messageArguments);
		}

		public void InitializeNew(LocalizationKey message, params object[] args)
		{
			CreateLayout();
			Layout.panel.childForceExpandWidth = false;
			dialogueText = InstantiateControl<DialogueText>(Layout.panel.transform);
			// The width is fixed at 400, which matches Initialize's default.
			dialogueText.GetComponent<LayoutElement>().minWidth = 400;
			dialogueText.SetLabel(message, args);
		}
	}
}
