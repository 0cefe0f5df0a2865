/*
 * BepInEx entry point: it binds the settings, applies every Harmony patch, and only then adds the
 * Finder and Markers components. The postfix refreshes the recipe box, chest box and finder button
 * after each inventory screen update.
 */
using BepInEx;
using HarmonyLib;
using System;
using ValheimMods.Shared;

namespace SearchEverything
{
    [BepInPlugin(MyPluginInfo.PLUGIN_GUID, MyPluginInfo.PLUGIN_NAME, MyPluginInfo.PLUGIN_VERSION)]
    public class Plugin : BaseUnityPlugin
    {
        private void Awake()
        {
            Settings.Bind(Config);
            // When PatchAll reports failure, Finder and Markers are never added, so neither runs
            // without its patches.
            if (!SafePatching.PatchAll(new Harmony(MyPluginInfo.PLUGIN_GUID), Logger)) return;

            gameObject.AddComponent<Finder>();
            gameObject.AddComponent<Markers>();
            Logger.LogInfo($"{ModInfo.Name} {ModInfo.Version} loaded");
        }
    }

    // Keeps the search boxes and the finder button up to date while the inventory screen is open.
    [HarmonyPatch(typeof(InventoryGui), "Update")]
    internal static class InventoryGuiUpdatePostfix
    {
        private static void Postfix(InventoryGui __instance)
        {
            if (!InventoryGui.IsVisible() || !Player.m_localPlayer) return;
            RecipeSearch.Update(__instance);
            ChestSearch.Update(__instance);
            InventoryButton.Update(__instance);
        }

        private static Exception? Finalizer(Exception __exception) =>
            PatchGuard.Contain(__exception, "the search boxes");
    }
}
