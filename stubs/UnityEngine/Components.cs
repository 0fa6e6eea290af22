// Stand-in for the Unity engine, UnityEngine.UI and TextMeshPro: Unity can't run here. Renderers,
// animators, meshes, UI and text are plain holders of their values; physics, input, events, the
// log, sound lines and scene loading do their work for real.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max) { }
    }

    public static class Debug
    {
        public static void Log(object message) => EngineHost.Print("Log", message);
        public static void LogWarning(object message) => EngineHost.Print("Warning", message);
        public static void LogError(object message) => EngineHost.Print("Error", message);
    }

    // Editor drawing: nothing is drawn here.
    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    public enum KeyCode
    {
        None, Backspace, Tab, Return, Escape, Space,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow, DownArrow, RightArrow, LeftArrow
    }

    public static class Input
    {
        public static bool GetKey(KeyCode key) => EngineHost.held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => EngineHost.pressedThisFrame.Contains(key);
        public static bool anyKeyDown => EngineHost.pressedThisFrame.Count > 0;
    }

    public class Sprite : Object { }

    public class Material : Object
    {
        private readonly Dictionary<string, float> floats;

        /// <summary>A material whose shader declares these float properties.</summary>
        public Material(params string[] floatProperties) => floats = floatProperties.ToDictionary(p => p, _ => 0f);

        public Material(Material source)
        {
            name = source.name;
            floats = new Dictionary<string, float>(source.floats);
        }

        public bool HasProperty(string name) => floats.ContainsKey(name);
        public float GetFloat(string name) => floats.TryGetValue(name, out float value) ? value : 0f;

        public void SetFloat(string name, float value)
        {
            if (floats.ContainsKey(name)) floats[name] = value;
        }
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
        [NonSerialized] private bool ownsMaterial;

        // The renderer's own copy, made on first use.
        public Material material
        {
            get
            {
                if (!ownsMaterial && sharedMaterial != null)
                {
                    sharedMaterial = new Material(sharedMaterial);
                    ownsMaterial = true;
                }
                return sharedMaterial;
            }
            set
            {
                sharedMaterial = value;
                ownsMaterial = false;
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class MeshRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; private set; } = new Vector3[0];

        public void Clear() => vertices = new Vector3[0];
        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetTriangles(List<int> triangles, int submesh) { }
        public void SetUVs(int channel, List<Vector2> uvs) { }
        public void RecalculateNormals() { }
    }

    // No animation clips play here: a trigger is taken and nothing moves.
    public class Animator : Behaviour
    {
        public void SetTrigger(string name) { }
    }

    public class Camera : Behaviour
    {
        public Rect rect = new Rect(0f, 0f, 1f, 1f);
    }

    public class AudioClip : Object { }

    // Prints a line for each clip it starts.
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;

        public void Play() => EngineHost.Print("Sound", clip.name + (loop ? " (loop)" : ""));
        public void PlayOneShot(AudioClip oneShot) => EngineHost.Print("Sound", oneShot.name);
    }

    public struct LayerMask
    {
        public int value;

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public class Collider2D : Behaviour { }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal float WorldRadius
        {
            get
            {
                Vector3 scale = transform.lossyScale;
                return radius * Mathf.Max(Mathf.Abs(scale.x), Mathf.Abs(scale.y));
            }
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public static class Physics2D
    {
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask) =>
            Colliders(layerMask).Where(c => Vector2.Distance(c.transform.position, point) <= radius + c.WorldRadius).ToArray();

        // Only the point test that a zero direction makes: the first collider under origin.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) =>
            new RaycastHit2D { collider = Colliders(layerMask).FirstOrDefault(c => Vector2.Distance(c.transform.position, origin) <= c.WorldRadius) };

        private static IEnumerable<CircleCollider2D> Colliders(int layerMask) =>
            EngineHost.SceneObjects()
                .Where(go => (layerMask & (1 << go.layer)) != 0)
                .SelectMany(go => go.components.OfType<CircleCollider2D>())
                .Where(c => c.enabled);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        // Listeners added in the inspector; none are, here.
        public int GetPersistentEventCount() => 0;

        // A listener whose object has been destroyed is skipped.
        internal static bool Live(Delegate listener) => listener.Target is not Object o || o != null;
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray().Where(Live)) call();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void RemoveListener(UnityAction<T0> call) => listeners.Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray().Where(Live)) call(arg0);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    // Loads at the end of the frame: every object not kept by DontDestroyOnLoad goes, then the
    // scene that the host registered under that name or build index is built.
    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => EngineHost.RequestLoad(EngineHost.IndexOf(sceneName));
        public static void LoadScene(int sceneBuildIndex) => EngineHost.RequestLoad(sceneBuildIndex);
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public float fillAmount = 1f;
    }

    public class Button : Behaviour
    {
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        [Serializable]
        public class ButtonClickedEvent : Events.UnityEvent { }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.Behaviour
    {
        public string text = "";
        public float fontSize = 36f;
        public UnityEngine.Color color = UnityEngine.Color.white;
    }
}
