/*
 * Keeps HUD texts and the evolution progress bar in step with game state by listening to events
 * from PlayerStats, ComboManager, HandEvolutionManager and GameManager. Awake registers the
 * singleton and tells GameManager to set up and enter the playing state. Start finds any
 * references the Inspector left empty, clears the texts, wires the listeners and draws the initial
 * values. OnDestroy removes listeners. Each handler rewrites only its own text or image and skips
 * fields left unassigned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;  // 如果使用TextMeshPro

public class UIManager : MonoBehaviour
{
    [Header("疲劳值UI设置")]
    [SerializeField] private TextMeshProUGUI fatigueText;  // 如果使用普通UI Text，这里改为Text
    [SerializeField] private PlayerStats playerStats;

    [Header("连击UI设置")]
    [SerializeField] private TextMeshProUGUI comboText;     // 显示连击数
    [SerializeField] private TextMeshProUGUI multiplierText; // 显示分数倍数
    [SerializeField] private ComboManager comboManager;

    [Header("分数UI设置")]
    [SerializeField] private TextMeshProUGUI scoreText;

    [Header("进化UI设置")]
    [SerializeField] private HandEvolutionManager evolutionManager;

    [Header("进化进度条设置")]
    [SerializeField] private Image evolutionProgressBar;

    [SerializeField] private Image[] evolutionStageImages;

    /// <summary>
    /// Singleton reference. A second UIManager destroys its GameObject in Awake.
    /// </summary>
    public static UIManager Instance { get; private set; }

    private void Awake()
    {
        // 单例
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }

        // GameManager.Instance must already exist when this Awake runs.
        GameManager.Instance.SetManager();
        GameManager.Instance.SetPlayingGameState();
    }

    private void Start()
    {
        Debug.Log("UIManager 启动");
        // 获取进化管理器引用
        if (evolutionManager == null)
        {
            evolutionManager = FindObjectOfType<HandEvolutionManager>();
            if (evolutionManager == null)
            {
                Debug.LogError("未找到 HandEvolutionManager！");
                // Returning here skips every subscription and initial draw below, and the same
                // happens when PlayerStats is missing.
                return;
            }
            else
            {
                Debug.Log("找到 HandEvolutionManager");
            }
        }

        // 如果在Inspector中没有设置，尝试自动获取
        if (playerStats == null)
        {
            playerStats = FindObjectOfType<PlayerStats>();
            if (playerStats == null)
            {
                Debug.LogError("未找到PlayerStats组件！");
                return;
            }
        }

        // 获取连击管理器
        if (comboManager == null)
        {
            // ComboManager is optional. If none is found, the combo, multiplier, break and
            // progress-bar listeners are not registered.
            comboManager = FindObjectOfType<ComboManager>();
        }

        // 初始化UI文本
        if (comboText != null)
        {
            comboText.text = "";
        }
        if (multiplierText != null)
        {
            multiplierText.text = "";
        }
        if (scoreText != null)
        {
            scoreText.text = "score: 0";
        }

        // 订阅疲劳值变化事件
        playerStats.onFatigueChanged.AddListener(UpdateFatigueUI);
        // 订阅连击系统事件
        if (comboManager != null)
        {
            comboManager.onComboChanged.AddListener(UpdateComboUI);
            comboManager.onComboMultiplierChanged.AddListener(UpdateMultiplierUI);
            comboManager.onComboBreak.AddListener(OnComboBreak);
        }
        // 订阅分数变化事件
        GameManager.Instance.onScoreChanged.AddListener(UpdateScoreUI);
        // 订阅进化等级变化事件
        evolutionManager.onEvolutionLevelChanged.AddListener(UpdateEvolutionUI);
        Debug.Log("已注册进化等级变化事件");
        GameManager.Instance.onGameOver.AddListener(OnGameOver);

        if (comboManager != null)
        {
            // A second listener on onComboChanged, next to UpdateComboUI, so each combo change
            // updates both the text and the progress bar.
            comboManager.onComboChanged.AddListener(UpdateEvolutionProgress);
        }

        GameManager.Instance.onGameWin.AddListener(OnGameWin);

        // 初始化UI显示
        UpdateFatigueUI(playerStats.GetFatiguePercentage());
        // Initial values are drawn directly. A combo of 0 and a multiplier of 1 both clear their
        // texts, because those handlers show nothing at or below those values.
        UpdateComboUI(0);
        UpdateMultiplierUI(1f);
        UpdateScoreUI(0);
        // 初始化进化UI
        UpdateEvolutionUI(evolutionManager.GetCurrentEvolutionLevel());

        // 隐藏所有阶段图片
        if (evolutionStageImages != null)
        {
            foreach (var img in evolutionStageImages)
            {
                if (img != null)
                {
                    // Stage images stay hidden until UpdateEvolutionProgress runs on a combo
                    // change and picks one.
                    img.gameObject.SetActive(false);
                }
            }
        }
    }

    private void UpdateFatigueUI(float fatiguePercentage)
    {
        if (fatigueText != null)
        {
            // A fraction of 0.4 shows as "fatigue: 40%". A fraction of 0.375 rounds to 38.
            int percentageValue = Mathf.RoundToInt(fatiguePercentage * 100);
            fatigueText.text = $"fatigue: {percentageValue}%";
        }
    }

    private void UpdateComboUI(int comboCount)
    {
        if (comboText != null)
        {
            // Combos of 0 or 1 show nothing. A combo of 3 shows "3 combo!".
            comboText.text = comboCount > 1 ? $"{comboCount} combo!" : "";
        }
    }

    private void UpdateMultiplierUI(float multiplier)
    {
        if (multiplierText != null)
        {
            // F1 gives one decimal place: 1.5 shows "x1.5" and 2 shows "x2.0".
            multiplierText.text = multiplier > 1 ? $"x{multiplier:F1}" : "";
        }
    }

    private void UpdateScoreUI(int score)
    {
        if (scoreText != null)
        {
            scoreText.text = $"score: {score}";
        }
    }

    private void OnComboBreak()
    {
        StartCoroutine(ComboBreakEffect());
    }

    private IEnumerator ComboBreakEffect()
    {
        // combo断开时的视觉效果
        if (comboText != null)
        {
            // 保存原始颜色并将文本设为红色
            Color originalColor = comboText.color;
            // The color read just above is put back after 0.5 seconds.
            comboText.color = Color.red;
            yield return new WaitForSeconds(0.5f);
            comboText.color = originalColor;
        }
    }

    /// <summary>
    /// The fatigue text carries the end-of-game message: red "Game Over!" for a loss here, and
    /// green "Victory!" in OnGameWin.
    /// </summary>
    private void OnGameOver()
    {
        // 更新UI显示游戏结束状态
        if (fatigueText != null)
        {
            fatigueText.color = Color.red;
            fatigueText.text = "Game Over!";
        }
    }

    private void OnGameWin()
    {
        if (fatigueText != null)
        {
            fatigueText.color = Color.green;
            fatigueText.text = "Victory!";
        }
    }

    private void OnDestroy()
    {
        // The null checks let teardown continue when a publisher was never found or was destroyed
        // first.
        if (playerStats != null)
        {
            playerStats.onFatigueChanged.RemoveListener(UpdateFatigueUI);
        }
        if (GameManager.Instance != null)
        {
            GameManager.Instance.onScoreChanged.RemoveListener(UpdateScoreUI);
        }
        if (evolutionManager != null)
        {
            evolutionManager.onEvolutionLevelChanged.RemoveListener(UpdateEvolutionUI);
        }

        // 事件清理
        if (GameManager.Instance != null)
        {
            GameManager.Instance.onGameOver.RemoveListener(OnGameOver);
        }
        if (comboManager != null)
        {
            comboManager.onComboChanged.RemoveListener(UpdateEvolutionProgress);
        }
        if (GameManager.Instance != null)
        {
            GameManager.Instance.onGameWin.RemoveListener(OnGameWin);
        }
    }

    /// <summary>
    /// Evolution level changes are only logged here. The stage images are driven by
    /// UpdateEvolutionProgress instead.
    /// </summary>
    public void UpdateEvolutionUI(int level)
    {
        // 只记录日志
        Debug.Log($"收到进化等级更新事件，等级: {level}");
    }

    // 获取进化阈值并更新进度条的方法
    public void UpdateEvolutionProgress(int comboCount)
    {
        // Without a progress bar assigned, the stage images are not updated either.
        if (evolutionProgressBar == null)
            return;

        // Progress is measured against the sum of all thresholds, so the bar fills across every
        // stage. With thresholds 5, 10 and 15 the total is 30, and a combo of 12 fills 0.4.
        int totalThreshold = 0;
        foreach (int threshold in evolutionManager.GetEvolutionThresholds())
        {
            totalThreshold += threshold;
        }

        float progress = Mathf.Clamp01((float)comboCount / totalThreshold);
        evolutionProgressBar.fillAmount = progress;

        int currentLevel = evolutionManager.GetCurrentEvolutionLevel();
        // This loop reads evolutionStageImages without the null check that Start uses, so the
        // array must be assigned whenever the bar is.
        for (int i = 0; i < evolutionStageImages.Length; i++)
        {
            if (evolutionStageImages[i] != null)
            {
                // 最后一张图片只在完全进化时显示
                if (i == evolutionStageImages.Length - 1)
                {
                    // Example: at level 2 with progress 0.4, only image index 1 is shown. Once
                    // progress reaches 1, only the last image shows and every middle image is
                    // hidden. At level 0 no middle image matches.
                    evolutionStageImages[i].gameObject.SetActive(progress >= 1);
                }
                else
                {
                    // 中间图片：只在到达那个进化阶段且未完全进化时显示
                    evolutionStageImages[i].gameObject.SetActive(i == currentLevel - 1 && progress < 1);
                }
            }
        }
    }
}
