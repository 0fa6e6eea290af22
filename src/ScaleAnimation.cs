/*
 * Pulses an object's local scale between its starting size and that size multiplied by scaleX and
 * scaleY. It eases toward each end with Lerp and switches direction once within 0.01 of it. Start
 * turns on both triggerAnimation and loop, so the pulse repeats until paused.
 */
using UnityEngine;

public class ScaleAnimation : MonoBehaviour
{
    public bool triggerAnimation;
    public float scaleX = 1.5f;
    public float scaleY = 1.5f;
    public float speed = 1f;
    public bool loop;
    private bool scalingUp = true;
    public bool isPaused = false; // 是否暂停动画

    private Vector3 originalScale;

    private void Start()
    {
        originalScale = transform.localScale;
        // These overwrite Inspector values, so the animation starts and loops regardless of how it
        // was configured.
        triggerAnimation = true;
        loop = true;
    }

    private void Update()
    {
        if (triggerAnimation && !isPaused) // 只有在非暂停状态下才更新
        {
            AnimateScale();
        }
    }

    private void AnimateScale()
    {
        if (scalingUp)
        {
            // Each frame the Lerp covers the fraction Time.deltaTime * speed of the remaining gap,
            // so motion slows near the target. That is why arrival uses a 0.01 distance rather
            // than equality. The z scale stays at its original value.
            transform.localScale = Vector3.Lerp(transform.localScale, new Vector3(originalScale.x * scaleX, originalScale.y * scaleY, originalScale.z), Time.deltaTime * speed);
            if (Vector3.Distance(transform.localScale, new Vector3(originalScale.x * scaleX, originalScale.y * scaleY, originalScale.z)) < 0.01f)
            {
                if (loop)
                {
                    scalingUp = false;
                }
                else
                {
                    // With loop off, the animation stops at the enlarged size.
                    triggerAnimation = false;
                }
            }
        }
        else
        {
            transform.localScale = Vector3.Lerp(transform.localScale, originalScale, Time.deltaTime * speed);
            if (Vector3.Distance(transform.localScale, originalScale) < 0.01f)
            {
                scalingUp = true;
            }
        }
    }

    // 暂停和恢复方法
    public void PauseAnimation()
    {
        isPaused = true;
    }

    public void ResumeAnimation()
    {
        isPaused = false;
    }
}
