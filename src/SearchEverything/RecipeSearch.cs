using System;
using UnityEngine;

namespace SearchEverything
{
    // Search box over the crafting panel that filters the recipe list.
    internal static class RecipeSearch
    {
        private static GUIFramework.GuiInputField? s_field;
        private static string[] s_words = Array.Empty<string>();

        // Empty when there is nothing to filter by.
        public static string[] Words => s_words;

        public static void Update(InventoryGui gui)
        {
            if (!Settings.RecipeSearch.Value)
            {
                // Turning the setting off drops the filter and redraws the list if it was filtering.
                if (s_field && s_field!.gameObject.activeSelf)
                {
                    // Checked before Clear empties the words, so the panel is redrawn only if a
                    // filter was in effect.
                    var filtered = s_words.Length != 0;
                    Clear();
                    s_field!.gameObject.SetActive(false);
                    if (filtered) gui.UpdateCraftingPanel(false);
                }
                return;
            }

            if (!s_field)
            {
                s_field = SearchField.Create(gui.m_crafting, "SearchEverything_RecipeSearch",
                    "Search recipes");
                // Creation can fail, and is retried next frame.
                if (!s_field) return;
                // Top-right of the crafting panel.
                SearchField.Place(s_field.transform as RectTransform, new Vector2(1, 1), new Vector2(1, 1),
                    new Vector2(-10, -69), new Vector2(296, 31));
                SearchField.Fit(s_field, 18f);
                s_field!.onValueChanged.AddListener((string text) =>
                {
                    s_words = Matcher.Parse(text);
                    // Redraws at once so results follow each keystroke.
                    if (InventoryGui.instance && InventoryGui.IsVisible())
                        InventoryGui.instance!.UpdateCraftingPanel(false);
                });
                SearchField.LogLayout("Recipe search box", s_field.transform as RectTransform);
            }
            if (!s_field!.gameObject.activeSelf) s_field.gameObject.SetActive(true);
        }

        // Drops the query without redrawing the list.
        public static void Clear()
        {
            s_words = Array.Empty<string>();
            // Setting text without notify avoids the listener, which would redraw the crafting
            // panel.
            if (s_field && s_field!.text.Length > 0) s_field.SetTextWithoutNotify("");
        }
    }
}
