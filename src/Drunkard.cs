/*
 * A drunk NPC that runs the base NPC behavior and plays a burp sound every 5 seconds until it is
 * burst. A burst stops both, flips the sprite's parent, walks it straight away from the scene
 * object named "TargetPosition" for 3 seconds, and then destroys the parent object.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class Drunkard : NPC
{
    private Transform targetPosition; // 目标位置
    private bool hasBurst; // 是否已被戳破
    private HitAnimationController hitAnimationController;
    private float burpTimer; // 计时器
    
    protected override void Start()
    {
        hitAnimationController = FindObjectOfType<HitAnimationController>();
        base.Start();

        // 获取目标位置对象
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
    }

    /// <summary>
    /// Base NPC updating and the burp timer both stop once hasBurst is set, so after a burst only
    /// the escape coroutine moves the drunk.
    /// </summary>
    protected override void Update()
    {
        // 如果没有被戳破，每 5 秒打嗝一次
        if (!hasBurst)
        {
            base.Update();
            burpTimer += Time.deltaTime;
            // The timer resets to zero rather than subtracting 5, so any overshoot past 5 seconds
            // is dropped.
            if (burpTimer >= 5f)
            {
                         AudioManager.PlayAudio(AudioNames.Burp,false);
                burpTimer = 0f; // 重置计时器
            }
        }
    }

    public override void Burst()
    {
        // Repeated bursts return here, so at most one escape coroutine is ever started.
        if (hasBurst)
        {
            return;
        }

        hasBurst = true;
        Debug.Log("酒鬼被戳破了，开始逃跑！");

        if (targetPosition != null)
        {
            StartCoroutine(MoveToTargetAndExit());
        }
        else
        {
            Debug.LogError("目标位置未找到，无法逃跑！");
        }
    }

    IEnumerator MoveToTargetAndExit()
    {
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
            // direction points from the target back toward the start, so the drunk moves away from
            // TargetPosition; at speed 3 for 3 seconds it covers about 9 units.
            transform.position += direction * moveSpeed * Time.deltaTime;
            timeElapsed += Time.deltaTime;
            yield return null;
        }

        Debug.Log("酒鬼逃跑完毕，销毁酒鬼！");
        Destroy(transform.parent.gameObject);
    }
}
