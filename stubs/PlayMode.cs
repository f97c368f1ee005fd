// Stand-in for the editor's play mode (not the engine itself): scenes built from layouts that the
// host registers, the frame loop with its message calls and coroutines, input that the host passes
// in, and the lines a player would see and hear, printed as plain text.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class PlayMode
    {
        /// <summary>
        /// Every frame advances unscaled time by exactly this fixed 0.02 s, where Unity's frame
        /// time varies. With fixedDeltaTime also 0.02, one FixedUpdate and physics step run per
        /// frame at timeScale 1; at timeScale 0.5 game time grows by 0.01 per frame, so one runs
        /// every second frame.
        /// </summary>
        public const float FrameTime = 0.02f;
        public static Action<string> output = Console.WriteLine;
        public static Dictionary<string, Action> layouts = new Dictionary<string, Action>();
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<GameObject> destroyQueue = new List<GameObject>();
        internal static List<AsyncOperation> loads = new List<AsyncOperation>();
        internal static HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static string activeScene = string.Empty;
        internal static bool loading;
        internal static int frame, pass;
        static double gameTime, fixedTime;

        public static void Report(string line)
        {
            output(line);
        }

        // Runs one call from the engine into a script; an exception is logged as the editor's
        // console would, and the frame goes on. False when it threw.
        internal static bool Guard(Action call)
        {
            try { call(); }
            catch (Exception e)
            {
                var inner = e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Report("[exception] " + inner.GetType().Name + ": " + inner.Message);
                return false;
            }
            return true;
        }

        internal static IEnumerable<GameObject> Live()
        {
            return objects.Where(g => !g.transform.root.gameObject.prefab).ToList();
        }

        public static string PathOf(GameObject go)
        {
            return go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;
        }

        /// <summary>Finds an object by its path from a root, active or not; while a scene is
        /// built, among that scene's objects only.</summary>
        public static GameObject Find(string path)
        {
            var parts = path.Split(new[] { '/' }, 2);
            foreach (var root in Live().Where(g => g.transform.parent == null && g.name == parts[0] && !(loading && g.kept)))
            {
                var t = parts.Length == 1 ? root.transform : root.transform.Find(parts[1]);
                if (t != null) return t.gameObject;
            }
            return null;
        }

        /// <summary>Keeps an object out of the scene, to be copied with Instantiate.</summary>
        public static T MakePrefab<T>(T component) where T : Component
        {
            component.gameObject.prefab = true;
            return component;
        }

        internal static void AwakeAll(GameObject go)
        {
            if (!go.activeInHierarchy) return;
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToList())
            {
                if (mb.awoken) continue;
                mb.awoken = true;
                mb.Send("Awake");
            }
            foreach (var child in go.transform.children.ToList()) AwakeAll(child.gameObject);
        }

        public static void LoadScene(string scene)
        {
            foreach (var go in objects.Where(g => g.transform.parent == null && !g.transform.root.gameObject.kept).ToList())
                go.DestroyNow();
            activeScene = scene;
            Report("[scene] " + scene);
            var before = new HashSet<GameObject>(objects);
            loading = true;
            try { layouts[scene](); }
            finally { loading = false; }
            foreach (var go in objects.Where(g => !before.Contains(g) && g.transform.parent == null).ToList())
                AwakeAll(go);
        }

        internal static AsyncOperation LoadAsync(string scene)
        {
            var op = new AsyncOperation { scene = scene };
            loads.Add(op);
            return op;
        }

        /// <summary>Clears every object, key, coroutine and pref, as a new start of the program.</summary>
        public static void Reset()
        {
            foreach (var go in objects.ToList()) go.DestroyNow();
            coroutines.Clear();
            destroyQueue.Clear();
            loads.Clear();
            keys.Clear();
            PlayerPrefs.prefs.Clear();
            Time.timeScale = 1;
            Time.time = Time.unscaledTime = 0;
            gameTime = fixedTime = 0;
            Screen.orientation = ScreenOrientation.LandscapeLeft;
            activeScene = string.Empty;
        }

        static List<MonoBehaviour> Running()
        {
            return Live().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>())
                .Where(mb => mb.enabled && mb.awoken).ToList();
        }

        static void Call(string method)
        {
            foreach (var mb in Running())
                if (!mb.destroyed && mb.gameObject.activeInHierarchy && mb.enabled) mb.Send(method);
        }

        static void Resume(bool endOfFrame)
        {
            pass++;
            coroutines.RemoveAll(c => c.done || c.owner.destroyed || !c.owner.gameObject.activeInHierarchy);
            foreach (var c in coroutines.ToList())
                if (!c.done && !c.owner.destroyed && c.owner.gameObject.activeInHierarchy && c.Ready(endOfFrame)) c.Step();
        }

        /// <summary>One frame: Start, fixed steps with physics, Update, coroutines, LateUpdate, end of frame.</summary>
        public static void Frame()
        {
            frame++;
            Time.unscaledTime += FrameTime;
            Time.deltaTime = FrameTime * Time.timeScale;
            gameTime += Time.deltaTime;
            Time.time = (float)gameTime;
            foreach (var mb in Running().Where(mb => !mb.started))
            {
                mb.started = true;
                mb.Send("Start");
            }
            while (fixedTime + Time.fixedDeltaTime <= gameTime + 1e-5)
            {
                fixedTime += Time.fixedDeltaTime;
                float dt = Time.deltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Call("FixedUpdate");
                Physics2D.Step(Time.fixedDeltaTime);
                Time.deltaTime = dt;
            }
            Call("Update");
            Resume(false);
            Call("LateUpdate");
            Resume(true);
            foreach (var op in loads.ToList())
            {
                // Load progress is a fixed climb rather than real loading: 0.3, 0.6, then 0.9 on
                // the third pass of this loop. At that point the scene is built at once if
                // activation is allowed; otherwise the operation waits at 0.9.
                op.progress = Mathf.Min(0.9f, op.progress + 0.3f);
                if (op.progress < 0.9f || !op.allowSceneActivation) continue;
                loads.Remove(op);
                LoadScene(op.scene);
                op.progress = 1;
                op.isDone = true;
            }
            foreach (var go in destroyQueue.ToList()) if (!go.destroyed) go.DestroyNow();
            destroyQueue.Clear();
            keys.Clear();
        }

        public static void Run(float seconds)
        {
            for (float t = 0; t < seconds - 1e-4f; t += FrameTime) Frame();
        }

        /// <summary>A key held down for one frame.</summary>
        public static void Press(KeyCode key)
        {
            keys.Add(key);
            Frame();
        }

        /// <summary>A mouse click on an object with an enabled 2D collider, and the frame after it.</summary>
        public static bool Click(GameObject go)
        {
            var collider = go ? go.GetComponent<Collider2D>() : null;
            if (!collider || !collider.enabled || !go.activeInHierarchy) return false;
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToList()) mb.Send("OnMouseDown");
            Frame();
            return true;
        }

        /// <summary>A tap on a UI Button, or a pointer-down on an EventTrigger, and the frame after it.</summary>
        public static bool Tap(GameObject go)
        {
            if (!go || !go.activeInHierarchy) return false;
            var button = go.GetComponent<Button>();
            var trigger = go.GetComponent<EventTrigger>();
            // Every entry of the EventTrigger is invoked with a plain BaseEventData, whatever its
            // event type, whereas Unity calls only the entries whose event matches the pointer
            // event.
            if (button && button.enabled) Guard(() => button.onClick.Invoke());
            else if (trigger && trigger.enabled) foreach (var entry in trigger.triggers) Guard(() => entry.callback.Invoke(new BaseEventData()));
            else return false;
            Frame();
            return true;
        }

        /// <summary>One object's state, as a player would see it.</summary>
        public static string Show(GameObject go)
        {
            var parts = new List<string> { PathOf(go), go.activeInHierarchy ? "active" : "inactive", "at " + go.transform.position };
            foreach (var c in go.components)
            {
                if (c is SpriteRenderer sr) parts.Add("sprite " + (sr.sprite ? sr.sprite.name : "none") + " colour " + sr.color);
                if (c is Image img) parts.Add("image " + (img.sprite ? img.sprite.name : "none") + (img.enabled ? "" : " (off)") + " colour " + img.color);
                if (c is RawImage raw) parts.Add("texture " + (raw.texture ? raw.texture.name : "none"));
                if (c is Text text) parts.Add("text " + text.text);
                if (c is TextMesh mesh) parts.Add("text " + mesh.text);
                if (c is Animator anim) parts.Add("animator " + (anim.state ?? "idle"));
                if (c is Collider2D col) parts.Add("collider " + (col.enabled ? "on" : "off"));
                if (c is RectTransform rt) parts.Add("size " + rt.sizeDelta);
            }
            if (go.transform.localScale != Vector3.one) parts.Add("scale " + go.transform.localScale);
            return string.Join(", ", parts);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        public static Scene GetActiveScene()
        {
            return new Scene { name = PlayMode.activeScene };
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return PlayMode.LoadAsync(sceneName);
        }
    }
}
