/*
 * Holds one challenge's settings along with its purchase and completion state. Buy and Complete
 * change that state, store it in PlayerPrefs under CH_ plus Id as BOUGHT or COMPLETED, publish it
 * through UserManager and record a tracking event. Play hands the challenge to MainLogic and opens
 * InfiniteLevel. The < and > operators order challenges by Index.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections.Specialized;

public class Challenge
{
    public string				Id = string.Empty;

    public bool					ReversePsychology;
    public bool					ForcePowerups;
	public bool					AllowPurchases;
    public bool					ShowAnchor;

    public PowerupManager.PowerupType[]   ForcedPowerups = new PowerupManager.PowerupType[0];
    public PowerupManager.PowerupType[]   DisabledPowerups = new PowerupManager.PowerupType[0];

    public float				Speed = -1;
    public string[]             Range = new string[] {};
    public int                  TimeTarget = -1;
    public int                  ScoreTarget = -1;
    public int[]                StopOn;
    public string[]             Mask = new string[]{};

    public ChallengeType        Type;

    public string				Title;
    public string				Description;
    public string				Popup;
    public int[]				AgeBracket;

	public int 					Index;
    public int					Price;
	public int 					Reward;
	public int					CompletedReward;
	
	public bool					Bought;
	public bool					Completed;
	
	public Texture2D			Image;
    public int					Difficulty;

    public override string ToString()
    {
        return "CHALLENGE(" + Id + ", " + Title + ", " + Index + ", " + Completed + ")";
    }
	
	public void Buy(MonoBehaviour parent)
	{

		// Coins are charged only the first time, and never for a completed challenge; the
		// publishing and tracking below run on every call.
		if (Bought == false && Completed == false)
		{
			// Mark this challenge as bought
			this.Bought = true;
			PlayerPrefs.SetString("CH_" + Id, "BOUGHT");
			
			// Decrease user coins
			UserManager.Buy(Price);
		}
		
		// Publish challenge id
		UserManager.PublishChallenge(Id, parent, this.Completed);
		
		// Track buying the item
		TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Challenge, "Unlocked", Id);
	}

    public void Complete(MonoBehaviour parent)
    {
        // Switch selection to the next challenge
		if(ChallengeCarousel.SelectedId == Id)
		{
            OrderedDictionary dict = ChallengeManager.GetInstance().GetChallenges();

            // Index is used as the position in the ordered challenge list, so the selection moves
            // to the entry right after this one; on the last entry it stays where it is.
            if (dict.Count > Index + 1)
            {
                ChallengeCarousel.SelectedId = (dict[Index + 1] as Challenge).Id;
            }
        }

		if (Completed == false)
		{
			// Get completed challenges count
			int nCompleted = ChallengeManager.GetInstance().GetCompletedChallenges();
			
			// Announce to score
			if(Social.localUser.authenticated)
			{
				Social.ReportScore(nCompleted + 1, SkinManager.GetVar("GoogleleaderboardId"), null);
			}
		}
		
        // Mark challenge as completed
        this.Completed = true;
        // Overwrites any BOUGHT value, and Buy never writes once Completed is true, so the stored
        // state only moves from bought to completed.
        PlayerPrefs.SetString("CH_" + Id, "COMPLETED");

		// Post to backend
		UserManager.PublishChallenge(Id, parent, this.Completed);
		
		// Track completing challenge
		TrackingManager.GetInstance().Track(TrackingManager.TrackingType.Challenge, "Completed:" + Id);
    }

    public void Play()
    {
        // Remember selected challenge for resume
        ChallengeCarousel.SelectedId = this.Id;

        // Transfer data
        MainLogic.ChallengeData = this;

        ScreenManager.GetInstance().Go("InfiniteLevel");
    }

    /// <summary>
    /// C# requires &lt; and &gt; to be declared together; both compare Index only, and a null
    /// operand throws.
    /// </summary>
    public static bool operator <(Challenge a, Challenge b)
    {
        return a.Index < b.Index;
    }

    public static bool operator >(Challenge a, Challenge b)
    {
        return a.Index > b.Index;
    }
}
