/*
 * Loads the database settings asset from Resources.
 */
using UnityEngine;

public static class FirebaseDataLoader
{
    private const string FirebaseDataPath = "FirebaseData";

    public static FirebaseDataScriptableObject GetFirebaseData()
    {
        return Resources.Load<FirebaseDataScriptableObject>(FirebaseDataPath);
    }
}
