/*
 * A fat NPC that reacts to bursts in two stages. The first burst stops it, plays a confused sound
 * and starts an alert timer. A second burst while on alert swaps its idle child sprite for a
 * blaming one, enables its BubbleSpawner and starts a second timer. When either timer expires,
 * ExitScene launches one escape that walks the parent object straight away from "TargetPosition"
 * for 3 seconds and then destroys it. The isExiting flag stops base NPC updates and blocks further
 * bursts once the escape has begun.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Fat : NPC
{
    public float alertDuration = 10f; // 警戒状态持续时间
    private bool isOnAlert; // 是否处于警戒状态
    private bool isAlertTimerStarted; // 是否已启动警戒计时器
    private BubbleSpawner bubbleSpawner; // 气泡生成器
    private Transform targetPosition; // 目标位置
    private bool isExiting;
    private HitAnimationController hitAnimationController;
    private GameObject fatIdle;  // fat_idle 的子物体
    private GameObject blamingFat;  // blamingFat 子物体

    protected override void Start()
    {
        hitAnimationController = FindObjectOfType<HitAnimationController>();
        base.Start();
        bubbleSpawner = GetComponent<BubbleSpawner>();

        // 查找目标位置对象
        GameObject targetObj = GameObject.Find("TargetPosition");
        if (targetObj != null)
        {
            targetPosition = targetObj.transform;
            Debug.Log("目标位置已找到: " + targetPosition.position);
        }
        else
        {
            Debug.LogError("没有找到名为 'TargetPosition' 的物体！");
        }

        // The ?. leaves the field null when the child is missing, and the later null checks let
        // the NPC carry on without that sprite swap.
        fatIdle = transform.Find("T_fat_idle")?.gameObject;
        blamingFat = transform.Find("T_blamingFat_0")?.gameObject;

        if (fatIdle == null || blamingFat == null)
        {
            Debug.LogError("无法找到子物体 T_fat_idle 或 T_blamingFat_0!");
        }

        // 初始化时显示 fatIdle，隐藏 blamingFat
        if (fatIdle != null)
        {
            fatIdle.SetActive(true);
        }

        if (blamingFat != null)
        {
            blamingFat.SetActive(false);
        }
    }

    protected override void Update()
    {
        if (!isExiting)
        {
            base.Update();
        }

        // AlertTimer sets isAlertTimerStarted before its first wait, so this check does not start
        // a second timer while one is running; it restarts the timer only after one has finished
        // and cleared the flag.
        if (isOnAlert && !isAlertTimerStarted)
        {
            StartCoroutine(AlertTimer());
        }
    }

    public override void Burst()
    {
        if (isExiting)
        {
            return;
        }

        // Being on alert is what turns the next burst into the second stage; isOnAlert is never
        // cleared, so every later burst before exiting takes the else branch.
        if (!isOnAlert) // 第一次戳破：进入警戒状态
        {
            moveSpeed = 0;
            AudioManager.PlayAudio(AudioNames.Confused,false);
            Debug.Log("胖子被戳破了，进入警戒状态！");
            isOnAlert = true;
            StartCoroutine(AlertTimer());
        }
        else // 再次戳破：启动 BubbleSpawner
        {
            Debug.Log("胖子再次被戳破，启动BubbleSpawner！");
                        AudioManager.PlayAudio(AudioNames.Swear,false);
            if (fatIdle != null)
            {
                fatIdle.SetActive(false);
            }

            // 启用 blamingFat 子物体
            if (blamingFat != null)
            {
                blamingFat.SetActive(true);
            }

            if (bubbleSpawner != null)
            {
                bubbleSpawner.enabled = true;
            }

            // AlertTimer is already running at this point; whichever of the two ends first starts the
            // flee, and ExitScene starts it only once.
            StartCoroutine(ExitAfterAlert());
        }
    }

    IEnumerator AlertTimer()
    {
        isAlertTimerStarted = true;
        yield return new WaitForSeconds(alertDuration);
        isAlertTimerStarted = false;
        ExitScene();
    }

    IEnumerator ExitAfterAlert()
    {
        yield return new WaitForSeconds(alertDuration);
        ExitScene();
    }

    void ExitScene()
    {
        if (!isExiting)
        {
            StartCoroutine(MoveToTargetAndExit());
        }
    }

    IEnumerator MoveToTargetAndExit()
    {
        // Setting isExiting before the first yield makes ExitScene ignore any later call, and
        // stops Update from running base NPC logic during the escape.
        isExiting = true;
        float moveDuration = 3f; // 3 秒直线移动
        float timeElapsed = 0f;

        moveSpeed = 3f;
        Vector3 startPos = transform.position;

        // 计算方向向量
        Vector3 direction = -(targetPosition.position - startPos).normalized;

        Debug.Log("开始逃跑");

        // **翻转图片**
        Transform parent = transform.parent; // 获取父级
        Vector3 scale = parent.localScale;
        scale.x = -1f; // 让父级对象翻转
        parent.localScale = scale;

        // 直线移动 3 秒
        while (timeElapsed < moveDuration)
        {
            transform.position += direction * moveSpeed * Time.deltaTime;
            timeElapsed += Time.deltaTime;
            yield return null;
        }

        Debug.Log("酒鬼逃跑完毕，销毁酒鬼！");
        Destroy(transform.parent.gameObject); // 销毁整个对象
    }
}
