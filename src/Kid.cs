/*
 * Drives a child NPC that, after an optional start delay, walks its parent object straight toward
 * a scene object named TargetPosition. It laughs at random 20 to 30 second gaps and every 15 to 30
 * seconds may sneeze out one nose bubble. Burst switches it into a one-way fleeing state: hasBurst
 * stops Update's movement and laughter, a coroutine runs it away from the target for three
 * seconds, and then its parent object is destroyed. Update replaces NPC.Update without calling it,
 * and MoveNPC replaces the base version, so the base lifetime timer and waypoint patrol do not
 * drive this class.
 */
using UnityEngine;
using System.Collections;

public class Kid : NPC
{
    private Transform targetPosition; // 用于存储目标位置
    /// <summary>
    /// Set once by Burst and never cleared; it gates both Update's movement and laughter and any
    /// repeated Burst call.
    /// </summary>
    private bool hasBurst = false; // 状态跟踪
    private HitAnimationController hitAnimationController;
    public GameObject noseBubblePrefab;
    private GameObject runnynose_0;
    private float minInterval = 15f;
    private float maxInterval = 30f;
    private float nextLaughTime = 0f;
    private float laughMinInterval = 20f;
    private float laughMaxInterval = 30f;

    [Header("移动延迟设置")]
    [Tooltip("小孩开始移动前的延迟时间（秒）")]
    [SerializeField] private float moveDelay; // 小孩延迟移动的时间
    /// <summary>
    /// Absolute time at which walking may begin, set in Start as Time.time plus moveDelay; e.g.
    /// Start at 1.0 s with moveDelay 3 lets MoveNPC run from 4.0 s.
    /// </summary>
    private float moveStartTime = 0f; // 记录移动开始的时间

    /// <summary>
    /// Lookups that fail only log an error and leave the field null; the nose-bubble loop and the
    /// laugh schedule start regardless.
    /// </summary>
    protected override void Start()
    {
        // 寻找 HitAnimationController
        hitAnimationController = FindObjectOfType<HitAnimationController>();

        // 调用基类的Start方法
        base.Start();

        // 查找名为 "TargetPosition" 的物体
        GameObject targetObject = GameObject.Find("TargetPosition");
        if (targetObject != null)
        {
            targetPosition = targetObject.transform;
            Debug.Log($"目标位置已找到: {targetPosition.position}");
        }
        else
        {
            Debug.LogError("没有找到名为 'TargetPosition' 的物体！");
        }

        runnynose_0 = transform.Find("runnynose_0")?.gameObject;
        if (runnynose_0 == null)
        {
            Debug.LogError("没有找到名为 'runnynose_0' 的子物体！");
        }
        // The bubble loop keeps running after Burst until the parent, and this object with it, is
        // destroyed.
        StartCoroutine(GenerateNoseBubblePeriodically());

        // 初始化下一次笑声的时间
        ScheduleNextLaugh();

        // 初始化移动开始时间
        moveStartTime = Time.time + moveDelay;
    }

    protected override void Update()
    {
        if (!hasBurst) // 只有未被戳爆时移动
        {
            // 延迟移动
            if (Time.time >= moveStartTime)
            {
                MoveNPC(); // 调用基类的 MoveNPC 方法
            }

            // 检查是否达到笑声播放时间
            if (Time.time >= nextLaughTime)
            {
                AudioManager.PlayAudio(AudioNames.KidLaugh, false); // 播放邪恶的笑声
                ScheduleNextLaugh(); // 安排下一个笑声的时间
            }
        }
    }

    private void ScheduleNextLaugh()
    {
        // Picks a gap between 20 and 30 seconds; e.g. at Time.time 5 with a roll of 24 the next
        // laugh is due at 29.
        float randomInterval = Random.Range(laughMinInterval, laughMaxInterval);
        nextLaughTime = Time.time + randomInterval;
    }

