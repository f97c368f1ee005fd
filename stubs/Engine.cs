// Stand-in for the Unity engine (not the engine itself): objects, components, transforms and
// coroutines as the game's scripts call them. PlayMode.cs runs them frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string name_;
        internal bool destroyed;

        public virtual string name { get { return name_; } set { name_ = value; } }

        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        internal Object Copy()
        {
            return (Object)MemberwiseClone();
        }

        /// <summary>Destroys a GameObject at the end of the frame; a texture or sprite at once.</summary>
        public static void Destroy(Object obj)
        {
            // A component passed here is only flagged and stays in its object's list, so
            // GetComponent still returns it. Unity removes it from the object.
            if (obj is GameObject) PlayMode.destroyQueue.Add((GameObject)obj);
            else obj.destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? ((Component)target).gameObject;
            go.transform.root.gameObject.kept = true;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var source = original as GameObject ?? ((Component)(object)original).gameObject;
            // The rotation argument is ignored, and the copy keeps the source's orientation,
            // whereas Unity applies the rotation.
            var copy = GameObject.Clone(source, null);
            copy.name = source.name + "(Clone)";
            copy.transform.position = position;
            PlayMode.AwakeAll(copy);
            if (original is GameObject) return (T)(object)copy;
            return (T)(object)copy.components[source.components.IndexOf((Component)(object)original)];
        }

        public static T[] FindObjectsOfType<T>() where T : Component
        {
            return PlayMode.Live().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject;

        public Transform transform { get { return gameObject.transform; } }
        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
        public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

        public T GetComponent<T>() where T : Component
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>() where T : Component
        {
            var found = new List<T>();
            Collect(transform, found);
            return found.ToArray();
        }

        static void Collect<T>(Transform t, List<T> found) where T : Component
        {
            if (!t.gameObject.activeSelf) return;
            found.AddRange(t.gameObject.components.OfType<T>());
            foreach (var child in t.children) Collect(child, found);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field, so turning it off or on calls no OnDisable or OnEnable, unlike Unity's
        /// property, which does.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine { owner = this };
            c.stack.Push(routine);
            PlayMode.coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopAllCoroutines()
        {
            foreach (var c in PlayMode.coroutines.Where(c => c.owner == this)) c.done = true;
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }

        // Calls a message method found by name, as the engine does; one that returns IEnumerator
        // runs as a coroutine.
        internal void Send(string method, params object[] args)
        {
            var m = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
            if (m == null) return;
            object result = null;
            PlayMode.Guard(() => result = m.Invoke(this, args));
            if (result is IEnumerator e) StartCoroutine(e);
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool kept, prefab, active = true;
        public Transform transform;
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            PlayMode.objects.Add(this);
        }

        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy { get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            if (active == value) return;
            active = value;
            if (!PlayMode.loading) PlayMode.Report((value ? "[show] " : "[hide] ") + PlayMode.PathOf(this));
            if (value) PlayMode.AwakeAll(this);
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var c = new T { gameObject = this };
            components.Add(c);
            if (c is MonoBehaviour && !PlayMode.loading) PlayMode.AwakeAll(this);
            return c;
        }

        public static GameObject Find(string name)
        {
            var path = name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            return PlayMode.Live().FirstOrDefault(g => g.activeInHierarchy && Matches(g.transform, path, path.Length - 1));
        }

        static bool Matches(Transform t, string[] path, int i)
        {
            if (t == null || t.name != path[i]) return false;
            return i == 0 || Matches(t.parent, path, i - 1);
        }

        public static GameObject FindGameObjectWithTag(string tag)
        {
            return FindGameObjectsWithTag(tag).FirstOrDefault();
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return PlayMode.Live().Where(g => g.activeInHierarchy && g.tag == tag).ToArray();
        }

        internal static GameObject Clone(GameObject source, Transform parent)
        {
            var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer, active = source.active };
            copy.transform.parent = parent;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localScale = source.transform.localScale;
            // Index 0 is the Transform that the constructor already made. MemberwiseClone is
            // shallow, so a copied script that points at an object inside the source hierarchy
            // still points at the original, whereas Unity remaps such references to the copy.
            foreach (var c in source.components.Skip(1))
            {
                var cc = (Component)c.Copy();
                cc.gameObject = copy;
                if (cc is MonoBehaviour mb) mb.awoken = mb.started = false;
                copy.components.Add(cc);
            }
            foreach (var child in source.transform.children) Clone(child.gameObject, copy.transform);
            return copy;
        }

        internal void DestroyNow()
        {
            foreach (var child in transform.children.ToArray()) child.gameObject.DestroyNow();
            destroyed = true;
            foreach (var c in components) c.destroyed = true;
            transform.parent = null;
            PlayMode.objects.Remove(this);
        }
    }

    public class Transform : Component
    {
        internal List<Transform> children = new List<Transform>();
        Transform parent_;
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Vector3 position
        {
            // Only local positions are added up, and parent scale and rotation are ignored,
            // whereas Unity applies both.
            get { return parent_ == null ? localPosition : parent_.position + localPosition; }
            set { localPosition = parent_ == null ? value : value - parent_.position; }
        }

        public Transform parent
        {
            get { return parent_; }
            set
            {
                var p = position;
                if (parent_ != null) parent_.children.Remove(this);
                parent_ = value;
                if (value != null) value.children.Add(this);
                position = p;
            }
        }

        public Transform root { get { return parent_ == null ? this : parent_.root; } }
        public int childCount { get { return children.Count; } }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (var part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                t = t.children.FirstOrDefault(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal MonoBehaviour owner;
        internal bool done;
        internal object wait;
        internal float resumeAt;
        internal int lastFrame = -1, lastPass = -1;

        internal bool Ready(bool endOfFrame)
        {
            if (endOfFrame) return wait is WaitForEndOfFrame && lastPass < PlayMode.pass;
            if (wait is WaitForEndOfFrame || lastFrame >= PlayMode.frame) return false;
            if (wait is WaitForSeconds) return Time.time >= resumeAt;
            if (wait is Coroutine c) return c.done;
            if (wait is AsyncOperation a) return a.isDone;
            if (wait is WWW www) return www.isDone;
            return true;
        }

        internal void Step()
        {
            lastFrame = PlayMode.frame;
            lastPass = PlayMode.pass;
            while (!done)
            {
                bool moved = false;
                var top = stack.Peek();
                // A coroutine that throws ends there, with the coroutines it was nested in.
                done = !PlayMode.Guard(() => moved = top.MoveNext());
                if (done) return;
                if (!moved)
                {
                    stack.Pop();
                    done = stack.Count == 0;
                    continue;
                }
                wait = top.Current;
                if (wait is IEnumerator nested) { stack.Push(nested); continue; }
                if (wait is WaitForSeconds w) resumeAt = Time.time + w.seconds;
                return;
            }
        }
    }
}
