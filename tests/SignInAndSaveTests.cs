/*
 * Tests sign-in and save sync in the built scene: registration and login errors, the group and
 * user keys kept in PlayerPrefs, and the ServerSavesManager's choice between the server's copy and
 * the local one. That choice uses save tokens, the highest level and right answers. Group and
 * Returning write group records into the Firebase database before Start builds the scene, and
 * StoredPlayer reads one user back as JSON. Run with a time lets delayed sends happen, and several
 * assertions depend on those delays.
 */
using System.Collections.Generic;
using Firebase.Database;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// G1-G4: LoginControllerUI, FirebaseUserController and ServerSavesManager in the game's scene.
/// </summary>
public class SignInAndSaveTests : GameTest
{
    private GameObject game;

    /// <summary>
    /// Users are keyed by their UserId, and the record's id is the key in upper case.
    /// </summary>
    private void Group(string key, string name, params FirebaseUser[] players)
    {
        var users = new Dictionary<string, FirebaseUser>();
        foreach (FirebaseUser player in players)
        {
            users[player.UserId] = player;
        }
        Store("Groups/" + key, new { OrganisationName = name, groupId = key, id = key.ToUpper(), Users = users });
    }

    /// <summary>
    /// A player who signed in before: the saved group and user, and the server's copy.
    /// </summary>
    private static void Returning(FirebaseUser server)
    {
        PlayerPrefs.SetString("last_saved_group", "acme");
        PlayerPrefs.SetString("last_saved_user", server.UserId);
        Store("Groups/acme", new { OrganisationName = "Acme", groupId = "acme", id = "ACME", Users = new Dictionary<string, FirebaseUser> { { server.UserId, server } } });
    }

    private FirebaseUser StoredPlayer(string group, string id)
    {
        return JsonConvert.DeserializeObject<FirebaseUser>(Stored("Groups/" + group + "/Users/" + id));
    }

    private void Start()
    {
        game = Scenes.BuildGame();
        Run();
    }

    /// <summary>
    /// Fills both fields, presses Login and runs one update. It returns the error label, which
    /// stays empty on success.
    /// </summary>
    private string Login(string group, string name)
    {
        game.Get<InputField>("Login/Window/Group").text = group;
        game.Get<InputField>("Login/Window/Name").text = name;
        Press(game, "Login/Window/Login");
        Run();
        return game.Get<Text>("Login/Window/Error").text;
    }

    [Fact]
    public void StartWithNoSavedGroupOpensTheLoginAndKeepsTheScreenOn()
    {
        // The timeout is reset first, so the assertion proves that the scene itself sets
        // NeverSleep.
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
        PlayerPrefs.SetString("last_saved_group", "acme");
        game = Scenes.BuildGame();
        // Set before the first update, so the saved group is deleted on start and the login opens.
        game.Get<LoginControllerUI>("Login").deleteSavesOnStart = true;
        Run();

        Assert.True(Shown(game, "Login/Window"));
        Assert.False(PlayerPrefs.HasKey("last_saved_group"));
        Assert.Equal(SleepTimeout.NeverSleep, Screen.sleepTimeout);
    }

    [Fact]
    public void RegisterStoresThePlayerInTheGroupAndLoadsTheSaves()
    {
        Group("acme", "Acme", Player("u1", "Bob", 1, 0, 0));
        Group("base", FirebaseUserController.BaseGroupName);
        Start();

        // A successful registration hides the window and saves both the group key and the new
        // user's id.
        Assert.Equal(string.Empty, Login("acme", "Carol"));
        Assert.False(Shown(game, "Login/Window"));
        Assert.Equal("acme", PlayerPrefs.GetString("last_saved_group"));
        string id = PlayerPrefs.GetString("last_saved_user");
        Assert.Equal("Carol", StoredPlayer("acme", id).Login);
        // Registering a new user leaves the existing one in place.
        Assert.Equal("Bob", StoredPlayer("acme", "u1").Login);
        // After 1.1 seconds, the local save token has been written to the new user on the server.
        Run(1.1f);
        Assert.Equal(PlayerPrefs.GetString("LocalSaveToken"), StoredPlayer("acme", id).SaveToken);

        // An empty group name registers the user into the base group.
        Login(string.Empty, "Dan");
        Assert.Equal("base", PlayerPrefs.GetString("last_saved_group"));
        Assert.Equal("Dan", StoredPlayer("base", PlayerPrefs.GetString("last_saved_user")).Login);
    }

    [Fact]
    public void LoginMistakesShowInTheErrorLabelAndKeepTheWindowOpen()
    {
        Group("acme", "Acme", Player("u1", "Bob", 1, 0, 0));
        Start();

        Assert.Equal("Please enter user name", Login("acme", string.Empty));
        // Both the group key and the user name are matched ignoring case, so this is taken as a
        // duplicate name.
        Assert.Equal("The name bob is already being used. Please try another name.", Login("Acme", "bob"));
        Assert.Equal("Wrong login or password", Login("nobody", "Carol"));
        Assert.True(Shown(game, "Login/Window"));
        // None of the failed attempts added a user to the group.
        Assert.Single(JsonConvert.DeserializeObject<Dictionary<string, object>>(Stored("Groups/acme/Users")));
    }

    [Fact]
    public void ReturnWithSyncedTokensLeavesTheLocalState()
    {
        FirebaseUser server = Player("u1", "Bob", 6, 900, 4);
        server.SaveToken = "abcde";
        Returning(server);
        // The local token equals the last server token, so the server's further progress is not
        // applied.
        PlayerPrefs.SetString("LocalSaveToken", "abcde");
        PlayerPrefs.SetString("LastServerSaveToken", "abcde");
        GlobalGameStateWrapper.SetFullLevelState(2, 100, 1);
        Start();
        Run(1.1f);

        Assert.False(Shown(game, "Login/Window"));
        Assert.Equal(0, GlobalGameStateWrapper.GetLevelStars(6));
        // The server copy also keeps its own level 6.
        Assert.Equal(6, StoredPlayer("acme", "u1").GetMaxLevelIndex());
    }

