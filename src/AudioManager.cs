using UnityEngine;

/// <summary>
/// Plays the clips of the game scene by name. A looping clip replaces the one that loops now;
/// other clips play once on top. The BGM starts looping when the manager starts.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public AudioClip[] clips; // 名称须与 AudioNames 的键完全一致

    private static AudioManager instance;
    private AudioSource audioSource;

    private void Awake()
    {
        instance = this;
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
    }

    private void Start()
    {
        PlayAudio(AudioNames.BGM, true);
    }

    public static void PlayAudio(string name, bool loop)
    {
        if (instance == null)
        {
            Debug.LogWarning($"没有 AudioManager，无法播放: {name}");
            return;
        }

        AudioClip clip = System.Array.Find(instance.clips, c => c.name == name);
        if (clip == null)
        {
            Debug.LogWarning($"找不到音频: {name}");
            return;
        }

        if (loop)
        {
            instance.audioSource.clip = clip;
            instance.audioSource.loop = true;
            instance.audioSource.Play();
        }
        else
        {
            instance.audioSource.PlayOneShot(clip);
        }
    }
}
