/*
 * Base class for moving NPCs: each one patrols four waypoints placed at fixed offsets around its
 * spawn point, stops stopTime seconds at each, and removes its parent object once lifetime seconds
 * have passed. Start builds the waypoints, Update advances the age timer and calls the overridable
 * MoveNPC, and arrival at a waypoint starts a wait coroutine that moves currentTarget on to the
 * next one. Start, Update, MoveNPC and Burst are virtual; Burst does nothing here.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public abstract class NPC : MonoBehaviour
{
    [Header("NPC设置")]
    public NPCType npcType;

    [Header("移动设置")]
    public float moveSpeed = 0.5f;
    public float stopTime = 2f;

    [Header("持续时间设置")]
    public float lifetime = 5f;

    /// <summary>
    /// Created fresh in Start as new GameObjects; with the default offsets and a spawn at (0,0,0)
    /// they sit at (1.5,1.5), (-1.5,1.5), (1.5,-1.5) and (-1.5,-1.5).
    /// </summary>
    private List<Transform> targetPoints = new List<Transform>();
    private int targetIndex = 0;
    private Transform currentTarget;
    /// <summary>
    /// Stops a new wait coroutine from starting on every frame while the NPC sits within 0.01 units
    /// of a waypoint during stopTime.
    /// </summary>
    private bool isWaiting = false;

    public Vector3 offset1 = new Vector3(1.5f, 1.5f, 0f);  // 偏移量1
    public Vector3 offset2 = new Vector3(-1.5f, 1.5f, 0f);  // 偏移量2
    public Vector3 offset3 = new Vector3(1.5f, -1.5f, 0f);
    public Vector3 offset4 = new Vector3(-1.5f, -1.5f, 0f);

    private float timeAlive = 0f;

    protected Vector3 startPosition;

    protected virtual void Start()
    {
        startPosition = transform.position;

        targetPoints.Clear();

        // 初始化目标点
        targetPoints.Add(new GameObject("Target1").transform);
        // Positions are fixed from the spawn position and do not follow later moves.
        targetPoints[0].position = transform.position + offset1; // 初始化 offset1
        targetPoints.Add(new GameObject("Target2").transform);
        targetPoints[1].position = transform.position + offset2; // 初始化 offset2
        targetPoints.Add(new GameObject("Target3").transform);
        targetPoints[2].position = transform.position + offset3; // 初始化 offset3
        targetPoints.Add(new GameObject("Target4").transform);
        targetPoints[3].position = transform.position + offset4; // 初始化 offset4

        currentTarget = targetPoints[targetIndex];
    }


    protected virtual void Update()
    {
        // 更新生存时间
        timeAlive += Time.deltaTime;

        // 如果超过了 lifetime 限制，触发退出
        if (timeAlive >= lifetime)
        {
            // Exit removes the NPC's root at the end of the frame, so this runs once.
            Exit();
        }

        MoveNPC();  // 每帧移动 NPC
    }

    protected virtual void MoveNPC()
    {
        // 移动父物体
        Vector3 newPosition = Vector3.MoveTowards(transform.position, currentTarget.position, moveSpeed * Time.deltaTime);
        // The parent carries the whole NPC, so this object's world position advances with it.
        transform.parent.position = newPosition;  // 移动父物体

        // 检查是否到达目标点
        if (!isWaiting && Vector3.Distance(transform.position, currentTarget.position) <= 0.01f)
        {
            StartCoroutine(WaitAndChooseNextTarget());  // 到达目标点后停顿并选择新的目标点
        }
    }

    public virtual void Burst()
    {
    }

    private IEnumerator WaitAndChooseNextTarget()
    {
        isWaiting = true;
        yield return new WaitForSeconds(stopTime);  // 停顿
        ChooseNextTarget();  // 选择下一个目标点
        isWaiting = false;
    }

    protected void ChooseNextTarget()
    {
        Debug.Log("选择下一节点");
        // 选择下一个目标点
        if (targetPoints.Count > 0)
        {
            // Wraps around: with four points, index 3 goes back to 0, giving the order Target1,
            // Target2, Target3, Target4, Target1, and so on.
            targetIndex = (targetIndex + 1) % targetPoints.Count;  // 循环选择下一个目标点
            currentTarget = targetPoints[targetIndex];  // 设置新的目标点
            Debug.Log("新的目标点选择完成: " + currentTarget.name);  // 打印新的目标点
        }
    }

    protected void Exit()
    {
        Debug.Log($"{npcType} NPC has exited the scene.");
        // Destroying the parent takes this object with it.
        Destroy(transform.parent.gameObject);
    }

    protected void Flip()
    {
        Vector3 scale = transform.localScale;
        // Only the sign is kept: an x of 2 becomes -1 and -0.5 becomes 1, so any other magnitude
        // is reset to 1.
        scale.x = (scale.x > 0) ? -1 : 1;  // 交替反转
        transform.localScale = scale;
        Debug.Log("物体已翻转！");
    }

    public enum NPCType
    {
        Kid,
        Drunk,
        Fat,
        Other
    }
}
