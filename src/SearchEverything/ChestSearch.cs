/*
 * Adds a search box to the open container panel and dims the inventory slots whose items don't
 * match the typed words. Update creates the field on first use and hides the container name while
 * the box is shown. It also clears the search and resets the placeholder whenever a different
 * container opens. Typing parses the text into s_words, which Apply reads after the player or
 * container grid refreshes. Grids it dimmed are remembered in s_faded so they can be restored once
 * the search is cleared.
 */
using System;
using System.Collections.Generic;
using GUIFramework;
using HarmonyLib;
using TMPro;
using UnityEngine;
using Object = UnityEngine.Object;

namespace SearchEverything
{
    internal static class ChestSearch
    {
        private static GuiInputField s_field;
        private static Container s_container;
        private static string[] s_words = Array.Empty<string>();
        /// <summary>
        /// Records whether ShowName last hid the name, so SetActive is only called when the state
        /// actually changes.
        /// </summary>
        private static bool s_nameHidden;
        /// <summary>
        /// Lets Apply skip grids it never dimmed when no search is active, while still restoring
        /// the grids it did dim.
        /// </summary>
        private static readonly HashSet<InventoryGrid> s_faded = new HashSet<InventoryGrid>();

        public static void Update(InventoryGui gui)
        {
            if (!Settings.ChestSearch.Value || !gui.IsContainerOpen())
            {
                if (s_field && s_field.gameObject.activeSelf) { Clear(); s_field.gameObject.SetActive(false); }
                ShowName(gui, true);
                // Forgetting the container makes reopening the same chest count as a switch, which
                // clears the old search.
                s_container = null;
                return;
            }

            if (!s_field)
            {
                s_field = SearchField.Create(gui.m_container, "SearchEverything_ChestSearch", "");
                if (!s_field) return;
                SearchField.Place((RectTransform)s_field.transform, new Vector2(0.5f, 1f), new Vector2(0.5f, 0.5f),
                                  new Vector2(0, -19f), new Vector2(270, 31));
                SearchField.Fit(s_field, 18f);
                s_field.onValueChanged.AddListener(text => s_words = Matcher.Parse(text));
                SearchField.LogLayout("Chest search box", (RectTransform)s_field.transform);
            }
            if (!s_field.gameObject.activeSelf) s_field.gameObject.SetActive(true);

            ShowName(gui, false);

            if (gui.m_currentContainer != s_container)
            {
                s_container = gui.m_currentContainer;
                Clear();
                var name = s_container ? Matcher.Localize(s_container.GetInventory().GetName()) : "";
                // With an empty name, Trim drops the trailing space and the placeholder becomes
                // "Search".
                SearchField.SetPlaceholder(s_field, ("Search " + name).Trim());
            }
        }

        public static void Clear()
        {
            s_words = Array.Empty<string>();
            if (s_field && s_field.text.Length > 0) s_field.SetTextWithoutNotify("");
        }

        private static void ShowName(InventoryGui gui, bool show)
        {
            // Returns when the name is already in the requested state; for example, show false
            // with s_nameHidden true.
            if (!gui.m_containerName || s_nameHidden == !show) return;
            gui.m_containerName.gameObject.SetActive(show);
            s_nameHidden = !show;
        }

        public static void Apply(InventoryGrid grid)
        {
            var active = s_words.Length > 0;
            if (!active && !s_faded.Contains(grid)) return;

            var opacity = Settings.DimOpacity.Value;
            // Every slot is dimmed first, then the loop below lifts matching items back to 1; with
            // no words, all slots return to 1.
            foreach (var element in grid.m_elements) SetAlpha(element, active ? opacity : 1f);

            if (active)
            {
                foreach (var item in grid.m_inventory.GetAllItems())
                    if (Matcher.Matches(item, s_words))
                    {
                        var element = grid.GetElement(item.m_gridPos.x, item.m_gridPos.y,
                                                      grid.m_inventory.GetWidth());
                        // GetElement can yield no element for a position, so it is checked before
                        // use.
                        if (element) SetAlpha(element, 1f);
                    }
                s_faded.Add(grid);
            }
            else s_faded.Remove(grid);
        }

        private static void SetAlpha(InventoryElement element, float alpha)
        {
            var group = element.GetComponent<CanvasGroup>();
            if (!group)
            {
                // With no CanvasGroup the slot is already opaque, so no component is added just to
                // set 1.
                if (alpha >= 1f) return;
                group = element.gameObject.AddComponent<CanvasGroup>();
            }
            group.alpha = alpha;
        }
    }

    [HarmonyPatch(typeof(InventoryGrid), "UpdateGui")]
    internal static class InventoryGridUpdateGuiPatch
    {
        private static void Postfix(InventoryGrid __instance)
        {
            var gui = InventoryGui.instance;
            // Only the player and container grids are filtered.
            if (gui && (__instance == gui.m_playerGrid || __instance == gui.m_containerGrid))
                ChestSearch.Apply(__instance);
        }

        private static Exception Finalizer(Exception __exception)
            => ValheimMods.Shared.PatchGuard.Contain(__exception, "the chest search");
    }
}
