using UnityEngine;
using ValheimMods.Shared;

namespace SearchEverything;

/// <summary>
/// Whether one of this mod's hotkeys was pressed, and whether the player is
/// typing somewhere.
/// </summary>
internal static class SearchKeys
{
    public static bool OurKeyPressed()
    {
        // The dismiss key counts only while a marker exists, so it is otherwise left to the game.
        return (Settings.Finder.Value && Hotkeys.Pressed(Settings.FinderKey)) ||
               (Markers.Count > 0 && Hotkeys.Pressed(Settings.DismissKey));
    }

    public static bool IsTyping()
    {
        // Covers this mod's boxes, the game's text inputs and the build menu's search box.
        return InputGuard.Active || Hotkeys.IsTyping() ||
               (Hud.instance && Hud.instance.m_buildUi.SearchFieldFocused);
    }

    /// <summary>
    /// GetKeyDown without the game's input guard.
    /// </summary>
    public static bool Down(KeyCode key)
    {
        // The false argument skips the game's own input blocking, so keys are read even when the
        // game would ignore them.
        return ZInput.GetKeyDown(key, false);
    }
}
