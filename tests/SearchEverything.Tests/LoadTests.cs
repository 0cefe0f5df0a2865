/*
 * Checks how the host loads the plug-in. Every listed game method gets a patch owned by the
 * plug-in, and its Finder and Markers components are added. If one patch can't apply, no patch
 * stays, neither component is added, and the player is told once a world exists. Settings are read
 * from the file, clamped, and written back with their descriptions, and each change raises a
 * counter.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;
using Xunit;
using Example;

namespace SearchEverything.Tests;

public class LoadTests
{
    /// <summary>
    /// The two load tests use this one list: one expects all of these methods patched, the other
    /// expects none patched.
    /// </summary>
    private static readonly (System.Type type, string method)[] s_patched =
    [
        (typeof(InventoryGui), "Update"), (typeof(InventoryGui), "UpdateRecipeList"), (typeof(InventoryGui), "Hide"),
        (typeof(InventoryGrid), "UpdateGui"), (typeof(Container), "Awake"), (typeof(TextInput), "IsVisible"),
        (typeof(Player), "TakeInput"), (typeof(PlayerController), "TakeInput"), (typeof(GameCamera), "UpdateMouseCapture"),
        (typeof(GameCamera), "UpdateCamera"), (typeof(Menu), "Update"),
    ];

    /// <summary>
    /// True only when the method has patch info and the plug-in's GUID is among its owners. A
    /// method without patches gives null, which compares as false.
    /// </summary>
    private static bool Patched(System.Type type, string method) =>
        Harmony.GetPatchInfo(AccessTools.Method(type, method))?.Owners.Contains(MyPluginInfo.PLUGIN_GUID) == true;

    [Fact]
    public void TheHostLoadsThePluginWhichPatchesTheGameAndAddsItsParts()
    {
        Game.Start();

        Assert.All(s_patched, p => Assert.True(Patched(p.type, p.method), p.type + "." + p.method));
        Assert.NotNull(Chainloader.ManagerObject.GetComponent<Finder>());
        Assert.NotNull(Chainloader.ManagerObject.GetComponent<Markers>());
        Assert.Contains("[Info:SearchEverything] SearchEverything 1.0.1 loaded", Game.Log);
    }

    // Another mod took one of the camera's two wheel reads away.
    private static IEnumerable<CodeInstruction> TakeOneWheelRead(IEnumerable<CodeInstruction> instructions)
    {
        var wheel = AccessTools.Method(typeof(ZInput), nameof(ZInput.GetMouseScrollWheel));
        // Only the first GetMouseScrollWheel call is replaced, by the float 0, which leaves the
        // stack the same. The call's labels move to the new instruction so that jumps still land
        // there.
        bool done = false;
        foreach (var instruction in instructions)
        {
            if (!done && instruction.Calls(wheel))
            {
                done = true;
                yield return new CodeInstruction(OpCodes.Ldc_R4, 0f) { labels = instruction.labels };
            }
            else yield return instruction;
        }
    }

    [Fact]
    public void WhenOnePatchCantApplyNoneStaysAndThePlayerIsTold()
    {
        // Earlier patches are removed first. Then the other mod's transpiler changes UpdateCamera
        // before the plug-in loads.
        new Harmony("tests").UnpatchAll();
        new Harmony("another.mod").Patch(AccessTools.Method(typeof(GameCamera), "UpdateCamera"),
            transpiler: new HarmonyMethod(typeof(LoadTests).GetMethod(nameof(TakeOneWheelRead), BindingFlags.NonPublic | BindingFlags.Static)));
        // A new folder, and unlike Game.Start no config file is written into it.
        string folder = Path.Combine(Path.GetTempPath(), "SearchEverything.Tests", System.Guid.NewGuid().ToString("N"));

        Example.Host.Start(folder, typeof(Matcher).Assembly.Location);
        Example.Host.Frame();

        Assert.All(s_patched, p => Assert.False(Patched(p.type, p.method), p.type + "." + p.method));
        Assert.Null(Chainloader.ManagerObject.GetComponent<Finder>());
        Assert.Null(Chainloader.ManagerObject.GetComponent<Markers>());
        Assert.Contains("Patch UpdateCameraZoomPatch failed", Game.Log);
        // No message is shown yet. The notice appears only after a world is made and frames have
        // passed, and it goes to the console as well.
        Assert.Empty(Game.Messages);

        new Example.SmallWorld();
        Example.Host.Frame();
        Example.Host.Frame();
        string notice = Assert.Single(Game.Messages);
        Assert.StartsWith("SearchEverything is turned off: this game version changed something it relies on (UpdateCameraZoomPatch)", notice);
        Assert.Equal([notice], Console.instance.m_lines);
    }

    [Fact]
    public void SettingsComeFromTheFileAreClampedAndCountChanges()
    {
        // Range 300 is above the allowed maximum and reads back as 250. The open key moves to
        // Ctrl+J, and a marker duration of 0 is kept.
        Game.Start("[3. Nearby chests]\nRange = 300\nOpen key = LeftControl + J\n\n[4. Markers]\nMarker duration = 0\n");

        Assert.Equal(250, Settings.Range.Value);
        Assert.Equal(0, Settings.MarkerSeconds.Value);
        // The default Ctrl+K no longer opens the window, but the configured Ctrl+J does.
        Host.Frame(KeyCode.LeftControl, KeyCode.K);
        Host.Frame();
        Assert.False(GameObject.Find("SearchEverything_Finder"));
        Host.Frame(KeyCode.LeftControl, KeyCode.J);
        Assert.True(GameObject.Find("SearchEverything_Finder"));
        // The clamped value is written back to the file, together with each setting's description
        // and default value.
        string file = File.ReadAllText(Example.Host.ConfigFile(Example.Host.GameFolder));
        Assert.Contains("Range = 250", file);
        Assert.Contains("## Seconds a chest stays marked.", file);
        Assert.Contains("# Default value: LeftControl + LeftShift + K\nDismiss key = LeftControl + LeftShift + K", file);

        // Version counts setting changes: one change adds 1, and the change is saved to the file
        // at once.
        int version = Settings.Version;
        Settings.ChestSearch.Value = false;
        Assert.Equal(version + 1, Settings.Version);
        Assert.Contains("Chest search = false", File.ReadAllText(Example.Host.ConfigFile(Example.Host.GameFolder)));
    }
}
