using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Example;
using HarmonyLib;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SearchEverything.Tests;

/// <summary>A new game in a new folder, with the plug-in loaded by the host and the small world.</summary>
internal static class Game
{
    public static SmallWorld Start(string config = "")
    {
        new Harmony("tests").UnpatchAll();
        string folder = Path.Combine(Path.GetTempPath(), "SearchEverything.Tests", Guid.NewGuid().ToString("N"));
        string file = Host.ConfigFile(folder);
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, config);
        Host.Start(folder, typeof(Matcher).Assembly.Location);
        var world = new SmallWorld();
        // The last game's boxes may still hold words: opening and closing the screen empties them.
        InventoryGui.instance.Show(null);
        Host.Frame();
        InventoryGui.instance.Hide();
        Host.Frame();
        return world;
    }

    public static string Log => File.ReadAllText(Path.Combine(Host.GameFolder, "BepInEx", "LogOutput.log"));

    public static List<string> Messages => MessageHud.instance.m_messages;

    /// <summary>Clicks into a box, types and lets a frame pass.</summary>
    public static void Type(string box, string text)
    {
        Host.Click(GameObject.Find(box));
        Input.Type(text);
        Host.Frame();
    }

    /// <summary>Ctrl+K, then typing once the box has the focus.</summary>
    public static void OpenFinder(string query = "")
    {
        Host.Frame(KeyCode.LeftControl, KeyCode.K);
        Host.Frame();
        Input.Type(query);
        Host.Frame();
    }

    public static void Frames(int count, params KeyCode[] keys)
    {
        for (int i = 0; i < count; i++) Host.Frame(keys);
    }

    public static List<string> Recipes => InventoryGui.instance.m_recipeRows.Select(r => r.m_item.name).ToList();

    public static Transform Finder => GameObject.Find("GUI").transform.Find("SearchEverything_Finder");

    /// <summary>The nearby window's rows, name and detail.</summary>
    public static List<string> Rows => Enumerable.Range(0, 10).Select(i => Finder.Find("Panel/Row" + i))
        .Where(row => row.gameObject.activeSelf)
        .Select(row => row.Find("Name").GetComponent<TMPro.TMP_Text>().text + " " + row.Find("Detail").GetComponent<TMPro.TMP_Text>().text).ToList();

    public static string Text(string path) => Finder.Find(path).GetComponent<TMPro.TMP_Text>().text;
}
