/*
 * Holds the shared tuning values that each WavingBubble copies once in its Awake after finding
 * this object by the name WavingManager. Changes made here later do not reach bubbles that have
 * already woken.
 */
using UnityEngine;

public class WavingManager : MonoBehaviour
{
    public float scaleWhole = 0.25f;
    public float smoothFactor = 0.01f;
    public float dampingFactor = 0.99f;
    public float springConstant = 0.01f;

    public Vector2 randomPerturbationIntervalRange = new Vector2(0.2f, 3f);
    public float perturbationAmount = 1f;
    public float InitialPerturbationAmount = 0.5f;

    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
