/*
 * Checks that errors thrown inside the plug-in stay contained. A failing patch is logged and shown
 * once while the game's own code keeps working, and a per-frame part that keeps failing is
 * switched off. Faults are caused by setting a setting object or a game field to null. Results are
 * counted in the BepInEx log, the message list and the console.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Example;
using UnityEngine;
using Xunit;

namespace SearchEverything.Tests;

public class GuardTests
{
    /// <summary>
    /// Counts literal occurrences. Regex.Escape stops characters in the text from acting as a
    /// pattern.
    /// </summary>
    private static int Count(string text, string part) => Regex.Matches(text, Regex.Escape(part)).Count;

    [Fact]
    public void AnErrorOfThePluginInAPatchIsContainedLoggedAndShownOnceAndOneOfTheGamePassesOn()
    {
        var world = Game.Start();
        var gui = InventoryGui.instance;
        gui.Show(world.WoodChest);
        Host.Frame();
        Game.Type("SearchEverything_ChestSearch", "bronze");

        // A null DimOpacity makes the chest search throw on each grid refresh, starting when the
        // tin is added.
        Settings.DimOpacity = null!;
        world.WoodChest.GetInventory().AddItem(world.Tin, 1, 4, 0);
        Game.Frames(3);

        // The game's grid update still ran, because the new tin shows at (4, 0).
        Assert.Equal("item_tin", gui.m_containerGrid.GetElement(4, 0, 5).m_item.m_shared.m_name.TrimStart('$'));
        // Three failing frames give only one log line and one message.
        Assert.Equal(1, Count(Game.Log, "Error in the chest search (further errors there aren't logged): System.NullReferenceException"));
        Assert.Equal(1, Game.Messages.Count(m => m.StartsWith("SearchEverything: the chest search hit an error")));

        // An error from the game's own code is passed on to the caller, and the log gains no new
        // chest search line.
        gui.m_containerGrid.m_inventory = null!;
        Assert.Throws<NullReferenceException>(() => gui.m_containerGrid.UpdateGui());
        Assert.Equal(1, Count(Game.Log, "Error in the chest search"));
    }

    [Fact]
    public void APerFramePartThatKeepsFailingIsTurnedOffAtTheTenthFailure()
    {
        Game.Start();
        var finder = BepInEx.Bootstrap.Chainloader.ManagerObject.GetComponent<Finder>();
        // A null build UI makes the nearby search throw every frame.
        Hud.instance.m_buildUi = null!;

        Game.Frames(9);
        Assert.True(finder.enabled);
        Assert.Equal(1, Count(Game.Log, "Error in the nearby search: System.NullReferenceException"));
        // These two frames bring the failures to ten and one more. After them the component is
        // disabled, and the notice appears once in the log, the message list and the console.
        Host.Frame();
        Host.Frame();

        Assert.False(finder.enabled);
        const string notice = "SearchEverything: the nearby search kept failing and is off until the game restarts. Details are in BepInEx/LogOutput.log.";
        Assert.Equal(1, Count(Game.Log, notice));
        Assert.Equal([notice], Game.Messages);
        Assert.Equal([notice], Console.instance.m_lines);
    }
}
