/*
 * Runs the intro with the local server up or down. It covers a pending coin gift that is shown and
 * added, and a local config file read under a comma-decimal culture. It also checks that the intro
 * finishes offline with a manager added during it receiving exactly one message.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

public class OnlineTests
{
    [Fact]
    public void OnlineIntroFetchesPendingCoinsAndShowsTheGift()
    {
        Server.Start();
        // The server holds 500 coins for user id gifted, and the prefs below give the game that id
        // as UNIQUE_ID.
        Server.Get("/admin/gift?userid=gifted&coins=500");
        Play.Start("s UNIQUE_ID gifted\n");
        int coins = UserManager.GetCoins();
        Play.Until(() => Play.Control("Surprise!") != null);
        Assert.Equal(coins + 500, UserManager.GetCoins());
        Assert.NotNull(Play.Control("500").TextureName);   // "$c|500": the amount with its coin icon
        Play.Tap("Accept");
        Play.ToLevel("GenderScreen");
        Assert.True(ConnectionManager.HasConnection());
        Assert.True(AchievementManager.GetInstance().IsLoaded());
        // The server's request log shows that the coins were fetched for this id.
        Assert.Contains("getcoins.php?userid=gifted", Server.Get("/admin/log"));
    }

    class Loading : MonoBehaviour, ISingletonManager
    {
        /// <summary>
        /// Counts the MetaManager messages it receives, and the offline intro is expected to send
        /// one.
        /// </summary>
        public int Completed;
        public void OnReceive(MetaManager.ManagerMessage message) { Completed++; }
    }

    [Fact]
    public void ALocalConfigEndsItsPartOfTheIntroAndReadsDecimalsWhateverTheLocale()
    {
        Server.Start();
        string file = Path.Combine(AppContext.BaseDirectory, "Resources", "config_local.xml");
        File.WriteAllText(file, "<scroller VER=\"1\"><scenario NAME=\"default\"><var NAME=\"GAME_MAX_SPEED\" VALUE=\"2.5\"/></scenario></scroller>");
        CultureInfo culture = CultureInfo.CurrentCulture;
        var comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        // This culture writes two and a half as 2,5, so culture-dependent parsing would not read
        // the file's 2.5 as 2.5.
        comma.NumberFormat.NumberDecimalSeparator = ",";
        comma.NumberFormat.NumberGroupSeparator = ".";
        CultureInfo.CurrentCulture = comma;
        try
        {
            Play.Start();
            // Points the config loader at the file just written instead of the server.
            Wyvern.GetInstance().UseServerPath = false;
            Wyvern.GetInstance().LocalPath = "config_local";
            Play.ToLevel("GenderScreen");
            Assert.Equal(2.5f, ConstantManager.GAME_MAX_SPEED);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
            File.Delete(file);
        }
    }

    [Fact]
    public void OfflineIntroStillReachesTheGame()
    {
        Server.Stop();
        Play.Start();
        Loading loading = new GameObject("loading").AddComponent<Loading>();
        Play.ToLevel("GenderScreen");
        Assert.False(ConnectionManager.HasConnection());
        Assert.Equal(1, loading.Completed);
    }
}
