/*
 * The tests drive the running game scene through the GameTest helpers and check the bubble
 * behaviour they can observe. The spawner launches from one of three named points, with a launch
 * sound that depends on the bubble's kind. A bubble that reaches the player adds fatigue, flashes
 * the body and offsets the camera rect. A W strike scores by kind, adds one combo and splits some
 * kinds into two smaller clones. Results are read back from scene objects, HUD text and counted
 * output lines.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class BubbleTests : GameTest
{
    [Fact]
    public void TheSpawnerLaunchesFromOneOfItsPointsAtItsIntervalWithTheSoundOfThePrefabIndex()
    {
        // Exactly one bubble exists when the test starts, so the first launch happens as the scene
        // begins.
        Bubble first = Assert.Single(FindAll<Bubble>());
        Assert.Contains(new[] { "SpawnUp", "SpawnLeft", "SpawnRight" },
            point => Vector3.Distance(first.transform.position, GameObject.Find(point).transform.position) < 0.1f);
        Assert.Equal(1, Count(first.bubbleType == Bubble.BubbleType.Small ? "[Sound] 小泡泡发射" : "[Sound] 中泡泡发射"));

        Run(2.3f);
        // The shorter text matches both launch sounds. Launches of either kind are therefore
        // counted: one at 2.3 seconds and two by 3.7 seconds, which fits the 3 second
        // spawnInterval checked in StageTests.
        Assert.Equal(1, Count("泡泡发射"));
        Run(1.4f);
        Assert.Equal(2, Count("泡泡发射"));
    }

    [Fact]
    public void ABubbleReachingThePlayerTiresFlashesShakesAndIsGone()
    {
        Quiet();
        PlayerStats stats = Find<PlayerStats>();
        float before = stats.GetCurrentFatigue();
        GameObject bubble = Spawn("Small", new Vector3(0f, 1f));

        // A destroyed Unity object compares equal to null, so this waits up to one second for the
        // bubble to be removed.
        RunUntil(() => bubble == null, 1f);

        // The range leaves room for fatigue falling on its own while the bubble travels.
        Assert.InRange(stats.GetCurrentFatigue() - before, 4.5f, 5f);
        Assert.Equal(0.8f, Blink("T_mainCharacter_body"));
        Rect shaken = Find<Camera>().rect;
        Assert.True(shaken.x != 0f || shaken.y != 0f);
        // By 0.6 seconds both the flash and the shake have ended.
        Run(0.6f);
        Assert.Equal(0f, Blink("T_mainCharacter_body"));
        Assert.Equal(0f, Find<Camera>().rect.x);
    }

    /// <summary>
    /// Each row gives the kind, the score of one hit, and the clone name its halves carry; null
    /// means the kind does not split.
    /// </summary>
    [Theory]
    [InlineData("Small", 10, null)]
    [InlineData("Medium", 20, "Small(Clone)")]
    [InlineData("Big", 30, "Medium(Clone)")]
    [InlineData("Tricky", 50, "Small(Clone)")]
    [InlineData("Beer", 0, null)]
    [InlineData("Dirty", 0, null)]
    public void AHitScoresTheKindsValueOnceAndSplitsIntoTwoSmaller(string kind, int score, string split)
    {
        Quiet();
        GameObject bubble = Spawn(kind, new Vector3(0f, 2.5f));

        Hold(KeyCode.W);

        // The struck bubble is only deactivated, so the reference can still be read here.
        Assert.False(bubble.activeSelf);
        Assert.Equal($"score: {score}", Text("ScoreText"));
        // Every hit counts one combo, including kinds worth 0 points.
        Assert.Equal(1, Find<ComboManager>().GetCurrentCombo());
        // No object name equals null, so rows without a split expect a count of 0.
        Assert.Equal(split == null ? 0 : 2, FindAll<Bubble>().Count(b => b.name == split));
    }

    [Fact]
    public void ADirtyBubbleShowsOneOfItsFourBlameTexts()
    {
        Quiet();
        GameObject dirty = Spawn("Dirty", new Vector3(0f, 5f));
        Run(0.1f);

        // Range(4, 4) yields 4 to 7, so exactly one of T_blame(4) to T_blame(7) must be active.
        Assert.Equal(1, Enumerable.Range(4, 4).Count(i => dirty.transform.Find($"T_blame({i})").gameObject.activeSelf));
    }
}
