/*
 * Exercises small scene scripts in the built game. These are the map's level buttons and stars,
 * the level info board, the shop price and in-app visibility, the moves label sprite, the field's
 * animation event, two pop-up windows, the music singleton under the main camera, particle
 * sorting, and the text outline mesh effect. Tests seed saved state before calling Start, because
 * the scripts read it when they start or are enabled. Several checks depend on a script reacting
 * only while its object is enabled.
 */
using System.Collections.Generic;
using HackAttackOffice.GUI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// S1-S9: the scene scripts, woken, enabled, updated and disabled by the engine stand-in.
/// </summary>
public class SceneScriptTests : GameTest
{
    private GameObject game;

    /// <summary>
    /// A test helper called explicitly, not a Unity message. It builds the scene and runs one
    /// update.
    /// </summary>
    private void Start()
    {
        game = Scenes.BuildGame();
        Run();
    }

    [Fact]
    public void MapLevelsUnlockAfterAStarredLevelAndShowTheirStars()
    {
        // Two stars on level 1 unlock level 2, while level 3 stays locked with an empty label.
        GlobalGameStateWrapper.SetLevelStars(1, 2);
        Start();

        Assert.False(Shown(game, "Map/Level2/Lock"));
        Assert.Equal("2", game.Get<Text>("Map/Level2/Label").text);
        Assert.True(Shown(game, "Map/Level3/Lock"));
        Assert.Equal(string.Empty, game.Get<Text>("Map/Level3/Label").text);
        // Level 1's three star icons show its two stars.
        Assert.Equal(new[] { true, true, false }, new[] { Shown(game, "Map/Level1/Star1"), Shown(game, "Map/Level1/Star2"), Shown(game, "Map/Level1/Star3") });
        // The button number is the level index, even on a locked level.
        Assert.Equal("3", game.Get<Text>("Map/Level3/Button/Number").text);
    }

    [Fact]
    public void TheBoardShowsTheLastOpenedLevelsScoreWhileEnabled()
    {
        GlobalGameStateWrapper.LastOpenedLevelIndex = 2;
        GlobalGameStateWrapper.SetLevelScore(2, 750);
        Start();
        GameObject board = game.transform.Find("Map/LevelInfo").gameObject;

        // Enabling the board shows the last opened level's score, and disabling it clears the
        // text.
        board.SetActive(true);
        Assert.Equal("750", game.Get<Text>("Map/LevelInfo/Slot/Score").text);
        board.SetActive(false);
        Assert.Equal(string.Empty, game.Get<Text>("Map/LevelInfo/Slot/Score").text);
    }

    [Fact]
    public void TheShopWritesThePriceAndHidesBuyingWithoutInApps()
    {
        Start();
        GameObject shop = game.transform.Find("Shop").gameObject;
        // The in-app flag is read when the shop is enabled, so the shop is switched off and on
        // again to pick up the change.
        LevelManager.THIS.enableInApps = true;
        shop.SetActive(true);
        Assert.Equal("12", game.Get<Text>("Shop/Image/BuyLife/Price").text);
        Assert.True(Shown(game, "Shop/Image/BuyLife"));

        shop.SetActive(false);
        LevelManager.THIS.enableInApps = false;
        shop.SetActive(true);
        Assert.False(Shown(game, "Shop/Image/BuyLife"));
    }

    [Fact]
    public void TheMovesLabelFollowsTheLimitTypeWhileEnabled()
    {
        Start();
        var label = game.Get<MovesLabel>("Field/Moves");
        Image image = label.GetComponent<Image>();
        // Sprite 0 is used for a moves limit and sprite 1 for a time limit.
        Assert.Same(label.sprites[0], image.sprite);

        LevelManager.THIS.limitType = LimitType.time;
        Assert.Same(label.sprites[1], image.sprite);
        // While the label is disabled, it no longer follows the limit type, so sprite 1 remains.
        label.gameObject.SetActive(false);
        LevelManager.THIS.limitType = LimitType.moves;
        Assert.Same(label.sprites[1], image.sprite);
    }

    [Fact]
    public void TheFieldsAnimationEventSetsTheGamePlaying()
    {
        Start();
        LevelManager.THIS.gameStatus = GameState.PrepareGame;
        // SendMessage calls the method by name, as an animation event would. This moves
        // PrepareGame to Playing.
        game.transform.Find("Field").gameObject.SendMessage("EndAnimGamField");

        Assert.Equal(GameState.Playing, LevelManager.THIS.gameStatus);
    }

