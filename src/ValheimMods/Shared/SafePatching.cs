using System;
using System.Collections.Generic;
using BepInEx.Logging;
using HarmonyLib;

namespace ValheimMods.Shared;

internal static class SafePatching
{
    /// <summary>
    /// Patches each class on its own: one failing (a method that doesn't exist
    /// in this game version) no longer turns off the others. If any patch fails,
    /// none are left installed, a visible notice says to update, and false is
    /// returned; the caller should bail before setting anything up that the
    /// patches were to feed.
    /// </summary>
    public static bool PatchAll(Harmony harmony, ManualLogSource log)
    {
        var failed = new List<string>();
        foreach (Type type in AccessTools.GetTypesFromAssembly(typeof(SafePatching).Assembly))
        {
            try
            {
                // Each class gets its own processor, so one exception does not stop the classes
                // after it.
                harmony.CreateClassProcessor(type).Patch();
            }
            catch (Exception e)
            {
                failed.Add(type.Name);
                log.LogError($"Patch {type.Name} failed: {e}");
            }
        }

        if (failed.Count == 0)
        {
            return true;
        }

        // All or nothing: the patches that did succeed are removed too, so the mod never runs half
        // patched.
        harmony.UnpatchAll(harmony.Id);

        string message = $"{ModInfo.Name} is turned off: this game version changed something it relies on ({string.Join(", ", failed)}). " +
                         $"Check for an update to {ModInfo.Name}.";
        log.LogError(message);
        PlayerNotice.Show(message);
        return false;
    }

    /// <summary>
    /// For a transpiler: throws unless it made the expected number of changes.
    /// </summary>
    public static void ExpectReplaced(int replaced, int expected, string what)
    {
        // A count other than the expected one means the game code differs; the exception makes the
        // patch fail and go through PatchAll's failure handling.
        if (replaced != expected)
        {
            throw new InvalidOperationException($"{what}: expected {expected} change(s), made {replaced}");
        }
    }
}
