/*
 * Fills one carousel card from the AchievementData passed to Init. It sets the localized reward
 * label, the reward amount, the title and description (each run through SplitLine with its own
 * length threshold), the skin-based background colour and the progress text. Completed
 * achievements shift both reward labels and use another skin colour, while new, incomplete ones
 * move the Sticker forward. Update then polls each frame until the achievement's sprite has loaded
 * and assigns it to OfferIcon once.
 */
using UnityEngine;

public class AchievementCarouselItem : CarouselItem
{
    public TextMesh Title;
    public TextMesh Description;
    public TextMesh RewardText;
    public TextMesh RewardCoinsText;

    public GameObject OfferIcon;

    private AchievementData m_achievement;
    /// <summary>
    /// Set after the first sprite assignment, so Update stops touching OfferIcon from then on.
    /// </summary>
    private bool m_bSpriteSet;

    private int DESCRIPTION_LENGTH_THRESHOLD = 22;
    private int TITLE_LENGTH_THRESHOLD = 16;

    public override void Init(object data)
    {
        base.Init(data);
        AnimateShine = false;
        AchievementData achievement = (AchievementData)data;
        this.m_achievement = achievement;
        RewardText.text = "TXT_REWARD".L();
        RewardCoinsText.text = achievement.Reward.ToString();

        if (achievement.Completed)
        {
            Vector3 shift = new Vector3(0, 0, 3);
            RewardCoinsText.transform.position += shift;
            RewardText.transform.position += shift;
            
            Background.GetComponent<SpriteRenderer>().color = SkinManager.HasColor("ui", 3) ? SkinManager.GetColor("ui", 3) : ConstantManager.COLORS[0];
        
        }
        else
        {
            Background.GetComponent<SpriteRenderer>().color = SkinManager.HasColor("ui", 0) ? SkinManager.GetColor("ui", 0) : ConstantManager.COLORS[0];

            // Only incomplete achievements can bring the Sticker to z = -6; completed ones leave
            // it where it is.
            if (achievement.NewAchievement)
            {
                Sticker.transform.position = new Vector3(Sticker.transform.position.x, Sticker.transform.position.y, -6);
            }
        }
        Title.color = Color.white;

        string title = achievement.Name;
        string description = achievement.Description;

        Title.text = SplitLine(title, TITLE_LENGTH_THRESHOLD);
        Description.text = SplitLine(description, DESCRIPTION_LENGTH_THRESHOLD);

        // Example: Progress 3 with Value 10 shows "3 / 10", while Value 1 shows "INCOMPLETE"
        // instead of "0 / 1".
        Text.text = achievement.Completed ? "COMPLETE " : (achievement.Value == 1 ? "INCOMPLETE" : achievement.Progress + " / " + achievement.Value);
    }

    public override void Update()
    {
        // If loading finishes with a null Sprite, the flag stays false and this check runs again
        // every frame.
        if (!m_achievement.LoadingSprite && !m_bSpriteSet)
        {
            if (m_achievement.Sprite != null)
            {
                OfferIcon.GetComponent<SpriteRenderer>().sprite = m_achievement.Sprite;
                m_bSpriteSet = true;
            }
        }
    }

    public override void Select()
    {

    }
}
