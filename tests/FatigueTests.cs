/*
 * Fatigue starts at 40, falls over time, and is shown both as a percentage and as the body
 * material's _Progress fraction. IncreaseFatigue clamps fatigue at 100, which shows Game Over,
 * freezes time and shakes the camera. Shortly afterwards LoseScene loads with the final score and
 * a normal time scale.
 */
using UnityEngine;
using Xunit;

public class FatigueTests : GameTest
{
    [Fact]
    public void FatigueFallsAndShowsOnTheBodyAndAtAHundredTheGameIsLost()
    {
        Quiet();
        Run(1f);
        Assert.Equal("fatigue: 38%", Text("FatigueText"));
        Material body = GameObject.Find("T_mainCharacter_body").GetComponent<SpriteRenderer>().material;
        Assert.Equal(0.38f, body.GetFloat("_Progress"), 2);

        PlayerStats stats = Find<PlayerStats>();
        stats.IncreaseFatigue(500f);
        Assert.Equal(100f, stats.GetCurrentFatigue());
        Assert.Equal("Game Over!", Text("FatigueText"));
        Run(0.1f);
        // Time is frozen, yet the scene change still follows 0.8 seconds later, so that delay does
        // not depend on scaled time.
        Assert.Equal(0f, Time.timeScale);
        Assert.NotEqual(0f, Find<Camera>().rect.x);

        Run(0.8f);
        Assert.Equal("LoseScene", EngineHost.SceneName);
        Assert.Equal($"最终得分: {GameManager.finalScore}", Text("FinalScore"));
        Assert.Equal(1f, Time.timeScale);
    }
}
