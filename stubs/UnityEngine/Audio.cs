// Stand-in for the Unity engine's audio: an AudioSource plays nothing but tracks what it is playing and for how long
// (by the clip's length in unscaled game time); an AudioClip is a placeholder with a name and a length.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, length = (float)lengthSamples / frequency };
    }

    public class AudioSource : Behaviour
    {
        bool playing;
        float startedAt, oneShotsUntil;
        public AudioClip clip;
        public float volume = 1f;
        public bool mute, loop;

        static float Now => Time.unscaledTime;
        public bool isPlaying => isActiveAndEnabled &&
            (playing && clip != null && (loop || Now - startedAt < clip.length) || Now < oneShotsUntil);

        public void Play()
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            playing = true;
            startedAt = Now;
        }
        public void Stop() { playing = false; oneShotsUntil = 0; }
        public void PlayOneShot(AudioClip clip)
        {
            if (clip != null && isActiveAndEnabled) oneShotsUntil = Mathf.Max(oneShotsUntil, Now + clip.length);
        }
    }
}
