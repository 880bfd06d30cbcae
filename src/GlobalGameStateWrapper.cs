/*
 * Stores game progress in Unity PlayerPrefs: per-level stars and scores under prefixed keys, a
 * JSON list of the level indexes that have saved data, an unlock ceiling, the selected and
 * last-opened level, a used-star count, a raw string, and three JSON lists of index/status pairs
 * for quizzes, hacks and "hend". The level setters add their index to the saved-level list, which
 * feeds GetMaximalCompletedLevelIndex and so MaxUnlockedLevel and GetTotalScore. The status lists
 * are parsed on every read and rewritten whole on every write, with nothing cached. Setters that
 * raise OnAnyValueChangedEvent do so only when a stored value changes, except AddUsedStars, which
 * always raises it.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;

/// <summary>
/// One entry in a status list. For quizzes a positive Status is counted as correct answers and a
/// negative one as incorrect answers. For hacks, any Status above zero counts as one star.
/// </summary>
[Serializable]
public class IndexedStatusData
{
	public int Index;
	public int Status;
}

/// <summary>
/// Serialized with JsonUtility as the whole value of one status key, so a change to a single status
/// rewrites the entire list.
/// </summary>
[Serializable]
public class IndexedStatusesDataContainer
{
	public List<IndexedStatusData> Statuses = new List<IndexedStatusData>();
}

public static class GlobalGameStateWrapper 
{
	/// <summary>
	/// Upper bound applied by the LastOpenedLevelIndex and CurrentSelectedLevelIndex setters. Only
	/// the top is limited: 150 becomes 100, while 0 or negative values are stored unchanged.
	/// </summary>
	public static int MAX_LEVEL = 100;
	public static int SCORE_BONUS_FOR_CORRECT_QUIZ = 1000;
	public static int SCORE_FOR_INCORRECT_QUIZ = -1000;

	/// <summary>
	/// Wrapper type for the saved-level list, because JsonUtility cannot serialize a bare List at
	/// the top level.
	/// </summary>
	[Serializable]
	public class LevelsIndexesData
	{
		public List<int> LevelsIndexes = new List<int>();
	}

	private const string MAX_LEVEL_PREFS_KEY = "MaxOpenLevel";
	private const string LAST_OPEN_LEVEL_PREFS_KEY = "OpenLevel";
	private const string CURRENT_SELECTED_LEVEL_PREFS_KEY = "curLevel";
	private const string LEVEL_STARS_PREFIX_KEY = "LevelStars_";
	private const string LEVEL_SCORE_PREFIX_KEY = "LevelScore_";
	private const string LEVELS_LIST_PREFS_KEY = "LevelsList";
	private const string QUIZ_STATE_PREFS_KEY = "Quizes";
	private const string HACKS_STATE_PREFS_KEY = "Hacks";
	private const string HEND_STATE_PREFS_KEY = "Hend";
	private const string HACK_ATTACK_HAND_DATA_PREFS_KEY = "HackAttackHendData";
	private const string HACKS_USED_STARS_PREFS_KEY = "HacksUsedStars";
	/// <summary>
	/// Holds the same string as MAX_LEVEL_PREFS_KEY, so both constants name one entry.
	/// MaxUnlockedLevel uses this one, and DeleteAllKeys removes it through the other.
	/// </summary>
	private const string MAX_OPEN_LEVEL = "MaxOpenLevel";

	/// <summary>
	/// Raised after stored values change. It is not raised by the MaxUnlockedLevel or
	/// HackAttackHandData setters, the SetAll* methods or DeleteAllKeys.
	/// </summary>
	public static event Action OnAnyValueChangedEvent = null;

	/// <summary>
	/// Removes the fixed keys, and the per-level stars and scores for indexes 0 through 999 only.
	/// HackAttackHandData is not among the keys removed, and no event is raised.
	/// </summary>
	public static void DeleteAllKeys()
	{
		PlayerPrefs.DeleteKey(MAX_LEVEL_PREFS_KEY);
		PlayerPrefs.DeleteKey(LAST_OPEN_LEVEL_PREFS_KEY);
		PlayerPrefs.DeleteKey(CURRENT_SELECTED_LEVEL_PREFS_KEY);
		PlayerPrefs.DeleteKey(LEVELS_LIST_PREFS_KEY);
		PlayerPrefs.DeleteKey(QUIZ_STATE_PREFS_KEY);
		PlayerPrefs.DeleteKey(HACKS_STATE_PREFS_KEY);
		PlayerPrefs.DeleteKey(HEND_STATE_PREFS_KEY);
		PlayerPrefs.DeleteKey(HACKS_USED_STARS_PREFS_KEY);

		for (int i = 0; i < 1000; i++)
		{
			if (PlayerPrefs.HasKey(LEVEL_SCORE_PREFIX_KEY + i))
			{
				PlayerPrefs.DeleteKey(LEVEL_SCORE_PREFIX_KEY + i);
			}

			if (PlayerPrefs.HasKey(LEVEL_STARS_PREFIX_KEY + i))
			{
				PlayerPrefs.DeleteKey(LEVEL_STARS_PREFIX_KEY + i);
			}
		}
	}

	/// <summary>
	/// The getter returns the larger of (highest saved level index + 1) and the stored value, which
	/// defaults to 1. With saved levels [1,3] and a stored 2, it returns 4. The setter stores
	/// max(highest + 1, value), so it can lower the stored number but never below highest + 1. It
	/// does not raise the event.
	/// </summary>
	public static int MaxUnlockedLevel
	{
		get
		{
			int maxUnlockedLevel = GetMaximalCompletedLevelIndex() + 1;
			maxUnlockedLevel = Math.Max(maxUnlockedLevel, PlayerPrefs.GetInt(MAX_OPEN_LEVEL, 1));
			return maxUnlockedLevel;
		}
		set
		{
			int maxUnlockedLevel = GetMaximalCompletedLevelIndex() + 1;
			maxUnlockedLevel = Math.Max(maxUnlockedLevel, value);
			PlayerPrefs.SetInt(MAX_OPEN_LEVEL, maxUnlockedLevel);
		}
	}

	public static int LastOpenedLevelIndex
	{
		get
		{
			return PlayerPrefs.GetInt(LAST_OPEN_LEVEL_PREFS_KEY, 1);
		}
		// Does not call PlayerPrefs.Save, so the write is not flushed to disk here.
		set
		{
			value = Mathf.Min(value, MAX_LEVEL);

			// Reads the old value through the getter, so an unset key counts as 1. Assigning 1 to
			// a fresh key therefore writes nothing and raises no event.
			int prev = LastOpenedLevelIndex;
			if (prev != value)
			{
				PlayerPrefs.SetInt(LAST_OPEN_LEVEL_PREFS_KEY, value);

				if (OnAnyValueChangedEvent != null)
				{
					OnAnyValueChangedEvent();
				}
			}
		}
	}

	public static int CurrentSelectedLevelIndex
	{
		get
		{
			return PlayerPrefs.GetInt(CURRENT_SELECTED_LEVEL_PREFS_KEY, 1);
		}
		set
		{
			value = Mathf.Min(value, MAX_LEVEL);

			int prev = CurrentSelectedLevelIndex;
			if (prev != value)
			{
				PlayerPrefs.SetInt(CURRENT_SELECTED_LEVEL_PREFS_KEY, value);
				
				if (OnAnyValueChangedEvent != null)
				{
					OnAnyValueChangedEvent();
				}
			}
		}
	}

	/// <summary>
	/// Only stars are checked. A level with a saved score but 0 stars counts as not played.
	/// </summary>
	public static bool IsLevelHasBeenPlayed(int levelIndex)
	{
		return GetLevelStars(levelIndex) > 0;
	}

	public static string HackAttackHandData
	{
		get
		{
			return PlayerPrefs.GetString(HACK_ATTACK_HAND_DATA_PREFS_KEY, String.Empty);
		}
		set
		{
			PlayerPrefs.SetString(HACK_ATTACK_HAND_DATA_PREFS_KEY, value);
		}
	}

	public static int GetLevelStars(int levelIndex)
	{
		return PlayerPrefs.GetInt(LEVEL_STARS_PREFIX_KEY + levelIndex, 0);
	}

	public static int GetLevelScore(int levelIndex)
	{
		return PlayerPrefs.GetInt(LEVEL_SCORE_PREFIX_KEY + levelIndex, 0);
	}

	/// <summary>
	/// Total stars come from hack statuses, not level stars. The result goes below zero if the used
	/// count exceeds the total.
	/// </summary>
	public static int GetUnUsedStars()
	{
		int unusedStars = GetTotalStars() - PlayerPrefs.GetInt(HACKS_USED_STARS_PREFS_KEY, 0);
		Debug.Log("UnUsed stars " + unusedStars);
		return unusedStars;
	}

	/// <summary>
	/// The count is added without a change check, so the event fires even for 0. This is the only
	/// setter here that also flushes with PlayerPrefs.Save.
	/// </summary>
	public static void AddUsedStars(int count)
	{
		int used = PlayerPrefs.GetInt(HACKS_USED_STARS_PREFS_KEY, 0);
		used += count;
		Debug.Log("Set used stars " + used);
		PlayerPrefs.SetInt(HACKS_USED_STARS_PREFS_KEY, used);
		PlayerPrefs.Save();

		if (OnAnyValueChangedEvent != null)
		{
			OnAnyValueChangedEvent();
		}
	}

	public static int GetUsedStars()
	{
		int usedStars = PlayerPrefs.GetInt(HACKS_USED_STARS_PREFS_KEY, 0);
		return usedStars;
	}

	public static void SetUsedStars(int score)
	{
		int prev = GetUsedStars();
		if (prev != score)
		{
			PlayerPrefs.SetInt(HACKS_USED_STARS_PREFS_KEY, score);

			if (OnAnyValueChangedEvent != null)
			{
				OnAnyValueChangedEvent();
			}
		}
	}

	/// <summary>
	/// Setting 0 stars on a level with no entry matches the default of 0. Nothing is written and
	/// the level is not added to the saved list.
	/// </summary>
	public static void SetLevelStars(int levelIndex, int stars)
	{
		Debug.Log("Set level stars " + stars);
		int prev = GetLevelStars(levelIndex);
		if (prev != stars)
		{
			PlayerPrefs.SetInt(LEVEL_STARS_PREFIX_KEY + levelIndex, stars);
			TryAddLevelIndexToListOfSavedLevels(levelIndex);

			if (OnAnyValueChangedEvent != null)
			{
				OnAnyValueChangedEvent();
			}
		}
	}

	public static void SetLevelScore(int levelIndex, int score)
	{
		int prev = GetLevelScore(levelIndex);
		if (prev != score)
		{
			PlayerPrefs.SetInt(LEVEL_SCORE_PREFIX_KEY + levelIndex, score);
			TryAddLevelIndexToListOfSavedLevels(levelIndex);

			if (OnAnyValueChangedEvent != null)
			{
				OnAnyValueChangedEvent();
			}
		}
	}

	/// <summary>
	/// Writes stars and score independently but raises the event at most once, and adds the level
	/// to the list only if either value changed.
	/// </summary>
	public static void SetFullLevelState(int levelIndex, int score, int stars)
	{
		int prevStars = GetLevelStars(levelIndex);
		int prevScore = GetLevelScore(levelIndex);

		bool isChanged = false;

		if (prevStars != stars)
		{
			isChanged = true;
			PlayerPrefs.SetInt(LEVEL_STARS_PREFIX_KEY + levelIndex, stars);
		}

		if (prevScore != score)
		{
			isChanged = true;
			PlayerPrefs.SetInt(LEVEL_SCORE_PREFIX_KEY + levelIndex, score);
		}

		if (isChanged)
		{
			TryAddLevelIndexToListOfSavedLevels(levelIndex);

			if (OnAnyValueChangedEvent != null)
			{
				OnAnyValueChangedEvent();
			}
		}
	}

	/// <summary>
	/// Read-modify-write of the JSON list. The Contains check keeps indexes unique, and nothing is
	/// written when the index is already present.
	/// </summary>
	private static void TryAddLevelIndexToListOfSavedLevels(int levelIndex)
	{
		LevelsIndexesData levelsIndexesData = GetAllSavedLevelsIndexes();
		if (!levelsIndexesData.LevelsIndexes.Contains(levelIndex))
		{
			levelsIndexesData.LevelsIndexes.Add(levelIndex);
			string data = JsonUtility.ToJson(levelsIndexesData);
			PlayerPrefs.SetString(LEVELS_LIST_PREFS_KEY, data);
			PlayerPrefs.Save();
		}
	}

	/// <summary>
	/// Returns a new empty container when the key is missing, empty, or deserializes to null, so
	/// callers never get null. This differs from GetGenericStatusesData.
	/// </summary>
	public static LevelsIndexesData GetAllSavedLevelsIndexes()
	{
		string levelsIndexesDataString = PlayerPrefs.GetString(LEVELS_LIST_PREFS_KEY, string.Empty);
		if (!string.IsNullOrEmpty(levelsIndexesDataString))
		{
			var levelsIndexesData = JsonUtility.FromJson<LevelsIndexesData>(levelsIndexesDataString);
			if (levelsIndexesData != null)
			{
				return levelsIndexesData;
			}
		}

		return new LevelsIndexesData();
	}

	/// <summary>
	/// Starts at 0, so an empty list or a list of only non-positive indexes gives 0. The list
	/// [2,5,3] gives 5.
	/// </summary>
	public static int GetMaximalCompletedLevelIndex()
	{
		LevelsIndexesData levelsIndexesData = GetAllSavedLevelsIndexes();

		int max = 0;

		for (int i = 0; i < levelsIndexesData.LevelsIndexes.Count; i++)
		{
			if (levelsIndexesData.LevelsIndexes[i] > max)
			{
				max = levelsIndexesData.LevelsIndexes[i];
			}
		}

		return max;
	}

	/// <summary>
	/// Sums the magnitudes of positive statuses rather than counting entries. The statuses 2, -1,
	/// -3 give 2 correct; GetQuizIncorrectAnswersCount gives 4 for the same list.
	/// </summary>
	public static int GetQuizCorrectAnswersCount()
	{
		IndexedStatusesDataContainer quizesData = GetGenericStatusesData(QUIZ_STATE_PREFS_KEY);
		if (quizesData != null)
		{
			int correctAnswers = 0;

			for (int i = 0; i < quizesData.Statuses.Count; i++)
			{
				if (quizesData.Statuses[i].Status > 0)
				{
					correctAnswers += quizesData.Statuses[i].Status;
				}
			}

			return correctAnswers;
		}

		return 0;
	}

	public static int GetQuizIncorrectAnswersCount()
	{
		IndexedStatusesDataContainer quizesData = GetGenericStatusesData(QUIZ_STATE_PREFS_KEY);
		if (quizesData != null)
		{
			int incorrectAnswers = 0;

			for (int i = 0; i < quizesData.Statuses.Count; i++)
			{
				if (quizesData.Statuses[i].Status < 0)
				{
					incorrectAnswers += -quizesData.Statuses[i].Status;
				}
			}

			return incorrectAnswers;
		}

		return 0;
	}

	/// <summary>
	/// Counts entries, not values: statuses 3, 0, 1 give 2 stars.
	/// </summary>
	public static int GetTotalStars()
	{
		IndexedStatusesDataContainer hacksData = GetAllHacksStatuses();

		int stars = 0;

		if (hacksData != null)
		{
			for (int i = 0; i < hacksData.Statuses.Count; i++)
			{
				if (hacksData.Statuses[i].Status > 0)
				{
					stars++;
				}
			}
		}

		return stars;
	}

	/// <summary>
	/// Adds the score of every level in the saved list. With quizzes included, it also adds or
	/// subtracts 1000 per unit of the quiz status whose id equals the list position i. A status of
	/// 2 adds 2000, -2 subtracts 2000, and 0 changes nothing. Each GetQuizStatus call parses the
	/// quiz JSON again.
	/// </summary>
	public static int GetTotalScore(bool includingScoreForQuizes)
	{
		LevelsIndexesData savedLevelsIndexes = GetAllSavedLevelsIndexes();

		int totalScore = 0;

		for (int i = 0; i < savedLevelsIndexes.LevelsIndexes.Count; i++)
		{
			int levelIndex = savedLevelsIndexes.LevelsIndexes[i];
			int levelScore = GetLevelScore(levelIndex);
			totalScore += levelScore;

			if (includingScoreForQuizes)
			{
				int quizStatus = GetQuizStatus(i);
				if (quizStatus > 0)
				{
					totalScore += Mathf.Abs(quizStatus * SCORE_BONUS_FOR_CORRECT_QUIZ);
				}
				else
				{
					totalScore -= Mathf.Abs(quizStatus * SCORE_FOR_INCORRECT_QUIZ);
				}
			}
		}

		return totalScore;
	}

	public static void SetQuizStatus(int quizId, int quizStatus)
	{
		bool isChanged = SetGenericStatus(QUIZ_STATE_PREFS_KEY, quizId, quizStatus);
		if (isChanged && OnAnyValueChangedEvent != null)
		{
			OnAnyValueChangedEvent();
		}
	}

	public static int GetQuizStatus(int quizId)
	{
		return GetGenericStatus(QUIZ_STATE_PREFS_KEY, quizId);
	}

	public static int GetHackStatus(int hackIndex)
	{
		return GetGenericStatus(HACKS_STATE_PREFS_KEY, hackIndex);
	}

	public static void SetHackStatus(int hackIndex, int status)
	{
		bool isChanged = SetGenericStatus(HACKS_STATE_PREFS_KEY, hackIndex, status);
		if (isChanged && OnAnyValueChangedEvent != null)
        { 
			OnAnyValueChangedEvent();
		}
	}

	public static int GetHendStatus(int hendIndex)
	{
		return GetGenericStatus(HEND_STATE_PREFS_KEY, hendIndex);
	}

	public static void SetHendStatus(int hendIndex, int status)
	{
		bool isChanged = SetGenericStatus(HEND_STATE_PREFS_KEY, hendIndex, status);
		if (isChanged && OnAnyValueChangedEvent != null)
		{
			OnAnyValueChangedEvent();
		}
	}

	public static IndexedStatusesDataContainer GetAllQuizStatuses()
	{
		return GetGenericStatusesData(QUIZ_STATE_PREFS_KEY);
	}

	public static IndexedStatusesDataContainer GetAllHacksStatuses()
	{
		return GetGenericStatusesData(HACKS_STATE_PREFS_KEY);
	}

	public static IndexedStatusesDataContainer GetAllHendStatuses()
	{
		return GetGenericStatusesData(HEND_STATE_PREFS_KEY);
	}

	/// <summary>
	/// Replaces the whole list without comparison and raises no event. A null argument stores an
	/// empty string, which later reads treat as no data, so every status reads as 0. The same holds
	/// for the two methods that follow.
	/// </summary>
	public static void SetAllQuizStatuses(IndexedStatusesDataContainer allQuizStatuses)
	{
		string data = string.Empty;
		if (allQuizStatuses != null)
		{
			data = JsonUtility.ToJson(allQuizStatuses);
		}

		PlayerPrefs.SetString(QUIZ_STATE_PREFS_KEY, data);
	}

	public static void SetAllHacksStatuses(IndexedStatusesDataContainer allHacksStatuses)
	{
		string data = string.Empty;
		if (allHacksStatuses != null)
		{
			data = JsonUtility.ToJson(allHacksStatuses);
		}

		PlayerPrefs.SetString(HACKS_STATE_PREFS_KEY, data);
	}

	public static void SetAllHendsStatuses(IndexedStatusesDataContainer allHendsStatuses)
	{
		string data = string.Empty;
		if (allHendsStatuses != null)
		{
			data = JsonUtility.ToJson(allHendsStatuses);
		}

		PlayerPrefs.SetString(HEND_STATE_PREFS_KEY, data);
	}

	/// <summary>
	/// Returns null when the key is missing or empty, so every caller must check for null.
	/// </summary>
	private static IndexedStatusesDataContainer GetGenericStatusesData(string prefsKey)
	{
		string data = PlayerPrefs.GetString(prefsKey, string.Empty);
		IndexedStatusesDataContainer statusesData = null;

		if (!string.IsNullOrEmpty(data))
		{
			statusesData = JsonUtility.FromJson<IndexedStatusesDataContainer>(data);
		}

		return statusesData;
	}

	/// <summary>
	/// Returns the first entry with a matching index. A missing index gives 0, so 0 cannot be told
	/// apart from "never set".
	/// </summary>
	private static int GetGenericStatus(string prefsKey, int statusIndex)
	{
		IndexedStatusesDataContainer statusesData = GetGenericStatusesData(prefsKey);

		if (statusesData != null)
		{
			for (int i = 0; i < statusesData.Statuses.Count; i++)
			{
				if (statusesData.Statuses[i].Index == statusIndex)
				{
					return statusesData.Statuses[i].Status;
				}
			}
		}

		return 0;
	}

	/// <summary>
	/// Returns false only when an entry with this index already holds the same status. Setting 0
	/// for an absent index still appends {index, 0} and returns true. Only the first matching entry
	/// is updated.
	/// </summary>
	private static bool SetGenericStatus(string prefsKey, int statusIndex, int status)
	{
		string data = PlayerPrefs.GetString(prefsKey, string.Empty);
		IndexedStatusesDataContainer statusesData = null;

		if (!string.IsNullOrEmpty(data))
		{
			statusesData = JsonUtility.FromJson<IndexedStatusesDataContainer>(data);
		}

		if (statusesData == null)
		{
			statusesData = new IndexedStatusesDataContainer();
		}

		bool alreadyExists = false;

		for (int i = 0; i < statusesData.Statuses.Count; i++)
		{
			if (statusesData.Statuses[i].Index == statusIndex)
			{
				if (statusesData.Statuses[i].Status == status)
				{
					return false;
				}

				statusesData.Statuses[i].Status = status;
				alreadyExists = true;
				break;
			}
		}

		if (!alreadyExists)
		{
			statusesData.Statuses.Add(new IndexedStatusData() { Index = statusIndex, Status = status });
		}

		PlayerPrefs.SetString(prefsKey, JsonUtility.ToJson(statusesData));

		return true;
	}
}
