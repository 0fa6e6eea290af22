/*
 * Raises the hand's evolution level as the combo grows and drops it back to 1 when the combo
 * breaks, by listening to the ComboManager's events. Each level shows fingerSprites[level - 1] on
 * the hand, updates the UIManager, spawns an effect and fires onEvolutionLevelChanged.
 * ValidateEvolutionLevel keeps the level within both maxEvolutionLevel and the number of sprites.
 */
using UnityEngine;
using UnityEngine.Events;

public class HandEvolutionManager : MonoBehaviour
{
    [Header("进化设置")]
    [Tooltip("每个进化阶段所需的连击数")]
    [SerializeField] private int[] evolutionThresholds = { 10, 20 };
    [Tooltip("最大进化等级")]
    [SerializeField] private int maxEvolutionLevel = 3;

    [Header("进化特效")]
    [SerializeField] private GameObject evolutionEffectPrefab;

    [Header("手指Sprite")]
    [Tooltip("不同等级的手指Sprite")]
    [SerializeField] private Sprite[] fingerSprites;

    public Transform handTransform;
    private SpriteRenderer handSprite;

    public UnityEvent<int> onEvolutionLevelChanged = new UnityEvent<int>();
    private int currentEvolutionLevel = 1;

    void Start()
    {
        ValidateEvolutionLevel();
        Debug.Log("HandEvolutionManager 启动");

        

        if (GameManager.Instance != null && GameManager.Instance.ComboManager != null)
        {
            Debug.Log("成功找到 ComboManager");
            GameManager.Instance.ComboManager.onComboChanged.AddListener(CheckEvolution);
            GameManager.Instance.ComboManager.onComboBreak.AddListener(ResetEvolution);
        }
        else
        {
            Debug.LogError("未找到 GameManager 或 ComboManager!");
        }

        // handTransform must be assigned before Start, because its SpriteRenderer is cached here
        // and Evolve uses that cached renderer.
        handSprite = handTransform.GetComponent<SpriteRenderer>();
    }

    public void SetHandTransform(Transform hand)
    {
        handTransform = hand;
    }

    public void CheckEvolution(int comboCount)
    {
        Debug.Log($"检查进化 - 当前连击数: {comboCount}, 当前进化等级: {currentEvolutionLevel}");
        // Each call compares the combo against the one threshold for the next level, so a combo
        // that jumps past several thresholds still rises only one level per call.
        int currentIndex = currentEvolutionLevel - 1;
        // At level 3 with the two default thresholds the index is 2, past the array, so no further
        // evolution happens regardless of maxEvolutionLevel.
        if (currentIndex < evolutionThresholds.Length)
        {
            Debug.Log($"检查阈值 {evolutionThresholds[currentIndex]}");
            if (comboCount >= evolutionThresholds[currentIndex] && currentEvolutionLevel < maxEvolutionLevel)
            {
                Debug.Log($"触发进化！");
                Evolve();
            }
        }
    }

    private void Evolve()
    {
        currentEvolutionLevel++;

        // If fingerSprites is shorter than the new level, validation pulls the level back down, so
        // the event below can report an unchanged level.
        ValidateEvolutionLevel();

        Debug.Log($"手指进化到等级 {currentEvolutionLevel}！");
        // GetPersistentEventCount counts only inspector-assigned listeners, not ones added with
        // AddListener in code.
        Debug.Log($"事件监听器数量: {onEvolutionLevelChanged.GetPersistentEventCount()}");

        if (handTransform != null)
        {
            Debug.Log($"handSprite: {handSprite}, fingerSprites.Length: {fingerSprites.Length}, currentEvolutionLevel: {currentEvolutionLevel}");

            if (handSprite != null && fingerSprites.Length > currentEvolutionLevel - 1)
            {
                handSprite.sprite = fingerSprites[currentEvolutionLevel - 1];

                // 更新UI
                if (UIManager.Instance != null)
                {
                    UIManager.Instance.UpdateEvolutionUI(currentEvolutionLevel);
                    Debug.Log($"更新Sprite: {handSprite.sprite}");
                }
                else
                {
                    Debug.LogWarning("UIManager.Instance 为空！");
                }
            }

            GameObject effect = Instantiate(evolutionEffectPrefab, handTransform.position, Quaternion.identity);
            Destroy(effect, 2f);
        }

        onEvolutionLevelChanged.Invoke(currentEvolutionLevel);
        Debug.Log($"已触发进化等级变化事件，当前等级：{currentEvolutionLevel}");
    }

    public void ResetEvolution()
    {
        if (currentEvolutionLevel > 1)
        {
            currentEvolutionLevel = 1;
            ValidateEvolutionLevel();
            Debug.Log($"进化等级重置！");

            // 重置时也要更新Sprite
            if (handTransform != null)
            {
                // The renderer is looked up again here instead of using handSprite, so a hand
                // swapped in through SetHandTransform after Start is updated on reset.
                SpriteRenderer sprite = handTransform.GetComponent<SpriteRenderer>();
                if (sprite != null && fingerSprites.Length > currentEvolutionLevel - 1)
                {
                    sprite.sprite = fingerSprites[currentEvolutionLevel - 1];
                }
            }

            onEvolutionLevelChanged.Invoke(currentEvolutionLevel);
            Debug.Log($"已触发进化等级重置事件，当前等级：{currentEvolutionLevel}");
        }
    }


    public int GetCurrentEvolutionLevel()
    {
        return currentEvolutionLevel;
    }

    /// <summary>
    /// Clamps the level to 1..maxEvolutionLevel; with fewer sprites than the level, it drops to the
    /// sprite count, the highest level that has a sprite, and with no sprites to 1.
    /// </summary>
    private void ValidateEvolutionLevel()
    {
        currentEvolutionLevel = Mathf.Clamp(currentEvolutionLevel, 1, maxEvolutionLevel);

        if (fingerSprites.Length < currentEvolutionLevel)
        {
            Debug.LogError($"缺少等级 {currentEvolutionLevel} 的手指Sprite！");
            currentEvolutionLevel = Mathf.Max(1, fingerSprites.Length);
        }
    }

    public Sprite GetCurrentLevelSprite()
    {
        return handSprite.sprite;
    }

    public int[] GetEvolutionThresholds()
    {
        // The array itself is returned, so changes made by a caller alter the thresholds
        // CheckEvolution uses.
        return evolutionThresholds;
    }

}
