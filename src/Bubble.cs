/*
 * Base behaviour for every bubble type: it steers toward the scene object named TargetPosition
 * with a jittering random offset, and either reaches the player or is burst by a hit. Start finds
 * the target and PlayerStats, then lets the subclass set type, velocity and score, so those values
 * replace any Inspector settings. OnReachTarget adds fatigue, flashes and shakes, then removes the
 * bubble at once. Burst adds a combo hit, popup, sound and score, then destroys the hidden object
 * five seconds later.
 */
using UnityEngine;

public abstract class Bubble : MonoBehaviour
{
    public enum BubbleType { Small, Medium, Big, Tricky, Beer, Dirty, Nose, Other }
    public BubbleType bubbleType;
    public GameObject burstEffectPrefab; // 泡泡爆裂效果预制体
    public GameObject scorePopupPrefab; // 得分跳字预制体

    public float fatigueValue; // 每个泡泡的疲劳值
    public int scoreValue; // 泡泡足够疲劳时的加分值

    // 设置不同类型泡泡的速度、疲劳值和分数
    protected abstract void SetBubbleType();
    
    /// <summary>
    /// Only its magnitude is used as the speed; its direction is ignored.
    /// </summary>
    public Vector2 velocity = new Vector2(1f, 1f);
    protected Vector2 targetPosition = Vector2.zero;
    public float targetThreshold = 0.1f; // 到达目标的距离阈值

    // 随机运动方向和频率
    public float randomMovementRange = 0.5f; // 随机运动幅度
    public float randomChangeInterval = 1f; // 随机方向改变的间隔
    /// <summary>
    /// Accumulates time until randomChangeInterval, then a new random offset is drawn.
    /// </summary>
    private float randomTimer;
    private Vector2 randomMovementDirection;

    // 引用 PlayerStats 脚本
    private PlayerStats playerStats;

    protected virtual void Start()
    {
        // 查找 PlayerStats 脚本
        playerStats = FindObjectOfType<PlayerStats>();

        // 初始化随机运动方向
        randomMovementDirection = new Vector2(Random.Range(-randomMovementRange, randomMovementRange), 
                                              Random.Range(-randomMovementRange, randomMovementRange));

        // 查找目标位置
        GameObject targetPosObj = GameObject.Find("TargetPosition");
        if (targetPosObj != null)
        {
            targetPosition = targetPosObj.transform.position;
        }
        else
        {
            Debug.LogWarning("No object named 'TargetPosition' found in the scene!");
        }

        // 设置泡泡类型（由子类实现）
        SetBubbleType();
    }
    protected virtual void FixedUpdate()
    {
        // Time.deltaTime read during FixedUpdate is the fixed physics step length.
        MoveBubble();
    }

    /// <summary>
    /// The random offset is added whole on every step, not scaled by time. With velocity (4,4) the
    /// speed is about 5.66, so at a 0.02 s step the pull toward the target is about 0.11 units,
    /// while the offset can reach 0.5 on each axis.
    /// </summary>
    protected void MoveBubble()
    {
        // 检查速度和目标位置是否有效
        if (targetPosition != Vector2.zero && velocity != Vector2.zero)
        {
            // 更新随机运动方向
            randomTimer += Time.deltaTime;
            if (randomTimer >= randomChangeInterval)
            {
                randomTimer = 0;
                randomMovementDirection = new Vector2(Random.Range(-randomMovementRange, randomMovementRange),
                                                      Random.Range(-randomMovementRange, randomMovementRange));
            }

            // 计算目标方向
            Vector2 direction = (targetPosition - (Vector2)transform.position).normalized;

            // 增强随机运动的影响
            Vector2 movement = direction * velocity.magnitude * Time.deltaTime + randomMovementDirection;

            // 移动泡泡
            transform.position += new Vector3(movement.x, movement.y, 0f);

            // 检查是否已经接近目标
            if (Vector2.Distance(transform.position, targetPosition) <= targetThreshold)
            {
                OnReachTarget();
            }
        }
        else
        {
            // A target of exactly (0,0) counts as unset, so a TargetPosition at the origin stops
            // all movement and logs this warning every step.
            Debug.LogWarning($"Velocity or target position not set correctly! Velocity: {velocity}, Target: {targetPosition}");
        }
    }


    // 当泡泡到达目标时的处理逻辑
    protected virtual void OnReachTarget()
    {
        // Adds a fixed 5 fatigue whatever the bubble type, and needs a PlayerStats to have been
        // found in Start.
        playerStats.IncreaseFatigue(5f);
        PlayerFlashWhiteEffect.Instance.FlashWhite();
        WindowEffectController.Instance.IntenseShake();

        GameObject burstEffect = null;

        if (burstEffectPrefab != null)
        {
            // 生成泡泡爆裂效果
            burstEffect = Instantiate(burstEffectPrefab, transform.position, transform.rotation);
        }
        else
        {
            Debug.LogWarning("未设置泡泡爆裂效果预制体");
        }

        // 泡泡消失
        gameObject.SetActive(false);
        Destroy(burstEffect, 5f); // 爆裂效果的自动销毁
        // Destroyed immediately, unlike Burst, which waits five seconds.
        Destroy(gameObject); // 泡泡的销毁
    }

    // 被玩家击中时的处理逻辑
    public virtual void Burst()
    {
        WindowEffectController.Instance.TriggerEffects();
        ComboController.Instance.HitSuccess();

        if (scorePopupPrefab != null)
        {
            Instantiate(scorePopupPrefab, transform.position, Quaternion.identity);
        }
        else
        {
            Debug.LogWarning("未设置得分跳字预制体");
        }


        AudioManager.PlayAudio(AudioNames.BubbleBurst, false);

        // 增加分数
        if (GameManager.Instance != null)
        {
            // Adds the raw scoreValue that the subclass set in SetBubbleType, such as 10 for
            // SmallBubble.
            GameManager.Instance.AddScore(scoreValue);
            Debug.Log($"增加分数: {scoreValue}");
        }
        else
        {
            Debug.LogError("GameManager实例未找到!");
        }

        GameObject burstEffect = null; // 新建对象引用变量

        if (burstEffectPrefab != null)
        {
            // 生成泡泡爆裂效果
            burstEffect = Instantiate(burstEffectPrefab, transform.position, transform.rotation); // 新建对象引用初始化
        }
        else
        {
            Debug.LogWarning("未设置泡泡爆裂效果预制体");
        }

        // 泡泡消失
        gameObject.SetActive(false);
        Destroy(burstEffect, 5f); // 爆裂效果的自动销毁
        // The object is already inactive, so it neither moves nor collides during the five-second
        // wait.
        Destroy(gameObject, 5f); // 泡泡的销毁
    }

    // 设置目标位置
    public void SetTargetPosition(Vector2 newTargetPosition)
    {
        targetPosition = newTargetPosition;
    }
   
}
