/*
 * Flashes the sprite on this object's first child by setting the "_Blink" material float to
 * flashColor for flashDuration seconds, then back to 0.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class FlashWhiteEffect : MonoBehaviour

{
    public float flashDuration = 3f;
    public float flashColor = 0.9f;

    void Start()
    {
    }

public void TriggerFlash()
{
    // Overlapping calls each run their own coroutine, and whichever finishes first sets _Blink
    // back to 0.
    StartCoroutine(FlashCoroutine());
}

private IEnumerator FlashCoroutine()
{
    // 获取子对象的 Transform
    Transform childTransform = transform.GetChild(0);  // 获取第一个子物体
    // 检查子对象是否存在
    if (childTransform != null)
    {
        // 获取子对象的SpriteRenderer组件
        SpriteRenderer spriteRenderer = childTransform.GetComponent<SpriteRenderer>();
        // Reading .material below gives this renderer its own material instance, so the flash
        // changes only this sprite, not others sharing the asset.
        if (spriteRenderer != null)
        {
            // 获取子对象的材质
            Material material = spriteRenderer.material;
            // 检查是否存在_Blink属性
            if (material.HasProperty("_Blink"))
            {
                // 直接在材质上设置_Blink属性
                material.SetFloat("_Blink", flashColor);

                // 等待指定时间
                yield return new WaitForSeconds(flashDuration);

                // 恢复默认颜色
                material.SetFloat("_Blink", 0f);  // 恢复为0f，保持原始颜色
            }
            else
            {
                Debug.LogWarning("材质不包含_Blink属性");
            }
        }
        else
        {
            Debug.LogWarning("子对象没有SpriteRenderer组件");
        }
    }
    else
    {
        Debug.LogWarning("对象没有子对象");
    }
}

}
