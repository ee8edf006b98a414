// Stand-in for Unity's engine: blank assets (Font, Sprite, Texture2D, AudioClip), animator, particles, audio, sprites, immediate-mode GUI.
using System;

namespace UnityEngine
{
    public class Font : Object { public Font(string name) { this.name = name; } }
    public class Sprite : Object
    {
        /// <summary>
        /// The texture, rect and pivot are ignored and a blank sprite is returned, whereas Unity
        /// builds the sprite from that region of the texture.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite();
    }
    public enum TextureFormat { RGB24 = 3 }
    public class Texture2D : Object
    {
        /// <summary>
        /// The size is discarded and no pixel data exists, unlike Unity's Texture2D, which keeps
        /// its width and height.
        /// </summary>
        public Texture2D(int width, int height) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name, length = lengthSamples / (float)frequency };
    }

    public class Canvas : Behaviour { }
    public class Animator : Behaviour { public float speed { get; set; } = 1; }

    public class ParticleSystem : Component, ITicking
    {
        float left;
        public float duration { get; set; } = 1;
        public bool isPlaying { get; private set; }
        public void Play() { if (!isPlaying) { isPlaying = true; left = duration; } }
        void ITicking.Tick() { if (isPlaying && gameObject.activeInHierarchy && (left -= Time.deltaTime) <= 0) isPlaying = false; }
    }

    public class AudioSource : Behaviour, ITicking
    {
        float vol = 1;
        bool paused, playing;
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get => vol; set => vol = Mathf.Clamp01(value); }
        public float time { get; set; }
        public bool isPlaying => playing;
        public void Play() { playing = true; paused = false; time = 0; }
        public void Pause() { if (playing) { playing = false; paused = true; } }
        public void UnPause() { if (paused) { playing = true; paused = false; } }
        public void Stop() { playing = paused = false; time = 0; }
        void ITicking.Tick()
        {
            if (!enabled || !gameObject.activeInHierarchy) return;
            if (!playing) return;
            time += Time.unscaledDeltaTime;
            float len = clip?.length ?? 0;
            if (len > 0 && time >= len) { if (loop) time %= len; else Stop(); }
        }
    }

    public class SpriteRenderer : Behaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public enum TextAnchor { MiddleLeft }
    public class GUIStyleState { public Color textColor { get; set; } = new Color(0, 0, 0); }
    public class GUIStyle
    {
        public TextAnchor alignment { get; set; }
        public int fontSize { get; set; }
        public GUIStyleState normal { get; set; } = new GUIStyleState();
    }
    public static class GUI
    {
        internal static readonly System.Collections.Generic.List<string> drawn = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Nothing is drawn: the text is only appended to the drawn list, where Unity would render
        /// the label on screen.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => drawn.Add(text);
    }
}

namespace UnityEngine.Audio { public class AudioMixer : Object { } }

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class FormerlySerializedAsAttribute : Attribute { }
}
