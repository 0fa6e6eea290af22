/*
 * Runs the level as a sequence of 30-second stages. Each stage schedules its NPC spawns as delayed
 * coroutines and hands its bubble settings to the BubbleSpawnerManager as a single 30-second
 * stage. Update moves to the next stage once the time since scene load reaches the current stage's
 * startTime plus 30.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LevelManager : MonoBehaviour
{
    [System.Serializable]
    public class LevelStage
    {
        [Header("阶段开始时间")]
        public float startTime;

        [Header("NPC生成时间点")]
        public NPCSpawn[] npcSpawns;

        [Header("泡泡生成参数")]
        public float bubbleSpawnInterval;
        public Vector2 bubbleVelocity;
        public float smallBubbleProbability, mediumBubbleProbability, bigBubbleProbability;

        [System.Serializable]
        public class NPCSpawn
        {
            public float spawnTime;
            public NPC.NPCType npcType;
            public Transform spawnPosition;
        }
    }

    public GameObject kidPrefab;
    public GameObject drunkardPrefab;

    public GameObject fatPrefab;
    public BubbleSpawnerManager bubbleSpawnerManager;
    public List<LevelStage> levelStages;

    private int currentLevel;
    private bool isLevelActive;

    void Start()
    {
        if (levelStages == null || levelStages.Count == 0)
        {
            Debug.LogError("Level stages are not assigned.");
            return;
        }

        StartNextLevel();
    }

    void Update()
    {
        // With startTime 0 for the first stage, the switch happens at 30 seconds; a stage whose
        // startTime + 30 has already passed starts and is left again on the next frame.
        if (isLevelActive && Time.timeSinceLevelLoad >= levelStages[currentLevel].startTime + 30)
        {
            currentLevel++;
            if (currentLevel < levelStages.Count)
            {
                StartNextLevel();
            }
            else
            {
                Debug.Log("所有关卡完成！");
                isLevelActive = false;
            }
        }
    }

    void StartNextLevel()
    {
        isLevelActive = true;
        var stage = levelStages[currentLevel];
        Debug.Log($"开始第 {currentLevel + 1} 关卡");


        // 生成NPC
        foreach (var spawn in stage.npcSpawns)
        {
            // spawnTime counts from when this stage starts, not from scene load: a spawnTime of 5
            // in a stage started at 30 seconds spawns at about 35. The position is copied now, so
            // later moves of the marker are ignored.
            StartCoroutine(SpawnNPCAfterDelay(spawn.spawnTime, spawn.npcType, spawn.spawnPosition.position));
        }

        // 配置气泡生成
        bubbleSpawnerManager.levelStages = new List<BubbleSpawnerManager.LevelStage> {
            new BubbleSpawnerManager.LevelStage {
                startTime = stage.startTime,
                duration = 30,
                bubbleSpawnInterval = stage.bubbleSpawnInterval,
                bubbleVelocity = stage.bubbleVelocity,
                smallBubbleProbability = stage.smallBubbleProbability,
                mediumBubbleProbability = stage.mediumBubbleProbability,
                bigBubbleProbability = stage.bigBubbleProbability
            }
        };
        // The list above replaces the manager's stages with this single entry, so StartNextStage
        // is called with only the current stage in it.
        bubbleSpawnerManager.StartNextStage();
    }

    IEnumerator SpawnNPCAfterDelay(float delay, NPC.NPCType type, Vector3 position)
    {
        yield return new WaitForSeconds(delay);
        SpawnNPC(type, position);
    }

    void SpawnNPC(NPC.NPCType type, Vector3 position)
    {
        GameObject prefab = GetPrefabByType(type);
        if (prefab != null)
        {
            NPC npc = Instantiate(prefab, position, Quaternion.identity).GetComponentInChildren<NPC>();
            if (npc != null)
            {
                // The instance takes the requested type, overriding whatever type the prefab had.
                npc.npcType = type;
                Debug.Log($"生成 {type} NPC 在位置 {position}");
            }
            else
            {
                Debug.LogError($"预制体中没有 NPC 组件！");
            }
        }
        else
        {
            Debug.LogError("预制体未设置！");
        }
    }

    GameObject GetPrefabByType(NPC.NPCType type)
    {
        switch (type)
        {
            case NPC.NPCType.Kid: return kidPrefab;
            case NPC.NPCType.Drunk: return drunkardPrefab;
            case NPC.NPCType.Fat: return fatPrefab;
            default: return null;
        }
    }

    float GetLastNPCSpawnTime()
    {
        if (levelStages[currentLevel].npcSpawns.Length > 0)
        {
            // ^1 takes the last entry in array order, which is the latest time only if spawns are
            // listed in time order; an empty array gives 0.
            return levelStages[currentLevel].npcSpawns[^1].spawnTime;
        }
        return 0;
    }
}
