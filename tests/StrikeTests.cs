/*
 * The tests drive strikes with the facing keys. A strike turns the core toward the pressed
 * direction, strikes once per press with alternating swing sounds, and scores when it meets a
 * bubble. A miss adds fatigue, halves the turn speed for a while, shows MissIndicator and resets
 * both the combo and the hand level. A level 2 strike that hits two bubbles ignores a press made
 * between those hits.
 */
using UnityEngine;
using Xunit;

public class StrikeTests : GameTest
{
    [Fact]
    public void AStrikeOnAnIncomingBubbleScores()
    {
        // Waiting 0.9 seconds lets the first launched bubble come within reach of the strike.
        Run(0.9f);
        Hold(KeyCode.W);
        Run(0.3f);

        Assert.NotEqual("score: 0", Text("ScoreText"));
        Assert.Contains("[Sound] 泡泡破裂", Output);
    }

    [Fact]
    public void AFacingKeyTurnsTheCoreAndStrikesOncePerPressWithAlternatingSwings()
    {
        Quiet();
        // Holding A for a full second turns the core to about 120 degrees and still strikes only
        // once.
        Hold(KeyCode.A, 1f);

        Assert.True(Mathf.Abs(Mathf.DeltaAngle(GameObject.Find("Core").transform.eulerAngles.z, 120f)) < 5f);
        Assert.Equal(1, Count("[Sound] swing1"));
        Assert.Equal(0, Count("[Sound] swing2"));

        Run(0.5f);
        // The arrow key gives the same facing as A, and the next swing plays swing2.
        Hold(KeyCode.LeftArrow);
        Assert.Equal(1, Count("[Sound] swing2"));
    }

    [Fact]
    public void AMissSlowsTheTurnShowsTheIndicatorTiresAndResetsComboAndHand()
    {
        Quiet();
        for (int i = 0; i < 10; i++) Find<ComboManager>().AddCombo();
        Assert.Equal(2, Find<HandEvolutionManager>().GetCurrentEvolutionLevel());
        PlayerStats stats = Find<PlayerStats>();
        float before = stats.GetCurrentFatigue();

        Hold(KeyCode.W);

        // The miss adds close to 3 fatigue, less whatever falls on its own during the strike.
        Assert.InRange(stats.GetCurrentFatigue() - before, 2.5f, 3f);
        Assert.True(GameObject.Find("MissIndicator").activeSelf);
        Assert.Equal(0, Find<ComboManager>().GetCurrentCombo());
        Assert.Equal(1, Find<HandEvolutionManager>().GetCurrentEvolutionLevel());
        Assert.Contains("[Log] 触发减速Debuff！", Output);

        // Slowed to half speed, the turn to the lower left is not done in the time it takes unslowed.
        Hold(KeyCode.A, 0.75f);
        // The shorter text counts swing1 and swing2 alike.
        Assert.Equal(1, Count("[Sound] swing"));
        // GameObject.Find skips inactive objects, so null means the indicator has been hidden
        // again.
        Assert.Null(GameObject.Find("MissIndicator"));
        Run(1f);
        Assert.Contains("[Log] Debuff结束，恢复正常速度", Output);

        // A second miss while the indicator still fades leaves it at its own alpha once both are done.
        Hold(KeyCode.A);
        Run(0.25f);
        Hold(KeyCode.A);
        Run(1f);
        Assert.Equal(3, Count("[Sound] swing"));
        Transform indicator = GameObject.Find("Player").transform.Find("MissIndicator");
        Assert.Equal(1f, indicator.GetChild(0).GetComponent<SpriteRenderer>().color.a);
    }

    [Fact]
    public void AKeyPressedBetweenTheHitsOfOneStrikeStartsNoSecondStrike()
    {
        Quiet();
        for (int i = 0; i < 10; i++) Find<ComboManager>().AddCombo();
        // At level 2 one strike reaches both bubbles, one after the other.
        Spawn("Small", new Vector3(0f, 2f));
        Spawn("Small", new Vector3(0f, 3f));

        Hold(KeyCode.W);
        RunUntil(() => Count("戳中泡泡！") == 1, 1f);
        // A zero-length press lands between the two hits.
        Hold(KeyCode.W, 0f);
        Run(1f);

        // Both counts stay at two, the two hits of the single strike, with no extra strike from
        // the mid-strike press.
        Assert.Equal(2, Count("戳中泡泡！"));
        Assert.Equal(2, Count("开始攻击动画"));
    }
}
