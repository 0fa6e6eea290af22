/*
 * A stage starts every thirty seconds. Each stage places its NPCs at set positions and times and
 * gives every BubbleSpawner the same interval and probability weights. Stage one uses a 3 second
 * interval with weights 0.75 and 0.25. Stage two uses a 2 second interval with 0.4, 0.4, 0 and
 * 0.2, and adds a kid near (3.9, -3.25) and a fat.
 */
using UnityEngine;
using Xunit;

public class StageTests : GameTest
{
    [Fact]
    public void EveryThirtySecondsAStageSpawnsItsNpcsAndHandsItsWeightsByTypeToEverySpawner()
    {
        Tireless();
        BubbleSpawner[] spawners = FindAll<BubbleSpawner>();
        foreach (BubbleSpawner spawner in spawners)
        {
            Assert.Equal(3f, spawner.spawnInterval);
            Assert.Equal(new[] { 0.75f, 0.25f, 0f, 0f }, spawner.bubbleProbabilities);
        }

        Run(1.1f);
        Assert.Equal(new Vector3(0f, 3.5f), Find<Kid>().transform.position);
        Run(3f);
        Assert.Equal(NPC.NPCType.Drunk, Find<Drunkard>().npcType);
        Assert.DoesNotContain("预制体中没有 NPC 组件", Output);

        Run(26f);
        foreach (BubbleSpawner spawner in spawners)
        {
            Assert.Equal(2f, spawner.spawnInterval);
            Assert.Equal(new[] { 0.4f, 0.4f, 0f, 0.2f }, spawner.bubbleProbabilities);
        }
        Run(3.1f);
        Assert.Contains(FindAll<Kid>(), kid => Vector3.Distance(kid.transform.position, new Vector3(3.9f, -3.25f)) < 0.5f);
        Assert.Equal(NPC.NPCType.Fat, Find<Fat>().npcType);
    }
}
