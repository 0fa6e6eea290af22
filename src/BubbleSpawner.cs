/*
 * Spawns randomly chosen bubble prefabs at random spawn points on a repeating timer. Update
 * restarts the timer whenever spawnInterval changes, so other code such as BubbleSpawnerManager
 * sets the rate by writing that field. SetBubbleProbabilities replaces the weights used for the
 * choice.
 */
using UnityEngine;

public class BubbleSpawner : MonoBehaviour
{
    public GameObject[] bubblePrefabs; // 所有类型的泡泡预制体
    public float spawnInterval; // 默认泡泡生成间隔
    public Transform[] spawnPoints; // 泡泡生成位置
    public float[] bubbleProbabilities; // 各类泡泡生成的权重

    /// <summary>
    /// Starts at zero, so the timer only starts once spawnInterval is set to a non-zero value.
    /// </summary>
    private float lastSpawnInterval = 0f;

    private void Start()
    {
        if (bubblePrefabs.Length == 0)
        {
            Debug.LogError("Bubble prefabs are not assigned.");
            return;
        }

        if (bubbleProbabilities.Length == 0)
        {
            // With no weights given, each prefab gets an equal share, for example 0.25 each for
            // four prefabs.
            bubbleProbabilities = new float[bubblePrefabs.Length];
            for (int i = 0; i < bubblePrefabs.Length; i++)
            {
                bubbleProbabilities[i] = 1f / bubblePrefabs.Length;
            }
        }
    }

    private void Update()
    {
        // 检查生成间隔是否发生变化
        if (spawnInterval != lastSpawnInterval)
        {
            CancelInvoke("SpawnBubble");
            // The random period is drawn once per change and then kept: a spawnInterval of 2 gives
            // one fixed period between 1.6 and 2.4 seconds.
            InvokeRepeating("SpawnBubble", 0f, GetRandomInterval());
            lastSpawnInterval = spawnInterval;
        }
    }

    private float GetRandomInterval()
    {
        // 返回一个随机的生成间隔，范围根据需要调整
        return Random.Range(spawnInterval * 0.8f, spawnInterval * 1.2f);
    }

    // 提供一个方法来更新泡泡生成的概率
    public void SetBubbleProbabilities(float[] probabilities)
    {
        if (probabilities.Length != bubblePrefabs.Length)
        {
            Debug.LogError("Probability array length does not match the number of bubble prefabs.");
            return;
        }

        // Stores the caller's array itself, not a copy.
        bubbleProbabilities = probabilities;
    }

    private void SpawnBubble()
    {
        // 随机选择生成位置
        Vector2 spawnPoint = spawnPoints[Random.Range(0, spawnPoints.Length)].position;

        // 根据概率加权随机选择泡泡预制体
        float randomValue = Random.value;
        float cumulativeProbability = 0f;

        for (int i = 0; i < bubblePrefabs.Length; i++)
        {
            cumulativeProbability += bubbleProbabilities[i];
            // Example with weights 0.5, 0.3 and 0.2 and a randomValue of 0.7: the running sum is
            // 0.5 and then 0.8, so index 1 is spawned.
            if (randomValue <= cumulativeProbability)
            {
                GameObject selectedBubble = Instantiate(bubblePrefabs[i], Vector2.zero, Quaternion.identity);
                selectedBubble.transform.position = spawnPoint;

                // 根据泡泡的类型播放相应的生成音效
                switch (i)
                {
                    case 0: // 假设这是SmallBubble的索引
                        AudioManager.PlayAudio(AudioNames.SmallBubbleShoot, false);
                        break;
                    case 1: // 假设这是MediumBubble的索引
                        AudioManager.PlayAudio(AudioNames.MediumBubbleShoot, false);
                        break;
                    // Index 2 plays no sound; the sounds follow array position, not bubble type.
                    case 2:
                        break;
                    case 3:
                        AudioManager.PlayAudio(AudioNames.BigBubbleShoot, false);
                        break;
                }

                return;
            }
        }

        // 如果因为精度问题没有生成任何东西，最后一个泡泡将有机会被生成
        GameObject lastElement = Instantiate(bubblePrefabs[bubblePrefabs.Length - 1], Vector2.zero, Quaternion.identity);
        lastElement.transform.position = spawnPoint;
    }

}
