// Stand-in for the Unity engine (not the engine itself): rendering, sound, camera, downloads and
// the Android bridge as the game's scripts call them. Nothing is drawn or played: what a player
// would see and hear is printed as a line. Sprites, textures and clips are blank placeholders.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Takes the size from a PNG image's header; other data is refused.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only PNG is accepted, and no pixels are read. Unity's LoadImage also takes JPG data
            // and decodes the pixels.
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (data == null || data.Length < 24) return false;
            for (int i = 0; i < 8; i++) if (data[i] != signature[i]) return false;
            width = ReadInt(data, 16);
            height = ReadInt(data, 20);
            return true;
        }

        internal static int ReadInt(byte[] data, int at)
        {
            return (data[at] << 24) | (data[at + 1] << 16) | (data[at + 2] << 8) | data[at + 3];
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect rect;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, name = texture.name ?? texture.width + "x" + texture.height };
        }
    }

    public class Renderer : Component
    {
        public virtual Bounds bounds { get { return new Bounds(transform.position, new Vector3()); } }
    }

    public class SpriteRenderer : Renderer
    {
        public const float PixelsPerUnit = 100;
        public Sprite sprite;
        public Color color = Color.white;

        public override Bounds bounds
        {
            get
            {
                // Only the sprite's pixel size is used, so the transform's scale does not change
                // the bounds, unlike Unity's world-space bounds.
                var size = sprite ? new Vector3(sprite.rect.width / PixelsPerUnit, sprite.rect.height / PixelsPerUnit, 0) : new Vector3();
                return new Bounds(transform.position, size);
            }
        }
    }

    public class TextMesh : Component
    {
        public string text;
    }

    public class RectTransform : Component
    {
        public Vector2 sizeDelta;

        public Rect rect { get { return new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y); } }
        public Transform parent { get { return transform.parent; } }
    }

    public class Animator : Behaviour
    {
        internal string state;

        public void Play(string stateName)
        {
            state = stateName;
            PlayMode.Report("[anim] " + PlayMode.PathOf(gameObject) + ": " + stateName);
        }
    }

    public class Camera : Behaviour
    {
        float? aspect_;

        public float aspect
        {
            get { return aspect_ ?? (float)Screen.width / Screen.height; }
            set { aspect_ = value; }
        }

        public static Camera main
        {
            get
            {
                var go = GameObject.FindGameObjectWithTag("MainCamera");
                return go ? go.GetComponent<Camera>() : null;
            }
        }
    }

    public class AudioClip : Object
    {
        public float length;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    /// <summary>A sound lasts its clip's length in real time; a muted one is not heard.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool mute;
        float playingUntil;

        public bool isPlaying { get { return Time.unscaledTime < playingUntil; } }

        public void Play()
        {
            if (!clip) return;
            playingUntil = Time.unscaledTime + clip.length;
            Heard(clip);
        }

        public void PlayOneShot(AudioClip clip)
        {
            if (!clip) return;
            playingUntil = Math.Max(playingUntil, Time.unscaledTime + clip.length);
            Heard(clip);
        }

        void Heard(AudioClip clip)
        {
            if (!mute) PlayMode.Report("[sound] " + PlayMode.PathOf(gameObject) + ": " + clip.name);
        }
    }

    /// <summary>Downloads an http(s) URL in the background and a file URL at once; a coroutine
    /// that yields it resumes once it is done.</summary>
    public class WWW : YieldInstruction
    {
        public readonly string url;
        public byte[] bytes = new byte[0];
        public string error;
        readonly Thread download;

        public WWW(string url)
        {
            this.url = url;
            download = new Thread(() =>
            {
                try
                {
                    var request = WebRequest.Create(url);
                    request.Timeout = 10000;
                    using (var response = request.GetResponse())
                    using (var stream = response.GetResponseStream())
                    using (var memory = new MemoryStream())
                    {
                        stream.CopyTo(memory);
                        bytes = memory.ToArray();
                    }
                }
                catch (Exception e)
                {
                    error = e.Message;
                }
            }) { IsBackground = true };
            download.Start();
            if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase)) download.Join();
        }

        public bool isDone { get { return !download.IsAlive; } }

        public string text { get { return Encoding.UTF8.GetString(bytes); } }

        public Texture2D texture
        {
            get
            {
                var tex = new Texture2D(2, 2) { name = Path.GetFileNameWithoutExtension(new Uri(url).LocalPath) };
                tex.LoadImage(bytes);
                return tex;
            }
        }
    }

    /// <summary>Reached only on Android, which this host is not.</summary>
    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className)
        {
        }

        public T Call<T>(string methodName, params object[] args)
        {
            throw new NotSupportedException("Android only: " + methodName);
        }

        public T GetStatic<T>(string fieldName)
        {
            throw new NotSupportedException("Android only: " + fieldName);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }
}
