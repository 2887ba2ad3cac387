/*
 * Starts the game the ways a player does. Player.RunScript prints what each look sees, and the
 * test reads this by redirecting Console output. A full Player.Main run with a leave script checks
 * what is saved on quitting, and each fresh folder gets a new UNIQUE_ID.
 */
using System;
using System.IO;
using Xunit;

public class StartTests
{
    [Fact]
    public void ALaterStartOpensTheMainMenuAndThePlayerScriptDrivesIt()
    {
        Server.Stop();
        Play.Start("i SELECT_GENDER 1\ni SELECT_MEN 1\ni FTUE_DONE 1\n");
        var screen = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(screen);
        try { Player.RunScript(new StringReader("wait 120\nlook\nkey Escape\nwait 120\nlook\ntap 240 372\nwait 120\nlook\n")); }
        finally { Console.SetOut(console); }
        // Each look prints a section beginning with "level ", so splitting on it puts the first
        // look at index 1. The tap at 240,372 presses Stay, which leads back to MainScreen.
        string[] looks = screen.ToString().Split("level ");
        Assert.StartsWith("MainScreen", looks[1]);
        Assert.Contains("\" Just play\"", looks[1]);
        Assert.Contains("\"" + UserManager.GetCoins() + "\"", looks[1]);
        Assert.StartsWith("QuitScreen", looks[2]);
        Assert.Contains("\" Stay\"", looks[2]);
        Assert.StartsWith("MainScreen", looks[3]);
    }

    [Fact]
    public void WhatWasTrackedIsKeptWhenThePlayerLeaves()
    {
        Server.Start();
        // The server holds a 500-coin gift for user leaver before the game starts with that
        // UNIQUE_ID.
        Server.Get("/admin/gift?userid=leaver&coins=500");
        string dir = Play.Folder("i SELECT_GENDER 1\ni SELECT_MEN 1\ni FTUE_DONE 1\ns UNIQUE_ID leaver\n");
        string script = Path.Combine(dir, "leave.txt");
        // the gift's popup closed by Escape, then Escape and "Leave" on QuitScreen
        File.WriteAllText(script, "wait 300\nkey Escape\nwait 120\nkey Escape\nwait 120\ntap 240 460\nwait 60\n");
        Player.Main(new[] { "--script", script, "--data", dir });
        // The 500 gift on top of a new player's 10000 coins is kept as AC_COINS_MAX 10500 after
        // Leave.
        Assert.Contains("i AC_COINS_MAX 10500", File.ReadAllText(Path.Combine(dir, "PlayerPrefs.txt")));
    }

    [Fact]
    public void EachInstallGetsAnIdOfItsOwn()
    {
        Server.Stop();
        Play.Start();
        Play.Frames(2);
        string first = UnityEngine.PlayerPrefs.GetString("UNIQUE_ID");
        Play.Start();
        Play.Frames(2);
        // Two fresh folders get different ids, and the first id is 32 characters long.
        Assert.NotEqual(first, UnityEngine.PlayerPrefs.GetString("UNIQUE_ID"));
        Assert.Equal(32, first.Length);
    }
}
