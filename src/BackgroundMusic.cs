using System.Collections;
using UnityEngine;

/// <summary>
/// The music track: muted at once when music is switched off in the settings, faded out by Stop.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class BackgroundMusic : MonoBehaviour
{
    private AudioSource source;
    private float volume;

    public bool active
    {
        get { return UserPrefs.activeMusic; }
        set
        {
            UserPrefs.activeMusic = value;
            source.mute = !value;
        }
    }

    void Awake()
    {
        source = GetComponent<AudioSource>();
        volume = source.volume;
        source.mute = !active;
        if (!source.isPlaying) source.Play();
    }

    public void Stop(float fade)
    {
        StopAllCoroutines();
        StartCoroutine(FadeOut(fade));
    }

    IEnumerator FadeOut(float fade)
    {
        for (float t = 0; t < fade; t += Time.deltaTime)
        {
            source.volume = volume * (1 - t / fade);
            yield return null;
        }
        source.Stop();
        source.volume = volume;
    }
}
