using System;
using System.Reflection;
using Firebase.Database;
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

    protected static void Run(float seconds = 0.05f)
    {
        for (float time = 0f; time < seconds; time += 0.05f)
        {
            Host.Frame(0.05f);
        }
    }

    protected static void Press(GameObject root, string path)
    {
        root.transform.Find(path).GetComponent<Button>().onClick.Invoke();
    }

    protected static bool Shown(GameObject root, string path)
    {
        return root.transform.Find(path).gameObject.activeInHierarchy;
    }
}
