/*
 * Flashes the player character white by setting a shader float named _Blink on four body-part
 * materials, then setting it back to 0 after blinkDuration seconds. Start caches each part's
 * Renderer material once. FlashWhite is reached through the static Instance and restarts the timed
 * coroutine, which writes the value to all four materials through SetBlinkParameter.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerFlashWhiteEffect : MonoBehaviour
{
    public GameObject T_mainCharacter_sleeve;
    public GameObject T_mainCharacter_arm;
    public GameObject T_mainCharacter_body;
    public GameObject T_mainCharacter_hand;
    public float blinkDuration = 0.5f; // 闪白持续时间

    private Material sleeveMaterial;
    private Material armMaterial;
    private Material bodyMaterial;
    private Material handMaterial;

    /// <summary>
    /// Set by the first instance to wake. Any later instance destroys its own GameObject, so
    /// callers reach the flash through one object.
    /// </summary>
    public static PlayerFlashWhiteEffect Instance { get; private set; }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        // Reading Renderer.material gives each renderer its own material instance, so _Blink
        // changes affect only this character and not other objects that share the asset. A call to
        // FlashWhite before Start has run would find these fields unassigned.
        sleeveMaterial = T_mainCharacter_sleeve.GetComponent<Renderer>().material;
        armMaterial = T_mainCharacter_arm.GetComponent<Renderer>().material;
        bodyMaterial = T_mainCharacter_body.GetComponent<Renderer>().material;
        handMaterial = T_mainCharacter_hand.GetComponent<Renderer>().material;
    }

    public void FlashWhite()
    {
        // Stopping this component's coroutines first keeps an earlier flash's timer from resetting
        // _Blink to 0 in the middle of a newer flash.
        StopAllCoroutines();
        StartCoroutine(FlashCoroutine());
    }

    /// <summary>
    /// Each call stops the flash before it and runs its own coroutine, so _Blink holds at 0.8 for
    /// blinkDuration seconds after the last call and then goes back to 0.
    /// </summary>
    private IEnumerator FlashCoroutine()
    {
        // 激活闪白效果
        SetBlinkParameter(0.8f);
        // 等待指定时间
        yield return new WaitForSeconds(blinkDuration);
        // 恢复正常状态
        SetBlinkParameter(0f);
    }

    private void SetBlinkParameter(float value)
    {
        // All four parts get the same value, so the whole character flashes at once.
        sleeveMaterial.SetFloat("_Blink", value);
        armMaterial.SetFloat("_Blink", value);
        bodyMaterial.SetFloat("_Blink", value);
        handMaterial.SetFloat("_Blink", value);
    }

    private void Update()
    {
    }
}
