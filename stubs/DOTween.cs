// Small working replacement for the DOTween library (not the library itself): alpha fades of a
// SpriteRenderer over game time, with loops, run by a hidden object that DOTween.Init makes.
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum LoopType
    {
        Restart, Yoyo
    }

    public class Tween
    {
        public float timeScale = 1;
        internal float elapsed, duration, from, to;
        internal int loops = 1;
        internal LoopType loopType;
        internal SpriteRenderer target;

        // Advances the fade; false once its loops are done or its target is gone.
        internal bool Update(float deltaTime)
        {
            if (!target) return false;
            elapsed += deltaTime * timeScale;
            int loop = (int)(elapsed / duration);
            bool finished = loops >= 0 && loop >= loops;
            float t = finished ? 1 : (elapsed - loop * duration) / duration;
            if (!finished && loopType == LoopType.Yoyo && loop % 2 == 1) t = 1 - t;
            var c = target.color;
            target.color = new Color(c.r, c.g, c.b, Mathf.Lerp(from, to, t));
            return !finished;
        }
    }

    public class Tweener : Tween
    {
    }

    public static class DOTween
    {
        internal static List<Tween> tweens = new List<Tween>();

        public static void Init()
        {
            if (GameObject.Find("[DOTween]")) return;
            var go = new GameObject("[DOTween]");
            go.AddComponent<DOTweenComponent>();
            Object.DontDestroyOnLoad(go);
        }
    }

    public class DOTweenComponent : MonoBehaviour
    {
        void Update()
        {
            DOTween.tweens.RemoveAll(t => !t.Update(Time.deltaTime));
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            var tween = new Tweener { target = target, from = target.color.a, to = endValue, duration = duration };
            DOTween.tweens.Add(tween);
            return tween;
        }
    }

    public static class TweenSettingsExtensions
    {
        /// <summary>-1 loops for ever.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }
    }
}
