/*
 * Runs a level as a list of timed stages, pushing each stage's spawn interval and bubble weights
 * to every BubbleSpawner. Start launches the first stage, and Update advances currentStageIndex
 * when the active stage's time is up. StartNextStage reads the stage at that index, so the index
 * must be advanced before it is called. After the last stage, the spawners keep the final stage's
 * settings.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class BubbleSpawnerManager : MonoBehaviour
{
    [System.Serializable]
    public class LevelStage
    {
        [Header("阶段开始时间")]
        public float startTime;  // 阶段开始时间

        [Header("阶段持续时间")]
        public float duration;  // 阶段持续时间

        [Header("泡泡发射间隔")]
        public float bubbleSpawnInterval; // 泡泡发射间隔

        [Header("泡泡发射速度")]
        public Vector2 bubbleVelocity; // 泡泡发射速度

        [Header("小泡泡出现概率")]
        public float smallBubbleProbability; // 小泡泡出现概率

        [Header("中泡泡出现概率")]
        public float mediumBubbleProbability; // 中泡泡出现概率

        [Header("大泡泡出现概率")]
        public float bigBubbleProbability; // 大泡泡出现概率
    }

    public BubbleSpawner[] bubbleSpawners; // 引用所有泡泡生成器
    public List<LevelStage> levelStages; // 所有阶段的配置列表
    /// <summary>
    /// Equals levelStages.Count once all stages have finished, which makes Update return early.
    /// </summary>
    private int currentStageIndex = 0; // 当前阶段索引

    void Start()
    {
        if (bubbleSpawners.Length == 0)
        {
            Debug.LogError("BubbleSpawners are not assigned.");
            return;
        }

        if (levelStages.Count == 0)
        {
            Debug.LogError("Level stages are not assigned.");
            return;
        }

        StartNextStage(); // 启动首个阶段
    }


    void Update()
    {
        if (currentStageIndex >= levelStages.Count)
        {
            return;
        }

        // Stages end at the time since the scene loaded against their own startTime plus duration.
        // The next stage's startTime is not waited for, and at most one stage advances per frame.
        if (Time.timeSinceLevelLoad >= levelStages[currentStageIndex].startTime + levelStages[currentStageIndex].duration)
        {
            // 当前阶段时间结束，切换到下一阶段
            currentStageIndex++;
            if (currentStageIndex < levelStages.Count)
            {
                StartNextStage();
            }
            else
            {
                Debug.Log("Level completed!");
            }
        }
    }

    public void StartNextStage()
    {
        LevelStage stage = levelStages[currentStageIndex];

        foreach (var spawner in bubbleSpawners)
        {
            // Writing this field makes the spawner restart its timer on its next Update.
            spawner.spawnInterval = stage.bubbleSpawnInterval;

            // Example: weights of 2, 1 and 1 give 0.5, 0.25 and 0.25. If all three are zero, each
            // division is 0/0 and yields NaN, so no running sum in the spawner ever matches and
            // the last prefab is spawned.
            float totalProbability = stage.smallBubbleProbability + stage.mediumBubbleProbability + stage.bigBubbleProbability;
            // Entries for prefabs without a Bubble component stay at the default 0, and two
            // prefabs of the same type each get that type's full share.
            float[] normalizedProbabilities = new float[spawner.bubblePrefabs.Length];
            for (int i = 0; i < spawner.bubblePrefabs.Length; i++)
            {
                // Reads bubbleType as saved on the prefab; SetBubbleType only runs on spawned
                // instances, so the prefab's Inspector value decides the mapping.
                Bubble bubbleComponent = spawner.bubblePrefabs[i].GetComponent<Bubble>();
                if (bubbleComponent != null)
                {
                    switch (bubbleComponent.bubbleType)
                    {
                        case Bubble.BubbleType.Small:
                            normalizedProbabilities[i] = stage.smallBubbleProbability / totalProbability;
                            break;
                        case Bubble.BubbleType.Medium:
                            normalizedProbabilities[i] = stage.mediumBubbleProbability / totalProbability;
                            break;
                        case Bubble.BubbleType.Big:
                            normalizedProbabilities[i] = stage.bigBubbleProbability / totalProbability;
                            break;
                        default:
                            normalizedProbabilities[i] = 0;
                            break;
                    }
                }
            }
            spawner.SetBubbleProbabilities(normalizedProbabilities);
        }
    }
}
