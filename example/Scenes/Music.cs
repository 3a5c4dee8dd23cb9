// Each scene has its own music track (it fades out when a level ends; the next scene's track starts anew).
using UnityEngine;

namespace Example
{
    public static class Music
    {
        public static void BuildRoomPart(Transform canvas) => Track();
        public static void BuildLevelPart(Transform canvas) => Track();

        public static void Track()
        {
            var source = Make.Obj("Music", null, typeof(AudioSource)).GetComponent<AudioSource>();
            source.clip = AudioClip.Create("music", 44100 * 60, 1, 44100, false);
            source.loop = true;
            source.gameObject.AddComponent<BackgroundMusic>();
        }
    }
}
