using HarmonyLib;
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using UnityEngine;
using ValheimMods.Shared;

namespace SearchEverything
{
    // Stops Valheim responding to the mouse wheel while a window of ours is open, so scrolling the
    // search results does not also zoom the camera.
    [HarmonyPatch(typeof(GameCamera), "UpdateCamera")]
    internal static class UpdateCameraZoomPatch
    {
        /// <summary>
        /// Swaps every call to the mouse wheel read for ScrollWheel, keeping labels and exception
        /// blocks so jumps into the replaced call still land.
        /// </summary>
        private static IEnumerable<CodeInstruction> Transpiler(
            IEnumerable<CodeInstruction> instructions)
        {
            var wheel = AccessTools.Method(typeof(ZInput), nameof(ZInput.GetMouseScrollWheel));
            var replacement = AccessTools.Method(typeof(UpdateCameraZoomPatch), nameof(ScrollWheel));
            var replaced = 0;
            foreach (var instruction in instructions)
            {
                if (instruction.Calls(wheel))
                {
                    replaced++;
                    yield return new CodeInstruction(OpCodes.Call, replacement)
                    {
                        labels = instruction.labels,
                        blocks = instruction.blocks
                    };
                }
                else
                {
                    yield return instruction;
                }
            }

            // Exactly two reads are expected; any other count means the game method changed shape
            // and is reported rather than silently patched wrong.
            SafePatching.ExpectReplaced(replaced, 2, "GameCamera.UpdateCamera mouse wheel reads");
        }

        private static float ScrollWheel() =>
            InputGuard.WindowOpen ? 0 : ZInput.GetMouseScrollWheel();
    }

    // Keeps the game menu from reacting to keys while one of our text boxes owns the keyboard.
    [HarmonyPatch(typeof(Menu), "Update")]
    internal static class MenuUpdatePatch
    {
        /// <summary>
        /// Returning false skips the menu's own key handling; it still runs when the menu is
        /// already showing so it can be closed.
        /// </summary>
        private static bool Prefix() => Menu.IsVisible() || !InputGuard.Active;

        private static Exception? Finalizer(Exception __exception) =>
            PatchGuard.Contain(__exception, "search box typing");
    }

    // Consuming the keys the active control owns stops the inventory shortcuts without disabling those
    // handlers permanently. While a control has focus, Escape only cancels that control instead of
    // closing the inventory screen.
    [HarmonyPatch(typeof(InventoryGui), "Update")]
    internal static class InventoryGuiUpdatePatch
    {
        // True when this frame's Escape must not close the inventory screen.
        internal static bool BlockHide;

        /// <summary>
        /// Resets the inventory, use and gamepad toggles each frame a search box is active, so
        /// typed letters do not close the screen or interact.
        /// </summary>
        private static void Prefix()
        {
            var player = Player.m_localPlayer;
            // A dead or missing player gets the vanilla handling untouched.
            if (!InputGuard.Active || !player || player.IsDead()) return;
            ZInput.ResetButtonStatus("Inventory");
            ZInput.ResetButtonStatus("Use");
            ZInput.ResetButtonStatus("JoyButtonB");
            ZInput.ResetButtonStatus("JoyButtonY");
            BlockHide = SearchKeys.Down(KeyCode.Escape);
        }

        /// <summary>
        /// Clears the flag after every run, even a throwing one, so a stale true never vetoes a
        /// later Hide.
        /// </summary>
        private static Exception? Finalizer(Exception __exception)
        {
            BlockHide = false;
            return PatchGuard.Contain(__exception, "search box typing");
        }
    }

    // Vetoes closing the inventory screen on the frame Escape only cancels a search box.
    [HarmonyPatch(typeof(InventoryGui), "Hide")]
    internal static class InventoryGuiHidePatch
    {
        /// <summary>
        /// Returning false cancels Hide for the frame the Escape was consumed by a search box.
        /// </summary>
        private static bool Prefix() => !InventoryGuiUpdatePatch.BlockHide;

        // Closing the inventory screen empties both search boxes.
        private static void Postfix()
        {
            // A vetoed Hide also runs the postfix, so the boxes must keep their text then.
            if (InventoryGuiUpdatePatch.BlockHide) return;
            RecipeSearch.Clear();
            ChestSearch.Clear();
        }

        private static Exception? Finalizer(Exception __exception) =>
            PatchGuard.Contain(__exception, "the search boxes");
    }
}
