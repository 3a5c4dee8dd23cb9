using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Plays the one-shot sounds that the game sends by name ("PlayOneShot", "PlayOneShotWithoutSkip",
/// "PlayOneShotS10"), unless sound is switched off in the settings. A repeat of the same sound in
/// one frame is skipped, except for the WithoutSkip event.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class EffectSound : MonoBehaviour
{
    [SerializeField]
    private AudioClip[] clips = new AudioClip[0];

    private AudioSource source;
    private readonly HashSet<string> playedThisFrame = new HashSet<string>();
    private int frame;

    public bool active
    {
        get { return UserPrefs.activeSound; }
        set { UserPrefs.activeSound = value; }
    }

    void Awake()
    {
        source = GetComponent<AudioSource>();
        Broadcaster.Subscribe(gameObject, "PlayOneShot", "PlayOneShotWithoutSkip", "PlayOneShotS10");
    }

    void PlayOneShot(string name) { Play(name, true); }

    void PlayOneShotS10(string name) { Play(name, true); }

    void PlayOneShotWithoutSkip(string name) { Play(name, false); }

    void Play(string name, bool skipRepeat)
    {
        if (!active || string.IsNullOrEmpty(name)) return;
        if (frame != Time.frameCount)
        {
            frame = Time.frameCount;
            playedThisFrame.Clear();
        }
        if (!playedThisFrame.Add(name) && skipRepeat) return;
        Debug.Log("Sound: " + name);
        var clip = clips.FirstOrDefault(c => c != null && c.name == name);
        if (clip != null) source.PlayOneShot(clip);
    }
}
