/*
 * Tracks a hit streak and a score multiplier, announcing changes through UnityEvents. Each
 * AddCombo restarts a coroutine that checks every 0.1 seconds and resets the streak once no hit
 * has come within comboTimeWindow, so a break is noticed up to 0.1 s late. CalculateFinalScore
 * applies the current multiplier.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class ComboManager : MonoBehaviour
{
    [Header("连击设置")]
    [Tooltip("连击时间窗口(秒)")]
    [SerializeField] private float comboTimeWindow = 2.5f;
    [Tooltip("连击系数增长率")]
    [SerializeField] private float comboMultiplierGrowth = 0.1f;
    [Tooltip("最大连击系数")]
    [SerializeField] private float maxComboMultiplier = 3f;

    // 连击事件
    public UnityEvent<int> onComboChanged = new UnityEvent<int>();
    public UnityEvent<float> onComboMultiplierChanged = new UnityEvent<float>();
    public UnityEvent onComboBreak = new UnityEvent();

    private int currentCombo; // 当前连击数
    private float currentComboMultiplier = 1f; // 当前连击系数
    private float lastHitTime; // 上次击中时间
    private Coroutine comboCheckRoutine; // 连击检测协程

    private void Start()
    {
        ResetCombo();
    }

    // 增加连击
    public void AddCombo()
    {
        lastHitTime = Time.time;
        currentCombo++;

        // 计算连击系数
        currentComboMultiplier = Mathf.Min(1f + (currentCombo - 1) * comboMultiplierGrowth, maxComboMultiplier);

        onComboChanged.Invoke(currentCombo);
        onComboMultiplierChanged.Invoke(currentComboMultiplier);

        // 重新开始连击检测
        if (comboCheckRoutine != null)
        {
            StopCoroutine(comboCheckRoutine);
        }
        comboCheckRoutine = StartCoroutine(CheckComboContinuity());
    }

    // 根据连击系数计算最终得分
    public int CalculateFinalScore(int baseScore)
    {
        // Rounds to the nearest int: a base of 10 at 1.4 gives 14.
        return Mathf.RoundToInt(baseScore * currentComboMultiplier);
    }

    // 重置连击
    public void ResetCombo()
    {
        Debug.Log("重置连击状态");

        // onComboBreak fires only when a streak existed, while the change events fire on every
        // reset, including the one from Start.
        if (currentCombo > 0)
        {
            onComboBreak.Invoke();
        }

        currentCombo = 0;
        currentComboMultiplier = 1f;

        onComboChanged.Invoke(currentCombo);
        onComboMultiplierChanged.Invoke(currentComboMultiplier);

        if (comboCheckRoutine != null)
        {
            StopCoroutine(comboCheckRoutine);
            comboCheckRoutine = null;
        }
    }

    // 检测连击是否中断
    private IEnumerator CheckComboContinuity()
    {
        while (true)
        {
            if (Time.time - lastHitTime > comboTimeWindow)
            {
                ResetCombo();
                yield break;
            }

            yield return new WaitForSeconds(0.1f);
        }
    }

    public int GetCurrentCombo()
    {
        return currentCombo;
    }

    public float GetCurrentMultiplier()
    {
        return currentComboMultiplier;
    }
}
