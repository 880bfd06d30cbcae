/*
 * Settings asset with the database URL, shipped as Resources/FirebaseData.
 */
using UnityEngine;

public class FirebaseDataScriptableObject : ScriptableObject
{
    public string DatabaseUrl;
}
