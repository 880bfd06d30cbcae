/*
 * Checks the progress rules kept by GlobalGameStateWrapper: when a level counts as played, how the
 * highest unlocked level follows saved levels, how the selected level is clamped, and how quiz,
 * hack and star values become counts, scores and stars. The constructor hooks a counter to the
 * change event, so each count assertion depends on the exact sequence of writes before it. Writes
 * that store a value already held raise no event.
 */
using Xunit;

/// <summary>
/// G5: GlobalGameStateWrapper's progress rules.
/// </summary>
public class ProgressRulesTests : GameTest
{
    private int changes;

    public ProgressRulesTests()
    {
        // xUnit creates a new instance for every test, so this counter starts at zero in each test
        // and counts the notifications raised during that test.
        GlobalGameStateWrapper.OnAnyValueChangedEvent += () => changes++;
    }

    [Fact]
    public void LevelsUnlockAfterTheHighestSavedLevelAndNotifyOnlyOnChange()
    {
        // The second identical star write is not a change and adds no event.
        GlobalGameStateWrapper.SetLevelStars(1, 3);
        GlobalGameStateWrapper.SetLevelStars(1, 3);
        GlobalGameStateWrapper.SetFullLevelState(4, 500, 0);
        // The score already written by SetFullLevelState is the same, so this adds no event
        // either.
        GlobalGameStateWrapper.SetLevelScore(4, 500);

        // Two events in total: the first star write and SetFullLevelState.
        Assert.Equal(2, changes);
        Assert.True(GlobalGameStateWrapper.IsLevelHasBeenPlayed(1));
        // Level 4 was saved with zero stars, so saving a level alone does not mark it as played.
        Assert.False(GlobalGameStateWrapper.IsLevelHasBeenPlayed(4));
        Assert.Equal(new[] { 1, 4 }, GlobalGameStateWrapper.GetAllSavedLevelsIndexes().LevelsIndexes);
        // The highest saved index is 4, so the unlocked level is one past it: 5.
        Assert.Equal(5, GlobalGameStateWrapper.MaxUnlockedLevel);
        // A value below the derived level is ignored, while a higher one such as 9 is kept.
        GlobalGameStateWrapper.MaxUnlockedLevel = 2;
        Assert.Equal(5, GlobalGameStateWrapper.MaxUnlockedLevel);
        GlobalGameStateWrapper.MaxUnlockedLevel = 9;
        Assert.Equal(9, GlobalGameStateWrapper.MaxUnlockedLevel);

        // 500 is clamped to MAX_LEVEL. Together with the next write it raises two more events,
        // giving 4.
        GlobalGameStateWrapper.CurrentSelectedLevelIndex = 500;
        GlobalGameStateWrapper.LastOpenedLevelIndex = 3;
        Assert.Equal(GlobalGameStateWrapper.MAX_LEVEL, GlobalGameStateWrapper.CurrentSelectedLevelIndex);
        Assert.Equal(4, changes);

        // After deleting all keys, the defaults come back: unlocked and last opened level 1, and
        // score 0.
        GlobalGameStateWrapper.DeleteAllKeys();
        Assert.Equal(1, GlobalGameStateWrapper.MaxUnlockedLevel);
        Assert.Equal(0, GlobalGameStateWrapper.GetLevelScore(4));
        Assert.Equal(1, GlobalGameStateWrapper.LastOpenedLevelIndex);
    }

    [Fact]
    public void StatusesGiveTheAnswerCountsScoresAndStars()
    {
        GlobalGameStateWrapper.SetQuizStatus(0, 2);
        GlobalGameStateWrapper.SetQuizStatus(1, -1);
        GlobalGameStateWrapper.SetQuizStatus(2, -3);
        // Repeating status 2 for quiz 0 is not a change, so only three events are counted.
        GlobalGameStateWrapper.SetQuizStatus(0, 2);
        Assert.Equal(3, changes);
        // Statuses count by magnitude: 2 gives two right answers, and -1 and -3 give 1 + 3 = 4
        // wrong ones.
        Assert.Equal(2, GlobalGameStateWrapper.GetQuizCorrectAnswersCount());
        Assert.Equal(4, GlobalGameStateWrapper.GetQuizIncorrectAnswersCount());

        GlobalGameStateWrapper.SetFullLevelState(7, 100, 1);
        GlobalGameStateWrapper.SetFullLevelState(8, 200, 1);
        GlobalGameStateWrapper.SetFullLevelState(9, 300, 1);
        Assert.Equal(600, GlobalGameStateWrapper.GetTotalScore(false));
        // With quizzes included, each status unit is worth 1000: 600 + 2×1000 − 1×1000 − 3×1000.
        Assert.Equal(600 + 2000 - 1000 - 3000, GlobalGameStateWrapper.GetTotalScore(true));

        GlobalGameStateWrapper.SetHackStatus(0, 1);
        GlobalGameStateWrapper.SetHackStatus(1, 5);
        GlobalGameStateWrapper.SetHackStatus(2, -2);
        // Hack statuses 1, 5 and -2 give 2 stars, not their sum of 4.
        Assert.Equal(2, GlobalGameStateWrapper.GetTotalStars());
        GlobalGameStateWrapper.AddUsedStars(3);
        // Unused stars are total minus used (2 − 3) and are not clamped at zero.
        Assert.Equal(-1, GlobalGameStateWrapper.GetUnUsedStars());
        // SetUsedStars replaces the used count rather than adding to it, so 2 − 1 leaves 1.
        GlobalGameStateWrapper.SetUsedStars(1);
        Assert.Equal(1, GlobalGameStateWrapper.GetUnUsedStars());

        GlobalGameStateWrapper.SetHendStatus(4, 1);
        Assert.Equal(1, GlobalGameStateWrapper.GetHendStatus(4));
        // A hend status that was never set reads as 0.
        Assert.Equal(0, GlobalGameStateWrapper.GetHendStatus(5));
    }
}