    [Fact]
    public void PopUpsHideAtStartShowAndCloseWithTheirButton()
    {
        Start();
        // Both pop-ups are hidden when the scene starts.
        foreach (string window in new[] { "Quiz/Tutorial", "Congratulation" })
        {
            Assert.False(Shown(game, window));
        }
        PopQuizTutorialWindow.instance.Show();
        CongratulationWindows.instance.Show();
        Assert.True(Shown(game, "Quiz/Tutorial"));
        Assert.True(Shown(game, "Congratulation"));
        Press(game, "Quiz/Tutorial/Close");
        Press(game, "Congratulation/Close");
        Assert.False(Shown(game, "Quiz/Tutorial"));
        Assert.False(Shown(game, "Congratulation"));
    }

    [Fact]
    public void OneMusicObjectStaysUnderTheMainCamera()
    {
        Start();
        MusicBase music = MusicBase.Instance;
        // The music object is parented to the main camera at local zero and has its audio source.
        Assert.Same(Camera.main.transform, music.transform.parent);
        Assert.Equal(Vector3.zero, music.transform.localPosition);
        Assert.NotNull(music.MusicAudioSource);

        var copy = new GameObject("Music");
        copy.AddComponent<MusicBase>();
        Run();
        // A second MusicBase is destroyed on the next update. The comparison relies on Unity's
        // equality for destroyed objects, and Instance stays the first one.
        Assert.True(copy == null);
        Assert.Same(music, MusicBase.Instance);
    }

    [Fact]
    public void ParticlesGetTheSortingOrderOfTheirField()
    {
        Start();
        var renderer = game.Get<Renderer>("Field/Particles");

        // The particle renderer takes sorting layer 0 and order 3 from its field.
        Assert.Equal(0, renderer.sortingLayerID);
        Assert.Equal(3, renderer.sortingOrder);
    }

    [Fact]
    public void TheOutlineAddsEightShadowsUnderTheMeshScaledForBestFitText()
    {
        Start();
        var outline = game.Get<NicerOutline>("Field/Title");
        // Six white vertices at y 10 and x 0 to 5 make two triangles.
        var quad = new List<UIVertex>();
        for (int i = 0; i < 6; i++)
        {
            quad.Add(new UIVertex { position = new Vector3(i, 10f, 0f), color = new Color32(255, 255, 255, 255) });
        }
        var mesh = new VertexHelper();
        mesh.AddUIVertexTriangleStream(quad);
        outline.ModifyMesh(mesh);

        var result = new List<UIVertex>();
        mesh.GetUIVertexStream(result);
        // Eight shadow copies plus the original give 9 × 6 = 54 vertices.
        Assert.Equal(54, result.Count);
        var offsets = new[] { new Vector2(1f, -1f), new Vector2(1f, 1f), new Vector2(-1f, -1f), new Vector2(-1f, 1f), new Vector2(1f, 0f), new Vector2(-1f, 0f), new Vector2(0f, -1f), new Vector2(0f, 1f) };
        for (int pass = 0; pass < 8; pass++)
        {
            // In each pass, vertex 2 (x 2) moves by that pass's offset, in the order listed, and
            // is recolored black at alpha 128.
            Assert.Equal(new Vector3(2f + offsets[pass].x, 10f + offsets[pass].y, 0f), result[pass * 6 + 2].position);
            Assert.Equal(new Color32(0, 0, 0, 128), result[pass * 6 + 2].color);
        }
        // The unmodified original comes last, so it is drawn over its shadows.
        Assert.Equal(quad, result.GetRange(48, 6));

        Text text = outline.GetComponent<Text>();
        // With best fit on and the used size below the maximum, the offset shrinks. The first
        // shadow vertex moves from (0, 10) by half a unit instead of one.
        text.resizeTextForBestFit = true;
        text.resizeTextMaxSize = 41;
        text.cachedTextGenerator.fontSizeUsedForBestFit = 20;
        mesh.Clear();
        mesh.AddUIVertexTriangleStream(quad);
        outline.ModifyMesh(mesh);
        mesh.GetUIVertexStream(result);
        Assert.Equal(new Vector3(0.5f, 9.5f, 0f), result[0].position);
    }
}
