// Stand-in for the Unity engine's rendering side: textures, sprites, materials, renderers, particle systems,
// the camera's orthographic screen mapping, the screen and gizmos. Nothing is drawn; the art is a blank placeholder
// that keeps the values set on it, and textures keep a real pixel array.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object
    {
        internal int w, h;
        public int width => w;
        public int height => h;
    }

    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGBA32 = 4 }

    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { Resize(width, height); }
        void Resize(int width, int height) { w = width; h = height; pixels = new Color[Math.Max(0, w * h)]; }

        // Coordinates outside the texture repeat, as with the default wrap mode.
        int Index(int x, int y) => ((y % h + h) % h) * w + (x % w + w) % w;
        public void SetPixel(int x, int y, Color color) => pixels[Index(x, y)] = color;
        /// <summary>Pixels live only on this side; there is no graphics memory to upload them to.</summary>
        public void Apply() { }

        /// <summary>Takes the image's size from a PNG or JPEG header; the pixels stay blank.</summary>
        public bool LoadImage(byte[] data)
        {
            int iw = 0, ih = 0;
            if (data == null) return false;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                iw = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
                ih = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            }
            else if (data.Length > 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int i = 2; i + 8 < data.Length && data[i] == 0xFF; i += 2 + (data[i + 2] << 8 | data[i + 3]))
                {
                    int m = data[i + 1];
                    if (m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                    {
                        ih = data[i + 5] << 8 | data[i + 6];
                        iw = data[i + 7] << 8 | data[i + 8];
                        break;
                    }
                }
            }
            if (iw <= 0 || ih <= 0) return false;
            Resize(iw, ih);
            return true;
        }
    }

    public enum RenderTextureFormat { ARGB32 }
    public enum RenderTextureReadWrite { sRGB }

    public class RenderTexture : Texture
    {
        /// <summary>The colour the whole texture was last cleared to.</summary>
        internal Color contents;
        public static RenderTexture active { get; set; }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) { w = width; h = height; }
    }

    public static class Graphics
    {
        public static void SetRenderTarget(RenderTexture rt) => RenderTexture.active = rt;
    }

    public static class GL
    {
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
        {
            if (clearColor && RenderTexture.active != null) RenderTexture.active.contents = backgroundColor;
        }
    }

    public class Sprite : Object
    {
        Vector2 pivotPixels;
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }
        /// <summary>Local bounds in world units, centred according to the pivot.</summary>
        public Bounds bounds => new Bounds(
            new Vector3((rect.width / 2 - pivotPixels.x) / pixelsPerUnit, (rect.height / 2 - pivotPixels.y) / pixelsPerUnit, 0),
            new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));

        /// <summary>pivot is relative to the rect (0..1).</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f) => new Sprite
        {
            texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit,
            pivotPixels = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = ""
        };
    }

    public class Material : Object
    {
        // A list (not a dictionary) so that Instantiate copies the properties.
        List<(string name, Texture value)> textures = new List<(string, Texture)>();

        public void SetTexture(string name, Texture value)
        {
            textures.RemoveAll(p => p.name == name);
            textures.Add((name, value));
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public string sortingLayerName = "Default";
        public int sortingOrder;

        public Material sharedMaterial { get; set; }
        /// <summary>This renderer's own material (set only: the game never reads it back).</summary>
        public Material material { set { sharedMaterial = value; } }
    }

    public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public SpriteMaskInteraction maskInteraction;
    }

    public class SpriteMask : Renderer { }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        public GradientColorKey[] colorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };
    }

    public class TrailRenderer : Renderer
    {
        public Gradient colorGradient = new Gradient();
        /// <summary>Removes the trail's points; the placeholder trail records none.</summary>
        public void Clear() { }
    }

    public class ParticleSystemRenderer : Renderer { }

    /// <summary>A placeholder: it plays for its duration (for ever when looping) from Play until Stop.</summary>
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        bool playing;
        float startedAt;
        public bool loop = true;
        /// <summary>Settable here (for the host); in Unity it is set through the main module.</summary>
        public float duration = 5f;
        public float startLifetime = 5f;
        public Color startColor = Color.white;

        bool Running => playing && (loop || Time.time - startedAt < duration);
        public bool isPlaying => Running && gameObject.activeInHierarchy;

        public void Play()
        {
            foreach (var ps in GetComponentsInChildren<ParticleSystem>(true))
                if (!ps.Running) { ps.playing = true; ps.startedAt = Time.time; }
        }
        public void Stop()
        {
            foreach (var ps in GetComponentsInChildren<ParticleSystem>(true)) ps.playing = false;
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float aspect => (float)Screen.width / Screen.height;

        /// <summary>The first active, enabled camera tagged "MainCamera".</summary>
        public static Camera main => Host.LiveObjects(typeof(Camera), false).Cast<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));

        // Orthographic: the screen spans the view rectangle centred on the camera, 2*orthographicSize high; z is the
        // distance along the view direction.
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            var local = new Vector3((p.x / Screen.width * 2 - 1) * orthographicSize * aspect, (p.y / Screen.height * 2 - 1) * orthographicSize, p.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            return new Vector3((l.x / (orthographicSize * aspect) + 1) / 2 * Screen.width, (l.y / orthographicSize + 1) / 2 * Screen.height, l.z);
        }
    }

    /// <summary>The device screen: 1080x1920 portrait at 401 dpi (a 5.5-inch phone) until the host changes it.</summary>
    public static class Screen
    {
        static Screen() { Host.OnReset(Defaults); Defaults(); }
        static void Defaults() { width = 1080; height = 1920; dpi = 401; }

        public static int width { get; private set; }
        public static int height { get; private set; }
        public static float dpi { get; private set; }
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    /// <summary>Gizmos are drawn only in the editor's scene view, which does not exist here: the calls draw nothing.</summary>
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawIcon(Vector3 center, string name) { }
    }
}
