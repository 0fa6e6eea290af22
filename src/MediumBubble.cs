/*
 * Defines the middle bubble size. When hit, it shakes the window, counts a combo hit, plays the
 * burst sound, adds 20 points and splits into two small bubbles, all without calling Bubble.Burst,
 * so no score popup appears. The bubble is hidden at once and destroyed five seconds later.
 */
using UnityEngine;
// 中泡泡类
public class MediumBubble : Bubble
{
    /// <summary>
    /// Hides Bubble's field of the same name; Burst here uses this one, while OnReachTarget uses
    /// Bubble's.
    /// </summary>
    public GameObject burstEffectPrefab; // 中泡泡爆裂效果预制体

    public GameObject smallBubblePrefab; // 小泡泡的预制体
    public float customSpeed = 2f; // 自定义速度

    protected override void SetBubbleType()
    {
        bubbleType = BubbleType.Medium;
        velocity = new Vector2(customSpeed, customSpeed);
        scoreValue = 20;
    }

    public override void Burst()
    {
        // 触发背景抖动
        WindowEffectController.Instance.TriggerEffects();

        ComboController.Instance.HitSuccess();

        // 播放爆裂音效
        AudioManager.PlayAudio(AudioNames.BubbleBurst, false);

        if (burstEffectPrefab != null)
        {
            Instantiate(burstEffectPrefab, transform.position, transform.rotation);
        }
        else
        {
            Debug.LogWarning("未设置泡泡爆裂效果预制体");
        }

        // 加分
        if (GameManager.Instance != null)
        {
            GameManager.Instance.AddScore(scoreValue);
        }

        // Needs a child named bubble; the two small bubbles land one unit left and right of it on
        // x.
        Vector2 currentMediumBubblePosition = transform.Find("bubble").position;
        Vector2 offset = new Vector2(1f, 0f);

        // 生成两个小泡泡
        GameObject smallBubbleLeft = Instantiate(smallBubblePrefab, Vector2.zero, Quaternion.identity);
        GameObject smallBubbleRight = Instantiate(smallBubblePrefab, Vector2.zero, Quaternion.identity);

        // 设置新泡泡的位置
        smallBubbleLeft.transform.position = currentMediumBubblePosition + offset;
        smallBubbleRight.transform.position = currentMediumBubblePosition - offset;

        // 销毁当前泡泡
        gameObject.SetActive(false);
        Destroy(gameObject, 5f);
    }
}
