/*
 * Defines the smallest bubble: speed 4 and 10 points, using Bubble's shared burst and reach
 * handling.
 */
using UnityEngine;
// 小泡泡类
public class SmallBubble : Bubble
{
    public GameObject burstEffectPrefab; // 小泡泡爆裂效果预制体
    public float customSpeed = 4f; // 自定义速度

    protected override void SetBubbleType()
    {
        bubbleType = BubbleType.Small;
        velocity = new Vector2(customSpeed, customSpeed);
        scoreValue = 10;
    }
}
