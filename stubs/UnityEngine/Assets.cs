// Stands in for the Unity engine's assets, renderers, camera, colliders and audio: plain holders, nothing draws or plays.
using System;
using System.Text.Json;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type type) { }
        public RequireComponent(Type type, Type type2) { }
    }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Only Awake is called here, found by reflection on the exact type; Unity's CreateInstance
        /// also sends OnEnable to the new asset.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T so = (T)Activator.CreateInstance(typeof(T), true);
            System.Reflection.MethodInfo awake = typeof(T).GetMethod("Awake", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            if (awake != null) awake.Invoke(so, null);
            return so;
        }
    }

    public class TextAsset : Object
    {
        private readonly string content;

        public TextAsset() : this("") { }
        public TextAsset(string text) { this.content = text; }

        public string text { get { return this.content; } }
        public byte[] bytes { get { return System.Text.Encoding.UTF8.GetBytes(this.content); } }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Unity's JsonUtility writes public fields and SerializeField-marked private fields but no
        /// properties. This writes public fields and public properties, and skips private fields.
        /// </summary>
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json) { return JsonSerializer.Deserialize<T>(json, options); }
        public static object FromJson(string json, Type type) { return JsonSerializer.Deserialize(json, type, options); }
        public static string ToJson(object obj) { return JsonSerializer.Serialize(obj, obj.GetType(), options); }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public Bounds bounds { get; set; } = new Bounds(Vector3.zero, Vector3.one);
        public Texture2D texture { get; set; }
        public float pixelsPerUnit { get; set; } = 100f;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            // The pivot argument is ignored, so the bounds are always centred on zero at 100
            // pixels per unit; Unity places the centre by the pivot.
            return new Sprite { texture = texture, rect = rect, bounds = new Bounds(Vector3.zero, new Vector3(rect.width / 100f, rect.height / 100f, 0f)) };
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public int sortingOrder;

        public bool isVisible { get { return this.enabled && this.gameObject.activeInHierarchy; } }

        public virtual Bounds bounds { get { return new Bounds(this.transform.position, Vector3.zero); } }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool flipX;

        public override Bounds bounds
        {
            get
            {
                Vector3 size = this.sprite == null ? Vector3.zero : Vector3.Scale(this.sprite.bounds.size, this.transform.lossyScale);
                return new Bounds(this.transform.position + (this.sprite == null ? Vector3.zero : this.sprite.bounds.center), size);
            }
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float aspect = 16f / 9f;
        public int pixelHeight = Screen.height;
    }

    public class Collider2D : Behaviour
    {
        public Bounds bounds { get { return new Bounds(this.transform.position, Vector3.one); } }
    }

    public class BoxCollider2D : Collider2D
    {
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;

        public bool isPlaying { get; private set; }

        public void Play() { this.isPlaying = this.clip != null; }
        public void Stop() { this.isPlaying = false; }
        public void Pause() { this.isPlaying = false; }
        public void PlayOneShot(AudioClip clip) { this.lastOneShot = clip; }
        public void PlayOneShot(AudioClip clip, float volumeScale) { this.lastOneShot = clip; }

        public AudioClip lastOneShot { get; private set; }
    }
}

namespace UnityEngine
{
    public enum SpriteAlignment
    {
        Center,
        TopLeft,
        TopCenter,
        TopRight,
        LeftCenter,
        RightCenter,
        BottomLeft,
        BottomCenter,
        BottomRight,
        Custom
    }
}
