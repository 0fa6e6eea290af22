/*
 * Keeps one persistent game manager that tracks the game state, score, health and burst-kid count,
 * and announces changes through UnityEvents. Score gains pass through the ComboManager before
 * being added and shown on the ScoreRoller. Bursting requiredKidCount kids marks a victory and
 * switches to GameOver. GameOver freezes time, saves the score in the static finalScore and, after
 * a real-time delay, loads the victory or defeat scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class GameManager : MonoBehaviour
{
    [Header("组件引用")]
    [SerializeField] private ComboManager comboManager;
    [SerializeField] private UIManager uiManager;
    [SerializeField] private ScoreRoller scoreRoller;

    // 游戏状态枚举
    public enum GameState
    {
        MainMenu,   // 主菜单
        Playing,    // 游戏进行中
        Paused,     // 暂停
        GameOver    // 游戏结束
    }

    [Header("游戏设置")]
    [SerializeField] private int initialPlayerHealth = 100;  // 玩家初始生命值

    // 事件
    public UnityEvent onGameStart = new UnityEvent();
    public UnityEvent onGameOver = new UnityEvent();
    public UnityEvent<int> onScoreChanged = new UnityEvent<int>();
    public UnityEvent<int> onHealthChanged = new UnityEvent<int>();
    public UnityEvent onGameWin = new UnityEvent();  // 胜利事件

    // 当前状态
    private GameState currentGameState;
    private int currentScore;
    private int currentPlayerHealth;

    [Header("胜利条件")]
    [SerializeField] private int requiredKidCount = 3;  // 需要戳破的小孩数量
    private int currentKidCount;  // 当前戳破小孩数量

    [Header("场景设置")]
    [SerializeField] private string victorySceneName = "WinScene";
    [SerializeField] private string defeatSceneName = "LoseScene";
    [SerializeField] private float sceneTransitionDelay = 0.8f;
    public ComboManager ComboManager => comboManager;

    /// <summary>
    /// Set by the first instance to wake; later copies destroy their own GameObject in Awake, and
    /// the kept one survives scene loads.
    /// </summary>
    public static GameManager Instance { get; private set; }

    public bool IsVictory { get; private set; }

    /// <summary>
    /// Static, so the score captured at GameOver stays readable from the end scene after the load.
    /// </summary>
    public static int finalScore { get; private set; }

    private void Awake()
    {
        // 确保单例
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            InitializeGame();
        }
        else
        {
            Destroy(gameObject);
        }
    }
    private void Start()
    {
        SetManager();
        // Entering Playing here sets timeScale to 1 and fires onGameStart before score and health
        // are reset on the next lines.
        SetGameState(GameState.Playing);
        currentScore = 0;
        currentPlayerHealth = initialPlayerHealth;

        // 添加监听器
        onScoreChanged.AddListener(scoreRoller.UpdateScore);

        // 触发事件
        onScoreChanged.Invoke(currentScore);

        onHealthChanged.Invoke(currentPlayerHealth);
    }

    /// <summary>
    /// Resets state and counters for a new round; unlike SetGameState(Playing) it leaves
    /// Time.timeScale alone and fires no onGameStart.
    /// </summary>
    public void SetPlayingGameState()
    {
        currentGameState = GameState.Playing;
        currentScore = 0;
        currentPlayerHealth = initialPlayerHealth;
        currentKidCount = 0;
    }

    /// <summary>
    /// Fills in only references left empty in the inspector by searching the loaded scene, logging
    /// an error for any not found.
    /// </summary>
    public void SetManager()
    {
        if (uiManager == null)
        {
            uiManager = FindObjectOfType<UIManager>();

            if (uiManager == null)
            {
                Debug.LogError("未找到UIManager!");
            }
        }

        if (scoreRoller == null)
        {
            scoreRoller = FindObjectOfType<ScoreRoller>();

            if (scoreRoller == null)
            {
                Debug.LogError("未找到ScoreRoller!");
            }
        }

        if (comboManager == null)
        {
            comboManager = FindObjectOfType<ComboManager>();

            if (comboManager == null)
            {
                Debug.LogError("未找到comboManager!");
            }
        }
    }

    private void InitializeGame()
    {
        // 初始化游戏状态
        currentGameState = GameState.MainMenu;
        currentScore = 0;
        currentPlayerHealth = initialPlayerHealth;

        // 确保事件系统已初始化
        if (onScoreChanged == null)
        {
            onScoreChanged = new UnityEvent<int>();
        }

        if (onHealthChanged == null)
        {
            onHealthChanged = new UnityEvent<int>();
        }

        if (onGameStart == null)
        {
            onGameStart = new UnityEvent();
        }

        if (onGameOver == null)
        {
            onGameOver = new UnityEvent();
        }

        if (onGameWin == null)
        {
            onGameWin = new UnityEvent();
        }
    }

    // 分数和生命值管理
    public void AddScore(int points)
    {
        // Points gained outside Playing, including while paused or after GameOver, are dropped.
        if (currentGameState != GameState.Playing)
        {
            return;
        }

        int finalPoints = points;

        // 如果有ComboManager，按连击系数计算得分并增加连击
        if (comboManager != null)
        {
            // The final score is computed before AddCombo, so this hit is scored with the combo as
            // it stood before the hit counted.
            finalPoints = comboManager.CalculateFinalScore(points);
            comboManager.AddCombo();
        }

        currentScore += finalPoints;
        Debug.Log($"增加分数: {finalPoints}, 当前总分: {currentScore}");

        // 发送当前分数变更事件
        onScoreChanged.Invoke(currentScore);

        // 调用分数滚动器
        scoreRoller.UpdateScore(currentScore);
    }

    public void SetGameState(GameState newState)
    {
        currentGameState = newState;

        switch (newState)
        {
            case GameState.MainMenu:
                break;
            case GameState.Playing:
                Time.timeScale = 1;
                onGameStart.Invoke();
                break;
            case GameState.GameOver:
                    Time.timeScale = 0f;
                    // finalScore is copied here, before onGameOver listeners run and before any
                    // scene change.
                    finalScore = currentScore;

                // 重置连击
                if (comboManager != null)
                {
                    comboManager.ResetCombo();
                }

                // 游戏结束处理
                onGameOver.Invoke();
                Debug.Log(IsVictory ? "游戏胜利！" : "游戏失败！");

                StartCoroutine(LoadEndSceneWithDelay());
                break;
            case GameState.Paused:
                Time.timeScale = 0f;
                break;
        }
    }

    /// <summary>
    /// Both branches wait with WaitForSecondsRealtime because timeScale is 0 after GameOver; a
    /// scaled WaitForSeconds would never finish.
    /// </summary>
    private IEnumerator LoadEndSceneWithDelay()
    {
        if (IsVictory)
        {
            // 等待延迟
            yield return new WaitForSecondsRealtime(sceneTransitionDelay);

            // 加载胜利场景
            SceneManager.LoadScene(victorySceneName);
            // LoadScene completes on a later frame, and this object survives it through
            // DontDestroyOnLoad, so the coroutine goes on to restore timeScale to 1 for the new
            // scene.
            Time.timeScale = 1f;
        }
        
        else
        {
            // 触发窗口特效
            WindowEffectController.Instance.TriggerEffects();

            // 等待延迟
            yield return new WaitForSecondsRealtime(sceneTransitionDelay);

            // 加载失败场景
            SceneManager.LoadScene(defeatSceneName);
            Time.timeScale = 1f;

            // 停止窗口震动
            WindowEffectController.Instance.StopShake();
        }
    }

    // 获取当前状态
    public GameState GetGameState() => currentGameState;
    public int GetScore() => currentScore;
    public int GetPlayerHealth() => currentPlayerHealth;

    public void AddKidCount()
    {
        currentKidCount++;
        Debug.Log($"已戳破 {currentKidCount} 个小孩");

        // 检查是否满足胜利条件
        if (currentKidCount >= requiredKidCount)
        {
            // Victory is set before switching to GameOver because that branch reads IsVictory to
            // choose the scene; with requiredKidCount 3, the third kid triggers it.
            SetVictoryState(true);
            SetGameState(GameState.GameOver);
            onGameWin.Invoke();  // 触发胜利事件
            Debug.Log("游戏胜利！");
        }
    }

    public void SetVictoryState(bool isVictory)
    {
        IsVictory = isVictory;
    }
}
