/*
 * Keeps an in-memory copy of the organisation records under the database's Groups node and hands
 * it to the admin UI. Every path ends in GetGroupList: the first load in Start, each create,
 * update and delete once its write succeeds, and each change event on an existing child.
 * GetGroupList fetches the whole node, then ParseGrupData rebuilds allGroupList from scratch and
 * asks AdminUIController to redraw the grid. Reading goes through FirebaseGroupConverter, which
 * splits each group's nested Users object into FirebaseUser records, while writing uses Unity's
 * JsonUtility. FirebaseUser works out its level, score and quiz totals on request from the stored
 * per-level and per-quiz data.
 */
using System;
using System.Collections.Generic;
using Firebase.Database;
using Firebase.Extensions;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Must sit on the same GameObject as AdminUIController, because both InitScene and ParseGrupData
/// fetch that component with GetComponent.
/// </summary>
public class AdminController : MonoBehaviour
{
    private DatabaseReference rootReference;
    /// <summary>
    /// Points at the Groups node. Every read, write and listener in this class goes through it, so
    /// InitFireBase must set it before any request is made.
    /// </summary>
    private DatabaseReference groupReference;
    private AdminUIController mainUI;
    /// <summary>
    /// Replaced in full on each successful fetch. After a faulted fetch it keeps the last list that
    /// loaded.
    /// </summary>
    private List<FirebaseGroup> allGroupList = new List<FirebaseGroup>();
    
    // Start is called before the first frame update
    private void Start()
    {
        InitScene();
        InitFireBase();
    }

    private void InitScene()
    {
        mainUI = GetComponent<AdminUIController>();
    }

    private void InitFireBase()
    {
        FirebaseDataScriptableObject firebaseData = FirebaseDataLoader.GetFirebaseData();
        
        // The URL from the loaded settings is set on the default app before
        // FirebaseDatabase.DefaultInstance is first read on the next line, so the database
        // instance uses that URL.
        Firebase.Unity.Editor.FirebaseEditorExtensions.SetEditorDatabaseUrl(Firebase.FirebaseApp.DefaultInstance, firebaseData.DatabaseUrl);
        rootReference = FirebaseDatabase.DefaultInstance.RootReference;

        groupReference = rootReference.Child("Groups");
        // Fires when a child already under Groups changes. Additions and removals made from this
        // tool refresh through their own write callbacks instead.
        groupReference.ChildChanged += HandleChildChanged;
        // First load. The grid stays empty until this fetch completes.
        GetGroupList();
    }
    
    /// <summary>
    /// Writes the group at Groups/&lt;groupId&gt; and replaces any node already stored under that
    /// key. On success it fetches the whole list again; a failure is only logged.
    /// </summary>
    public void RequestCreateGroup(FirebaseGroup _group)
    {
        Debug.Log("add group");
        string json = JsonUtility.ToJson(_group);
        groupReference.Child(_group.groupId).SetRawJsonValueAsync(json).ContinueWith(task =>
        {
            if (task.IsFaulted)
            {
                Debug.LogError("Failed set remote group");
            }
            else if (task.IsCompleted)
            {
                GetGroupList();
            }
        });
    }
    
    /// <summary>
    /// Removes the whole group node, its Users included, keyed by groupId. The grid is rebuilt from
    /// a fresh fetch only after the removal succeeds.
    /// </summary>
    public void RequestDeleteGroup(FirebaseGroup _group)
    {
        groupReference.Child(_group.groupId).RemoveValueAsync().ContinueWith(task =>
        {
            if (task.IsFaulted)
            {
                Debug.LogError("Failed delete remote group");
            }
            else if (task.IsCompleted)
            {
                GetGroupList();
            }
        });
    }
    
    /// <summary>
    /// Writes only the fields of the serialized _group into the stored node, so its Users and the
    /// rest stored under the group stay; a groupId that is not yet stored creates a new node.
    /// </summary>
    public void RequestUpdateGroud(FirebaseGroup _group)
    {
        Debug.Log("update group");
        string json = JsonUtility.ToJson(_group);
        groupReference.Child(_group.groupId).UpdateChildrenAsync(JsonConvert.DeserializeObject<Dictionary<string, object>>(json)).ContinueWith(task =>
        {
            if (task.IsFaulted)
            {
                Debug.LogError("Failed set remote group");
            }
            else if (task.IsCompleted)
            {
                GetGroupList();
            }
        });
    }


    
    /// <summary>
    /// Fetches the whole Groups node again rather than patching the one changed child from
    /// args.Snapshot. A change reported with a database error is logged and skipped.
    /// </summary>
    void HandleChildChanged(object sender, ChildChangedEventArgs args) 
    {
        if (args.DatabaseError != null) 
        {
            Debug.LogError(args.DatabaseError.Message);
            return;
        }
        
        Debug.Log("group added");
        GetGroupList();
    }


