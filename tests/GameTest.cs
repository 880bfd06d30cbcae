/*
 * Base class for the scene tests: its constructor wipes the shared static world, and its helpers
 * read and write the database and drive frames and buttons. Parallel runs are turned off because
 * Host, PlayerPrefs and the database are static state shared by every test.
 */
using System;
using System.Reflection;
using Firebase.Database;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts from an empty world: no objects, no PlayerPrefs, an empty database, and the
/// game's static instances and events cleared.
/// </summary>
public abstract class GameTest
{
    protected GameTest()
    {
        Host.Reset();
        PlayerPrefs.DeleteAll();
        FirebaseDatabase.Clear();
        // Host.Reset makes old objects compare equal to null, but static fields would still hold
        // them, and static events would still call handlers from the last test. Every static
        // delegate or UnityEngine.Object field in the game's assembly is nulled; constants and
        // readonly fields are skipped.
        foreach (Type type in typeof(LevelManager).Assembly.GetTypes())
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!field.IsLiteral && !field.IsInitOnly && (typeof(Delegate).IsAssignableFrom(field.FieldType) || typeof(UnityEngine.Object).IsAssignableFrom(field.FieldType)))
                {
                    field.SetValue(null, null);
                }
            }
        }
    }

    /// <summary>
    /// Writes a value into the database as the game or the admin tool stores it.
    /// </summary>
    protected static void Store(string path, object value)
    {
        FirebaseDatabase.DefaultInstance.RootReference.Child(path).SetRawJsonValueAsync(JsonConvert.SerializeObject(value));
    }

    protected static string Stored(string path)
    {
        // The tests' Assert.Null checks rely on a path with nothing stored reading as null.
        return FirebaseDatabase.DefaultInstance.RootReference.Child(path).GetValueAsync().Result.GetRawJsonValue();
    }

    protected static FirebaseUser Player(string id, string login, int level, int score, int rightAnswers)
    {
        var player = new FirebaseUser { UserId = id, Login = login };
        // The quiz status at index 0 carries the right-answers count; the converter test reads
        // these back as max level, total score and total right answers.
        player.LevelsState.Add(new FirebaseUser.LevelSaveState { LevelIndex = level, Stars = 3, Score = score });
        player.QuizValues.Statuses.Add(new IndexedStatusData { Index = 0, Status = rightAnswers });
        return player;
    }

    protected static void Run(float seconds = 0.05f)
    {
        // The default of 0.05 gives one frame: after the first frame time is 0.05, which is not
        // below 0.05.
        for (float time = 0f; time < seconds; time += 0.05f)
        {
            Host.Frame(0.05f);
        }
    }

    protected static void Press(GameObject root, string path)
    {
        // Invokes onClick directly, whether or not the button is shown.
        root.transform.Find(path).GetComponent<Button>().onClick.Invoke();
    }

    protected static bool Shown(GameObject root, string path)
    {
        // activeInHierarchy, so anything under a hidden parent also reads as hidden.
        return root.transform.Find(path).gameObject.activeInHierarchy;
    }
}
