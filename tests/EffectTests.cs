/*
 * The tests cover the visual effects. WindowEffectController's shakes offset the camera rect and
 * reset it when they end, and an optional button can start a shake. The hit dummy flashes on a
 * repeating timer. ScaleAnimation pauses and resumes. WavingBubble rings take their tuning from
 * WavingManager, and the walker moves toward the player. Shakes are observed only through
 * Camera.rect.x being nonzero.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EffectTests : GameTest
{
    [Fact]
    public void TheCameraShakesLightHardContinuouslyLongAndStops()
    {
        Quiet();
        WindowEffectController shaker = WindowEffectController.Instance;
        Camera camera = Find<Camera>();
        // A light shake moves the rect at once and is over within 0.15 seconds. IntenseShake ends
        // by the same time.
        shaker.TriggerEffects();
        Assert.NotEqual(0f, camera.rect.x);
        Run(0.15f);
        Assert.Equal(0f, camera.rect.x);

        shaker.IntenseShake();
        Run(0.05f);
        Assert.NotEqual(0f, camera.rect.x);
        Run(0.1f);
        Assert.Equal(0f, camera.rect.x);

        // A continuous shake is still running after 5 seconds and stops only after StopShake is
        // called.
        shaker.ContinuousShake();
        shaker.LongIntenseShake();
        Run(5f);
        Assert.NotEqual(0f, camera.rect.x);
        shaker.StopShake();
        Run(1f);
        Assert.Equal(0f, camera.rect.x);
    }

    [Fact]
    public void TheOptionalButtonShakesTheCamera()
    {
        // A minimal scene holds only a button and a camera carrying the controller, so the
        // button's click alone can cause the shake.
        EngineHost.Reset();
        Button button = null;
        EngineHost.RegisterScene("ButtonScene", () =>
        {
            button = new GameObject("Button").AddComponent<Button>();
            var camera = new GameObject("Main Camera");
            camera.AddComponent<Camera>();
            camera.AddComponent<WindowEffectController>().triggerButton = button;
        });
        EngineHost.LoadScene("ButtonScene");
        // One frame runs so the controller is set up before the click is invoked.
        EngineHost.Frame();

        button.onClick.Invoke();
        Assert.NotEqual(0f, Find<Camera>().rect.x);
    }

    [Fact]
    public void TheHitDummyFlashesAndPlaysItsHitEffectEveryThreeSeconds()
    {
        Quiet();
        int Effects() => FindAll<GameObject>().Count(o => o.name == "Effect(Clone)");
        // One hit effect exists from the start, and a second appears after three seconds.
        Assert.Equal(1, Effects());
        Assert.Equal(0.9f, Blink("HitDummyLook"));
        Run(3f);
        Assert.Equal(2, Effects());
    }

    [Fact]
    public void AStruggleEffectPulsesUntilPausedAndGoesOnWhenResumed()
    {
        // GameObject.Find skips inactive objects, so the inactive effect is reached through the
        // player's transform.
        GameObject effect = GameObject.Find("Player").transform.Find("StruggleEffect1").gameObject;
        effect.SetActive(true);
        Run(1f);
        float grown = effect.transform.localScale.x;
        Assert.True(grown > 1f);

        ScaleAnimation pulse = effect.GetComponent<ScaleAnimation>();
        pulse.PauseAnimation();
        Run(0.5f);
        // A paused animation leaves the scale exactly as it was, so exact equality is expected.
        Assert.Equal(grown, effect.transform.localScale.x);
        pulse.ResumeAnimation();
        Run(0.5f);
        Assert.NotEqual(grown, effect.transform.localScale.x);
    }

    [Fact]
    public void BubbleRingsTakeTheManagersTuningAndWobble()
    {
        Quiet();
        WavingManager manager = Find<WavingManager>();
        // With zero perturbation every ring point starts exactly at its target radius, and the
        // wobble afterwards must come from the bubble's own motion.
        manager.InitialPerturbationAmount = 0f;
        manager.scaleWhole = 0.5f;
        WavingBubble waving = Spawn("Small", new Vector3(0f, 60f)).GetComponentInChildren<WavingBubble>();

        Assert.Equal(0.5f, waving.scaleWhole);
        Assert.All(waving.mapPointsList.SelectMany(ring => ring), point => Assert.Equal(point.TargetRadius, point.r));
        Run(5f);
        Assert.Contains(waving.mapPointsList.SelectMany(ring => ring), point => point.r != point.TargetRadius);
        // The bubble builds three child meshes, and the first has 102 vertices.
        Assert.Equal(3, waving.GetComponentsInChildren<MeshFilter>().Length);
        Assert.Equal(102, waving.GetComponentInChildren<MeshFilter>().mesh.vertices.Length);
    }

    [Fact]
    public void TheWalkerWalksUntilItReachesItsTarget()
    {
        Quiet();
        Transform walker = GameObject.Find("Walker").transform;
        Vector3 start = walker.position;
        Run(1f);
        // The walker covers 2 units in its first second, checked to two decimals.
        Assert.Equal(2f, Vector3.Distance(start, walker.position), 2);

        // The walker is allowed up to 15 seconds to log its arrival, and must then be within 0.1
        // of the player.
        RunUntil(() => Output.Contains("[Log] 小孩到达目标点！"), 15f);
        Assert.True(Vector3.Distance(walker.position, PlayerPosition) <= 0.1f);
    }
}
