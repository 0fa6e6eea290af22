/*
 * Shakes the view of the Camera on the same GameObject by jittering its normalized viewport rect,
 * then restoring the full-screen rect. One instance, kept across scene loads, offers short,
 * intense, long and endless shake coroutines, started from other scripts or an optional button.
 * StopShake ends them all. The starting methods do nothing when Start found no Camera.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class WindowEffectController : MonoBehaviour
{
    /// <summary>
    /// The first instance to wake survives scene loads. Duplicates destroy themselves.
    /// </summary>
    public static WindowEffectController Instance { get; private set; }

    public Button triggerButton; // 用于触发效果的按钮（可选）
    public float shakeMagnitude = 0.005f; // 震动幅度
    public float shakeFrequency = 1f; // 震动频率
    public float shakeDuration = 0.1f; // 震动持续时间
    public float intenseShakeMagnitude = 0.01f; // 更大的震动幅度
    public float intenseShakeFrequency = 2f; // 更高的震动频率
    public float intenseShakeDuration = 0.2f; // 更长的震动持续时间

    public bool startWithContinuousShake = false;

    private Vector3 originalViewportPosition;
    private Camera mainCamera;


    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            // Returning keeps a duplicate from marking itself as persistent.
            return;
        }
        DontDestroyOnLoad(gameObject);
    }

    private void Start()
    {
        if (triggerButton != null)
        {
            triggerButton.onClick.AddListener(TriggerEffects);
        }

        // The Camera must be on this same GameObject; no other camera is looked up.
        mainCamera = GetComponent<Camera>(); // 获取主摄像机
        if (mainCamera != null)
        {
            originalViewportPosition = mainCamera.transform.position;
            if (startWithContinuousShake)
            {
                // Runs for 20 elapsed units at intenseShakeFrequency 2, which is about 10 seconds
                // of real time.
                LongIntenseShake();
            }
        }
        else
        {
            Debug.LogError("Camera component not found on the GameObject. Please attach this script to a Camera.");
        }
    }

    public void TriggerEffects()
    {
        if (mainCamera != null)
        {
            StartCoroutine(ShakeCamera());
        }
    }

    public void IntenseShake()
    {
        if (mainCamera != null)
        {
            StartCoroutine(ShakeCamera(intenseShakeMagnitude, intenseShakeFrequency, intenseShakeDuration));
        }
    }

    public void ContinuousShake()
    {
        if (mainCamera != null)
        {
            StartCoroutine(ContinuousShakeCamera(intenseShakeMagnitude, intenseShakeFrequency));
        }
    }

    public void LongIntenseShake()
    {
        if (mainCamera != null)
        {
            StartCoroutine(ShakeCamera(intenseShakeMagnitude, intenseShakeFrequency, 20));
        }
    }

    IEnumerator ShakeCamera()
    {
        float elapsed = 0f;

        while (elapsed < shakeDuration)
        {
            float xOffset = Random.Range(-1f, 1f) * shakeMagnitude;
            float yOffset = Random.Range(-1f, 1f) * shakeMagnitude;

            // 设置Viewport矩形的偏移来模拟相机震动
            mainCamera.rect = new Rect(xOffset, yOffset, 1f, 1f);

            // Frequency speeds up the timer, not the jitter: a new offset is drawn every frame.
            // With duration 0.1 and frequency 1 the shake lasts 0.1 s. The intense settings, 0.2
            // at frequency 2, last the same 0.1 s.
            elapsed += Time.deltaTime * shakeFrequency; // 按照设定的震动频率调整震动速度

            yield return null;
        }
        // 完成震动后重置Viewport矩形
        mainCamera.rect = new Rect(0f, 0f, 1f, 1f);
    }

    public void StopShake()
    {
        // This ends every shake on this component, including the endless one, then resets the rect
        // that the loops leave offset.
        StopAllCoroutines();
        mainCamera.rect = new Rect(0f, 0f, 1f, 1f);
    }


    IEnumerator ShakeCamera(float magnitude, float frequency, float duration)
    {
        float elapsed = 0f;

        while (elapsed < duration)
        {
            float xOffset = Random.Range(-1f, 1f) * magnitude;
            float yOffset = Random.Range(-1f, 1f) * magnitude;

            // 设置Viewport矩形的偏移来模拟相机震动
            mainCamera.rect = new Rect(xOffset, yOffset, 1f, 1f);

            elapsed += Time.deltaTime * frequency; // 按照设定的震动频率调整震动速度

            yield return null;
        }

        // 完成震动后重置Viewport矩形
        mainCamera.rect = new Rect(0f, 0f, 1f, 1f);
    }

    IEnumerator ContinuousShakeCamera(float magnitude, float frequency)
    {
        // Runs until StopShake, or until the GameObject is deactivated or destroyed. The offset
        // changes every 1/frequency seconds, for example 0.5 s at frequency 2, and stays in place
        // between changes.
        while (true) // 无限循环模拟持续震动
        {
            float xOffset = Random.Range(-1f, 1f) * magnitude;
            float yOffset = Random.Range(-1f, 1f) * magnitude;

            // 设置Viewport矩形的偏移来模拟相机震动
            mainCamera.rect = new Rect(xOffset, yOffset, 1f, 1f);

            yield return new WaitForSeconds(1 / frequency); // 等待一段时间间隔再继续震动
        }
    }
}
