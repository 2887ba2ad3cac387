using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the game as the player does, in a fresh data folder, and drives it frame by frame.
static class Play
{
    /// <summary>
    /// Each static field paired with the value it had before any game ran.
    /// </summary>
    static List<(FieldInfo, object)> s_statics;

    // A new process starts with the game's and plug-ins' static fields as first initialised; tests share one process.
    static void ResetStatics()
    {
        // The first call only records, so it has to come before any game starts.
        if (s_statics == null)
        {
            s_statics = new List<(FieldInfo, object)>();
            // Open generic types have no static values to read; constants have no storage, and
            // readonly fields cannot be set back.
            foreach (Type t in typeof(MainLogic).Assembly.GetTypes().Concat(typeof(FB).Assembly.GetTypes()))
                if (!t.IsGenericTypeDefinition)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.IsLiteral && !f.IsInitOnly)
                            s_statics.Add((f, f.GetValue(null)));
        }
        else
        {
            Engine.Reset();   // the last game ends first, with its own statics
            foreach (var (f, v) in s_statics)
                f.SetValue(null, v);
        }
    }

    public static string Start(string prefs = null)
    {
        string dir = Folder(prefs);
        Player.Setup(dir);
        return dir;
    }

    // A fresh data folder for a game not started yet.
    public static string Folder(string prefs = null)
    {
        ResetStatics();
        // A new GUID folder per start, so no two games share saved data.
        string dir = Path.Combine(Path.GetTempPath(), "swipey-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        if (prefs != null)
            File.WriteAllText(Path.Combine(dir, "PlayerPrefs.txt"), prefs);
        return dir;
    }

    // The game started again on the same data folder.
    public static void Restart(string dir)
    {
        ResetStatics();
        Player.Setup(dir);
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++)
            Engine.Step();
    }

    public static void Until(Func<bool> done, int max = 3000)
    {
        for (int i = 0; i < max && !done(); i++)
            Engine.Step();
        // Checked once more after the loop, so a failure names the level reached.
        Assert.True(done(), "not reached in " + max + " frames; level " + Application.loadedLevelName);
    }

    public static void ToLevel(string level, int max = 3000)
    {
        Until(() => Application.loadedLevelName == level, max);
        // Lets the new level draw its GUI before controls are looked up.
        Frames(60);
    }

    public static GuiRecord Control(string text)
    {
        // The latest record with this trimmed text wins, which is what is drawn on top.
        return Engine.LastGui.LastOrDefault(r => r.Text != null && r.Text.Trim() == text);
    }

    public static void Tap(string text)
    {
        GuiRecord r = Control(text);
        Assert.True(r != null, "no control '" + text + "' on " + Application.loadedLevelName);
        Engine.QueueTap(r.Rect.x + r.Rect.width / 2, r.Rect.y + r.Rect.height / 2);
        // Three frames for the tap to be handled.
        Frames(3);
    }
}
