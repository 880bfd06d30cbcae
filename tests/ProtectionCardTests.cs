/*
 * Runs the protection card system in a built game scene. It covers collecting a card at a level,
 * the hack attack that follows a won or skipped level, the collection window's grid and
 * descriptions, the card viewer's keyboard paging, and the first-level tutorial. Collect selects
 * the level before calling the card manager, because the level decides which config supplies the
 * cards. Hand reads the collected titles from the collection window's database. The constructor
 * builds the scene and runs one update so the scripts have started before each test body.
 */
using System.Linq;
using HackAttackOffice.ProtectionCardSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// P1-P5: collecting cards, hack attacks, the card collection, the card viewer and the tutorial,
/// with the scene's level configs: cards 1-3 for levels 1-5 (attack on 5, stopped by card 2),
/// cards 4-6 for levels 6-10.
/// </summary>
public class ProtectionCardTests : GameTest
{
    /// <summary>
    /// Root of the built scene; every lookup by path starts here.
    /// </summary>
    private readonly GameObject game;

    public ProtectionCardTests()
    {
        game = Scenes.BuildGame();
        Run();
    }

    /// <summary>
    /// The selected level must be set first, because CheckAndAddCardInHand chooses the level config
    /// from it. Color and count are passed through unchanged.
    /// </summary>
    private void Collect(int level, int color, int count)
    {
        GlobalGameStateWrapper.CurrentSelectedLevelIndex = level;
        game.Get<ProtectionCardManager>("CardManager").CheckAndAddCardInHand(color, count);
    }

    /// <summary>
    /// Static and given a scene, so it can also read a scene built later, as in the restart check.
    /// </summary>
    private static string[] Hand(GameObject scene)
    {
        return scene.Get<CardCollectionWindow>("Collection").handDatabase.CollectedCards.Select(c => c.Title).ToArray();
    }

    private string Text(string path)
    {
        return game.Get<Text>(path).text;
    }

    /// <summary>
    /// Used for card buttons reached by child index under a parent, not by a fixed path.
    /// </summary>
    private void Click(Transform target)
    {
        target.GetComponent<Button>().onClick.Invoke();
    }

    [Fact]
    public void CollectingAddsEachFittingCardShowsItAndSavesTheHand()
    {
        // The first card collected opens the card view window together with its tutorial.
        Collect(2, 1, 5);
        Assert.True(Shown(game, "CardView/Window"));
        Assert.Equal("Card 2", Text("CardView/Window/Title"));
        Assert.True(Shown(game, "CardView/Tutorial"));
        Press(game, "CardView/Tutorial/Close");
        // Of these three calls, only one adds a card: the hand ends as Card 2 then Card 1. Level
        // 12 lies outside both configs.
        Collect(2, 0, 5);
        Collect(2, 0, 4);
        Collect(12, 2, 4);

        // Once closed, the tutorial does not reopen for later cards.
        Assert.False(Shown(game, "CardView/Tutorial"));
        Assert.Equal(new[] { "Card 2", "Card 1" }, Hand(game));
        // A newly built scene reads the saved hand back in the same order.
        GameObject restarted = Scenes.BuildGame();
        Run();
        Assert.Equal(new[] { "Card 2", "Card 1" }, Hand(restarted));
    }

    [Fact]
    public void TheLevelsConfigChoosesTheCardsAndTheHandKeepsOnlyThatConfigsCards()
    {
        Collect(5, 2, 4);
        Assert.Equal(new[] { "Card 3" }, Hand(game));
        Press(game, "CardView/Tutorial/Close");
        // Level 6 belongs to the second config. The hand then keeps only that config's cards, so
        // Card 3 is dropped and Card 4 is added.
        Collect(6, 0, 4);

        Assert.Equal(new[] { "Card 4" }, Hand(game));
        // The tutorial stays closed across the change of config.
        Assert.False(Shown(game, "CardView/Tutorial"));
    }

