using GUIFramework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ValheimMods.Shared;
using GameObject = UnityEngine.GameObject;
using Object = UnityEngine.Object;

namespace SearchEverything;

/// <summary>
/// The game's own search box (the build menu's), copied with its graphics and
/// typing handling. The placeholder explains what the box searches.
/// </summary>
internal static class SearchField
{
    /// <summary>null when the build menu isn't available.</summary>
    public static GuiInputField? Create(Transform parent, string name, string placeholder)
    {
        // Unity objects compare false once destroyed, so the conditional checks Hud.instance by
        // its Unity truth value rather than for null.
        var source = Hud.instance ? Hud.instance.m_buildUi.m_searchField : null;
        if (!source)
        {
            ModInfo.Log.LogWarning("The build menu's search box wasn't found; search boxes are disabled");
            return null;
        }

        // Passing false keeps the copy's local layout values rather than its world position.
        GameObject clone = Object.Instantiate(source.gameObject, parent, false);
        clone.name = name;
        clone.SetActive(true);

        // the build menu's hint doesn't belong to the copy
        var hint = clone.transform.Find("SearchBarHint");
        if (hint)
        {
            hint.gameObject.SetActive(false);
        }

        // Searching with true also reaches inactive children, such as the hidden hint.
        foreach (Localize label in clone.GetComponentsInChildren<Localize>(true))
        {
            // the copy's texts are set here, not by the game's localization
            Object.DestroyImmediate(label);
        }

        var field = clone.GetComponent<GuiInputField>();
        // The clone carries the source's listeners; new, empty events detach it from the build
        // menu's search logic.
        field.onValueChanged = new TMP_InputField.OnChangeEvent();
        field.onSelect = new TMP_InputField.SelectionEvent();
        field.onDeselect = new TMP_InputField.SelectionEvent();
        field.onSubmit = new TMP_InputField.SubmitEvent();
        field.onEndEdit = new TMP_InputField.SubmitEvent();
        field.OnInputSubmit = new OnInputSubmitEvent();
        field.text = "";
        // With restore on, Escape would put back the text that was there when typing began instead
        // of keeping what was typed.
        field.restoreOriginalTextOnEscape = false;

        // the copy would keep the source's navigation links
        field.navigation = new Navigation { mode = Navigation.Mode.None };
        SetPlaceholder(field, placeholder);
        // Registering lets the rest of the mod see when the player is typing in this box.
        InputGuard.Register(field);
        return field;
    }

    // Pulls the text in from the frame and sets a fixed font size for the
    // typed text and the placeholder.
    public static void Fit(GuiInputField field, float fontSize)
    {
        if (field.textViewport)
        {
            // A 10-unit margin left and right, 2 top and bottom; offsetMax is negative to pull the
            // top-right corner inwards.
            field.textViewport.offsetMin = new Vector2(10f, 2f);
            field.textViewport.offsetMax = new Vector2(-10f, -2f);
        }

        foreach (TMP_Text? text in new[] { field.textComponent, field.placeholder as TMP_Text })
        {
            if (text)
            {
                // Auto sizing would override the fixed size set next.
                text.enableAutoSizing = false;
                text.fontSize = fontSize;
            }
        }

        // pointSize keeps the field's own size value in line with its text components.
        field.pointSize = fontSize;
    }

    public static void SetPlaceholder(GuiInputField field, string text)
    {
        if (field && field.placeholder is TMP_Text t)
        {
            t.text = text;
        }
    }

    /// <summary>
    /// Anchors, pivot, position and size of a box in one call.
    /// </summary>
    public static void Place(RectTransform rect, Vector2 anchor, Vector2 pivot, Vector2 position, Vector2 size)
    {
        rect.anchorMin = rect.anchorMax = anchor;
        rect.pivot = pivot;
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
    }

    /// <summary>
    /// Logs where a box sits, its parent and the parent's other active children:
    /// "rect x,y wxh anchored a,b anchors min-max pivot.."
    /// </summary>
    public static void LogLayout(string what, RectTransform? box)
    {
        // Does nothing unless the diagnostics setting is on or when no box is given.
        if (!Settings.LogLayout.Value || !box)
        {
            return;
        }

        ModInfo.Log.LogInfo(what + ": " + Describe(box));
        if (box.parent is RectTransform parent)
        {
            ModInfo.Log.LogInfo($"  in {parent.name}: " + Describe(parent));
            // Enumerating a transform yields its direct children only; each is cast to
            // RectTransform.
            foreach (RectTransform sibling in parent)
            {
                if (sibling != box && sibling.gameObject.activeSelf)
                {
                    ModInfo.Log.LogInfo($"    {sibling.name}: " + Describe(sibling));
                }
            }
        }
    }

    private static string Describe(RectTransform rect)
    {
        return $"rect {rect.rect.xMin:0},{rect.rect.yMin:0} {rect.rect.width:0}x{rect.rect.height:0}" +
               $" anchored {rect.anchoredPosition} " +
               $"anchors {rect.anchorMin}-{rect.anchorMax} pivot {rect.pivot}";
    }
}
