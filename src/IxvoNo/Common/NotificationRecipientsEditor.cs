// The panel that edits the notification e-mail lists (NotificationRecipients.Entries): loads each setting, checks the addresses, saves them back.
using System;
using System.Collections.Generic;
using IxvoNo.Common.Promises;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoNo.Common
{
    /// <summary>
    /// Builds the whole panel in code at runtime; closing destroys the root object, and with it
    /// every child the panel created.
    /// </summary>
    public static class NotificationRecipientsEditor
    {
        /// <summary>
        /// Height in pixels of a label and input pair; each row, label or input, takes half of it,
        /// 35 pixels.
        /// </summary>
        private const int RowHeight = 70;

        /// <summary>Shows the panel over everything; onClose runs when it is closed (after saving or cancelling).</summary>
        public static void Open(Action onClose)
        {
            var root = new GameObject("NotificationRecipientsEditor");
            var canvas = root.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // short.MaxValue is the highest sorting order, so the overlay draws above canvases
            // with a lower order.
            canvas.sortingOrder = short.MaxValue;
            root.AddComponent<CanvasScaler>();
            root.AddComponent<GraphicRaycaster>();

            var panel = CreateChild<Image>(root.transform, "Panel", Vector2.zero, Vector2.one, Vector2.zero);
            panel.color = new Color(0f, 0f, 0f, 0.85f);

            // The status line sits below every entry: with N entries, rows 0 to 2N-1 hold labels
            // and inputs, so it takes row 2N+1 and leaves row 2N empty.
            var status = CreateText(panel.transform, "Status", "", 0, NotificationRecipients.Entries.Length * 2 + 1);
            var inputs = new List<InputField>();
            for (int i = 0; i < NotificationRecipients.Entries.Length; i++)
            {
                NotificationRecipients.Entry entry = NotificationRecipients.Entries[i];
                // Row 2i holds the label with the help text below it in smaller type; rich text is
                // on, so the size tag applies.
                CreateText(panel.transform, entry.key + " label", entry.label + "\n<size=14>" + entry.help + "</size>", 0, i * 2);
                // The input spans 5% to 95% of the width; PlaceRow then pins it to row 2i+1,
                // counted from the top.
                var input = CreateChild<InputField>(panel.transform, entry.key, new Vector2(0.05f, 0f), new Vector2(0.95f, 0f), Vector2.zero);
                PlaceRow(input.GetComponent<RectTransform>(), i * 2 + 1);
                // Row -1 leaves the text filling its input instead of placing it in a row.
                input.textComponent = CreateText(input.transform, "Text", "", 0, -1);
                input.contentType = InputField.ContentType.EmailAddress;
                // inputs keeps the order of Entries, and the Save handler relies on this to pair
                // each field with its entry by index.
                inputs.Add(input);

                // Loading is asynchronous: the check on input skips the write if the panel was
                // destroyed before the value arrived, and a failed read is only logged, leaving
                // the field empty.
                Load(entry).Done(value => { if (input) input.text = value; })
                    .Fail(ex => LogHelper.Collector.LogWarning(null, $"notification list {entry.key} not read: {ex.Message}"));
            }

            // Shared by Cancel and by a successful save, so onClose runs only after the panel's
            // objects are destroyed.
            Action close = () =>
            {
                UnityEngine.Object.Destroy(root);
                onClose?.Invoke();
            };

            CreateButton(panel.transform, "Cancel", new Vector2(0.55f, 0.02f), close);
            // Fields are checked and saved in order; an invalid non-empty list shows a message and
            // returns, so no save starts for that field or any later one.
            CreateButton(panel.transform, "Save", new Vector2(0.05f, 0.02f), () =>
            {
                var saves = new List<IPromise>();
                for (int i = 0; i < inputs.Count; i++)
                {
                    NotificationRecipients.Entry entry = NotificationRecipients.Entries[i];
                    // A value that is empty after normalising is allowed and saved as empty; only
                    // non-empty text must form a valid list.
                    string value = NotificationRecipients.Normalize(inputs[i].text);
                    if (value.Length > 0 && !NotificationRecipients.IsValidList(value))
                    {
                        status.text = $"\"{entry.label}\": not a comma separated list of e-mail addresses";
                        return;
                    }
                    // The field is updated to show the normalised text that is stored.
                    inputs[i].text = value;
                    saves.Add(Save(entry, value));
                }

                status.text = "saving...";
                // The panel closes only when every save resolved; if any failed, it stays open and
                // shows the first failure once all saves have settled.
                Deferred.All(saves).Done(close).Fail(ex => status.text = "not saved: " + ex.Message);
            });
        }

        /// <summary>
        /// Reads the setting from private or shared storage as the entry says and resolves with the
        /// normalised list; for JSON-default entries it resolves with the text TryReadJsonDefault
        /// extracts, or rejects with FormatException when that fails.
        /// </summary>
        private static IPromise<string> Load(NotificationRecipients.Entry entry)
        {
            var result = Deferred<string>.GetFromPool();
            IPromise<string> stored = entry.isPrivate
                ? Root.Root.Data.Settings.GetPrivate(entry.key)
                : Root.Root.Data.Settings.GetShared(entry.key);
            // A failed read rejects the result with the same exception.
            stored.Done(value =>
                {
                    if (!entry.isJsonDefault)
                        result.Resolve(NotificationRecipients.Normalize(value));
                    else if (NotificationRecipients.TryReadJsonDefault(value, out string recipients))
                        result.Resolve(NotificationRecipients.Normalize(recipients));
                    else
                        result.Reject(new FormatException("the stored list holds more than its \"default\" entry"));
                })
                .Fail(ex => result.Reject(ex));
            return result;
        }

        private static IPromise Save(NotificationRecipients.Entry entry, string value)
        {
            // Entries that Load reads as JSON are written through WriteJsonDefault; all others
            // store the plain normalised list.
            string stored = entry.isJsonDefault ? NotificationRecipients.WriteJsonDefault(value) : value;
            return entry.isPrivate
                ? Root.Root.Data.Settings.SetPrivate(entry.key, stored)
                : Root.Root.Data.Settings.SetShared(entry.key, stored);
        }

        /// <summary>
        /// Creates a named UI object under parent, keeping its local values rather than its world
        /// position (false). It is anchored between anchorMin and anchorMax, with size as the extra
        /// size beyond the anchors and no offset, and T is added to it.
        /// </summary>
        private static T CreateChild<T>(Transform parent, string name, Vector2 anchorMin, Vector2 anchorMax, Vector2 size) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            var rect = go.GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.sizeDelta = size;
            rect.anchoredPosition = Vector2.zero;
            return go.AddComponent<T>();
        }

        /// <summary>
        /// Pins rect to the top edge with a height of half a RowHeight (35 pixels); row r starts 20
        /// + 35r pixels below the top, so row 3 sits at -125.
        /// </summary>
        private static void PlaceRow(RectTransform rect, int row)
        {
            rect.anchorMin = new Vector2(rect.anchorMin.x, 1f);
            rect.anchorMax = new Vector2(rect.anchorMax.x, 1f);
            rect.pivot = new Vector2(0.5f, 1f);
            rect.sizeDelta = new Vector2(rect.sizeDelta.x, RowHeight * 0.5f);
            rect.anchoredPosition = new Vector2(0f, -20f - row * RowHeight * 0.5f);
        }

        /// <summary>
        /// The font size is 18 plus fontSizeOffset, so 2 gives 20 for button labels; a row below 0
        /// leaves the text stretched over 90% of the parent's width and its full height.
        /// </summary>
        private static Text CreateText(Transform parent, string name, string content, int fontSizeOffset, int row)
        {
            var text = CreateChild<Text>(parent, name, new Vector2(0.05f, 0f), new Vector2(0.95f, 1f), Vector2.zero);
            if (row >= 0)
                PlaceRow(text.GetComponent<RectTransform>(), row);
            text.text = content;
            text.fontSize = 18 + fontSizeOffset;
            text.supportRichText = true;
            text.color = Color.white;
            return text;
        }

        private static void CreateButton(Transform parent, string label, Vector2 anchorMin, Action onClick)
        {
            // Each button takes 40% of the width and 6% of the height from anchorMin, so Save
            // spans x 0.05 to 0.45 and Cancel 0.55 to 0.95, both at y 0.02 to 0.08.
            var image = CreateChild<Image>(parent, label, anchorMin, anchorMin + new Vector2(0.4f, 0.06f), Vector2.zero);
            image.color = new Color(0.25f, 0.25f, 0.3f, 1f);
            var button = image.gameObject.AddComponent<Button>();
            button.onClick.AddListener(() => onClick());
            var text = CreateText(image.transform, "Label", label, 2, -1);
            text.alignment = TextAnchor.MiddleCenter;
        }
    }
}
