using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace ValheimMods.Shared;

internal static class Hotkeys
{
    private static readonly KeyCode[] s_modifierKeys =
        [KeyCode.LeftControl, KeyCode.RightControl, KeyCode.LeftShift, KeyCode.RightShift, KeyCode.LeftAlt, KeyCode.RightAlt];

    /// <summary>
    /// The chord's main key went down and exactly its modifiers are down: unlike
    /// KeyboardShortcut.IsDown, Ctrl+Shift+K doesn't also report Shift+K.
    /// </summary>
    public static bool Pressed(ConfigEntry<KeyboardShortcut> entry)
    {
        var shortcut = entry.Value;
        // The false argument reads keys past the game's input blocking; a shortcut with no main
        // key never fires.
        if (shortcut.MainKey == KeyCode.None || !ZInput.GetKeyDown(shortcut.MainKey, false))
        {
            return false;
        }

        // Every listed modifier has to be held.
        List<KeyCode> modifiers = shortcut.Modifiers.ToList();
        if (modifiers.Any(key => !ZInput.GetKey(key, false)))
        {
            return false;
        }

        // No other modifier key may be held, so Ctrl+Shift+K does not also count as Ctrl+K.
        return !s_modifierKeys.Any(key => !modifiers.Contains(key) && ZInput.GetKey(key, false));
    }

    /// <summary>
    /// The chord's main key and all its modifiers are held.
    /// </summary>
    public static bool Held(ConfigEntry<KeyboardShortcut> entry)
    {
        var shortcut = entry.Value;
        if (shortcut.MainKey != KeyCode.None && ZInput.GetKey(shortcut.MainKey, false))
        {
            // Unlike Pressed, this ignores extra held modifiers and checks holding rather than the
            // press.
            return shortcut.Modifiers.All(key => ZInput.GetKey(key, false));
        }

        return false;
    }

    /// <summary>
    /// Whether the player is typing or in a menu: the console, a text prompt,
    /// the menu, a map pin's text or the chat.
    /// </summary>
    public static bool IsTyping()
    {
        return Console.IsVisible() || TextInput.IsVisible() || Menu.IsVisible() ||
               Minimap.InTextInput() || (Chat.instance && Chat.instance.HasFocus());
    }
}
