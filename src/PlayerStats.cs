/*
 * Tracks a fatigue value that starts at 40% of the maximum, drains over time and rises on missed
 * hits. Reaching the maximum ends the game as a loss through GameManager. Every change is
 * broadcast as a 0–1 fraction through onFatigueChanged and written to the sprite material's
 * _Progress property, so UI listeners and the character visual stay in step.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

public class PlayerStats : MonoBehaviour
{
    [Header("疲劳值设置")]
    [Tooltip("最大疲劳值")]
    [SerializeField] private float maxFatigue = 100f;
    [Tooltip("当前疲劳值")]
    [SerializeField] private float currentFatigue = 0f;
    [Tooltip("戳空增加的疲劳值")]
    [SerializeField] private float missHitFatigue = 3f;
    [Tooltip("每秒恢复的疲劳值")]
    [SerializeField] private float fatigueRecoveryRate = 2f;

    [Header("疲劳值可视化")]
    [SerializeField] private SpriteRenderer characterRenderer;

    // 疲劳值变化事件
    public UnityEvent<float> onFatigueChanged;
    public UnityEvent onMaxFatigueReached;

    /// <summary>
    /// Taken from GameManager.Instance in Start. When it is null, fatigue still changes, but
    /// reaching the maximum sets no game state.
    /// </summary>
    private GameManager gameManager;  // GameManager引用

    private void Start()
    {
        // 初始化事件
        if (onFatigueChanged == null)
        {
            // Creating missing events here gives the Invoke calls below and in Update a target
            // even when nothing was assigned in the Inspector.
            onFatigueChanged = new UnityEvent<float>();
        }
        if (onMaxFatigueReached == null)
        {
            onMaxFatigueReached = new UnityEvent();
        }

        // 获取GameManager引用
        gameManager = GameManager.Instance;
        if (gameManager == null)
        {
            Debug.LogError("未找到 GameManager!");
        }
        // Overrides any Inspector value: with maxFatigue 100 the game starts at 40 fatigue, which
        // is reported as 0.4.
        currentFatigue = maxFatigue * 0.4f; // 设置为40%
        onFatigueChanged.Invoke(GetFatiguePercentage());

        // 如果没有设置renderer，尝试获取
        if (characterRenderer == null)
        {
            characterRenderer = GetComponentInChildren<SpriteRenderer>();
            if (characterRenderer == null)
            {
                Debug.LogError("未找到SpriteRenderer组件！");
            }
        }
        // 初始化疲劳值视觉效果
        UpdateFatigueVisual();
    }

    private void Update()
    {
        // 随时间恢复疲劳值
        if (currentFatigue > 0)
        {
            // Recovery scales with frame time. At 2 per second and 0.02 s per frame, 40 drops to
            // 39.96. Mathf.Max stops it at 0, and at 0 this branch stops sending events.
            currentFatigue = Mathf.Max(0, currentFatigue - fatigueRecoveryRate * Time.deltaTime);
            // 触发疲劳值变化事件
            onFatigueChanged.Invoke(GetFatiguePercentage());
            // 更新视觉效果
            UpdateFatigueVisual();
        }
    }

    public void OnBubbleHit()
    {
        Debug.Log($"戳中泡泡！当前疲劳值：{currentFatigue}");
    }

    public void IncreaseFatigue(float amount)
    {
        // Only the upper end is clamped here. At 98 of 100, adding 3 gives 100.
        currentFatigue = Mathf.Min(maxFatigue, currentFatigue + amount);
        // 触发疲劳值变化事件
        onFatigueChanged.Invoke(GetFatiguePercentage());
        // 更新视觉效果
        UpdateFatigueVisual();

        // 检查是否达到最大疲劳值
        if (currentFatigue >= maxFatigue)
        {
            // Fatigue is held at maxFatigue, so every later call made at the maximum raises this
            // event and repeats the game-over calls.
            onMaxFatigueReached.Invoke();
            // 触发游戏结束逻辑
            if (gameManager != null)
            {
                // The loss flag is set before the state switches to GameOver.
                gameManager.SetVictoryState(false);
                gameManager.SetGameState(GameManager.GameState.GameOver);
            }
        }
    }

    public void OnMissHit()
    {
        IncreaseFatigue(missHitFatigue);
        Debug.Log($"戳空了！疲劳值增加：{missHitFatigue}，当前疲劳值：{currentFatigue}");
    }

    // 获取当前疲劳值百分比
    public float GetFatiguePercentage()
    {
        // Returns a fraction of maxFatigue, for example 40 of 100 gives 0.4. UIManager turns this
        // into a percentage.
        return currentFatigue / maxFatigue;
    }

    // 获取当前疲劳值
    public float GetCurrentFatigue()
    {
        return currentFatigue;
    }

    // 更新角色的疲劳值视觉效果
    private void UpdateFatigueVisual()
    {
        // The HasProperty check skips shaders without _Progress, so fatigue logic keeps running
        // with any sprite material.
        if (characterRenderer != null && characterRenderer.material.HasProperty("_Progress"))
        {
            float fatiguePercentage = GetFatiguePercentage();
            // 设置眼睛着色器的填充百分比
            characterRenderer.material.SetFloat("_Progress", fatiguePercentage);
        }
    }
}
