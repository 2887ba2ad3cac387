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
        string[] looks = screen.ToString().Split("level ");
        Assert.StartsWith("MainScreen", looks[1]);
        Assert.Contains("\" Just play\"", looks[1]);
        Assert.Contains("\"" + UserManager.GetCoins() + "\"", looks[1]);
        Assert.StartsWith("QuitScreen", looks[2]);
        Assert.Contains("\" Stay\"", looks[2]);
        Assert.StartsWith("MainScreen", looks[3]);
    }
}