    /// <summary>
    /// Reads every group in one request. On failure the current list and grid stay as they were.
    /// </summary>
    private void GetGroupList()
    {
        groupReference.GetValueAsync().ContinueWithOnMainThread(task =>
        {
            if (task.IsFaulted)
            {
                Debug.LogError("Failed get remote group");
            }
            else if (task.IsCompleted)
            {
                DataSnapshot snapshot = task.Result;
                Debug.Log("gruops load complete");
                // The raw text is an object whose keys are the stored group keys and whose values
                // are the group records.
                ParseGrupData(snapshot.GetRawJsonValue());
            }
        });
    }

    /// <summary>
    /// Keys of the top-level object are dropped. Each group's own groupId field is what later
    /// writes and deletes use.
    /// </summary>
    private void ParseGrupData(string json)
    {
        // Cleared first so that groups deleted elsewhere drop out of the list.
        allGroupList.Clear();
        Debug.Log("start parse groups");
        // With no group stored there is no text; that reads as no groups, so the last delete empties
        // the grid.
        Dictionary<string, object> dictionary = JsonConvert.DeserializeObject<Dictionary<string, object>>(json ?? "{}");
        foreach (object value in dictionary.Values)
        {
            // Each value comes back as a parsed JSON object. ToString turns it back into text so
            // FirebaseGroupConverter can read that one group on its own.
            string groupText = value.ToString();
            FirebaseGroup group = JsonConvert.DeserializeObject<FirebaseGroup>(groupText, new FirebaseGroupConverter());
            allGroupList.Add(group);
        }
        
        GetComponent<AdminUIController>().generateGroupGrid(allGroupList);
    }
}

/// <summary>
/// One organisation record. groupId is its key under Groups, while id and OrganisationName hold
/// what staff typed in.
/// </summary>
public class FirebaseGroup
{
    public string OrganisationName;
    public string groupId;
    public string id;
    /// <summary>
    /// Filled by FirebaseGroupConverter from the stored Users object, and left empty when a group
    /// has none.
    /// </summary>
    public List<FirebaseUser> Users = new List<FirebaseUser>();
}

/// <summary>
/// A player record read from a group's Users object. Its totals are derived from LevelsState and
/// QuizValues rather than stored.
/// </summary>
public class FirebaseUser
{
    public string UserId;
    public string Login;
    public string SaveToken;
    
    /// <summary>
    /// These four fields are marked obsolete as errors, so any code that reads or writes them fails
    /// to compile, and JsonIgnore keeps Newtonsoft from reading or writing them.
    /// </summary>
    [Obsolete("Use GetMaxLevel index instead. Where value is calculated on each request.", true)] 
    [JsonIgnore]
    public int MaxLevel;
    
    [Obsolete("Use GlobalGameStateWrapper.GetCorrectAnswersCount() instead, where value is calculated on each request.", true)]
    [JsonIgnore]
    public int QuizScore;
    
    [Obsolete("Total stars count not stored anymore. Calculate total stars count when requeired.", true)]
    [JsonIgnore]
    public int Stars;
    
    [Obsolete("Total score count not stored anymore. Calculate total stars count when requeired.", true)]
    [JsonIgnore]
    public int TotalScore;
    
    
    public int UsedHacksStars;
    public string HackAttackHandData;
    
    public List<LevelSaveState> LevelsState = new List<LevelSaveState>();
    public IndexedStatusesDataContainer HacksValues = new IndexedStatusesDataContainer();
    public IndexedStatusesDataContainer QuizValues = new IndexedStatusesDataContainer();
    public IndexedStatusesDataContainer HendsValues = new IndexedStatusesDataContainer();

    /// <summary>
    /// Returns the highest LevelIndex in LevelsState, never less than 1. For example, indices 0, 3
    /// and 2 give 3, and a null or empty list gives 1.
    /// </summary>
    public int GetMaxLevelIndex() {
        int value = 1;
        
        if (LevelsState != null) {
            for (int i = 0; i < LevelsState.Count; i++) {
                if (LevelsState[i].LevelIndex > value) {
                    value = LevelsState[i].LevelIndex;                    
                }
            }
        }

        return value;
    }

    /// <summary>
    /// Sums only positive statuses, so zero and negative entries add nothing. For example, statuses
    /// 1, 0, -1 and 2 give 3, and a null QuizValues gives 0.
    /// </summary>
    public int GetTotalCorrectAnswersCount() {
        int totalCorrectCount = 0;
        
        if (QuizValues != null) {
            for (int i = 0; i < QuizValues.Statuses.Count; i++) {
                if (QuizValues.Statuses[i].Status > 0) {
                    totalCorrectCount = totalCorrectCount + QuizValues.Statuses[i].Status;
                }
            }
        }
        
        return totalCorrectCount;
    }
    
