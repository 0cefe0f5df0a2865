using System;
using UnityEngine;
using UnityEngine.UI;

namespace SearchEverything
{
    // Button on the inventory screen that opens the chest finder. It has its own setting, and it
    // leaves when the finder is disabled.
    internal static class InventoryButton
    {
        private static Button? s_button;
        private static EventHandler? s_keyChanged;

        public static void Update(InventoryGui gui)
        {
            // Either setting off hides the button without destroying it, so turning it back on
            // reuses it.
            if (!Settings.Finder.Value || !Settings.InventoryButton.Value)
            {
                if (s_button && s_button!.gameObject.activeSelf)
                    s_button.gameObject.SetActive(false);
                return;
            }

            // Create returns null when the take-all button is missing, and creation is then
            // retried next frame.
            if (!s_button) s_button = Create(gui);
            if (s_button && !s_button!.gameObject.activeSelf) s_button.gameObject.SetActive(true);
        }

        private static Button? Create(InventoryGui gui)
        {
            if (!gui.m_takeAllButton) return null;

            // Copy the take-all button so the new one matches the vanilla look.
            var gameObject = UnityEngine.Object.Instantiate(
                gui.m_takeAllButton!.gameObject, gui.m_player!, false);
            gameObject.name = "SearchEverything_FinderButton";

            // Removes the copied gamepad bindings and hints so the clone does not answer the
            // take-all button's gamepad key.
            foreach (var pad in gameObject.GetComponentsInChildren<UIGamePad>(true))
                UnityEngine.Object.DestroyImmediate(pad);
            foreach (Transform child in gameObject.transform)
            {
                if (child.name.StartsWith("gamepad_hint", StringComparison.Ordinal))
                    UnityEngine.Object.Destroy(child.gameObject);
            }
            // Localize would overwrite the label with the take-all text.
            foreach (var localize in gameObject.GetComponentsInChildren<Localize>(true))
                UnityEngine.Object.DestroyImmediate(localize);

            var button = gameObject.GetComponent<Button>();
            // A fresh event drops the copied take-all listener.
            button.onClick = new Button.ButtonClickedEvent();
            button.onClick.AddListener(() => { if (Finder.Instance) Finder.Instance!.Open(); });
            button.interactable = true;
            button.navigation = new Navigation { mode = Navigation.Mode.None };

            var text = gameObject.GetComponentInChildren<TMPro.TMP_Text>(true);
            if (text)
            {
                text.text = $"Search chests ({Settings.FinderKey.Value})";
                text.enableAutoSizing = true;
                text.fontSizeMin = 10;
                // Auto-sizing may shrink the label down to 10 but never grow it past the copied
                // size.
                text.fontSizeMax = text.fontSize;
            }

            // Just above the top-right corner of the player's inventory panel.
            SearchField.Place(gameObject.transform as RectTransform,
                new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 4), new Vector2(190, 32));
            SearchField.LogLayout("Nearby search button", gameObject.transform as RectTransform);

            // Keeps the label in step with a rebound finder key; the last button's handler is
            // removed first, so a rebuilt screen leaves only the new one.
            Settings.FinderKey.SettingChanged -= s_keyChanged;
            s_keyChanged = (_, _) =>
            {
                if (text) text!.text = $"Search chests ({Settings.FinderKey.Value})";
            };
            Settings.FinderKey.SettingChanged += s_keyChanged;
            return button;
        }
    }
}
