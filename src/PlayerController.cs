/*
 * Turns a core transform among three fixed facings from W/A/D or arrow keys, and fires one attack
 * each time a held direction reaches its facing. An attack looks for colliders on the bubble layer
 * inside a circle and a cone around the facing, then strikes the nearest ones, up to the evolution
 * level, one after another with an arm stretch-and-retract animation. When nothing is found, it
 * plays a miss lunge, slows rotation for a while, resets evolution, fades a miss indicator,
 * reports the miss and resets the combo. While a struggle started from outside is active, Update
 * skips rotation and attacks and only counts alternating key presses against a required total. The
 * flags isAttacking and isPerformingAttackAnimation and the stored coroutine handle keep the
 * attack coroutines from overlapping.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Besides its serialized references, it looks up PlayerStats and HandEvolutionManager on its own
/// GameObject and HandController on the hand, and treats each one as optional.
/// </summary>
public class PlayerController : MonoBehaviour
{
    [Header("引用设置")]
    [Tooltip("手臂的Transform组件")]
    [SerializeField] private Transform handTransform;
    /// <summary>
    /// This is the only reference Start validates; rotation, facing and the attack lunge are all
    /// read from and written to it.
    /// </summary>
    [SerializeField] private Transform coreTransform;  // 核心部分
    /// <summary>
    /// Stretched along local Y during an attack so its length follows the hand; the scaling steps
    /// check it for null.
    /// </summary>
    [SerializeField] private Transform armTransform;   // 手臂部分
    /// <summary>
    /// Only its local rotation is recorded at Start.
    /// </summary>
    [SerializeField] private Transform sleeveTransform; // 袖子部分
    
    [Header("旋转设置")]
    [Tooltip("角色旋转的速度（度/秒）")]
    [SerializeField] private float rotationSpeed = 180f;
    [Tooltip("旋转平滑过渡时间（秒）")]
    [Range(0.01f, 1f)]
    [SerializeField] private float smoothTime = 0.1f;
    
    [Header("攻击设置")]
    [Tooltip("攻击的最大距离")]
    [Range(1f, 10f)]
    [SerializeField] private float attackRange = 5f;
    [Tooltip("攻击的角度范围（度）")]
    [Range(0f, 180f)]
    [SerializeField] private float attackAngleRange = 60f;
    [Tooltip("攻击动作的总持续时间（秒）")]
    [Range(0.1f, 1f)]
    [SerializeField] private float attackDuration = 0.3f;
    
    [Header("Debuff设置")]
    [Tooltip("未命中时的减速时长（秒）")]
    [Range(0.5f, 3f)]
    [SerializeField] private float debuffDuration = 1.5f;
    [Tooltip("减速效果的强度（速度倍数）")]
    [Range(0.1f, 0.9f)]
    [SerializeField] private float debuffSlowFactor = 0.5f;
    
    [Header("攻击动画设置")]
    [Tooltip("手臂伸展时间占总攻击时间的比例")]
    [Range(0.1f, 0.5f)]
    [SerializeField] private float extendTimeRatio = 0.3f;
    [Tooltip("手臂最大伸展距离")]
    [Range(0.05f, 30f)]
    [SerializeField] private float maxExtendDistance = 1.5f;
    
    [Header("检测设置")]
    [Tooltip("气泡所在的Layer")]
    [SerializeField] private LayerMask bubbleLayer;
    
    [Header("空戳指示设置")]
    [Tooltip("空戳指示物体")]
    [SerializeField] private GameObject missIndicator;
    [Tooltip("指示物体显示时长（秒）")]
    [Range(0.1f, 2f)]
    [SerializeField] private float missIndicatorDuration = 0.5f;

    [Header("挣脱提示UI")]
    [SerializeField] private GameObject upKeyImage;      // W键提示
    [SerializeField] private GameObject leftKeyImage;    // A键提示
    [SerializeField] private GameObject rightKeyImage;   // D键提示
    
    [Header("挣脱状态UI")]
    [SerializeField] private GameObject struggleEffect1; // 挣脱效果1
    [SerializeField] private GameObject struggleEffect2; // 挣脱效果2

    /// <summary>
    /// Alphas read in Start. SetKeyImageState uses them as the dimmed value, not as a hide value.
    /// </summary>
    private float upKeyOriginalAlpha;    // W键原始透明度
    private float leftKeyOriginalAlpha;  // A键原始透明度
    private float rightKeyOriginalAlpha; // D键原始透明度
    /// <summary>
    /// Looked up in Start; any of them may be null, and SetKeyImageState then changes only opacity.
    /// </summary>
    private Animator upKeyAnimator;      // W键动画组件
    private Animator leftKeyAnimator;    // A键动画组件
    private Animator rightKeyAnimator;   // D键动画组件

    // 旋转角度定义
    private const float UP_ANGLE = 0f;      // 上
    private const float LEFT_ANGLE = 120f;  // 左
    private const float RIGHT_ANGLE = 240f; // 右
    
    /// <summary>
    /// Carried from frame to frame. SmoothDampAngle both reads and updates it, so resetting it
    /// mid-turn makes the turn restart from rest.
    /// </summary>
    private float currentRotationVelocity; // 用于SmoothDamp的速度参数
    /// <summary>
    /// Also the angle ResetArmTransform snaps the core back to when an attack is cut short.
    /// </summary>
    private float targetRotation;          // 目标旋转角度
    
    /// <summary>
    /// TryAttack returns at once while this is set. The single-attack and sequence coroutines both
    /// set it, and PerformAttack clears it when its animation ends.
    /// </summary>
    private bool isAttacking = false;     // 是否正在攻击
    
    /// <summary>
    /// Only the position is read again, by ResetArmTransform; the scale and rotation are recorded
    /// and not used again.
    /// </summary>
    private Vector3 handOriginalScale;    // 手部原始缩放值
    private Vector3 handOriginalPosition; // 手部原始位置
    private Quaternion handOriginalRotation; // 手部原始旋转
    
    /// <summary>
    /// Only the attack check after a rotation step compares against this. Because it starts at 0,
    /// equal to UP_ANGLE, that check cannot fire toward up until another direction has been
    /// attacked.
    /// </summary>
    private float lastAttackAngle;        // 记录上次攻击的角度
    
    /// <summary>
    /// Set and cleared only through ApplyDebuff and RemoveDebuff, which keeps rotationSpeed in step
    /// with it.
    /// </summary>
    private bool isDebuffed = false;      // 是否处于debuff状态
    private float originalRotationSpeed;   // 保存原始旋转速度
    private float debuffEndTime;          // debuff结束时间
    
    // 手臂原始状态
    private Vector3 armOriginalScale;    // 手臂原始缩放值
    private Vector3 armOriginalPosition; // 手臂原始位置
    private Quaternion armOriginalRotation; // 手臂原始旋转
    /// <summary>
    /// Recorded only when a sleeve is assigned and not read again.
    /// </summary>
    private Quaternion sleeveOriginalRotation; // 袖子原始旋转
    
    /// <summary>
    /// Handle of the most recent attack coroutine, stopped by TryAttack and OnDestroy.
    /// PerformAttack sets it to null when it finishes normally.
    /// </summary>
    private Coroutine currentAttackCoroutine = null;
    /// <summary>
    /// Keyed by renderer. Each entry is written once, the first time that renderer is seen, so
    /// overlapping fades keep the true base alpha.
    /// </summary>
    private Dictionary<SpriteRenderer, float> missIndicatorAlphas = new Dictionary<SpriteRenderer, float>(); // 空戳指示物体的原始不透明度
    /// <summary>
    /// Makes PerformAttack exit at once if another animation is running, and gates
    /// ResetArmTransform so it only resets while an animation is active.
    /// </summary>
    private bool isPerformingAttackAnimation = false;
    
    /// <summary>
    /// While true, Update calls only the debuff check and HandleStruggle.
    /// </summary>
    private bool isStruggling = false;           // 是否处于挣脱状态
    /// <summary>
    /// Only W, A and D define a press sequence; any other key enters the state with no branch to
    /// advance it.
    /// </summary>
    private KeyCode struggleStartKey;            // 开始挣脱的按键
    /// <summary>
    /// Counts correct presses after the start key; the start key itself is not counted.
    /// </summary>
    private int currentKeyPressCount = 0;        // 当前交替按键次数
    /// <summary>
    /// At most one of these three waiting flags is set at a time; it names the only key whose press
    /// counts next.
    /// </summary>
    private bool isWaitingForLeftKey = false;    // 是否等待左键
    private bool isWaitingForRightKey = false;   // 是否等待右键
    private bool isWaitingForUpKey = false;      // 是否等待上键
    /// <summary>
    /// Increases once per animation that actually runs and chooses the sound: odd and even counts
    /// alternate between two clips.
    /// </summary>
    private int attackCount = 0; // 攻击计数器
    /// <summary>
    /// Cleared after an attack and set again only in a frame with no direction key held, so holding
    /// a key yields one attack until it is released.
    /// </summary>
    private bool canAttackAtCurrentAngle = true;  // 攻击标记
    /// <summary>
    /// With 8 and start key W, the accepted presses are A D A D A D A D, after which the struggle
    /// ends.
    /// </summary>
    private int requiredAlternateKeyPresses = 8; // 需要的交替按键次数
    
    /// <summary>
    /// The order matters: the core is validated first because everything below depends on it, and
    /// the original poses are recorded before any attack can change them.
    /// </summary>
    private void Start()
    {
        if (coreTransform == null)
        {
            Debug.LogError("错误：Core Transform 未设置！请在 Inspector 中为 PlayerController 组件设置核心的 Transform 引用。");
            // Disabling the component also stops Update, so rotation and attacks never run without
            // a core.
            enabled = false; // 禁用脚本运行，直到设置正确
            return;
        }
        
        // 初始化时确保朝上
        targetRotation = UP_ANGLE;
        // Snaps the core to up immediately so the first frames do not smooth over from the scene's
        // own rotation.
        coreTransform.rotation = Quaternion.Euler(0f, 0f, targetRotation);
        
        // 保存手部原始缩放值
        handOriginalScale = handTransform.localScale;
        handOriginalPosition = handTransform.localPosition;
        handOriginalRotation = handTransform.localRotation;
        
        // 保存原始旋转速度
        originalRotationSpeed = rotationSpeed;
        
        // 保存手臂的原始状态
        if (armTransform != null)
        {
            armOriginalScale = armTransform.localScale;
            armOriginalPosition = armTransform.localPosition;
            armOriginalRotation = armTransform.localRotation;
        }
        
        if (sleeveTransform != null)
        {
            sleeveOriginalRotation = sleeveTransform.localRotation;
        }

        // 初始化方向提示图片
        if (upKeyImage == null)
        {
            Debug.LogError("W键提示图片未设置！");
        }
        if (leftKeyImage == null)
        {
            Debug.LogError("A键提示图片未设置！");
        }
        if (rightKeyImage == null)
        {
            Debug.LogError("D键提示图片未设置！");
        }

        // 初始化图片状态
        if (upKeyImage != null)
        {
            // The prompts stay active from the start and are dimmed rather than hidden when not in
            // use.
            upKeyImage.SetActive(true);  // 确保物体激活
            upKeyAnimator = upKeyImage.GetComponent<Animator>();
            if (upKeyAnimator == null)
            {
                Debug.LogWarning("W键提示图片缺少Animator组件");
            }
            
            SpriteRenderer upSprite = upKeyImage.GetComponent<SpriteRenderer>();
            if (upSprite != null)
            {
                // This starting alpha is the dimmed look SetKeyImageState returns the prompt to.
                upKeyOriginalAlpha = upSprite.color.a;
            }
            else
            {
                Debug.LogError("W键提示图片缺少SpriteRenderer组件");
            }
        }
        
        if (leftKeyImage != null)
        {
            leftKeyImage.SetActive(true);  // 确保物体激活
            leftKeyAnimator = leftKeyImage.GetComponent<Animator>();
            
            SpriteRenderer leftSprite = leftKeyImage.GetComponent<SpriteRenderer>();
            if (leftSprite != null)
            {
                // Stays 0 when the renderer is missing, though SetKeyImageState then logs an error
                // and skips opacity anyway.
                leftKeyOriginalAlpha = leftSprite.color.a;
            }
        }

        if (rightKeyImage != null)
        {
            rightKeyImage.SetActive(true);  // 确保物体激活
            rightKeyAnimator = rightKeyImage.GetComponent<Animator>();
            
            SpriteRenderer rightSprite = rightKeyImage.GetComponent<SpriteRenderer>();
            if (rightSprite != null)
            {
                rightKeyOriginalAlpha = rightSprite.color.a;
            }
        }
    }

    /// <summary>
    /// The debuff timer is checked before the struggle branch, so a slowdown can run out while the
    /// player is struggling.
    /// </summary>
    private void Update()
    {
        // 更新debuff状态
        UpdateDebuffStatus();

        // 如果处于挣脱状态，只处理挣脱逻辑，不处理其他功能
        if (isStruggling)
        {
            // Returning here freezes rotation and attack handling until EndStruggleState clears
            // the flag.
            HandleStruggle();
            return;
        }

        // 处理旋转和攻击（仅在非挣脱状态下）
        HandleRotation();
    }
    
    /// <summary>
    /// Uses game time, so pausing Time.timeScale also pauses the countdown.
    /// </summary>
    private void UpdateDebuffStatus()
    {
        if (isDebuffed && Time.time >= debuffEndTime)
        {
            RemoveDebuff();
        }
    }
    
    /// <summary>
    /// Does nothing while already debuffed, so the end time is set by the first miss only.
    /// </summary>
    private void ApplyDebuff()
    {
        if (!isDebuffed)
        {
            Debug.Log("触发减速Debuff！");
            isDebuffed = true;
            // 只在Debuff激活时修改旋转速度
            rotationSpeed = originalRotationSpeed * debuffSlowFactor;
            debuffEndTime = Time.time + debuffDuration;
        }
    }
    
    /// <summary>
    /// Restores the stored base speed at once; the smoothing velocity is left as it is.
    /// </summary>
    private void RemoveDebuff()
    {
        if (isDebuffed)
        {
            Debug.Log("Debuff结束，恢复正常速度");
            isDebuffed = false;
            // Debuff结束时立即恢复正常速度
            rotationSpeed = originalRotationSpeed;
        }
    }
    
    /// <summary>
    /// Tints this object's own SpriteRenderer gray for debuffDuration and then restores the colour
    /// it read at the start; it does nothing without a renderer.
    /// </summary>
    private IEnumerator DebuffVisualEffect()
    {
        // 改变角色颜色表示debuff状态
        SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            Color originalColor = spriteRenderer.color;
            spriteRenderer.color = Color.gray;
            
            yield return new WaitForSeconds(debuffDuration);
            
            spriteRenderer.color = originalColor;
        }
    }

    /// <summary>
    /// Key priority is A, then D, then W, so holding two keys picks the earlier one. A held key
    /// either attacks once at its facing or turns the core one smoothed step toward it.
    /// </summary>
    private void HandleRotation()
    {
        // 检测是否有旋转输入
        bool hasRotationInput = false;
        // With no key held, the target stays at the last chosen facing, so the core keeps settling
        // there.
        float newTargetRotation = targetRotation;

        // 检测键盘输入
        if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
        {
            newTargetRotation = LEFT_ANGLE;
            hasRotationInput = true;
        }
        else if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
        {
            newTargetRotation = RIGHT_ANGLE;
            hasRotationInput = true;
        }
        else if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow))
        {
            newTargetRotation = UP_ANGLE;
            hasRotationInput = true;
        }

        // 检查是否已经到达目标角度
        bool hasReachedTarget = Mathf.Abs(Mathf.DeltaAngle(coreTransform.eulerAngles.z, newTargetRotation)) < 5f;

        // 如果已经到达目标角度且有输入，只在未攻击过的情况下触发攻击
        if (hasRotationInput && hasReachedTarget)
        {
            // 只有当还没有在这个角度攻击过时才触发
            if (canAttackAtCurrentAngle)
            {
                TryAttack();
                lastAttackAngle = newTargetRotation;
                
                // 标记当前角度已经攻击过
                canAttackAtCurrentAngle = false;
            }
            // Returning here also skips the flag reset at the end, so the flag stays cleared for
            // as long as the key is held.
            return;
        }

        // Only a frame that still has to turn writes the target, so the field records the last
        // facing the core was sent toward.
        targetRotation = newTargetRotation;

        // 使用 SmoothDampAngle 实现更平滑的旋转过渡到目标角度
        float newAngle = Mathf.SmoothDampAngle(
            coreTransform.eulerAngles.z,    // 当前角度
            targetRotation,                  // 目标角度
            ref currentRotationVelocity,     // 当前旋转速度
            smoothTime,                      // 平滑时间
            rotationSpeed                    // 最大旋转速度
        );

        // 应用旋转
        coreTransform.rotation = Quaternion.Euler(0, 0, newAngle);

        // 只在有输入且没有在攻击状态时，才处理自动攻击逻辑
        if (hasRotationInput && !isAttacking)
        {
            // Tests the angle produced by this frame's step, so an attack can fire in the same
            // frame the core arrives, without waiting for the next frame.
            float angleDifference = Mathf.DeltaAngle(newAngle, targetRotation);
            if (Mathf.Abs(angleDifference) < 5f)
            {
                // Unlike the branch above, this one also requires the facing to differ from the
                // last attacked one by more than 5 degrees.
                bool isNewAngle = Mathf.Abs(Mathf.DeltaAngle(lastAttackAngle, targetRotation)) > 5f;
                if (canAttackAtCurrentAngle && isNewAngle)
                {
                    TryAttack();
                    lastAttackAngle = targetRotation;
                    
                    // 标记当前角度已经攻击过
                    canAttackAtCurrentAngle = false;
                }
            }
        }
        
        // 如果没有输入，才重置攻击标记
        if (!hasRotationInput)
        {
            // Releasing every direction key re-arms the attack; pressing the same direction again
            // from rest then goes through the early branch above.
            canAttackAtCurrentAngle = true;
        }
    }

    /// <summary>
    /// Collects candidates, sorts them by distance and either starts a hit sequence or runs the
    /// full miss response. Nothing happens while an attack or a struggle is in progress.
    /// </summary>
    private void TryAttack()
    {
        if (isAttacking || isStruggling) return;

        // May be null; both the hit and the miss notifications check it first.
        PlayerStats playerStats = GetComponent<PlayerStats>();
        
        // 获取当前进化等级
        HandEvolutionManager evolutionManager = GetComponent<HandEvolutionManager>();
        // Without an evolution manager the level is taken as 1, so only the nearest target is
        // struck.
        int currentEvolutionLevel = evolutionManager != null ? evolutionManager.GetCurrentEvolutionLevel() : 1;
        
        Debug.Log($"当前进化等级: {currentEvolutionLevel}");

        // 获取当前朝向的攻击方向
        float currentAngle = coreTransform.eulerAngles.z;
        
        // 使用OverlapCircle获取范围内的多个碰撞体
        Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position, attackRange, bubbleLayer);
        
        // 存储有效的攻击目标
        List<GameObject> validTargets = new List<GameObject>();

        // Each collider's bearing is measured from world up, counter-clockwise, and wrapped to
        // 0–360 to match the core's Z angle. With the core at 120, a collider straight to the left
        // has bearing 90, a difference of 30, which passes a 60-degree cone.
        foreach (Collider2D collider in colliders)
        {
            // 计算碰撞体相对于角色的方向
            Vector2 directionToCollider = (collider.transform.position - transform.position).normalized;
            
            // 计算碰撞体相对于角色的角度
            float angleToCollider = Vector2.SignedAngle(Vector2.up, directionToCollider);
            
            // 确保角度在0-360范围内
            if (angleToCollider < 0)
                angleToCollider += 360f;

            // 在角色角度和碰撞体角度之间插值
            float angleDifference = Mathf.Abs(Mathf.DeltaAngle(currentAngle, angleToCollider));

            // 检查是否在攻击角度范围内
            if (angleDifference <= attackAngleRange / 2f)
            {
                // A collider counts once even if it is only partly inside the cone, because only
                // its transform position is tested.
                validTargets.Add(collider.gameObject);
            }
        }

        // 按距离排序
        validTargets.Sort((a, b) => 
        {
            // Distances are recomputed on each comparison, and the order is nearest first, so the
            // closest bubbles are struck first.
            float distA = Vector2.Distance(transform.position, a.transform.position);
            float distB = Vector2.Distance(transform.position, b.transform.position);
            return distA.CompareTo(distB);
        });

        // 计算本次可以攻击的气泡数量
        int maxAttackCount = currentEvolutionLevel;  // 最大可攻击次数等于进化等级
        // Level 3 with five candidates gives 3 hits; level 3 with one candidate gives 1.
        int actualAttackCount = Mathf.Min(validTargets.Count, maxAttackCount); // 实际攻击数量
        
        Debug.Log($"当前进化等级: {currentEvolutionLevel}, 可攻击次数: {maxAttackCount}, 实际目标数: {actualAttackCount}");

        // At least one candidate means a hit sequence; none means the miss path below.
        if (actualAttackCount > 0)
        {
            // A coroutine still referenced here is stopped and the arm put back to its rest pose
            // before the new sequence begins.
            if (currentAttackCoroutine != null)
            {
                StopCoroutine(currentAttackCoroutine);
                ResetArmTransform();
            }
            
            // The sorted list is passed as it is; the positions are read again as each hit starts,
            // so a moving bubble is aimed at where it is then.
            currentAttackCoroutine = StartCoroutine(PerformSequentialAttacks(validTargets, actualAttackCount, playerStats));
        }
        else
        {
            // 如果没有找到气泡，执行miss动作
            if (currentAttackCoroutine != null)
            {
                // The same stop-and-reset happens before the miss lunge.
                StopCoroutine(currentAttackCoroutine);
                ResetArmTransform();
            }
            
            // A miss costs several things at once: a slowdown, an evolution reset, a stats
            // notification and a combo reset.
            Debug.LogWarning("未找到可攻击的气泡，触发Debuff");
            ApplyDebuff();
            
            // 重置进化状态
            evolutionManager?.ResetEvolution();
            
            // 计算空戳的目标位置
            Vector3 missTargetPosition = handTransform.position + 
                Quaternion.Euler(0, 0, currentAngle) * Vector3.up * attackRange * 0.8f;
                
            // 只激活并设置位置一次
            if (missIndicator != null)
            {
                // The indicator is switched on where it already sits, and a separate coroutine
                // fades it, independent of the attack handle.
                missIndicator.SetActive(true);
                StartCoroutine(DeactivateMissIndicator());
            }
            
            // The lunge aims at a point 80% of attackRange ahead of the hand along the facing;
            // with range 5 that is 4 units out.
            currentAttackCoroutine = StartCoroutine(PerformAttack(missTargetPosition));
            
            // 通知PlayerStats这是一次miss
            if (playerStats != null)
            {
                // The miss is reported right away, while a hit is reported only after its
                // animation finishes.
                playerStats.OnMissHit();
            }
            
            // 重置连击
            if (GameManager.Instance?.ComboManager != null)
            {
                // Both the singleton and its ComboManager are checked, so the combo reset is
                // skipped when either one is absent.
                GameManager.Instance.ComboManager.ResetCombo();
            }
        }
    }

    /// <summary>
    /// Strikes the first count targets in order, each with a shorter animation than the last, and
    /// waits for each animation to finish before the next.
    /// </summary>
    private IEnumerator PerformSequentialAttacks(List<GameObject> targets, int count, PlayerStats playerStats)
    {
        isAttacking = true;
        // With attackDuration 0.3, consecutive hits are 0.09 s apart.
        float delayBetweenAttacks = attackDuration * 0.3f;

        Debug.Log($"开始连续攻击，目标数量：{count}，总目标：{targets.Count}");

        // The bound on targets.Count keeps a count larger than the list from indexing past its
        // end.
        for (int i = 0; i < count && i < targets.Count; i++)
        {
            // A bubble destroyed since the search compares equal to null in Unity and is skipped
            // without a hit being reported.
            if (targets[i] != null)
            {
                // Hit durations scale by 1.0, 0.8, 0.6 and then 0.5 for every later hit; with 0.3
                // s that gives 0.3, 0.24, 0.18 and 0.15 s.
                float speedMultiplier = 1f - (i * 0.2f);
                float adjustedAttackDuration = attackDuration * Mathf.Max(0.5f, speedMultiplier);

                // Waiting on the nested coroutine makes each hit finish before its notification
                // and the delay that follows.
                yield return StartCoroutine(PerformAttack(targets[i].transform.position, adjustedAttackDuration));
                // PerformAttack clears isAttacking as it ends; the sequence still runs, so a key
                // pressed between its hits starts no second strike.
                isAttacking = true;
                
                // 通知PlayerStats命中气泡
                if (playerStats != null)
                {
                    // One notification is sent per struck target, in the same order as the
                    // strikes.
                    playerStats.OnBubbleHit();
                }

                // The delay is added only when another live target follows, so the sequence ends
                // right after its last hit.
                if (i < count - 1 && targets[i + 1] != null)
                {
                    yield return new WaitForSeconds(delayBetweenAttacks);
                }
            }
        }

        // The flag is set again after each hit above; clearing it here lets the next strike in
        // once the whole sequence ends.
        isAttacking = false;
    }

    /// <summary>
    /// Lunges the core toward the target point while pushing the hand out along local Y and
    /// stretching the arm to match, then reverses both. A duration of zero or less falls back to
    /// attackDuration.
    /// </summary>
    private IEnumerator PerformAttack(Vector3 targetPosition, float customDuration = -1f)
    {
        // 如果已经在攻击动画中，直接退出协程
        if (isPerformingAttackAnimation)
        {
            // Returning here skips the count, the sound and the flag changes, so an overlapping
            // request leaves no trace.
            yield break;
        }
        
        isAttacking = true;
        isPerformingAttackAnimation = true;
        // With both sound rules below, the 10th attack adds Scream2, and the 20th adds both
        // Scream2 and Scream3, because 20 is also a multiple of 10.
        attackCount++; // 增加攻击计数
        
        // 根据攻击次数选择不同的音效
        if (attackCount % 2 == 1) // 奇数次
        {
            AudioManager.PlayAudio(AudioNames.PlayerAttack1, false);
        }
        else // 偶数次
        {
            AudioManager.PlayAudio(AudioNames.PlayerAttack2, false);
        }
        if(attackCount % 10 == 0)
        {
            AudioManager.PlayAudio(AudioNames.Scream2, false);
        }
        if(attackCount % 20 == 0)
        {
            AudioManager.PlayAudio(AudioNames.Scream3, false);
        }
        // 使用自定义的持续时间，如果没有提供则使用默认值
        float totalDuration = customDuration > 0 ? customDuration : attackDuration;
        
        // 记录方法已开始执行
        Debug.Log("开始攻击动画");
        
        // 保存原始状态
        Quaternion originalCoreRotation = coreTransform.rotation;
        
        // 计算目标方向
        Vector3 attackDirection = (targetPosition - transform.position).normalized;
        // Atan2 measures from world right, so subtracting 90 turns it into the from-up angle the
        // core uses. A target straight left gives 180 - 90 = 90.
        float targetAngle = Mathf.Atan2(attackDirection.y, attackDirection.x) * Mathf.Rad2Deg - 90f;
        // This local value hides the field of the same name; the field's stored facing is not
        // changed by the attack.
        Quaternion targetRotation = Quaternion.Euler(0, 0, targetAngle);
        
        // 计算从玩家到目标点的距离
        float distanceToTarget = Vector3.Distance(transform.position, targetPosition);
        Debug.Log($"攻击距离: {distanceToTarget:F2}");
        
        // 使用玩家设置的最大伸展距离，但不超过到目标点的实际距离
        float actualExtendDistance = Mathf.Min(maxExtendDistance, distanceToTarget);
        // For a target 0.8 away with a limit of 1.5, the hand travels only 0.8.
        Debug.Log($"实际伸展距离: {actualExtendDistance:F2}");
        
        // 计算各阶段时间
        float extendDuration = totalDuration * extendTimeRatio;
        // Example: a 0.24 s hit with ratio 0.3 extends for 0.072 s and retracts for 0.168 s.
        float retractDuration = totalDuration - extendDuration;
        
        // 保存手臂的初始局部位置（相对于核心的位置）
        Vector3 originalHandLocalPos = handTransform.localPosition;
        // This snapshot, not the Start values, is what the end of the animation restores.
        Vector3 originalArmLocalScale = armTransform.localScale;
        
        // 在攻击开始时，获取并设置目标气泡
        HandController handController = handTransform.GetComponent<HandController>();
        if (handController != null)
        {
            // A zero-direction ray tests only colliders covering the target point itself, giving
            // HandController the bubble found there.
            RaycastHit2D hit = Physics2D.Raycast(targetPosition, Vector2.zero, 0.1f, bubbleLayer);
            if (hit.collider != null)
            {
                // The target is assigned once, when the lunge begins.
                handController.SetCurrentTarget(hit.transform);
            }
        }
        
        // 伸展阶段
        float elapsedTime = 0f;
        // Ease-out cubic: most of the reach happens early. At half time the easing is already 1 -
        // 0.5³ = 0.875.
        while (elapsedTime < extendDuration)
        {
            // The loop exits as soon as elapsed time reaches the limit, so the last frame drawn
            // may stop short of full reach.
            float normalizedTime = elapsedTime / extendDuration;
            
            // 使用缓动函数来创建更生动的攻击效果
            float easedTime = 1 - Mathf.Pow(1 - normalizedTime, 3); // 使用三次方缓动
            
            // 在核心开始伸展时立即进行旋转，而不是等到核心完全旋转到位
            coreTransform.rotation = Quaternion.Lerp(originalCoreRotation, targetRotation, easedTime);
            
            // 计算当前伸展距离
            float currentExtendDistance = actualExtendDistance * easedTime;
            
            // 更新手臂的位置（沿着局部Y轴方向移动）
            float newHandY = originalHandLocalPos.y + currentExtendDistance;
            // The hand moves along its parent's local Y, so the reach follows whatever rotation
            // the core has at that frame.
            handTransform.localPosition = new Vector3(
                originalHandLocalPos.x,
                newHandY,
                originalHandLocalPos.z
            );
            
            // 更新手臂的缩放（使手臂看起来像是在伸展）
            if (armTransform != null)
            {
                // 计算缩放比例（基于手部的移动距离）
                float scaleY = 1f + (newHandY - originalHandLocalPos.y) / originalArmLocalScale.y;
                
                // 应用缩放（保持X和Z轴的缩放不变）
                armTransform.localScale = new Vector3(
                    originalArmLocalScale.x,
                    originalArmLocalScale.y * scaleY,
                    originalArmLocalScale.z
                );
            }
            
            // Time advances after the pose is applied, so the first frame always draws the rest
            // pose.
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        
        // 回缩阶段
        elapsedTime = 0f;
        // Ease-in cubic: the pullback starts slowly and speeds up; at half time the hand still
        // holds 1 - 0.125 = 87.5% of its reach.
        while (elapsedTime < retractDuration)
        {
            float normalizedTime = elapsedTime / retractDuration;
            
            // 使用缓动函数使动画更加生动
            float easedTime = normalizedTime * normalizedTime * normalizedTime; // 使用三次方缓动
            
            // 逆向旋转核心
            coreTransform.rotation = Quaternion.Lerp(targetRotation, originalCoreRotation, easedTime);
            
            // 计算当前伸展距离
            float currentExtendDistance = actualExtendDistance * (1 - easedTime);
            
            // 更新手臂的位置
            float newHandY = originalHandLocalPos.y + currentExtendDistance;
            // This is the extend step run in reverse, with the core turning back from the lunge
            // angle to the rotation it had when the attack began.
            handTransform.localPosition = new Vector3(
                originalHandLocalPos.x,
                newHandY,
                originalHandLocalPos.z
            );
            
            // 更新手臂的缩放
            if (armTransform != null)
            {
                // The arm's Y scale works out to its original Y scale plus the reach: original 1
                // and reach 1.5 give 2.5.
                float scaleY = 1f + (newHandY - originalHandLocalPos.y) / originalArmLocalScale.y;
                armTransform.localScale = new Vector3(
                    originalArmLocalScale.x,
                    originalArmLocalScale.y * scaleY,
                    originalArmLocalScale.z
                );
            }
            
            // The pose does not reach zero inside the loop, so the explicit restores after it are
            // what return the arm to rest.
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        
        // 确保关键物体和状态恢复到原始状态
        handTransform.localPosition = originalHandLocalPos;
        
        // 恢复手臂的原始缩放
        if (armTransform != null)
        {
            // Restores the snapshot taken when this attack began, undoing any leftover stretch.
            armTransform.localScale = originalArmLocalScale;
        }
        
        // Returns to the rotation from the start of the attack rather than to the facing field.
        coreTransform.rotation = originalCoreRotation;
        
        // 确保攻击状态重置
        isAttacking = false;
        // Runs only when the animation completes. A coroutine stopped from outside relies on
        // ResetArmTransform to clear these flags instead.
        isPerformingAttackAnimation = false;
        // Clears whatever handle is stored, including one that belongs to an enclosing sequence.
        currentAttackCoroutine = null;
    }

    // 空戳指示物体淡出后禁用
    private IEnumerator DeactivateMissIndicator()
    {
        // Fades every child sprite from its stored base alpha to zero, hides the object, then puts
        // the alphas back.
        if (missIndicator != null)
        {
            // 保存原始不透明度值
            SpriteRenderer[] sprites = missIndicator.GetComponentsInChildren<SpriteRenderer>();
            // Original alphas are stored per renderer, once, so that children with different base
            // opacity fade proportionally and are restored exactly, also when a second miss starts
            // a fade while the first one runs.
            foreach (SpriteRenderer sprite in sprites)
            {
                if (!missIndicatorAlphas.ContainsKey(sprite))
                {
                    missIndicatorAlphas[sprite] = sprite.color.a;
                }
            }
            
            float elapsedTime = 0f;
            
            // 淡出效果
            while (elapsedTime < missIndicatorDuration)
            {
                // The multiplier falls linearly from 1 to 0; a child with base alpha 0.8 is at 0.4
                // halfway through.
                float normalizedTime = elapsedTime / missIndicatorDuration;
                // 从原始不透明度到0
                float currentAlpha = Mathf.Lerp(1f, 0f, normalizedTime);
                
                // 应用不透明度到所有子精灵
                foreach (SpriteRenderer sprite in sprites)
                {
                    // Only alpha changes; each renderer keeps its own RGB.
                    Color color = sprite.color;
                    color.a = currentAlpha * missIndicatorAlphas[sprite];
                    sprite.color = color;
                }
                
                // As in the attack loops, the final frames stop short of fully transparent, and
                // the hide that follows takes over.
                elapsedTime += Time.deltaTime;
                yield return null;
            }
            
            // 禁用物体
            missIndicator.SetActive(false);
            
            // 恢复不透明度以便下次使用
            foreach (SpriteRenderer sprite in sprites)
            {
                // Alphas are restored while the object is inactive, so the next miss shows it at
                // full strength right away.
                Color color = sprite.color;
                color.a = missIndicatorAlphas[sprite];
                sprite.color = color;
            }
        }
    }

    // 重置手臂状态的辅助方法
    private void ResetArmTransform()
    {
        // Acts only while an attack animation is flagged as running; otherwise it changes nothing,
        // even when called after a stop.
        if (isPerformingAttackAnimation)
        {
            // 重置所有可能被修改的组件
            handTransform.localPosition = handOriginalPosition;
            if (armTransform != null)
            {
                armTransform.localScale = armOriginalScale;
            }
            // Snaps the core to its facing target instead of easing, because the interrupted
            // animation left it mid-lunge.
            coreTransform.rotation = Quaternion.Euler(0, 0, targetRotation);
            
            // 重置状态标志
            isPerformingAttackAnimation = false;
            isAttacking = false;
        }
    }

    // 确保在对象销毁时停止协程
    private void OnDestroy()
    {
        // 清理资源，停止正在运行的协程
        if (currentAttackCoroutine != null)
        {
            // The stop-and-reset is skipped when no handle is stored.
            StopCoroutine(currentAttackCoroutine);
            ResetArmTransform();
        }
    }

    // 挣脱处理方法
    private void HandleStruggle()
    {
        // Each frame accepts at most one correct key, read with GetKeyDown. A wrong key is ignored
        // with no penalty, and arrow keys do not count here.
        if (!isStruggling) return;

        if (struggleStartKey == KeyCode.W)
        {
            // W开头的交替序列：W->A->D->A->D->A->D->A->D
            if (!isWaitingForLeftKey && !isWaitingForRightKey)
            {
                // Re-arms the A prompt when neither waiting flag is set; after StartStruggleState
                // with W this is already the case.
                isWaitingForLeftKey = true;
                SetKeyImageState(leftKeyImage, leftKeyAnimator, leftKeyOriginalAlpha, true);
            }

            // The else-if means a frame that accepts A cannot also accept D, even if both were
            // pressed together.
            if (isWaitingForLeftKey && Input.GetKeyDown(KeyCode.A))
            {
                currentKeyPressCount++;
                isWaitingForLeftKey = false;
                isWaitingForRightKey = true;
                
                // 更新提示图片状态
                SetKeyImageState(leftKeyImage, leftKeyAnimator, leftKeyOriginalAlpha, false);
                SetKeyImageState(rightKeyImage, rightKeyAnimator, rightKeyOriginalAlpha, true);
                Debug.Log($"按下左键！还需按键{requiredAlternateKeyPresses - currentKeyPressCount}次");
            }
            else if (isWaitingForRightKey && Input.GetKeyDown(KeyCode.D))
            {
                currentKeyPressCount++;
                isWaitingForRightKey = false;
                isWaitingForLeftKey = true;
                
                // 更新提示图片状态
                SetKeyImageState(rightKeyImage, rightKeyAnimator, rightKeyOriginalAlpha, false);
                SetKeyImageState(leftKeyImage, leftKeyAnimator, leftKeyOriginalAlpha, true);
                Debug.Log($"按下右键！还需按键{requiredAlternateKeyPresses - currentKeyPressCount}次");
            }
        }
        else if (struggleStartKey == KeyCode.A)
        {
            // A开头的交替序列：A->W->D->W->D->W->D->W->D
            if (isWaitingForUpKey && Input.GetKeyDown(KeyCode.W))
            {
                // Starting from A, the accepted presses alternate W and D, beginning with W.
                currentKeyPressCount++;
                isWaitingForUpKey = false;
                isWaitingForRightKey = true;
                
                SetKeyImageState(upKeyImage, upKeyAnimator, upKeyOriginalAlpha, false);
                SetKeyImageState(rightKeyImage, rightKeyAnimator, rightKeyOriginalAlpha, true);
                Debug.Log($"按下上键！还需按键{requiredAlternateKeyPresses - currentKeyPressCount}次");
            }
            else if (isWaitingForRightKey && Input.GetKeyDown(KeyCode.D))
            {
                currentKeyPressCount++;
                isWaitingForRightKey = false;
                isWaitingForUpKey = true;
                
                SetKeyImageState(rightKeyImage, rightKeyAnimator, rightKeyOriginalAlpha, false);
                SetKeyImageState(upKeyImage, upKeyAnimator, upKeyOriginalAlpha, true);
                Debug.Log($"按下右键！还需按键{requiredAlternateKeyPresses - currentKeyPressCount}次");
            }
        }
        else if (struggleStartKey == KeyCode.D)
        {
            // D开头的交替序列：D->W->A->W->A->W->A->W->A
            if (isWaitingForUpKey && Input.GetKeyDown(KeyCode.W))
            {
                // Starting from D, the accepted presses alternate W and A, beginning with W.
                currentKeyPressCount++;
                isWaitingForUpKey = false;
                isWaitingForLeftKey = true;
                
                SetKeyImageState(upKeyImage, upKeyAnimator, upKeyOriginalAlpha, false);
                SetKeyImageState(leftKeyImage, leftKeyAnimator, leftKeyOriginalAlpha, true);
                Debug.Log($"按下上键！还需按键{requiredAlternateKeyPresses - currentKeyPressCount}次");
            }
            else if (isWaitingForLeftKey && Input.GetKeyDown(KeyCode.A))
            {
                currentKeyPressCount++;
                isWaitingForLeftKey = false;
                isWaitingForUpKey = true;
                
                SetKeyImageState(leftKeyImage, leftKeyAnimator, leftKeyOriginalAlpha, false);
                SetKeyImageState(upKeyImage, upKeyAnimator, upKeyOriginalAlpha, true);
                Debug.Log($"按下左键！还需按键{requiredAlternateKeyPresses - currentKeyPressCount}次");
            }
        }

        // 检查是否完成
        if (currentKeyPressCount >= requiredAlternateKeyPresses)
        {
            // Checked every frame after input, so the struggle ends in the same frame as the final
            // correct press.
            EndStruggleState();
        }
    }

    // 结束挣脱状态的方法
    private void EndStruggleState()
    {
        // Zeroing every counter and waiting flag means the next StartStruggleState begins from a
        // clean sequence.
        isStruggling = false;
        currentKeyPressCount = 0;
        isWaitingForLeftKey = false;
        isWaitingForRightKey = false;
        isWaitingForUpKey = false;
        
        // 关闭挣脱效果（两个都关闭）
        if (struggleEffect1 != null)
        {
            // Both effects are turned off independently; either may be unassigned.
            struggleEffect1.SetActive(false);
        }
        if (struggleEffect2 != null)
        {
            struggleEffect2.SetActive(false);
        }
        
        // 重置所有提示图片
        SetKeyImageState(upKeyImage, upKeyAnimator, upKeyOriginalAlpha, false);
        SetKeyImageState(leftKeyImage, leftKeyAnimator, leftKeyOriginalAlpha, false);
        SetKeyImageState(rightKeyImage, rightKeyAnimator, rightKeyOriginalAlpha, false);
        
        Debug.Log("成功挣脱！");
    }

    // 检查挣脱状态
    public bool IsStruggling()
    {
        // Lets other components check the struggle state without changing it.
        return isStruggling;
    }

    // 设置挣脱状态
    public void StartStruggleState(KeyCode startKey)
    {
        // A call made while already struggling is ignored, so the start key and progress cannot
        // change mid-struggle.
        if (!isStruggling)
        {
            isStruggling = true;
            struggleStartKey = startKey;
            currentKeyPressCount = 0;
            isWaitingForLeftKey = false;
            isWaitingForRightKey = false;
            isWaitingForUpKey = false;

            // 打开挣脱效果（两个都打开）
            if (struggleEffect1 != null)
            {
                struggleEffect1.SetActive(true);
            }
            if (struggleEffect2 != null)
            {
                struggleEffect2.SetActive(true);
            }

            // 根据起始键设置交替模式的初始状态
            if (struggleStartKey == KeyCode.W)
            {
                // Starting with W waits for A first; starting with A or D waits for W first, as
                // set below.
                isWaitingForLeftKey = true;
                SetKeyImageState(leftKeyImage, leftKeyAnimator, leftKeyOriginalAlpha, true);
                SetKeyImageState(rightKeyImage, rightKeyAnimator, rightKeyOriginalAlpha, false);
                SetKeyImageState(upKeyImage, upKeyAnimator, upKeyOriginalAlpha, false);
            }
            else if (struggleStartKey == KeyCode.A)
            {
                isWaitingForUpKey = true;
                SetKeyImageState(upKeyImage, upKeyAnimator, upKeyOriginalAlpha, true);
                SetKeyImageState(leftKeyImage, leftKeyAnimator, leftKeyOriginalAlpha, false);
                SetKeyImageState(rightKeyImage, rightKeyAnimator, rightKeyOriginalAlpha, false);
            }
            else if (struggleStartKey == KeyCode.D)
            {
                isWaitingForUpKey = true;
                SetKeyImageState(upKeyImage, upKeyAnimator, upKeyOriginalAlpha, true);
                SetKeyImageState(leftKeyImage, leftKeyAnimator, leftKeyOriginalAlpha, false);
                SetKeyImageState(rightKeyImage, rightKeyAnimator, rightKeyOriginalAlpha, false);
            }

            Debug.Log($"进入挣脱状态！初始按键: {struggleStartKey}");
        }
    }

    /// <summary>
    /// Keeps the prompt active in every case. Highlighting sets alpha to 1 and enables the
    /// animator; dimming restores the alpha from Start and disables the animator, which stops it
    /// updating.
    /// </summary>
    private void SetKeyImageState(GameObject keyImage, Animator keyAnimator, float originalAlpha, bool isActive)
    {
        if (keyImage != null)
        {
            // 确保物体激活以便动画可以运行
            keyImage.SetActive(true);
            
            // 设置透明度
            SpriteRenderer spriteRenderer = keyImage.GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                Color color = spriteRenderer.color;
                // Only alpha changes, so the sprite's tint colour is kept.
                color.a = isActive ? 1f : originalAlpha;
                spriteRenderer.color = color;
                
                Debug.Log($"设置{keyImage.name}的透明度为: {color.a}");
            }
            else
            {
                Debug.LogError($"{keyImage.name}缺少SpriteRenderer组件");
            }
            
            // 控制动画
            if (keyAnimator != null)
            {
                keyAnimator.enabled = isActive;
                Debug.Log($"设置{keyImage.name}的动画状态为: {isActive}");
            }
        }
        else
        {
            // A missing prompt is logged on every call but causes no other change.
            Debug.LogError($"按键提示图片引用为空");
        }
    }

    // 获取当前角色朝向的方法
    public float GetCurrentRotation()
    {
        // Returns the core's live Z angle, which Unity reports in 0–360. During smoothing or a
        // lunge it can differ from the facing being aimed at.
        return coreTransform.eulerAngles.z;
    }
}
