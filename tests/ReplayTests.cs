/*
 * A key in LoseScene reloads GameScene with score, fatigue, stage timing and the kid count all
 * starting fresh. The game then runs a full stage again without logging any exception.
 */
using UnityEngine;
using Xunit;

public class ReplayTests : GameTest
{
    [Fact]
    public void AKeyInTheEndSceneStartsAFreshGameWithNoKidsCountedAndStagesFromTheFirst()
    {
        Tireless();
        Run(31f);
        GameManager.Instance.AddKidCount();
        GameManager.Instance.AddKidCount();
        // The huge value only drives fatigue to its clamp of 100.
        Find<PlayerStats>().IncreaseFatigue(1e6f);
        Run(0.9f);
        Assert.Equal("LoseScene", EngineHost.SceneName);

        Hold(KeyCode.Space);
        Assert.Equal("GameScene", EngineHost.SceneName);
        Assert.Equal("score: 0", Text("ScoreText"));
        Assert.Equal("fatigue: 40%", Text("FatigueText"));
        Assert.Equal(3f, Find<BubbleSpawner>().spawnInterval);

        // If the two earlier kids had carried over, this would be the third, which ends the game
        // as NpcTests shows. The game stays Playing.
        GameManager.Instance.AddKidCount();
        Assert.Equal(GameManager.GameState.Playing, GameManager.Instance.GetGameState());

        Tireless();
        // After 30 more seconds the second stage's 2 second interval is in force again.
        Run(30f);
        Assert.Equal(2f, Find<BubbleSpawner>().spawnInterval);
        Assert.DoesNotContain("[Exception]", Output);
    }
}