    [Fact]
    public void ALoadThatFailsSendsTheLocalCopyOnceTheServerAnswers()
    {
        Returning(Player("u1", "Bob", 1, 0, 0));
        PlayerPrefs.SetString("LocalSaveToken", "abcde");
        PlayerPrefs.SetString("LastServerSaveToken", "abcde");
        GlobalGameStateWrapper.SetFullLevelState(3, 900, 2);
        // The first load fails while the database is unreachable. Once it answers again, the local
        // level-3 copy is sent.
        FirebaseDatabase.Unreachable = true;
        Start();
        Run(0.2f);
        FirebaseDatabase.Unreachable = false;
        Run(1.1f);

        Assert.False(Shown(game, "Login/Window"));
        Assert.Equal(3, StoredPlayer("acme", "u1").GetMaxLevelIndex());
    }

    [Fact]
    public void ReturnAppliesTheServerCopyWhenItIsFurther()
    {
        FirebaseUser server = Player("u1", "Bob", 6, 900, 4);
        server.HacksValues.Statuses.Add(new IndexedStatusData { Index = 0, Status = 1 });
        server.HackAttackHandData = "[{\"level\":0,\"cardIndex\":1}]";
        Returning(server);
        // The server copy reaches level 6, past the local level 2, so it replaces the local state
        // entirely.
        GlobalGameStateWrapper.SetFullLevelState(2, 100, 1);
        Start();

        Assert.Equal(0, GlobalGameStateWrapper.GetLevelScore(2));
        Assert.Equal(900, GlobalGameStateWrapper.GetLevelScore(6));
        Assert.Equal(4, GlobalGameStateWrapper.GetQuizStatus(0));
        Assert.Equal(1, GlobalGameStateWrapper.GetHackStatus(0));
        Assert.Equal(server.HackAttackHandData, GlobalGameStateWrapper.HackAttackHandData);
        // The selected level becomes 7, one past the server's highest level.
        Assert.Equal(7, GlobalGameStateWrapper.CurrentSelectedLevelIndex);
        Assert.Equal("Bob", FirebaseUserController.FirebaseUserName);
    }

    [Fact]
    public void OnTheSameLevelTheCopyWithMoreRightAnswersWins()
    {
        // Both copies stop at level 3, and the server's 4 right answers beat the local 1, so the
        // server copy wins.
        Returning(Player("u1", "Bob", 3, 900, 4));
        GlobalGameStateWrapper.SetFullLevelState(3, 100, 1);
        Start();
        Assert.Equal(900, GlobalGameStateWrapper.GetLevelScore(3));
        Assert.Equal(4, GlobalGameStateWrapper.GetQuizCorrectAnswersCount());
    }

    [Fact]
    public void ReturnSendsTheLocalCopyWhenItIsFurther()
    {
        // The local level 5 is past the server's level 2. The local copy is sent, and the server
        // keeps the user's login.
        Returning(Player("u1", "Bob", 2, 300, 1));
        GlobalGameStateWrapper.SetFullLevelState(5, 800, 3);
        Start();
        Run(1.1f);

        FirebaseUser stored = StoredPlayer("acme", "u1");
        Assert.Equal(5, stored.GetMaxLevelIndex());
        Assert.Equal("Bob", stored.Login);
        Assert.Equal(800, GlobalGameStateWrapper.GetLevelScore(5));
    }

    [Fact]
    public void ReturnWithThePlayerMissingOnTheServerOpensTheLogin()
    {
        Returning(Player("u1", "Bob", 2, 300, 1));
        // The saved user id has no record in the group, so the login window opens.
        PlayerPrefs.SetString("last_saved_user", "gone");
        Start();

        Assert.True(Shown(game, "Login/Window"));
    }

    [Fact]
    public void AChangeIsSentWithANewTokenAfterTheDelay()
    {
        Returning(Player("u1", "Bob", 1, 0, 0));
        Start();
        // Lets the start-up sync settle before the token is read.
        Run(2.5f);
        string firstToken = StoredPlayer("acme", "u1").SaveToken;

        GlobalGameStateWrapper.SetFullLevelState(3, 900, 2);
        // Half a second after the change nothing has been sent, and after 1.1 seconds in total the
        // change is on the server.
        Run(0.5f);
        Assert.Equal(1, StoredPlayer("acme", "u1").GetMaxLevelIndex());
        Run(0.6f);

        FirebaseUser stored = StoredPlayer("acme", "u1");
        Assert.Equal(3, stored.GetMaxLevelIndex());
        // Each send carries a new token, which is kept locally as both the local and the last
        // server token.
        Assert.NotEqual(firstToken, stored.SaveToken);
        Assert.Equal(PlayerPrefs.GetString("LocalSaveToken"), stored.SaveToken);
        Assert.Equal(stored.SaveToken, PlayerPrefs.GetString("LastServerSaveToken"));
        // The send also writes a single leaderboard entry holding the highest level, total score
        // and user name.
        FirebaseUserStats stats = Assert.Single(JsonConvert.DeserializeObject<FirebaseLeaderboard>(Stored("Groups/acme/MainLeaderboard")).Stats);
        Assert.Equal(new[] { 3, 900 }, new[] { stats.MaxLevel, stats.TotalScore });
        Assert.Equal("Bob", stats.UserName);
    }
}
