/*
 * Walks this object toward targetPosition in legs, with random pauses between them, driven by one
 * coroutine started in Start. Each leg gets a time budget of at least distance / moveSpeed, so
 * against a still target a leg ends on arrival. Pauses and further legs happen only if the target
 * has moved away in the meantime. The run ends once the object is within 0.1 units, which logs
 * arrival.
 */
using System.Collections;
using UnityEngine;

public class KidMovement : MonoBehaviour
{
    public Transform targetPosition; // 目标位置（一个空物体或某个标志）
    public float moveSpeed = 2f;    // 小孩的移动速度
    public float minMoveDuration = 2f; // 最短移动时间（防止瞬间完成）
    public float minPauseTime = 1f; // 停顿的最小时间
    public float maxPauseTime = 3f; // 停顿的最大时间

    private bool isMoving = true;  // 是否正在移动
    private bool isPaused = false; // 当前是否在停顿

    void Start()
    {
        StartCoroutine(MoveTowardsTarget());
    }

    private IEnumerator MoveTowardsTarget()
    {
        while (Vector3.Distance(transform.position, targetPosition.position) > 0.1f)
        {
            if (!isPaused)
            {
                // 计算与目标点的距离
                float distanceToTarget = Vector3.Distance(transform.position, targetPosition.position);

                // 根据距离动态调整最小时间
                float requiredTime = Mathf.Max(distanceToTarget / moveSpeed, minMoveDuration); // 确保时间不小于最短时间
                // E.g. 6 units at speed 2 give 3 s, while 1 unit gives 0.5 s, which is raised to
                // the 2 s minimum.
                float elapsedTime = 0f;

                Vector3 startPosition = transform.position;
                while (elapsedTime < requiredTime)
                {
                    if (!isPaused)
                    {
                        // 直线移动到目标位置
                        float step = Mathf.Min(moveSpeed * Time.deltaTime, distanceToTarget); // 确保每帧移动的距离不超过目标点的剩余距离
                        transform.position = Vector3.MoveTowards(transform.position, targetPosition.position, step);

                        // 更新时间
                        elapsedTime += Time.deltaTime;

                        // 如果接近目标点，则停止
                        if (Vector3.Distance(transform.position, targetPosition.position) <= 0.1f)
                        {
                            break;
                        }
                    }

                    yield return null; // 等待下一帧
                }

                // 到达目标点的条件检查
                if (Vector3.Distance(transform.position, targetPosition.position) <= 0.1f)
                {
                    break; // 退出循环
                }
            }

            // 停顿或确认停顿是否完成
            if (!isPaused)
            {
                // Waiting on the nested coroutine suspends the outer loop for the whole pause;
                // isPaused is set only there, so it is false again whenever the loop resumes.
                yield return StartCoroutine(PauseMovement());
            }

            yield return null; // 确保每帧都检查是否到达目标点
        }

        Debug.Log("小孩到达目标点！");
    }


    private IEnumerator PauseMovement()
    {
        // Blocks the movement checks in MoveTowardsTarget while set.
        isPaused = true;

        // 生成一个随机的停顿时间
        float pauseDuration = Random.Range(minPauseTime, maxPauseTime);

        Debug.Log("小孩暂停移动");

        // 等待停顿时间
        yield return new WaitForSeconds(pauseDuration);

        isPaused = false;
        Debug.Log("小孩继续移动");
    }
}
