/*
 * Defines a 50-point bubble that, when hit, plays the burst sound and leaves two small bubbles
 * half a unit either side of it on x. It then runs Bubble's shared burst.
 */
using UnityEngine;

public class TrickyBubble : Bubble
{
    public float customSpeed = 4f;
    public GameObject smallBubblePrefab; // 小泡泡的预制体

    protected override void SetBubbleType()
    {
        bubbleType = BubbleType.Tricky;
        velocity = new Vector2(customSpeed, customSpeed);
        scoreValue = 50;
    }

    public override void Burst()
    {
        AudioManager.PlayAudio(AudioNames.BubbleBurst, false);

        Vector2 offset = new Vector2(0.5f, 0f);

        // 生成两个小泡泡
        Instantiate(smallBubblePrefab, (Vector2)transform.position + offset, Quaternion.identity);
        Instantiate(smallBubblePrefab, (Vector2)transform.position - offset, Quaternion.identity);


        base.Burst(); // 调用基类的Burst方法
    }
}