    protected override void MoveNPC()
    {
        // 移动到目标位置
        Vector3 newPosition = Vector3.MoveTowards(transform.position, targetPosition.position, moveSpeed * Time.deltaTime);
        // Steps from this object's own world position but writes the result to the parent, which
        // carries the whole NPC; there is no arrival check or waypoint switching, so on reaching
        // the target it simply stays there.
        transform.parent.position = newPosition;
    }

    // 被戳时播放哭闹动画并逃走
    public override void Burst()
    {
        if (hasBurst) return; // 防止重复戳破

        base.Burst(); // 调用基类的 Burst 方法

        hasBurst = true;
        Debug.Log("小孩被戳哭了！");
        // 增加 Kid 计数
        if (GameManager.Instance != null)
        {
            GameManager.Instance.AddKidCount();
        }

        // 背离目标位置逃跑
        if (targetPosition != null)
        {
            StartCoroutine(MoveToTargetAndExit());
        }
        else
        {
            Debug.LogError("目标位置未找到，无法逃跑！");
        }
    }

    private IEnumerator MoveToTargetAndExit()
    {
        float moveDuration = 3f; // 设置移动持续时间为3秒
        float timeElapsed = 0f;

        moveSpeed = 3f;
        Vector3 startPosition = transform.position;
        // Unit vector pointing from the target back through the start point; e.g. start (0,0,0)
        // and target (4,0,0) give (-1,0,0), and three seconds at speed 3 carry the child about 9
        // units that way.
        Vector3 direction = -(targetPosition.position - startPosition).normalized; // 方向背离目标位置
        AudioManager.PlayAudio(AudioNames.Cry, false);

        Debug.Log("开始逃跑");
        // 逃跑过程中反转角色方向
        Transform parentTransform = transform.parent;
        Vector3 localScale = parentTransform.localScale;
        // Sets the parent's x scale to exactly -1 rather than toggling it as Flip does, so the
        // facing is the same whatever it was before.
        localScale.x = -1;
        parentTransform.localScale = localScale;

        // 在3秒内移动
        while (timeElapsed < moveDuration)
        {
            // Moves this object itself, not its parent, on each frame of the flee.
            transform.position += direction * moveSpeed * Time.deltaTime;
            timeElapsed += Time.deltaTime;
            yield return null; // 等待下一帧
        }

        Debug.Log("小孩逃跑完毕，销毁小孩！");
        // Destroying the parent removes this child and stops its coroutines, including the
        // nose-bubble loop.
        Destroy(transform.parent.gameObject);
    }

    private IEnumerator GenerateNoseBubblePeriodically()
    {
        while (true)
        {
            // 随机间隔时间
            float randomInterval = Random.Range(minInterval, maxInterval);
            yield return new WaitForSeconds(randomInterval);

            // 检查场景中是否已经存在 NoseBubble
            if (GameObject.FindGameObjectsWithTag("NoseBubble").Length > 0)
            {
                Debug.Log("场景中已存在一个 NoseBubble，跳过生成。");
                continue;
            }

            // 激活鼻涕子物体
            if (runnynose_0 != null)
            {
                // If runnynose_0 was not found, no bubble is ever spawned, because the whole
                // sneeze sequence sits inside this check.
                runnynose_0.SetActive(true);
                // 延迟两秒
                yield return new WaitForSeconds(2f); // 先等待2秒
                AudioManager.PlayAudio(AudioNames.Sneeze, false);

                // 生成泡泡
                if (noseBubblePrefab != null)
                {
                    // Spawned at the origin, then moved to the kid's position and tagged so the
                    // check in later rounds sees it.
                    GameObject noseBubble = Instantiate(noseBubblePrefab, Vector2.zero, Quaternion.identity);
                    noseBubble.transform.position = transform.position; // 泡泡位置设为小孩位置
                    noseBubble.tag = "NoseBubble"; // 设置标签

                    Debug.Log("生成了一个 NoseBubble！");
                }

                // 禁用鼻涕子物体
                runnynose_0.SetActive(false);
            }
        }
    }
}
