// Stand-in for the Unity engine (not the engine itself): UI, events, event triggers and the video
// player as the game's scripts call them. A video is not decoded: its length is read from the MP4
// file's movie header, and playing it lasts that long.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        List<UnityAction> calls = new List<UnityAction>();

        public void AddListener(UnityAction call) { calls.Add(call); }
        public void RemoveAllListeners() { calls.Clear(); }

        public void Invoke()
        {
            foreach (var call in calls.ToArray()) call();
        }
    }

    public class UnityEvent<T0>
    {
        List<UnityAction<T0>> calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { calls.Add(call); }

        public void Invoke(T0 arg0)
        {
            foreach (var call in calls.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class RawImage : Behaviour
    {
        public Texture texture;
    }

    public class Text : Behaviour
    {
        public string text;
    }

    public class Button : Behaviour
    {
        public Events.UnityEvent onClick = new Events.UnityEvent();
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
    }

    public enum EventTriggerType
    {
        PointerDown
    }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : Events.UnityEvent<BaseEventData>
        {
        }

        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();
    }
}

namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler prepareCompleted, started;
        public event ErrorEventHandler errorReceived;
        public string url;
        public Texture texture;
        float length, playingUntil = -1;

        public bool isPlaying { get { return Time.unscaledTime < playingUntil; } }

        /// <summary>
        /// Prepare finishes before it returns, raising errorReceived or prepareCompleted at once,
        /// unlike Unity, where preparation runs asynchronously and these events come later.
        /// </summary>
        public void Prepare()
        {
            length = File.Exists(url) ? MovieLength(File.ReadAllBytes(url)) : 0;
            if (length <= 0)
            {
                if (errorReceived != null) errorReceived(this, "cannot play " + url);
                return;
            }
            texture = new Texture2D(2, 2) { name = Path.GetFileName(url) };
            if (prepareCompleted != null) prepareCompleted(this);
        }

        /// <summary>
        /// Without an earlier Prepare the length is still zero, so isPlaying is false at once,
        /// whereas Unity's Play prepares the video itself first.
        /// </summary>
        public void Play()
        {
            playingUntil = Time.unscaledTime + length;
            PlayMode.Report("[video] " + Path.GetFileName(url));
            if (started != null) started(this);
        }

        public void Stop()
        {
            playingUntil = -1;
        }

        // Seconds from the MP4 movie header ("mvhd", version 0): time scale and duration.
        static float MovieLength(byte[] data)
        {
            int at = Encoding.ASCII.GetString(data).IndexOf("mvhd", StringComparison.Ordinal);
            if (at < 0 || at + 24 > data.Length) return 0;
            int timeScale = Texture2D.ReadInt(data, at + 16), duration = Texture2D.ReadInt(data, at + 20);
            return timeScale > 0 ? (float)duration / timeScale : 0;
        }
    }
}
