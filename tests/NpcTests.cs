/*
 * The tests spawn the kid, drunkard and fat NPCs ahead of the player and check their movement,
 * sounds, logs and what a W poke does to each. Poking kids counts toward the win, and the third
 * poke ends the game in Victory and loads WinScene with a rolling score. The drunkard throws
 * bubbles and leaves after its lifetime, and the fat escalates over two pokes.
 */
using UnityEngine;
using Xunit;

public class NpcTests : GameTest
{
    /// <summary>
    /// The drunkard test compares its position with PlayerPosition plus this offset.
    /// </summary>
    private static readonly Vector3 Ahead = new Vector3(0f, 4.5f);

    [Fact]
    public void AKidWalksToThePlayerAfterItsDelayLaughsAndSneezesANoseBubble()
    {
        Tireless();
        // The first kid appears at 1.1 seconds and is still in place 0.4 seconds later. By 2.5
        // seconds it has moved down toward the player.
        Run(1.1f);
        Kid kid = Find<Kid>();
        Vector3 spawned = kid.transform.position;
        Run(0.4f);
        Assert.Equal(spawned, kid.transform.position);
        Run(1f);
        Assert.True(kid.transform.position.y < spawned.y);

        Run(30f);
        Assert.Contains("[Sound] 小孩笑声1", Output);
        Assert.Contains("[Sound] 打喷嚏", Output);
        Assert.Contains("[Log] 生成了一个 NoseBubble！", Output);
    }

    [Fact]
    public void AKidSneezesNoSecondNoseBubbleWhileOneIsOut()
    {
        Quiet();
        Spawn("Kid", Ahead);
        // A nose bubble that is already tagged blocks the kid's own, so over 32 seconds only the
        // skip log appears and no sneeze is heard.
        Spawn("Nose", new Vector3(0f, 60f)).tag = "NoseBubble";

        Run(32f);

        Assert.Single(GameObject.FindGameObjectsWithTag("NoseBubble"));
        Assert.Contains("[Log] 场景中已存在一个 NoseBubble，跳过生成。", Output);
        Assert.DoesNotContain("[Sound] 打喷嚏", Output);
    }

    [Fact]
    public void APokedKidCriesFleesAndIsGoneAndTheThirdWins()
    {
        Quiet();
        // The extra 100 points make the final score large enough that the roller's midway value
        // can lie strictly between 1 and the final score.
        GameManager.Instance.AddScore(100);
        for (int poked = 1; poked <= 2; poked++)
        {
            GameObject kid = Spawn("Kid", Ahead);
            Hold(KeyCode.W);
            Run(0.3f);
            Assert.Equal(poked, Count("[Sound] 小孩大哭"));
            Run(2.8f);
            // Each poked kid cries at once and has been destroyed within 3.1 seconds.
            Assert.True(kid == null);
        }
        Spawn("Kid", Ahead);
        // The key stays pressed while the test waits up to half a second for Victory, because the
        // third poke is what ends the game.
        EngineHost.Press(KeyCode.W);
        RunUntil(() => Text("FatigueText") == "Victory!", 0.5f);
        EngineHost.Release(KeyCode.W);

        Run(0.8f);
        Assert.Equal("WinScene", EngineHost.SceneName);
        Run(0.5f);
        // The roller is counting up half a second into WinScene and shows the full final score 3.1
        // seconds in.
        Assert.InRange(int.Parse(Text("ScoreRoller")), 1, GameManager.finalScore - 1);
        Run(2.6f);
        Assert.Equal(GameManager.finalScore.ToString(), Text("ScoreRoller"));
    }

    [Fact]
    public void TheDrunkardWandersBurpsThrowsBeerAndTrickyAndFleesWhenPoked()
    {
        Quiet();
        GameObject drunkard = Spawn("Drunkard", Ahead);
        Run(0.1f);
        // Within 0.1 seconds the drunkard has thrown a Beer or a Tricky bubble.
        Assert.Contains(FindAll<Bubble>(), b => b.name == "Beer(Clone)" || b.name == "Tricky(Clone)");
        Run(1.4f);
        Assert.True(Vector3.Distance(drunkard.transform.position, PlayerPosition + Ahead + new Vector3(0.53f, 0.53f)) < 0.1f);

        Hold(KeyCode.W);
        Assert.Contains("[Log] 酒鬼被戳破了，开始逃跑！", Output);
        Run(3.1f);
        Assert.True(drunkard == null);
    }

    [Fact]
    public void TheDrunkardBurpsEveryFiveSecondsAndLeavesAfterItsLifetime()
    {
        Quiet();
        GameObject drunkard = Spawn("Drunkard", Ahead);
        Run(5.1f);
        // By 5.1 seconds exactly one burp has been heard, and by 30.1 seconds the drunkard has
        // exited.
        Assert.Equal(1, Count("[Sound] 打嗝"));

        Run(25f);
        Assert.True(drunkard == null);
        Assert.Equal(1, Count("NPC has exited the scene."));
    }

    [Fact]
    public void TheFatStopsWhenPokedThenSwearsBlamesThrowsDirtAndLeavesWhenTheAlertEnds()
    {
        Quiet();
        GameObject fat = Spawn("Fat", Ahead);
        Run(0.1f);
        Transform body = fat.transform.GetChild(0);
        // The fat starts in its idle sprite with the blame sprite hidden.
        Assert.True(body.Find("T_fat_idle").gameObject.activeSelf);
        Assert.False(body.Find("T_blamingFat_0").gameObject.activeSelf);

        // The first poke only draws the questioning sound and stops the fat in place.
        Hold(KeyCode.W);
        Run(0.4f);
        Assert.Contains("[Sound] 疑问", Output);
        Vector3 stopped = fat.transform.position;
        Run(1f);
        Assert.Equal(stopped, fat.transform.position);

        // The second poke swears, swaps idle for blame, and throws a Dirty bubble.
        Hold(KeyCode.W);
        Run(0.1f);
        Assert.Contains("[Sound] 骂人", Output);
        Assert.False(body.Find("T_fat_idle").gameObject.activeSelf);
        Assert.True(body.Find("T_blamingFat_0").gameObject.activeSelf);
        Assert.Contains(FindAll<Bubble>(), b => b.name == "Dirty(Clone)");

        // The fat is still present 8.1 seconds after the second poke and gone 4 seconds later.
        Run(8f);
        Assert.False(fat == null);
        Run(4f);
        Assert.True(fat == null);
    }
}