    /// <summary>
    /// Adds every level's Score, negative ones included. A null or empty LevelsState gives 0.
    /// </summary>
    public int GetTotalScore() {
        int totalScore = 0;
        
        if (LevelsState != null) {
            for (int i = 0; i < LevelsState.Count; i++) {
                totalScore += LevelsState[i].Score;
            }
        }
        
        return totalScore;
    }
    
    /// <summary>
    /// One entry per level played, holding that level's own stars and score.
    /// </summary>
    [Serializable]
    public class LevelSaveState {
        public int LevelIndex;
        public int Stars;
        public int Score;
    }
}

public class FirebaseLeaderboard {
    public List<FirebaseUserStats> Stats = new List<FirebaseUserStats>();
}

/// <summary>
/// Totals per player held as fixed values, unlike FirebaseUser, which works them out on each call.
/// </summary>
public class FirebaseUserStats {
    public string UserId;
    public string UserName;
    public int MaxLevel;
    public int TotalStars;
    public int TotalScore;
    public int TotalQuiz;
}

/// <summary>
/// Read-only converter: CanWrite is false and WriteJson throws, so it only turns stored group JSON
/// into a FirebaseGroup.
/// </summary>
public class FirebaseGroupConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(FirebaseGroup);
    }

    public override bool CanRead
    {
        get { return true; }
    }

    public override bool CanWrite
    {
        get { return false; }
    }

    /// <summary>
    /// Walks tokens from the current one until the reader has no more input, not just to the
    /// group's closing brace. It therefore expects a reader over a single group's text, as
    /// ParseGrupData gives it.
    /// </summary>
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        if (objectType != typeof(FirebaseGroup))
        {
            return null;
        }
        
        FirebaseGroup result = new FirebaseGroup();
        
        do
        {
            switch (reader.TokenType)
            {
                case JsonToken.PropertyName:
                {
                    string propertyName = reader.Value as string;
                    
                    Debug.Log("Property: " + propertyName);

                    switch (propertyName)
                    {
                        case "OrganisationName":
                            Debug.Log("PToken: " + reader.TokenType);
                            reader.Read();
                            // Each of these three string reads steps onto the value token. A value
                            // that is not a string, such as a number, leaves the field null.
                            result.OrganisationName = reader.Value as string;
                            break;
                        case "Users":
                            List<FirebaseUser> users = new List<FirebaseUser>();
                            // Steps onto the value, which must be a JSON object keyed per user.
                            // The serializer consumes that object whole, so the outer loop resumes
                            // after it.
                            reader.Read();
                            Dictionary<string, object> dictionary = serializer.Deserialize<Dictionary<string, object>>(reader);
                            foreach (object value in dictionary.Values)
                            {
                                string userText = value.ToString();
                                // Parsed with default settings rather than FirebaseUserConverter,
                                // so properties map by field name. A record that parses to null is
                                // skipped.
                                FirebaseUser user = JsonConvert.DeserializeObject<FirebaseUser>(userText);
                                if (user != null)
                                {
                                    users.Add(user);
                                }
                            }

                            // Replaces the list, so only the last Users property in the text
                            // counts.
                            result.Users = users;
                            break;
                        case "groupId":
                            Debug.Log("PToken: " + reader.TokenType);
                            reader.Read();
                            result.groupId = reader.Value as string;
                            break;
                        case "id":
                            Debug.Log("PToken: " + reader.TokenType);
                            reader.Read();
                            result.id = reader.Value as string;
                            break;
                        default:
                            break;
                    }
                }
                    break;
            }
            
            Debug.Log("Token: " + reader.TokenType);
        } while (reader.Read());

        return result;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// Read-only converter that keeps only Login and userId from a user object. Like
/// FirebaseGroupConverter, it reads until the input ends and passes over every other property token
/// by token.
/// </summary>
public class FirebaseUserConverter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(FirebaseUser);
    }

    public override bool CanRead
    {
        get { return true; }
    }

    public override bool CanWrite
    {
        get { return false; }
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        FirebaseUser user = null;
        
        int bracesCount = 0;
        
        do
        {
            switch (reader.TokenType)
            {
                case JsonToken.PropertyName:
                {
                    string propertyName = reader.Value as string;

                    // The user is created at the first property name, so an empty object, or input
                    // with no properties, yields null.
                    if (user == null)
                    {
                        user = new FirebaseUser();
                    }

                    switch (propertyName)
                    {
                        case "Login":
                            reader.Read();
                            user.Login = reader.Value as string;
                            break;
                        // Matches the lower-case key userId and stores it in the UserId field.
                        case "userId":
                            reader.Read();
                            user.UserId = reader.Value as string;
                            break;
                        default:
                            break;
                    }
                }
                    break;
                case JsonToken.EndObject:
                    bracesCount = bracesCount - 1;
                    break;
                case JsonToken.StartObject:
                    bracesCount = bracesCount + 1;
                    break;
                case JsonToken.None:
                    break;
                
            }
            
            Debug.Log("Token: " + reader.TokenType);
        } while (reader.Read());

        
        return user;
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }
}
