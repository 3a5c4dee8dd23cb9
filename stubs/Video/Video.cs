// Stand-in for UnityEngine.Video: a player that keeps its clip and target texture and plays nothing (a device's
// video decoder is not rebuilt); it reports what it plays on the console.
using UnityEngine;

namespace UnityEngine.Video
{
    public class VideoClip : Object
    {
        public uint width = 800, height = 600;
    }

    public class VideoPlayer : Behaviour
    {
        public VideoClip clip;
        public RenderTexture targetTexture;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Debug.Log("Video plays: " + (clip != null ? clip.name : "(none)"));
        }

        public void Stop() { isPlaying = false; }
    }
}
