/*
 * Defines a fast, scoreless bubble whose hit plays the burst sound and then runs Bubble's shared
 * burst, which plays it again.
 */
using UnityEngine;
// 啤酒泡泡类
public class BeerBubble : Bubble
{
    public float customSpeed = 6f; // 自定义速度

    protected override void SetBubbleType()
    {
        bubbleType = BubbleType.Beer;
        velocity = new Vector2(customSpeed, customSpeed);
        scoreValue = 0;
    }

    public override void Burst()
    {
        AudioManager.PlayAudio(AudioNames.BubbleBurst, false);

        base.Burst(); // 调用基类的Burst方法
    }
}
