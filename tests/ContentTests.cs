/*
 * Checks challenges against saved preferences. Play.Start takes lines of a type letter, a key and
 * a value, and each saved CH_ key sets one challenge's bought or completed state. Playing no_hats
 * in endless mode must limit the falling circles to items with a smile or glasses.
 */
using System.Collections.Specialized;
using System.Linq;
using UnityEngine;
using Xunit;

public class ContentTests
{
    [Fact]
    public void ChallengesComeBackBoughtOrCompletedFromTheSavedState()
    {
        Play.Start("s CH_glasses_only BOUGHT\ns CH_first_steps COMPLETED\n");
        OrderedDictionary all = ChallengeManager.GetInstance().GetChallenges();
        var glasses = (Challenge)all["glasses_only"];
        Assert.True(glasses.Bought);
        Assert.False(glasses.Completed);
        Assert.True(((Challenge)all["first_steps"]).Completed);
        Assert.False(((Challenge)all["no_hats"]).Bought);
        // Only first_steps is saved as completed, and the bought glasses_only does not count, so
        // the count is 1.
        Assert.Equal(1, ChallengeManager.GetInstance().GetCompletedChallenges());
        for (int i = 0; i < all.Count; i++)
            Assert.Equal(i, ((Challenge)all[i]).Index);
    }

    [Fact]
    public void AChallengeShowsOnlyPeopleInItsRange()
    {
        Server.Stop();
        Play.Start("i SELECT_GENDER 1\ni SELECT_MEN 1\ni SELECT_WOMEN 1\ni FTUE_DONE 1\n");
        Play.ToLevel("MainScreen");
        ((Challenge)ChallengeManager.GetInstance().GetChallenges()["no_hats"]).Play();
        Play.ToLevel("InfiniteLevel");
        PopupManager.ExecuteDefault();
        Play.Frames(300);
        // The player's own MainCircle is left out, and every other circle is mapped back to its
        // item through ColorIndex.
        var shown = Object.FindObjectsOfType(typeof(CircleLogic)).Cast<CircleLogic>()
            .Where(c => c.gameObject.name != "MainCircle")
            .Select(c => ItemManager.GetInstance().GetAllItems().First(i => i.Index == c.ColorIndex)).ToList();
        Assert.NotEmpty(shown);
        Assert.All(shown, item => Assert.True(item.Attributes.Contains("smile") || item.Attributes.Contains("glasses"), item.Name));
    }
}
