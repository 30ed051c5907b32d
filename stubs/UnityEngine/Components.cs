// Stand-in for Unity's audio, effect and rendering components and assets (AudioSource, AudioClip,
// AudioListener, AudioLowPassFilter, ParticleSystem, Animator, Renderer, SpriteRenderer, Material,
// Shader, Sprite, RenderTexture, Graphics, TextAsset) and for PlayerPrefs. There is no sound device
// or renderer, so these keep the state the scripts set; PlayerPrefs keeps a key=value file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool isPlaying { get; private set; }
        public AudioClip lastPlayedOneShot { get; private set; }

        public void Play() => isPlaying = true;
        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale) => lastPlayedOneShot = clip;
    }

    public class AudioListener : Behaviour
    {
        public static float volume { get; set; } = 1f;
    }

    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency { get; set; } = 5000f;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
    }

    public class Animator : Behaviour
    {
        public string lastTrigger { get; private set; }
        public void SetTrigger(string name) => lastTrigger = name;
    }

    public class Renderer : Component
    {
        Material own;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }

        /// <summary>The first read gives this renderer its own copy of the shared material.</summary>
        public Material material
        {
            get
            {
                if (own == null || own != sharedMaterial)
                {
                    own = new Material(sharedMaterial);
                    sharedMaterial = own;
                }
                return own;
            }
        }

        internal override Component CloneComponent()
        {
            var copy = (Renderer)base.CloneComponent();
            copy.own = null;
            return copy;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
        public Sprite sprite { get; set; }
    }

    public class Sprite : Object { }

    public class Shader : Object
    {
        /// <summary>Whether the device can run the shader; the stand-in's device can unless told otherwise.</summary>
        public bool isSupported { get; set; } = true;
    }

    public class Material : Object
    {
        readonly Dictionary<string, Vector4> vectors = new Dictionary<string, Vector4>();

        public Material(Shader shader) { name = shader?.name; }

        internal Material(Material source)
        {
            name = source.name + " (Instance)";
            color = source.color;
            foreach (var entry in source.vectors) vectors[entry.Key] = entry.Value;
        }

        public Color color { get; set; } = Color.white;
        public HideFlags hideFlags { get; set; }
        public void SetVector(string name, Vector4 value) => vectors[name] = value;
        public Vector4 GetVector(string name) => vectors.TryGetValue(name, out Vector4 v) ? v : default;
    }

    public class RenderTexture : Object { }

    public static class Graphics
    {
        /// <summary>No renderer: the image is not drawn; the material's parameters are what the effect sets.</summary>
        public static void Blit(RenderTexture source, RenderTexture dest, Material mat) { }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    /// <summary>Kept in a key=value file named by the environment variable PLAYERPREFS, else
    /// playerprefs.txt in the working folder, so progress survives a restart.</summary>
    public static class PlayerPrefs
    {
        static string FilePath => Environment.GetEnvironmentVariable("PLAYERPREFS") is string path && path.Length > 0 ? path : "playerprefs.txt";

        static Dictionary<string, string> Read()
        {
            var prefs = new Dictionary<string, string>();
            if (!File.Exists(FilePath)) return prefs;
            foreach (string line in File.ReadAllLines(FilePath))
            {
                int split = line.IndexOf('=');
                if (split > 0) prefs[line.Substring(0, split)] = line.Substring(split + 1);
            }
            return prefs;
        }

        static void Write(string key, string value)
        {
            var prefs = Read();
            prefs[key] = value;
            File.WriteAllLines(FilePath, prefs.Select(e => e.Key + "=" + e.Value));
        }

        public static bool HasKey(string key) => Read().ContainsKey(key);
        public static string GetString(string key) => Read().TryGetValue(key, out string v) ? v : "";
        public static int GetInt(string key) => int.TryParse(GetString(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out int v) ? v : 0;
        public static float GetFloat(string key) => float.TryParse(GetString(key), NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : 0f;
        public static void SetString(string key, string value) => Write(key, value);
        public static void SetInt(string key, int value) => Write(key, value.ToString(CultureInfo.InvariantCulture));
        public static void SetFloat(string key, float value) => Write(key, value.ToString(CultureInfo.InvariantCulture));
        public static void DeleteAll() => File.Delete(FilePath);
    }
}
