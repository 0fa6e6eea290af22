/*
 * Counts consecutive hits for a singleton combo display that survives scene loads. HitSuccess
 * records the hit time, enlarges the display and fires the animator trigger. Update then shrinks
 * the text font as time passes, until the time limit resets the count.
 */
using UnityEngine;
using TMPro;

public class ComboController : MonoBehaviour
{
    // 全局访问的单例
    public static ComboController Instance { get; private set; }

    // 连击计数
    private int comboCount = 0;
    // 连击时间限制
    public float comboTimeLimit = 5f;
    // 上次击中时间
    private float lastHitTime = 0f;

    // 动画器和连击文本
    private Animator animator;
    private TextMeshProUGUI comboText;

    private void Awake()
    {
        // 实现单例模式
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        // 初始化动画器和文本组件
        animator = GetComponent<Animator>();
        comboText = GetComponent<TextMeshProUGUI>();
    }

    // 在击中时调用
    public void HitSuccess()
    {
        comboCount++;
        lastHitTime = Time.time;

        // 放大当前连击显示
        transform.localScale = Vector3.one * 1.25f;

        // 触发连击动画
        animator.SetTrigger("combo");
    }

    private void Update()
    {
        // 如果超过连击时间限制，重置连击
        if (Time.time - lastHitTime > comboTimeLimit)
        {
            ResetCombo();
            return;
        }

        // 线性缩小字体
        float t = Mathf.Max(0, 1 - (Time.time - lastHitTime) / comboTimeLimit);
        // Example: with a 5 s limit, 2 s after a hit t is 0.6 and the font size is 60. Once the
        // limit passes, Update returns early, so the size stays at its last value.
        comboText.fontSize = t * 100;  
    }

    // 重置连击
    private void ResetCombo()
    {
        comboCount = 0;
    }
}
