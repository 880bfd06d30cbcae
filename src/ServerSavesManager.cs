/*
 * Keeps local game progress and a cloud copy in step, in both directions. Any change reported by
 * GlobalGameStateWrapper marks the state dirty; Update waits out a short delay and then sends a
 * full progress snapshot plus leaderboard stats through FirebaseUserController. Every send carries
 * a fresh save token, which is kept in PlayerPrefs. On load, matching tokens skip the download;
 * otherwise the max level reached and the quiz answer counts decide which copy wins. Writing the
 * server copy into local state is shielded so that it does not trigger a save of its own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ServerSavesManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so the most recently awakened instance is the one returned.
    /// </summary>
    public static ServerSavesManager Instance;

    /// <summary>
    /// Stored as a tick-count string, and a missing or unparsable value gives the 0-tick DateTime;
    /// it is written only when the server confirms a state send.
    /// </summary>
    private DateTime ServerSaveTime
    {
        get => new DateTime(long.TryParse(PlayerPrefs.GetString("ServerSaveTime", "0"), out long result) ? result : 0);
        set => PlayerPrefs.SetString("ServerSaveTime", value.Ticks.ToString());
    }

    /// <summary>
    /// The token of the last send the server confirmed.
    /// </summary>
    private string LastSyncedSaveToken
    {
        get => PlayerPrefs.GetString("LastServerSaveToken", string.Empty);
        set => PlayerPrefs.SetString("LastServerSaveToken", value);
    }

    /// <summary>
    /// The token of the last send attempted, written before the request goes out, so it matches
    /// LastSyncedSaveToken only if that latest send was confirmed.
    /// </summary>
    private string LocalSaveToken
    {
        get => PlayerPrefs.GetString("LocalSaveToken", string.Empty);
        set => PlayerPrefs.SetString("LocalSaveToken", value);
    }

    public event Action OnAppliedNewSaveDataEvent;

    /// <summary>
    /// Only checks that the controller instance exists, not actual connectivity.
    /// </summary>
    public bool IsAbleToReachServer => FirebaseUserController.instanse != null;

    /// <summary>
    /// Counts up while dirty until a save is due; _delayTimer then blocks saving while it counts
    /// down.
    /// </summary>
    float _saveTimer = 0.0f;
    float _delayTimer = 0.0f;

    private bool _isDirty = false;
    /// <summary>
    /// While true, SetDirty is ignored, so applying server data does not queue a save back to the
    /// server.
    /// </summary>
    private bool _isApplyingSaveData = false;

    /// <summary>
    /// Used both as the wait before a save and as the pause after it.
    /// </summary>
    public float SaveDelayPeriodSeconds = 1f;
    public float SaveCooldownPeriodSecodnds = 20f;

    void Awake()
    {
        GlobalGameStateWrapper.OnAnyValueChangedEvent += SetDirty;
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Worked case with a 1s period: a change at t=0 sends at about t=1 and starts a 1s pause; a
    /// change at t=1.5 marks dirty, but counting resumes only at t=2, so the next send comes at
    /// about t=3.
    /// </summary>
    void Update()
    {
        if (_delayTimer > 0)
        {
            _delayTimer -= Time.unscaledDeltaTime;
            return;
        }
        if (_isDirty)
        {
            _saveTimer += Time.unscaledDeltaTime;
            if (_saveTimer >= SaveDelayPeriodSeconds)
            {
                _saveTimer = 0f;
                _delayTimer = SaveDelayPeriodSeconds;
                _isDirty = false;
                RequestSaveAll();
            }
        }
    }

    /// <summary>
    /// Subscribed to every value change in Awake, and also called after load decisions to push the
    /// local copy.
    /// </summary>
    public void SetDirty()
    {
        if (!_isApplyingSaveData)
            _isDirty = true;
    }

    void RequestSaveAll()
    {
        // _isDirty was already cleared by Update, so nothing is resent until another change marks
        // the state dirty again.
        if (!IsAbleToReachServer)
            return;

        var gameStateToSend = GetLocalPlayerProgressData();

        // A short token, the first five characters of a new GUID, that tags this snapshot.
        string saveToken = Guid.NewGuid().ToString().Substring(0, 5);
        LocalSaveToken = saveToken;
        FirebaseUserController.instanse.RequestSendPlayerGameState(saveToken, gameStateToSend, () =>
        {
            LastSyncedSaveToken = saveToken;
            ServerSaveTime = DateTime.UtcNow;
        }, null);

        // Stats are sent in every case, independent of whether the state send succeeds.
        FirebaseUserController.instanse.RequestSendPlayerStats(GetLocalPlayerCurrentStats());
    }

    private FirebaseUser GetLocalPlayerProgressData()
    {
        var levelsIndexesData = GlobalGameStateWrapper.GetAllSavedLevelsIndexes();
        List<FirebaseUser.LevelSaveState> levelsStates = new List<FirebaseUser.LevelSaveState>();
        // Only levels that the wrapper reports as saved are included, each with its score and
        // stars.
        for (int i = 0; i < levelsIndexesData.LevelsIndexes.Count; i++)
        {
            int levelIndex = levelsIndexesData.LevelsIndexes[i];
            levelsStates.Add(new FirebaseUser.LevelSaveState()
            {
                LevelIndex = levelIndex,
                Score = GlobalGameStateWrapper.GetLevelScore(levelIndex),
                Stars = GlobalGameStateWrapper.GetLevelStars(levelIndex),
            });
        }

        var gameStateToSend = new FirebaseUser()
        {
            LevelsState = levelsStates,
            QuizValues = GlobalGameStateWrapper.GetAllQuizStatuses(),
            HacksValues = GlobalGameStateWrapper.GetAllHacksStatuses(),
            HendsValues = GlobalGameStateWrapper.GetAllHendStatuses(),
            HackAttackHandData = GlobalGameStateWrapper.HackAttackHandData,
            UsedHacksStars = GlobalGameStateWrapper.GetUsedStars()
        };

        return gameStateToSend;
    }

    public static FirebaseUserStats GetLocalPlayerCurrentStats()
    {
        // The user id comes from the "last_saved_user" PlayerPrefs key, not from the controller.
        string currentUserId = PlayerPrefs.GetString("last_saved_user");

        var currentPlayerStats = new FirebaseUserStats()
        {
            UserId = currentUserId,
            MaxLevel = GlobalGameStateWrapper.GetMaximalCompletedLevelIndex(),
            UserName = FirebaseUserController.FirebaseUserName,
            TotalQuiz = GlobalGameStateWrapper.GetQuizCorrectAnswersCount(),
            TotalScore = GlobalGameStateWrapper.GetTotalScore(true),
            TotalStars = GlobalGameStateWrapper.GetTotalStars()
        };

        return currentPlayerStats;
    }

    public void RequestLoadAll(Action<bool> onFinished, Action onFailed = null)
    {
        // Neither callback is invoked in this case.
        if (!IsAbleToReachServer)
            return;
        StartCoroutine(RequestLoadAllRoutine(onFinished, onFailed));
    }

    private IEnumerator RequestLoadAllRoutine(Action<bool> onFinished, Action onFailed)
    {
        Debug.Log("Load save data");

        if (!IsAbleToReachServer)
        {
            onFailed?.Invoke();
            yield break;
        }

        // check if local save token is equal to server save token
        if (!string.IsNullOrEmpty(LocalSaveToken) && !string.IsNullOrEmpty(LastSyncedSaveToken) && LastSyncedSaveToken == LocalSaveToken)
        {
            // Waits up to 30s of unscaled time for the token callback; on timeout serverSaveToken
            // stays null.
            float timeout = 30.0f;
            bool loaded = false;
            string serverSaveToken = null;
            FirebaseUserController.instanse.RequestLoadSaveToken((token) =>
            {
                serverSaveToken = token;
                loaded = true;
            });

            while (!loaded && timeout > 0)
            {
                timeout -= Time.unscaledDeltaTime;
                yield return null;
            }

            // An empty or missing server token, or one that differs, falls through to the full
            // download and comparison.
            if (!string.IsNullOrEmpty(serverSaveToken))
            {
                if (serverSaveToken == LastSyncedSaveToken)
                {
                    // Local save is synchronized with server save
                    Debug.Log("Local save is synced with server");
                    onFinished?.Invoke(true);
                    yield break;
                }
            }
            else Debug.Log("Failed to fetch save token from server");
        }

        Debug.Log("Local save is NOT synced with server. Starting comparing process.");

        // The copy with the higher max level wins; if those are equal, the local copy wins unless
        // the server has more correct answers. For example, local 5 and server 5 with 12 answers
        // each makes the server outdated, so local is pushed; local 4 against server 6 applies the
        // server copy.
        FirebaseUserController.instanse.RequestLoadGameStateFromServer(serverSaveData =>
        {
            var isServerSaveOutdated = false;
            var localSaveData = GetLocalPlayerProgressData();
            var serverSaveDataMaxLevelIndex = serverSaveData.GetMaxLevelIndex();
            var localSaveMaxLevelIndex = localSaveData.GetMaxLevelIndex();
            if (serverSaveDataMaxLevelIndex == localSaveMaxLevelIndex)
            {
                var localSaveCorrectAnswersCount = localSaveData.GetTotalCorrectAnswersCount();
                var serverSaveCorrectAnswersCount = serverSaveData.GetTotalCorrectAnswersCount();
                if (localSaveCorrectAnswersCount < serverSaveCorrectAnswersCount)
                {
                    isServerSaveOutdated = false;
                }
                else
                {
                    isServerSaveOutdated = true;
                }
            }
            else if (localSaveMaxLevelIndex < serverSaveDataMaxLevelIndex)
            {
                isServerSaveOutdated = false;
            }
            else
            {
                isServerSaveOutdated = true;
            }

            if (isServerSaveOutdated)
            {
                // Server save is ourdated, sending current game state to server
                SetDirty();
                Debug.Log("Server save is outdated. Sending save to server and override");
            }
            else
            {
                // Local save is outdated, applying save from server to player
                ApplySaveData(serverSaveData);
                Debug.Log("Local save is outdated. Loading server save and overriding local save");
            }
            
            onFinished?.Invoke(true);
        }, () =>
        {
            Debug.Log("Failed to load saved game from server");
            onFailed?.Invoke();
            SetDirty();
        }, () =>
        {
          // The third callback reports completion with false and changes no state.
          onFinished?.Invoke(false);
        });
    }

    private void ApplySaveData(FirebaseUser saveData)
    {
        // The flag is cleared in finally, so an exception while applying cannot leave SetDirty
        // disabled; a null saveData changes nothing.
        _isApplyingSaveData = true;
        try
        {
            if (saveData != null)
            {
                // Wipes all local keys first, so levels missing from the server copy do not
                // survive.
                GlobalGameStateWrapper.DeleteAllKeys();

                if (saveData.LevelsState != null)
                    for (int i = 0; i < saveData.LevelsState.Count; i++)
                        GlobalGameStateWrapper.SetFullLevelState(saveData.LevelsState[i].LevelIndex, saveData.LevelsState[i].Score, saveData.LevelsState[i].Stars);

                FirebaseUserController.FirebaseUserName = saveData.Login;

                GlobalGameStateWrapper.SetAllQuizStatuses(saveData.QuizValues);
                GlobalGameStateWrapper.SetAllHacksStatuses(saveData.HacksValues);
                GlobalGameStateWrapper.SetAllHendsStatuses(saveData.HendsValues);

                // Read after the level states are written, so the selection reflects the server
                // copy.
                GlobalGameStateWrapper.CurrentSelectedLevelIndex = GlobalGameStateWrapper.MaxUnlockedLevel;
                GlobalGameStateWrapper.LastOpenedLevelIndex = GlobalGameStateWrapper.MaxUnlockedLevel;
                GlobalGameStateWrapper.HackAttackHandData = saveData.HackAttackHandData;
                GlobalGameStateWrapper.SetUsedStars(saveData.UsedHacksStars);
                
                // Raised only after every value has been written.
                OnAppliedNewSaveDataEvent?.Invoke();

                Debug.Log($"initial server gamestate load complete. MaxLevel = {saveData.GetMaxLevelIndex()}");
            }
        }
        finally
        {
            _isApplyingSaveData = false;
        }
    }
}
