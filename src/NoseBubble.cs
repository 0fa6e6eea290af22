/*
 * Defines a bubble that, when hit, puts the player into a struggle state whose required key
 * depends on the player's current rotation, then runs Bubble's shared burst. When it reaches the
 * player, it adds its score, spawns its own effect and adds 5 fatigue. Bubble's handling then adds
 * 5 more fatigue and repeats the flash and shake.
 */
using System.Collections;
using UnityEngine;


public class NoseBubble : Bubble
{
    public GameObject noseBubbleBurstEffectPrefab; // 鼻涕泡爆裂效果预制体
    public float customSpeed = 1f; // 自定义速度

    private PlayerController playerController;
    /// <summary>
    /// Bubble keeps its own private PlayerStats, so this subclass looks it up again for
    /// OnReachTarget.
    /// </summary>
    private PlayerStats playerStats;

    protected override void Start()
    {
        base.Start();
        playerStats = FindObjectOfType<PlayerStats>();
        playerController = FindObjectOfType<PlayerController>();
        if (playerController == null)
        {
            Debug.LogError("未找到PlayerController!");
        }
    }

    protected override void SetBubbleType()
    {
        bubbleType = BubbleType.Nose;
        velocity = new Vector2(customSpeed, customSpeed);
        scoreValue =  20;
    }

    public override void Burst()
    {
        PlayerController playerController = FindObjectOfType<PlayerController>();
        if (playerController == null)
        {
            Debug.LogError("未找到 PlayerController!");
            // With no PlayerController present, the hit is ignored and the bubble keeps moving.
            return;
        }


        // 触发抖动特效
        WindowEffectController.Instance.TriggerEffects();

        ComboController.Instance.HitSuccess();

        Debug.Log($"戳中鼻涕泡");

        // Key by the player's signed angle (-180 to 180): -60 to 60 is W, above 60 is A, below -60
        // is D. The score comes from base.Burst.
        float currentRotation = Mathf.DeltaAngle(0f, playerController.GetCurrentRotation());
        KeyCode correctKey;

        // 根据 Player 的当前角度决定按键
        if (currentRotation >= -60f && currentRotation <= 60f)
        {
            correctKey = KeyCode.W; // 角度在 -60° 到 60° 之间，按 W
            Debug.Log("从上方击中");
        }
        else if (currentRotation > 60f && currentRotation <= 180f)
        {
            correctKey = KeyCode.A; // 角度在 60° 到 180° 之间，按 A
            Debug.Log("从左下方击中");
        }
        else
        {
            correctKey = KeyCode.D; // 其余角度，按 D
            Debug.Log("从右下方击中");
        }

        Debug.Log($"当前角度: {currentRotation}, 判定键位: {correctKey}");
        // 让玩家进入挣扎状态，并传递正确的按键
        playerController.StartStruggleState(correctKey);
        // Runs right after the struggle starts, so scoring, the popup and removal happen without
        // waiting for the struggle to end.
        base.Burst();
    }

    protected override void OnReachTarget()
    {
        if (noseBubbleBurstEffectPrefab != null)
        {
            Instantiate(noseBubbleBurstEffectPrefab, transform.position, Quaternion.identity);
        }

        // 触发抖动特效
        WindowEffectController.Instance.IntenseShake();
        PlayerFlashWhiteEffect.Instance.FlashWhite();
        AudioManager.PlayAudio(AudioNames.BubbleBurst, false);
        playerStats.IncreaseFatigue(5f);

        // 增加分数
        if (GameManager.Instance != null)
        {
            // Reaching the player still adds score here, unlike Bubble's own OnReachTarget.
            GameManager.Instance.AddScore(scoreValue);
        }

        Debug.Log($"被鼻涕泡击中");

        base.OnReachTarget(); // 调用基类的 OnReachTarget
    }

  

    private IEnumerator WaitForStruggleComplete()
    {
        // 循环检测挣扎状态是否结束
        while (playerController.IsStruggling())
        {
            yield return null; // 等待下一帧
        }
        
        // 挣扎状态结束后，执行爆裂
        base.Burst();
    }

}
