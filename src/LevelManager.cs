/*
 * The level's state as the rest of the game sees it; the match-3 game that plays the level is not
 * part of these scripts and drives it through gameStatus, limitType and SkipLevel. Setting
 * gameStatus to PrepareGame (a level is loaded) raises OnLevelLoaded, and to Win raises OnWin.
 */
using System;
using UnityEngine;

public enum GameState
{
    PrepareGame,
    Playing,
    Win
}

public enum LimitType
{
    moves,
    time
}

public class LevelManager : MonoBehaviour
{
    public static LevelManager THIS;

    public static event Action OnLevelLoaded;
    public static event Action OnWin;
    public static event Action OnLevelSkip;

    public event Action OnLimitTypeChange;

    public bool enableInApps;
    public bool isFirstTutorialShowed;

    private GameState status;
    private LimitType limit;

    public GameState gameStatus
    {
        get { return status; }
        set
        {
            status = value;
            if (value == GameState.PrepareGame && OnLevelLoaded != null)
            {
                OnLevelLoaded();
            }
            else if (value == GameState.Win && OnWin != null)
            {
                OnWin();
            }
        }
    }

    public LimitType limitType
    {
        get { return limit; }
        set
        {
            if (limit != value)
            {
                limit = value;
                if (OnLimitTypeChange != null)
                {
                    OnLimitTypeChange();
                }
            }
        }
    }

    void Awake()
    {
        THIS = this;
    }

    public void SkipLevel()
    {
        if (OnLevelSkip != null)
        {
            OnLevelSkip();
        }
    }
}
