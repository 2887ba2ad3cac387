/*
 * Simulates an opponent for bot matches. Init fixes the skill values and a random per-bot offset.
 * Decide is called every frame with the frame count, converts it to seconds, and acts at most once
 * per interval. Each act returns +1 or -5, and 0 is returned otherwise.
 */
using UnityEngine;

public class MultiplayerOpponent
{
    private int m_nAccuracy;
    private int m_nSpeed;
    private int m_nBirthSeed;
    private int m_nLastDecision;
    private string m_strName;

    public void Init(int accuracy, int speed, string name)
    {
        m_nAccuracy = accuracy;
        m_nSpeed = speed;
        m_strName = name;
        // The offset lies in -(accuracy+speed) to accuracy+speed-1.
        m_nBirthSeed = Random.Range(-m_nAccuracy - m_nSpeed, m_nSpeed + m_nAccuracy);
    }

    public string GetName()
    {
        return m_strName;
    }

    public int Decide(int totalCircles, int correctCircles, bool specialMode, int time)
    {
        int ret = 0;
        if (correctCircles == 0)
        {
            return ret;
        }
        int elapsedSeconds =  time / 60;

        // For example, with accuracy 4 and speed 4, rand spans 6-11 to 6, that is -5..6.
        int rand = (20 - (m_nAccuracy + m_nSpeed))/2 - Random.Range(0, 20 - (m_nAccuracy + m_nSpeed));
        int seed = (rand + m_nBirthSeed ) / 3;
        seed = Mathf.Clamp(seed, -3, 3);
        // Faster bots wait fewer seconds between decisions, shifted by the clamped seed.
        if (elapsedSeconds - m_nLastDecision > (11 - m_nSpeed + seed))
        {
            float chancePercent = (4 + correctCircles) / (float)totalCircles;
            chancePercent *= m_nAccuracy;
            if (chancePercent > (2 + seed))
            {
                // A miss, worth -5, has a 1 in 5×accuracy chance.
                ret = Random.Range(0, 5 * m_nAccuracy) == 1 ? -5 : 1 ;
            }
            m_nLastDecision = elapsedSeconds;
        }


        return ret;

    }

}
