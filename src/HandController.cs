/*
 * Watches the target handed to it. Once the hand comes within hitThreshold on the XY plane, it
 * bursts a Bubble on the target itself, or else an NPC on the target or its children, spawning a
 * short-lived hit effect for NPCs.
 */
using UnityEngine;

public class HandController : MonoBehaviour
{
    [Header("特效设置")]
    [Tooltip("击打NPC时的特效预制体")]
    [SerializeField] private GameObject hitEffectPrefab;

    [Header("检测设置")]
    [Tooltip("与目标的触发距离阈值")]
    [SerializeField] private float hitThreshold = 0.5f;

    private Transform currentTarget;

    public void SetCurrentTarget(Transform target)
    {
        currentTarget = target;
    }

    void Update()
    {
        if (currentTarget != null)
        {
            // Vector2.Distance ignores z, so depth differences never keep a hit from registering.
            float distance = Vector2.Distance(transform.position, currentTarget.position);
            if (distance <= hitThreshold)
            {
                // 优先检查泡泡
                Bubble bubble = currentTarget.GetComponent<Bubble>();
                if (bubble != null)
                {
                    bubble.Burst();
                }
                else
                {
                    // 检查 NPC
                    NPC npc = currentTarget.GetComponentInChildren<NPC>();
                    if (npc != null)
                    {
                        // 生成特效
                        if (hitEffectPrefab != null)
                        {
                            Vector3 effectPosition = currentTarget.position;
                            GameObject effect = Instantiate(hitEffectPrefab, effectPosition, Quaternion.identity);
                            Destroy(effect, 0.5f);
                        }
                        npc.Burst();
                    }
                }
                // The target is cleared even when neither a Bubble nor an NPC is found, so each
                // SetCurrentTarget yields at most one hit.
                currentTarget = null;
            }
        }

    }

    void OnDrawGizmosSelected()
    {
        // 在编辑器场景视图中显示触发范围
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, hitThreshold);

    }
}
