/*
 * Plays a hit reaction: sets the "Hit" trigger on the first child's Animator, starts the
 * FlashWhiteEffect on this object and spawns hitEffectPrefab here. With triggerOnStart set, it
 * repeats this from Start every 3 seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class HitAnimationController : MonoBehaviour

{
    private Animator animator;
    public GameObject hitEffectPrefab;
    public bool triggerOnStart = true; // 控制是否在开始时触发

    void Start()
    {
        // 获取子对象的 Transform
        Transform childTransform = transform.GetChild(0);  // 获取第一个子物体

        // 检查子对象是否存在
        if (childTransform != null)
        {
            animator = childTransform.GetComponent<Animator>();
            if (animator == null)
            {
                Debug.LogError("子对象未找到Animator组件");
            }
        }
        else
        {
            Debug.LogError("未找到子对象");
        }

        // 启动协程进行每3秒一次的击打检测
        if (triggerOnStart)
        {
            StartCoroutine(RepeatedHit());
        }
    }

    /// <summary>
    /// OnHit runs before the first wait, so the first hit happens at once; the loop has no exit and
    /// runs until the object is destroyed or deactivated.
    /// </summary>
    IEnumerator RepeatedHit()
    {
        while (true)
        {
            OnHit();
            yield return new WaitForSeconds(3f);
        }
    }

    public void TriggerHitAnimation()
    {
        if (animator != null)
        {
            // A trigger stays set until the Animator consumes it in a transition.
            animator.SetTrigger("Hit");
        }
    }

    public void OnHit()
    {
        TriggerHitAnimation();

        // 使用 GetComponent 获取同一父物体上的 FlashWhiteEffect 组件
        FlashWhiteEffect flashEffect = GetComponent<FlashWhiteEffect>();
        if (flashEffect != null)
        {
            flashEffect.TriggerFlash();  // 调用 FlashWhiteEffect 中的方法
        }
        else
        {
            Debug.LogWarning("未找到FlashWhiteEffect组件");
        }

        // 特效设置
        // 查找当前物体和其父物体
        Debug.Log(transform.parent);
        if (hitEffectPrefab != null)
        {
            // Spawned at this object's position and rotation with no parent.
            Instantiate(hitEffectPrefab, transform.position, transform.rotation);
        }
        else
        {
            Debug.LogWarning("未找到受击打效果对象或未设置受击打效果预制体");
        }
    }
}
