/*
 * Registers players into groups and reads and writes their records in a Firebase Realtime
 * Database, where each player lives under Groups/<groupId>/Users/<userId> and each group keeps a
 * MainLeaderboard node. Awake publishes the static instance, keeps it across scenes, points the
 * default app at the database URL from FirebaseDataLoader and caches the root and Groups
 * references, and every request builds its path from those. Registration downloads all groups,
 * matches one by organisation name or id, rejects a login already taken in that group, then writes
 * a new user keyed by a GUID and stores the group and user ids in PlayerPrefs. The later load,
 * save and stats requests rebuild their paths from those PlayerPrefs keys, so they reach a
 * player's node only after a registration on this device has stored them. Results come back
 * through callbacks, some run on Unity's main thread via ContinueWithOnMainThread and others on a
 * plain task continuation.
 */
using System;
using System.Collections.Generic;
using Firebase;
using Firebase.Database;
using Firebase.Extensions;
using Firebase.Unity.Editor;
using Newtonsoft.Json;
using UnityEngine;

public class FirebaseUserController : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake to the instance that most recently woke; LoginControllerUI calls through
    /// it, so it stays null until that has happened.
    /// </summary>
    public static FirebaseUserController instanse;

    public const string FIREBASE_GROUPS_ROOT_NAME = "Groups";
    public const string FIREBASE_USERS_ROOT_NAME = "Users";
    public const string FIREBASE_STATS_ROOT_NAME = "MainLeaderboard";

    /// <summary>
    /// Group used by RequestRegisterPlayerInGroup when the player leaves the group field empty.
    /// </summary>
    public const string BaseGroupName = "HackAttack";

    /// <summary>
    /// Backed by PlayerPrefs key "user_name"; the getter yields an empty string until a
    /// registration or a game-state send has set it.
    /// </summary>
    public static string FirebaseUserName
    {
        set
        {
            PlayerPrefs.SetString("user_name", value);
        }

        get
        {
            return PlayerPrefs.GetString("user_name", string.Empty);
        }
    }

    private DatabaseReference rootReference;
    /// <summary>
    /// Groups node that every player, save token and leaderboard path below is built from.
    /// </summary>
    private DatabaseReference groupReference;


    private void Awake()
    {
        instanse = this;
        // Keeps the controller alive across scene loads so the static instance stays usable.
        DontDestroyOnLoad(gameObject);
        InitFireBase();
    }


    private void InitFireBase()
    {
        FirebaseDataScriptableObject firebaseData = FirebaseDataLoader.GetFirebaseData();

        // The URL must be set before FirebaseDatabase.DefaultInstance is first touched, so the
        // root reference below points at that database.
        FirebaseApp.DefaultInstance.SetEditorDatabaseUrl(firebaseData.DatabaseUrl);
        rootReference = FirebaseDatabase.DefaultInstance.RootReference;
        groupReference = rootReference.Child(FIREBASE_GROUPS_ROOT_NAME);
    }

    /// <summary>
    /// Reads the SaveToken child of the saved user and hands it to onDone; on a faulted read it
    /// passes an empty string, and because this uses ContinueWith, onDone may run off the main
    /// thread.
    /// </summary>
    public void RequestLoadSaveToken(Action<string> onDone) {
        string lastSavedGroup = PlayerPrefs.GetString("last_saved_group");
        string lastSavedUserId = PlayerPrefs.GetString("last_saved_user");

        DatabaseReference saveTokenReference = groupReference.Child(lastSavedGroup).Child(FIREBASE_USERS_ROOT_NAME).Child(lastSavedUserId).Child("SaveToken");

        saveTokenReference.GetValueAsync().ContinueWith(resp =>
        {
            if (!resp.IsFaulted)
            {
                onDone((string)resp.Result.Value);
            }
            else
            {
                onDone(string.Empty);
            }
        });
    }

    /// <summary>
    /// Three outcomes: onFail for a faulted read, OnUserNotFoundOnServer when the node is missing
    /// or cannot be parsed, onSuccess with the parsed user otherwise.
    /// </summary>
    public void RequestLoadGameStateFromServer(Action<FirebaseUser> onSuccess, Action onFail, Action OnUserNotFoundOnServer) {
        string lastSavedGroup = PlayerPrefs.GetString("last_saved_group");
        string lastSavedUserId = PlayerPrefs.GetString("last_saved_user");

        DatabaseReference userReference = groupReference.Child(lastSavedGroup).Child(FIREBASE_USERS_ROOT_NAME).Child(lastSavedUserId);

        userReference.GetValueAsync().ContinueWithOnMainThread(resp =>
        {
            if (resp.IsFaulted)
            {
                Debug.LogError("user load error");
                if (onFail != null)
                    onFail();
            }
            else
            {
                // A primitive node comes back as a string; an object node comes back as a
                // dictionary tree that is re-serialized to JSON so Newtonsoft can map it onto
                // FirebaseUser. A missing node has a null value, which serializes to "null" and
                // deserializes to null, so it ends in the not-found branch.
                string result = resp.Result.Value is string ? (string)resp.Result.Value : JsonConvert.SerializeObject(resp.Result.Value);

                FirebaseUser user = null;
                try
                {
                    user = !string.IsNullOrEmpty(result) ? JsonConvert.DeserializeObject<FirebaseUser>(result) : null;
                }
                catch (Exception ex)
                {
                    // A parse error is only logged; user stays null and the player is treated as
                    // not found rather than as a failed request.
                    Debug.LogException(ex);
                }

                if (user != null)
                {
                    if(onSuccess != null)
                        onSuccess(user);
                }
                else
                {
                    if (OnUserNotFoundOnServer != null)
                        OnUserNotFoundOnServer(); 
                }
            }
        });
    }

    public void RequestRegisterPlayerInGroup(string groupName, string userName, Action<string> onResponse)
    {
        // Logins are compared in lower case, so "Bob" and "bob" count as the same name.
        string userNameLower = userName.ToLower();
        if (string.IsNullOrEmpty(groupName))
        {
            groupName = BaseGroupName;
        }

        if(string.IsNullOrEmpty(userName))
        {
            onResponse("Please enter user name");
            return;
        }

        // Fetches the entire Groups node, every user of every group included, to search it
        // locally.
        groupReference.GetValueAsync().ContinueWithOnMainThread(task =>
        {
            if (task.IsFaulted)
            {
                onResponse("Server error! Try again");
            }
            else if (task.IsCompleted)
            {
                DataSnapshot snapshot = task.Result;

                Debug.Log("gruops load complete");



                string jsonData = snapshot.GetRawJsonValue();
                // groupsObject.list holds one parsed entry per group under Groups.
                JSONObject groupsObject = new JSONObject(jsonData);
                Debug.Log("groups count = " + groupsObject.list.Count);
                bool isSuccesAuth = false;
                for (int i = 0; i < groupsObject.list.Count; i++)
                {
                    Debug.Log("Chect organisation " + i);
                    FirebaseGroup group = new FirebaseGroup();

                    group.OrganisationName = groupsObject.list[i].GetField("OrganisationName").str;
                    group.id = groupsObject.list[i].GetField("id").str;
                    // groupId is what the new user's path and the last_saved_group key use, while
                    // OrganisationName and id are only used for matching.
                    group.groupId = groupsObject.list[i].GetField("groupId").str;
                    JSONObject users = groupsObject.list[i].GetField(FIREBASE_USERS_ROOT_NAME);

                    Debug.Log("Check organisation " + group.OrganisationName);
                    // The typed group matches on either organisation name or id,
                    // case-insensitively; the break below means only the first matching group is
                    // used.
                    if (group.OrganisationName.ToLower() == groupName.ToLower() || group.id.ToLower() == groupName.ToLower())
                    {
                        // A group without a Users node accepts any name.
                        if(users != null) {
                            for (int j = 0; j < users.keys.Count; j++)
                            {
                                var currentUserLogin = users.GetField(users.keys[j]).GetField("Login").str;
                                Debug.Log("Login: " + currentUserLogin);
                                // The duplicate check covers only the matched group, so the same
                                // login can exist in another group.
                                if (currentUserLogin.ToLower() == userNameLower)
                                {
                                    Debug.Log("Try enother login");
                                    onResponse("The name " + userName + " is already being used. Please try another name.");
                                    // Returning here leaves isSuccesAuth false but skips the
                                    // "Wrong login" message, so the caller gets exactly one
                                    // response.
                                    return;
                                }
                            }
                        }

                        Debug.Log("Login is OK");

                        isSuccesAuth = true;
                        // The creation result reaches onResponse later and asynchronously;
                        // isSuccesAuth only stops the not-found message from also being sent.
                        CreateNewUserInGroup(group, userName, onResponse);
                        break;
                    }
                }

                if (!isSuccesAuth)
                {
                    // Sent when no group matched the typed name or id.
                    onResponse("Wrong login or password");
                }
            }
        });
    }

    /// <summary>
    /// Stores the group ids before the write starts, so PlayerPrefs points at the new user even if
    /// the server write then fails.
    /// </summary>
    void CreateNewUserInGroup(FirebaseGroup group, string userName, Action<string> onComplete)
    {
        Debug.Log("Start Send...");

        PlayerPrefs.SetString("last_saved_group", group.groupId);
        PlayerPrefs.SetString("last_saved_group_name", group.OrganisationName);
        PlayerPrefs.Save();

        FirebaseUser newUser = new FirebaseUser();
        // A fresh GUID becomes the key under Users, which is why no id collision check is made.
        newUser.UserId = Guid.NewGuid().ToString();
        newUser.Login = userName;
        FirebaseUserName = userName;

        PlayerPrefs.SetString("last_saved_user", newUser.UserId);
        PlayerPrefs.SetString("user_name", userName);
        PlayerPrefs.Save();

        // Only UserId and Login are filled in; every other FirebaseUser field is written with its
        // default value.
        string userSerialized = JsonConvert.SerializeObject(newUser);

        Debug.Log("Sending...");

        groupReference.Child(group.groupId).Child(FIREBASE_USERS_ROOT_NAME).Child(newUser.UserId).SetRawJsonValueAsync(userSerialized).ContinueWithOnMainThread(task =>
        {
            if (task.IsFaulted)
            {
                onComplete("Server error! Try again");
            }
            else if (task.IsCompleted)
            {
                // "ok" is the exact string LoginControllerUI.LoginResponse treats as success; any
                // other string is shown to the player.
                onComplete("ok");
            }
        });
    }

    /// <summary>
    /// Obsolete with error set to true, so any call to it fails to compile. It read the user's
    /// QuizScore, added score and wrote the sum back.
    /// </summary>
    [Obsolete("Quiz points should update when whole gamestate is sent to server", true)]
    public void RequestSendUpdateQuizLeaderBoard(int score)
    {
        string groupID = PlayerPrefs.GetString("last_saved_group");
        string userID = PlayerPrefs.GetString("last_saved_user");

        groupReference.Child(groupID).Child(FIREBASE_USERS_ROOT_NAME).Child(userID).GetValueAsync().ContinueWith(task =>
        {
            if (task.IsFaulted)
            {
                Debug.LogError("user load error");
            }
            else if (task.IsCompleted)
            {
                DataSnapshot snapshot = task.Result;

                Debug.Log("user load complete");


                string jsonData = snapshot.GetRawJsonValue();
                JSONObject userObject = new JSONObject(jsonData);

                Debug.Log(snapshot.GetRawJsonValue());

                // The i member carries the field's integer value.
                int currentScore = (int)userObject.GetField("QuizScore").i;
                Debug.Log("currentScore = " + currentScore);
                currentScore += score;

                groupReference.Child(groupID).Child(FIREBASE_USERS_ROOT_NAME).Child(userID).Child("QuizScore").SetValueAsync(currentScore).ContinueWith(task2 =>
                {
                    if(task2.IsFaulted)
                    {
                        Debug.Log("update quiz score failed");
                    }
                    else if (task.IsCompleted)
                    {
                        Debug.Log("update quiz score succes");
                    }
                });
                   
            }
        });
    }

    [Obsolete("Star points should update when whole gamestate is sent to server", true)]
    public void RequestSendUpdateStarLeaderBoard(int score)
    {
        string groupID = PlayerPrefs.GetString("last_saved_group");
        string userID = PlayerPrefs.GetString("last_saved_user");
        // Weeks start on Monday and week 1 is the one holding January 1; week_id becomes the year,
        // an underscore, then that week number, for example week 7 gives "<year>_7".
        int WeekNumber = System.Globalization.CultureInfo.CurrentCulture.Calendar.GetWeekOfYear(
                        System.DateTime.Now,
                        System.Globalization.CalendarWeekRule.FirstDay,
                        System.DayOfWeek.Monday);
        int Year = System.DateTime.Now.Year;
        string week_id = Year.ToString() + "_" + WeekNumber.ToString();

        groupReference.Child(groupID).Child(FIREBASE_USERS_ROOT_NAME).Child(userID).GetValueAsync().ContinueWith(task =>
        {
            if (task.IsFaulted)
            {
                Debug.LogError("user load error");
            }
            else if (task.IsCompleted)
            {
                DataSnapshot snapshot = task.Result;

                Debug.Log("user load complete");


                string jsonData = snapshot.GetRawJsonValue();
                JSONObject userObject = new JSONObject(jsonData);

                Debug.Log(snapshot.GetRawJsonValue());

                int currentScore = 0;
                // A user with no node for the current week starts from 0.
                if (userObject.GetField(week_id) != null)
                {
                    currentScore = (int)userObject.GetField(week_id).GetField("score").i;

                }

                Debug.Log("currentScore = " + currentScore);
                currentScore += score;


                groupReference.Child(groupID).Child(FIREBASE_USERS_ROOT_NAME).Child(userID).Child(week_id).Child("score").SetValueAsync(currentScore).ContinueWith(task2 =>
                {
                    if (task2.IsFaulted)
                    {
                        Debug.Log("update tournament score failed");
                    }
                    else if (task.IsCompleted)
                    {
                        Debug.Log("update tournament score succes");
                    }
                });

            }
        });
    }

    /// <summary>
    /// Obsolete as a compile error; it deserialized the whole group through FirebaseGroupConverter
    /// and returned its Users list.
    /// </summary>
    [Obsolete("Leaderboards fully refactored.", true)]
    public void RequestGetQuizLeaderboard(Action<List<FirebaseUser>> _response)
    {
        string groupID = PlayerPrefs.GetString("last_saved_group");
        groupReference.Child(groupID).GetValueAsync().ContinueWith(task =>
        {
            if (task.IsFaulted)
            {
            }
            else if (task.IsCompleted)
            {
                try
                {
                    string result = task.Result.Value is string ? (string)task.Result.Value : task.Result.GetRawJsonValue();
                    FirebaseGroup resultGroup = JsonConvert.DeserializeObject<FirebaseGroup>(result, new FirebaseGroupConverter());

                    _response(new List<FirebaseUser>(resultGroup.Users));
                }
                catch(Exception ex)
                {
                    Debug.LogException(ex);
                }
            }
        });

    }

    /// <summary>
    /// Reads the saved group's MainLeaderboard. A missing node or a parse error calls onFail, the
    /// same callback as a faulted read.
    /// </summary>
    public void RequestGetAllPlayerStats(Action<FirebaseLeaderboard> onSuccess, Action onFail)
    {
        string groupID = PlayerPrefs.GetString("last_saved_group");
        DatabaseReference leaderboardRoot = groupReference.Child(groupID).Child(FIREBASE_STATS_ROOT_NAME);

        leaderboardRoot.GetValueAsync().ContinueWithOnMainThread(resp => {
            if(resp.IsFaulted)
            {
                Debug.LogError("stats load error");
                if (onFail != null)
                    onFail();
            }
            else
            {
                string result = resp.Result.Value is string ? (string)resp.Result.Value : JsonConvert.SerializeObject(resp.Result.Value);

                FirebaseLeaderboard leaderboard = null;
                try
                {
                    leaderboard = !string.IsNullOrEmpty(result) ? JsonConvert.DeserializeObject<FirebaseLeaderboard>(result) : null;
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                }

               
                if (leaderboard != null)
                {
                    if(onSuccess != null)
                        onSuccess(leaderboard);
                }
                else
                {
                    if (onFail != null)
                        onFail();
                }

            }
        });
    }

    /// <summary>
    /// Read-modify-write of the whole leaderboard: download the table, replace this user's entry,
    /// upload the full list again.
    /// </summary>
    public void RequestSendPlayerStats(FirebaseUserStats statsData)
    {
        // UserId is required because entries are matched and replaced by it.
        if(statsData == null || string.IsNullOrEmpty(statsData.UserId))
        {
            Debug.LogError("Tryed to sent empty stats to server.");
            return;
        }

        string lastSavedGroup = PlayerPrefs.GetString("last_saved_group");
        string lastSavedUserId = PlayerPrefs.GetString("last_saved_user");

        DatabaseReference leaderboardRoot = groupReference.Child(lastSavedGroup).Child(FIREBASE_STATS_ROOT_NAME);

        leaderboardRoot.GetValueAsync().ContinueWith(resp => {
            if (resp.IsFaulted)
            {
                Debug.LogError("stats load error");
            }
            else
            {
                string result = resp.Result.Value is string ? (string)resp.Result.Value : resp.Result.GetRawJsonValue();

                FirebaseLeaderboard leaderboard = null;
                if (!string.IsNullOrEmpty(result))
                {
                    try
                    {
                        leaderboard = JsonConvert.DeserializeObject<FirebaseLeaderboard>(result);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                }

                // With no table on the server, or one that cannot be parsed, a new list is
                // started, and the upload then replaces the node with it.
                if(leaderboard == null || leaderboard.Stats == null)
                {
                    Debug.Log("Save Stats: Leaderboard toble not found on server. Creating new one.");
                    leaderboard = new FirebaseLeaderboard()
                    {
                        Stats = new List<FirebaseUserStats>()
                    };
                }

                // Removing every entry with this UserId before adding keeps one entry per user;
                // two stale entries with the same id both go and one new one is added.
                leaderboard.Stats.RemoveAll(s => s.UserId == statsData.UserId);

                leaderboard.Stats.Add(statsData);

                string statsTableJson = JsonConvert.SerializeObject(leaderboard);

                // No continuation is attached, so callers get no notice when the upload ends.
                leaderboardRoot.SetRawJsonValueAsync(statsTableJson);

            }
        });
    }

    /// <summary>
    /// Loads the stored user first to confirm it exists, copies its server Login and UserId onto
    /// userData so the server identity wins over local values, then overwrites the node with
    /// userData plus saveToken.
    /// </summary>
    public void RequestSendPlayerGameState(string saveToken, FirebaseUser userData, Action onSuccess = null, Action onFail = null)
    {
        string lastSavedGroup = PlayerPrefs.GetString("last_saved_group");

        string lastSavedUserId = PlayerPrefs.GetString("last_saved_user");

        DatabaseReference userReference = groupReference.Child(lastSavedGroup).Child(FIREBASE_USERS_ROOT_NAME).Child(lastSavedUserId);

        userReference.GetValueAsync().ContinueWithOnMainThread(resp => {
            if (resp.IsFaulted)
            {
                Debug.LogError("user load error");
                if (onFail != null)
                    onFail();
            }
            else
            {
                Debug.Log("sending user progress to server");

                string result = resp.Result.Value is string ? (string)resp.Result.Value : resp.Result.GetRawJsonValue();

                FirebaseUser user = null;
                if (!string.IsNullOrEmpty(result))
                {
                    try
                    {
                        user = JsonConvert.DeserializeObject<FirebaseUser>(result);
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                }

                // A missing record or an empty UserId ends in onFail without writing, so this
                // method never creates a user node.
                if (user != null && !string.IsNullOrEmpty(user.UserId))
                {
                    userData.Login = user.Login;
                    userData.UserId = user.UserId;
                    // Refreshes the locally stored name from the server's login.
                    FirebaseUserName = user.Login;

                    userData.SaveToken = saveToken;

                    string userSerialized = JsonConvert.SerializeObject(userData);

                    // SetRawJsonValueAsync replaces the whole node, so any field absent from
                    // userData is dropped from the server record.
                    userReference.SetRawJsonValueAsync(userSerialized).ContinueWithOnMainThread(resp2 =>
                    {
                        if (resp2.IsFaulted)
                        {
                            Debug.LogError("user set error");

                            if (onFail != null)
                                onFail();
                        }
                        else
                        {
                            if (onSuccess != null)
                                onSuccess();
                        }
                    });

                }
                else
                {
                    Debug.LogError("User with current local userId not found on server (or deserizalization failed)!");

                    if (onFail != null)
                        onFail();
                }
            }
        });
    }
}
