using UnityEngine;
using Xunit;

public class OnlineTests
{
    [Fact]
    public void OnlineIntroFetchesPendingCoinsAndShowsTheGift()
    {
        Server.Start();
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
        Assert.Contains("getcoins.php?userid=gifted", Server.Get("/admin/log"));
    }

    [Fact]
    public void OfflineIntroStillReachesTheGame()
    {
        Server.Stop();
        Play.Start();
        Play.ToLevel("GenderScreen");
        Assert.False(ConnectionManager.HasConnection());
    }
}
