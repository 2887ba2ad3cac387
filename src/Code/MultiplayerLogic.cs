using UnityEngine;
using System.Collections.Generic;



public class MultiplayerLogic : MonoBehaviour
{
    public static List<MultiplayerMessage> MessageQueue = new List<MultiplayerMessage>();
    private static string s_strOpponentName;
    public static MultiplayerManager.MultiplayerMode Mode = MultiplayerManager.MultiplayerMode.QuickMatch;

    public SpinningLoad Spinner;
    public GameObject MainGame;
    public GameObject MultiplayerUi;
    public static string InvitationId = string.Empty;
    private bool m_bStarted = false;
    private bool m_bEnded = false;
    private int m_nOpponentScore;

    private MainLogic m_logic;
    private MultiplayerOpponent m_opponent;

    private bool m_bCanEnterGame = false;
    private int m_nWaitTime;
    private int m_nCounter;
    private int m_nSeed;

    private bool m_bIntroActive = true;

    private int m_nPingCounter = int.MaxValue;
}