    [Fact]
    public void TheAttackLevelOpensTheHandsCardsAndTheFirstAnswerSticks()
    {
        Collect(1, 0, 4);
        Collect(1, 1, 5);
        // Level 5 carries the attack. Setting Win and running one update opens the attack window.
        GlobalGameStateWrapper.CurrentSelectedLevelIndex = 5;
        LevelManager.THIS.gameStatus = GameState.Win;
        Run();

        Transform cards = game.transform.Find("HackAttack/Window/Cards");
        Assert.True(Shown(game, "HackAttack/Window"));
        Assert.True(Shown(game, "HackAttack/Tutorial"));
        Assert.Equal("Attack 1", Text("HackAttack/Window/Name"));
        // The attack window lists the hand's cards in the order they were collected.
        Assert.Equal(new[] { "Card 1", "Card 2" }, new[] { cards.GetChild(0).Find("Title").GetComponent<Text>().text, cards.GetChild(1).Find("Title").GetComponent<Text>().text });
        // The hand is emptied into the attack, and the saved hand data becomes an empty JSON
        // array.
        Assert.Empty(Hand(game));
        Assert.Equal("[]", GlobalGameStateWrapper.HackAttackHandData);

        // The second card is Card 2, which stops the attack on level 5. Using it shows the Win
        // panel, sets hack status 0 to 1 and gives one star.
        Click(cards.GetChild(1));
        Assert.True(Shown(game, "HackAttack/Window/Dialog"));
        Press(game, "HackAttack/Window/Dialog/Use");
        Assert.True(Shown(game, "HackAttack/Window/Win"));
        Assert.False(Shown(game, "HackAttack/Window/Dialog"));
        Assert.Equal(1, GlobalGameStateWrapper.GetHackStatus(0));
        Assert.Equal(1, GlobalGameStateWrapper.GetTotalStars());
        Press(game, "HackAttack/Window/Win/Ok");
        Assert.False(Shown(game, "HackAttack/Window"));

        // A second round through SkipLevel with only Card 1 shows Fail. Hack status 0 stays 1, so
        // the first answer is kept.
        Collect(3, 0, 4);
        GlobalGameStateWrapper.CurrentSelectedLevelIndex = 5;
        LevelManager.THIS.SkipLevel();
        Run();
        Click(cards.GetChild(0));
        Press(game, "HackAttack/Window/Dialog/Use");
        Assert.True(Shown(game, "HackAttack/Window/Fail"));
        Assert.Equal(1, GlobalGameStateWrapper.GetHackStatus(0));
    }

    [Fact]
    public void TheCollectionShowsTheHandInTheGridAndDescribesFilledSlots()
    {
        Collect(1, 0, 4);
        Collect(1, 1, 5);
        Press(game, "Collection/Enter");

        Assert.False(Shown(game, "Collection/Enter"));
        // Grid slots fill with the hand in order. The third slot is empty and shows an empty name.
        Assert.Equal(new[] { "Card 1", "Card 2", "" }, new[] { Text("Collection/Window/Field/Slot0/Name"), Text("Collection/Window/Field/Slot1/Name"), Text("Collection/Window/Field/Slot2/Name") });
        // An empty slot hides its image.
        Assert.False(Shown(game, "Collection/Window/Field/Slot3/Image"));
        var slot = game.Get<RectTransform>("Collection/Window/Field/Slot3");
        Assert.Equal(new Vector2(200f, -150f), slot.anchoredPosition);
        Assert.Equal(new Vector2(200f, 150f), slot.sizeDelta);

        // Pressing a filled slot's image opens that card's description.
        Press(game, "Collection/Window/Field/Slot1/Image");
        Assert.True(Shown(game, "Collection/Window/Description"));
        Assert.Equal("Protects against attack 1, way 2", Text("Collection/Window/Description/Text"));
        Press(game, "Collection/Window/Description/Close");
        // Slot 2 is empty, so asking for its description shows nothing.
        game.Get<CardCollectionWindow>("Collection").ShowCardDescription(2);
        Assert.False(Shown(game, "Collection/Window/Description"));

        // Exit brings back the Enter button and hides the window.
        Press(game, "Collection/Window/Exit");
        Assert.True(Shown(game, "Collection/Enter"));
        Assert.False(Shown(game, "Collection/Window"));
    }

    [Fact]
    public void TheCardViewerStepsWithItsKeysAndWrapsBothWays()
    {
        // Each step presses a key and checks the number shown. Left from card 1 wraps to card 6,
        // and right from card 6 wraps to card 1, across the six cards of both configs.
        foreach ((KeyCode key, string shown) in new[] { (KeyCode.LeftArrow, "Card #6"), (KeyCode.RightArrow, "Card #1"), (KeyCode.LeftArrow, "Card #6"), (KeyCode.RightArrow, "Card #1"), (KeyCode.RightArrow, "Card #2") })
        {
            Host.PressKey(key);
            // The key is read during the update, so Run must follow PressKey.
            Run();
            Assert.Equal(shown, Text("CardShow/Number"));
        }
        Assert.Equal("Card 2", Text("CardShow/Card/Title"));
    }

    [Fact]
    public void TheCardTutorialShowsOnLoadingLevelOne()
    {
        Assert.False(Shown(game, "CardTutorial"));
        // Entering PrepareGame at level 2 does not show the tutorial. Only the same state change
        // at level 1 does.
        GlobalGameStateWrapper.CurrentSelectedLevelIndex = 2;
        LevelManager.THIS.gameStatus = GameState.PrepareGame;
        Assert.False(Shown(game, "CardTutorial"));
        GlobalGameStateWrapper.CurrentSelectedLevelIndex = 1;
        LevelManager.THIS.gameStatus = GameState.PrepareGame;
        Assert.True(Shown(game, "CardTutorial"));

        Press(game, "CardTutorial/Close");
        Assert.False(Shown(game, "CardTutorial"));
        // Closing the tutorial records that it has been shown.
        Assert.True(LevelManager.THIS.isFirstTutorialShowed);
    }
}
