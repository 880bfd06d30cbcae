/*
 * Starts the example: builds the admin tool's scene and the game's scene, runs frames and plays one
 * short session as a person would, clicking the scenes' buttons, and prints the log and what each
 * screen shows (the active texts). Where the match-3 game, which this project does not hold, would
 * play a level, the session makes the calls that it makes. The certificate is posted to the
 * address of Resources/SertificateDatabase, where the README's start command runs the certificate
 * server stand-in.
 */
using System;
using System.Linq;
using System.Threading;
using HackAttackOffice.Database;
using HackAttackOffice.GUI;
using HackAttackOffice.ProtectionCardSystem;
using HackAttackOffice.Quiz;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Kept so the session can end by opening the created group's player list.
    /// </summary>
    private static GameObject admin;
    /// <summary>
    /// The game scene's root; the helpers below find buttons and texts by paths under it, so it
    /// must be built before any of them runs.
    /// </summary>
    private static GameObject game;

    public static void Main()
    {
        admin = Scenes.BuildAdmin();
        Run(0.1f);
        Press(admin, "Groups/Grid/Add");
        admin.Get<InputField>("AddGroup/Name").text = "Acme Office";
        admin.Get<InputField>("AddGroup/Id").text = "ACME";
        Press(admin, "AddGroup/Create");
        Run(0.1f);
        Show(admin, "The admin added a group");

        game = Scenes.BuildGame(5);
        Run(0.1f);
        Show(game.transform.Find("Login").gameObject, "The game starts: the login window");
        game.Get<InputField>("Login/Window/Group").text = "acme";
        game.Get<InputField>("Login/Window/Name").text = "Alice";
        Press(game, "Login/Window/Login");
        Run(2f);

        var cards = game.Get<ProtectionCardManager>("CardManager");
        LoadLevel(1);
        Show(game.transform.Find("CardTutorial").gameObject, "Level 1 loads: the card tutorial");
        Press(game, "CardTutorial/Close");
        // Reports a match as the match-3 game would: colour 0 with four items, which is what
        // Scenes.BuildCards asks for card 1 (4 + 0 % 2 = 4).
        cards.CheckAndAddCardInHand(0, 4);
        Show(game.transform.Find("CardView").gameObject, "A match of four gives a protection card");
        Press(game, "CardView/Tutorial/Close");
        Press(game, "CardView/Window/Close");
        WinLevel(1);
        Show(game.transform.Find("Quiz").gameObject, "Level 1 is won: its quiz");
        Answer(true);
        Show(game.transform.Find("Quiz").gameObject, "The answer was right");
        Press(game, "Quiz/Win/Close");
        Run(2f);

        Press(game, "LeaderboardButton");
        Show(game.transform.Find("Leaderboard").gameObject, "The leaderboard");
        Press(game, "Leaderboard/Close");

        // Levels 2 and 3 report the matches set for cards 2 and 3: colour 1 with 4 + 1 % 2 = 5
        // items, then colour 2 with 4 + 2 % 2 = 4.
        for (int level = 2; level <= 4; level++)
        {
            LoadLevel(level);
            cards.CheckAndAddCardInHand(level - 1, 4 + (level - 1) % 2);
            Press(game, "CardView/Window/Close");
            WinLevel(level);
            Answer(true);
            Press(game, "Quiz/Win/Close");
        }
        Press(game, "Collection/Enter");
        Press(game, "Collection/Window/Field/Slot1/Image");
        Show(game.transform.Find("Collection").gameObject, "The card collection");
        Press(game, "Collection/Window/Exit");
        Host.PressKey(KeyCode.RightArrow);
        Run(0.1f);
        Show(game.transform.Find("CardShow").gameObject, "The card viewer, one key press on");

        // Level 5 is the first attack's LevelToGenerateHackAttack (0 * 5 + 5), so after the win
        // the session handles the attack window, not a quiz.
        LoadLevel(5);
        WinLevel(5);
        Press(game, "HackAttack/Tutorial/Close");
        Show(game.transform.Find("HackAttack").gameObject, "Level 5 is won: a hack attack");
        // Child 1 is the second card shown; Scenes makes the second card of each attack, here Card
        // 2, its TrueCard.
        Press(game.transform.Find("HackAttack/Window/Cards").GetChild(1).gameObject);
        Press(game, "HackAttack/Window/Dialog/Use");
        Show(game.transform.Find("HackAttack").gameObject, "Card 2 was played");
        Press(game, "HackAttack/Window/Win/Ok");

        // Plays levels from 6 until right plus wrong answers reach QuizCertificate.QuizCount;
        // attack levels add no answer, so the loop counts answers, not levels.
        for (int level = 6; GlobalGameStateWrapper.GetQuizCorrectAnswersCount() + GlobalGameStateWrapper.GetQuizIncorrectAnswersCount() < QuizCertificate.QuizCount; level++)
        {
            LoadLevel(level);
            cards.CheckAndAddCardInHand(0, 4);
            Press(game, "CardView/Window/Close");
            WinLevel(level);
            // An active attack window means the win brought an attack, as at level 10, the second
            // attack's level (1 * 5 + 5); the first card is played and the fail panel closed.
            if (game.Get<CanvasGroup>("HackAttack/Window").gameObject.activeSelf)
            {
                Press(game.transform.Find("HackAttack/Window/Cards").GetChild(0).gameObject);
                Press(game, "HackAttack/Window/Dialog/Use");
                Press(game, "HackAttack/Window/Fail/Ok");
                continue;
            }
            // Levels divisible by 7 get a wrong answer: 7 and 14 fail while 8 is right, so both
            // counts grow.
            bool right = level % 7 != 0;
            Answer(right);
            Press(game, right ? "Quiz/Win/Close" : "Quiz/Fail/Close");
        }
        Run(2f);
        Show(game.transform.Find("Certificate").gameObject, "Thirty answers given: the certificate");
        game.Get<InputField>("Certificate/Background/SendMail/Email").text = "alice@example.com";
        game.Get<InputField>("Certificate/Background/SendMail/Name").text = "Alice";
        Press(game, "Certificate/Background/Button");
        // Each of the forty frames is followed by a 50 ms sleep, giving the certificate post about
        // two seconds of real time, not only frame time, before its result is shown.
        for (int frame = 0; frame < 40; frame++)
        {
            Run(0.05f);
            Thread.Sleep(50);
        }
        Show(game.transform.Find("Certificate").gameObject, "The certificate was posted");

        // Child 0 of the grid is the Add button that Scenes.BuildAdmin made first, so child 1 is
        // the next object placed there, the created group's entry.
        Press(admin.transform.Find("Groups/Grid").GetChild(1).Find("Users").gameObject);
        Show(admin, "The admin sees the player with progress");
    }

    /// <summary>
    /// Does what the match-3 game does when a level opens: sets the selected and last opened level,
    /// switches to PrepareGame and sends EndAnimGamField to Field, where Scenes puts GameFieldAnim.
    /// </summary>
    private static void LoadLevel(int level)
    {
        GlobalGameStateWrapper.CurrentSelectedLevelIndex = level;
        GlobalGameStateWrapper.LastOpenedLevelIndex = level;
        LevelManager.THIS.gameStatus = GameState.PrepareGame;
        game.transform.Find("Field").gameObject.SendMessage("EndAnimGamField");
        Run(0.1f);
    }

    /// <summary>
    /// Records a won level as the game would, then sets Win; for level 5 it stores the score 1000 +
    /// 5 * 10 = 1050 and 3.
    /// </summary>
    private static void WinLevel(int level)
    {
        GlobalGameStateWrapper.SetFullLevelState(level, 1000 + level * 10, 3);
        LevelManager.THIS.gameStatus = GameState.Win;
        Run(0.1f);
    }

    /// <summary>
    /// Clicks the right answer, or a wrong one, of the question shown.
    /// </summary>
    private static void Answer(bool right)
    {
        // Looks up the shown question's card by its text and presses the button at the index of
        // its first answer whose isValid equals right, relying on the buttons being in answer
        // order.
        string question = game.Get<Text>("Quiz/Question").text;
        QuizCard card = QuizManager.instance.database.Cards.First(c => c.question == question);
        Press(game.transform.Find("Quiz/Answers").GetChild(card.answers.FindIndex(a => a.isValid == right)).gameObject);
    }

    private static void Press(GameObject root, string path)
    {
        Press(root.transform.Find(path).gameObject);
    }

    private static void Press(GameObject button)
    {
        // Invoking onClick runs the listeners directly, without the interactable check a pointer
        // click passes; the frames after it let the result show.
        button.GetComponent<Button>().onClick.Invoke();
        Run(0.1f);
    }

    private static void Run(float seconds)
    {
        // Steps 0.05-second frames while the float sum is below seconds: 0.1 gives frames at 0 and
        // 0.05, and 2 gives about forty.
        for (float time = 0f; time < seconds; time += 0.05f)
        {
            Host.Frame(0.05f);
        }
    }

    /// <summary>
    /// Prints what the screen shows: each active text and input field below root.
    /// </summary>
    private static void Show(GameObject root, string title)
    {
        Console.WriteLine();
        Console.WriteLine("=== " + title);
        Print(root.transform, root.name);
        Console.WriteLine();
    }

    private static void Print(Transform node, string path)
    {
        // Inactive subtrees are skipped, so hidden windows print nothing; empty texts are left
        // out, while input fields print even when empty.
        if (!node.gameObject.activeInHierarchy)
        {
            return;
        }
        Text text = node.GetComponent<Text>();
        InputField input = node.GetComponent<InputField>();
        if (text != null && text.text != string.Empty)
        {
            Console.WriteLine("  " + path + ": " + text.text.TrimEnd().Replace("\n", "\n      "));
        }
        if (input != null)
        {
            Console.WriteLine("  " + path + ": [" + input.text + "]");
        }
        for (int i = 0; i < node.childCount; i++)
        {
            Print(node.GetChild(i), path + "/" + node.GetChild(i).name);
        }
    }
}
