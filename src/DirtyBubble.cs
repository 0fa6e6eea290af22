/*
 * Defines a scoreless bubble that shows one of four child objects at random when it starts. Its
 * Burst shakes the window, counts a combo hit and plays the burst sound. It then calls
 * Bubble.Burst, which does all three again before showing the popup, adding zero score and
 * removing the bubble.
 */
using UnityEngine;

public class DirtyBubble : Bubble
{
    public float customSpeed = 4f;
    private GameObject[] childObjects;

    protected override void SetBubbleType()
    {
        bubbleType = BubbleType.Dirty;
        velocity = new Vector2(customSpeed, customSpeed);
        scoreValue = 0;

        // Runs from Start through SetBubbleType, so the child is chosen once for each spawned
        // bubble.
        ActivateRandomChild();
    }

    public override void Burst()
    {

        // 触发抖动特效
        WindowEffectController.Instance.TriggerEffects();

        ComboController.Instance.HitSuccess();

        // 播放爆裂音效
        AudioManager.PlayAudio(AudioNames.BubbleBurst, false);

        Debug.Log($"触碰到了脏话泡泡");
        base.Burst();
    }


    private void ActivateRandomChild()
    {
        // 指定要激活的子物体
        Transform[] targetChildren = new Transform[4];
        targetChildren[0] = transform.Find("T_blame(4)"); // 获取子物体 T_blame(4)
        targetChildren[1] = transform.Find("T_blame(5)"); // 获取子物体 T_blame(5)
        targetChildren[2] = transform.Find("T_blame(6)"); // 获取子物体 T_blame(6)
        targetChildren[3] = transform.Find("T_blame(7)"); // 获取子物体 T_blame(7)

        // 检查是否所有的子物体都存在
        if (targetChildren[0] != null && targetChildren[1] != null && targetChildren[2] != null && targetChildren[3] != null)
        {
            // The int overload excludes the upper bound, so the index runs from 0 to 3.
            int randomIndex = Random.Range(0, targetChildren.Length);

            // 先关闭所有子物体
            foreach (Transform child in targetChildren)
            {
                child.gameObject.SetActive(false);
            }

            // 激活随机的子物体
            targetChildren[randomIndex].gameObject.SetActive(true);
            Debug.Log("激活了 " + targetChildren[randomIndex].name);
        }
        else
        {
            Debug.LogWarning("找不到所有指定的 T_blame 子物体！");
        }
    }

}
