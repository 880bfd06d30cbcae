/*
 * Covers the quiz that follows a won or skipped level, how answers change stored quiz statuses and
 * the shown counters, the group leaderboard read from the Firebase database, and the certificate
 * flow after the thirtieth answer. Win selects a level, sets the Win state and runs an update so
 * the quiz scripts react. Answer finds the shown question in the quiz database and clicks the
 * button whose index matches a right or wrong answer. The certificate test starts a local HTTP
 * listener that writes each received post to a file, and polls for that file between updates.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Firebase.Database;
using HackAttackOffice.Database;
using HackAttackOffice.GUI;
using HackAttackOffice.Quiz;
using HackAttackOffice.Versions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Q1-Q4: the quiz after a level, its answers, the leaderboard and the certificate.
/// </summary>
public class QuizTests : GameTest
{
    private readonly GameObject game;

    public QuizTests()
    {
        game = Scenes.BuildGame();
        Run();
    }

    /// <summary>
    /// The scene scripts react to the state change during the update that Run performs.
    /// </summary>
    private void Win(int level)
    {
        GlobalGameStateWrapper.CurrentSelectedLevelIndex = level;
        LevelManager.THIS.gameStatus = GameState.Win;
        Run();
    }

    private string Question
    {
        get { return game.Get<Text>("Quiz/Question").text; }
    }

    private void Answer(bool right)
    {
        // Matches the card by exact question text. The answer buttons are taken to be in the same
        // order as card.answers.
        QuizCard card = QuizManager.instance.database.Cards.Find(c => c.question == Question);
        // The child index is the first answer whose validity matches the one requested.
        GameObject answer = game.transform.Find("Quiz/Answers").GetChild(card.answers.FindIndex(a => a.isValid == right)).gameObject;
        answer.GetComponent<Button>().onClick.Invoke();
    }

    [Fact]
    public void AWonOrSkippedLevelOpensItsQuizWithTheTutorialOnce()
    {
        Press(game, "Quiz/Win/Close");
        Win(3);

        Assert.True(Shown(game, "Quiz"));
        Assert.StartsWith("Question 3:", Question);
        Transform answers = game.transform.Find("Quiz/Answers");
        Assert.Equal(4, answers.childCount);
        Assert.Equal("D) Answer 4", answers.GetChild(3).Find("Text").GetComponent<Text>().text);
        // The tutorial shows the first time, and the star stays hidden while the quiz has no right
        // answer.
        Assert.True(Shown(game, "Quiz/Tutorial"));
        Assert.False(Shown(game, "Quiz/Star"));

        Press(game, "Quiz/Tutorial/Close");
        // Status index 3 belongs to the quiz of level 4, the next one opened. Setting it to 1
        // makes that quiz show its star.
        GlobalGameStateWrapper.SetQuizStatus(3, 1);
        GlobalGameStateWrapper.CurrentSelectedLevelIndex = 4;
        // Skipping a level opens its quiz just as a win does.
        LevelManager.THIS.SkipLevel();
        Run();
        Assert.StartsWith("Question 4:", Question);
        Assert.Equal(4, answers.childCount);
        Assert.False(Shown(game, "Quiz/Tutorial"));
        Assert.True(Shown(game, "Quiz/Star"));
    }

    [Fact]
    public void LevelsMapToQuizzesLeavingOneLevelInEachStep()
    {
        // Levels 1 and 4 keep their own question numbers, but level 6 opens question 5 and level
        // 11 opens question 9. This matches the test name: one level in each step has no quiz of
        // its own.
        foreach ((int level, string question) in new[] { (1, "Question 1:"), (4, "Question 4:"), (6, "Question 5:"), (11, "Question 9:") })
        {
            Win(level);
            Assert.StartsWith(question, Question);
        }
        // A level far past the last mapping still opens the last quiz, question 9.
        Win(100);
        Assert.StartsWith("Question 9:", Question);
    }

    [Fact]
    public void AnswersRecordTheStatusAndCountersAndClosingSignalsTheResult()
    {
        bool? signalled = null;
        // The handler records the result raised when the quiz closes.
        QuizManager.instance.AnswerResult += result => signalled = result;
        Win(2);
        Answer(false);
        Assert.True(Shown(game, "Quiz/Fail"));
        // A second wrong answer to the same quiz moves its status from -1 to -2, and the wrong
        // counter shows 2.
        Answer(false);
        Assert.Equal(-2, GlobalGameStateWrapper.GetQuizStatus(1));
        Assert.Equal("2", game.Get<Text>("Quiz/Wrong").text);
        Press(game, "Quiz/Fail/Close");
        Assert.False(Shown(game, "Quiz"));
        // Closing the Fail panel raises false.
        Assert.False(signalled);

        Win(2);
        Answer(true);
        Assert.True(Shown(game, "Quiz/Win"));
        // A right answer sets the status to 1. Later answers in the same sitting leave it
        // unchanged.
        Assert.Equal(1, GlobalGameStateWrapper.GetQuizStatus(1));
        Answer(false);
        Answer(true);
        Assert.Equal(1, GlobalGameStateWrapper.GetQuizStatus(1));
        // The counters start again for each opening: one right and zero wrong, not the earlier 2
        // wrong.
        Assert.Equal(new[] { "1", "0" }, new[] { game.Get<Text>("Quiz/Right").text, game.Get<Text>("Quiz/Wrong").text });
        Press(game, "Quiz/Win/Close");
        Assert.True(signalled);
    }

    [Fact]
    public void TheLeaderboardListsTheGroupBestScoreFirstAndTheOwnBox()
    {
        // The saved group key selects the database path Groups/<key>/MainLeaderboard.
        PlayerPrefs.SetString("last_saved_group", "acme");
        FirebaseUserController.FirebaseUserName = "Me";
        var stats = new FirebaseLeaderboard();
        stats.Stats.Add(new FirebaseUserStats { UserId = "a", UserName = "Ann", TotalScore = 10, TotalQuiz = 9 });
        stats.Stats.Add(new FirebaseUserStats { UserId = "b", UserName = "Ben", TotalScore = 30, TotalQuiz = 1 });
        Store("Groups/acme/MainLeaderboard", stats);
        Press(game, "LeaderboardButton");
        Run();

        Transform list = game.transform.Find("Leaderboard/List");
        // Rows are sorted by TotalScore, highest first. The entry with 30 comes before the one
        // with 10, even though that one has more quiz answers.
        Assert.Equal(new[] { "Ben", "Ann" }, new[] { list.GetChild(0).Find("Name").GetComponent<Text>().text, list.GetChild(1).Find("Name").GetComponent<Text>().text });
        Assert.Equal("Me", game.Get<Text>("Leaderboard/Own/Name").text);
        Press(game, "Leaderboard/Close");
        Run();
        // Closing the leaderboard removes its rows.
        Assert.Equal(0, list.childCount);
        Assert.False(Shown(game, "Leaderboard"));

        Store("Groups/acme/MainLeaderboard", null);
        Press(game, "LeaderboardButton");
        Run();
        // With no stored leaderboard, the list holds only the player's own entry.
        Assert.Equal("Me", list.GetChild(0).Find("Name").GetComponent<Text>().text);
        Assert.Equal(1, list.childCount);
        Press(game, "Leaderboard/Close");
        Run();
        FirebaseDatabase.Unreachable = true;
        Press(game, "LeaderboardButton");
        Run();
        // An unreachable database still opens the panel, with only the player's own row.
        Assert.True(Shown(game, "Leaderboard"));
        Assert.Equal(1, list.childCount);

        // Hide and Show switch the leaderboard button's visibility.
        LeaderbordButton.instance.Hide();
        Assert.False(Shown(game, "LeaderboardButton"));
        LeaderbordButton.instance.Show();
        Assert.True(Shown(game, "LeaderboardButton"));
    }

    /// <summary>
    /// Twenty-nine answers given, right ones first; the thirtieth is clicked.
    /// </summary>
    private void ThirtiethAnswer(int right, bool lastRight)
    {
        var statuses = new IndexedStatusesDataContainer();
        for (int i = 0; i < 29; i++)
        {
            // Indices from 100 upward keep these statuses apart from the level-1 quiz, so its
            // answer is the thirtieth. Status 1 counts as right and -1 as wrong.
            statuses.Statuses.Add(new IndexedStatusData { Index = 100 + i, Status = i < right ? 1 : -1 });
        }
        GlobalGameStateWrapper.SetAllQuizStatuses(statuses);
        Win(1);
        Answer(lastRight);
    }

    [Fact]
    public void UnderSeventyPercentTheTryAgainPanelOpensOnce()
    {
        // 20 right out of 30 is about 66.7%, under 70%, so the TryAgain panel opens instead of the
        // mail form.
        ThirtiethAnswer(20, false);
        Assert.True(Shown(game, "Certificate/Background/TryAgain"));
        Assert.False(Shown(game, "Certificate/Background/SendMail"));
        Press(game, "Certificate/Background/Button");
        Assert.False(Shown(game, "Certificate/Background"));

        // A further answer does not reopen the certificate panel.
        Answer(false);
        Assert.False(Shown(game, "Certificate/Background"));
    }

    [Fact]
    public void SeventyPercentPostsTheCertificateOnceEMailAndNameAreGiven()
    {
        // The listener writes the posts it receives into this folder.
        string folder = Directory.CreateTempSubdirectory().FullName;
        // Binding to port 0 lets the OS choose a free port. Its number is read, and the port is
        // freed for the certificate server.
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        int free = ((IPEndPoint)port.LocalEndpoint).Port;
        port.Stop();
        HttpListener server = CertificateServer.Start(free, "/certificate", folder);
        // The certificate domain points at the local listener. The version and saved group name
        // supply the stage and group fields of the post.
        SertificateDatabase.Instance.Data.Domain = "http://127.0.0.1:" + free;
        VersionChecker.Instance.Version = VersionType.SchoolVersion;
        PlayerPrefs.SetString("last_saved_group_name", "Acme");

        // 21 right out of 30 is exactly 70%, which opens the mail form.
        ThirtiethAnswer(20, true);
        Assert.True(Shown(game, "Certificate/Background/SendMail"));
        Assert.Equal("SUBMIT", game.Get<Text>("Certificate/Background/Button/Text").text);
        game.Get<InputField>("Certificate/Background/SendMail/Name").text = "Alice";
        // With the email still missing, pressing the button does not submit, and the form stays
        // open.
        Press(game, "Certificate/Background/Button");
        Assert.True(Shown(game, "Certificate/Background/SendMail"));
        // Changing the selected level does not close the form.
        GlobalGameStateWrapper.CurrentSelectedLevelIndex = 2;
        Assert.True(Shown(game, "Certificate/Background/SendMail"));

        game.Get<InputField>("Certificate/Background/SendMail/Email").text = "alice@example.com";
        Press(game, "Certificate/Background/Button");
        Assert.True(Shown(game, "Certificate/Background/MailSended"));
        string file = Path.Combine(folder, "certificates.txt");
        // Waits up to 100 rounds of 50 ms for the file, running updates so the request can
        // progress. Ten more rounds let the write finish before the server stops.
        for (int i = 0; i < 100 && !File.Exists(file); i++)
        {
            Run();
            Thread.Sleep(50);
        }
        for (int i = 0; i < 10; i++)
        {
            Run();
            Thread.Sleep(50);
        }
        server.Stop();
        // The post carries the name, a score of 70, the school stage, the group name and the email
        // as one JSON line.
        Assert.Equal("{\"name\":\"Alice\",\"score\":\"70\",\"stage\":\"SCHOOL-CERT\",\"group\":\"Acme\",\"email\":\"alice@example.com\"}\n", File.ReadAllText(file));
    }
}
