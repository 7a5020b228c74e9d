// Stand-in for the Unity engine, not Unity's code: the frame loop that the example drives (Awake,
// Start, Update, coroutines, Time), written from what the game's scripts and the example call.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>The player loop: the example (or a test) calls Frame for each frame it runs.</summary>
    public static class Engine
    {
        private const float FrameTime = 1f / 30f;

        public static void Frame()
        {
            SceneManager.LoadPending();
            Time.frameCount++;
            Time.time += FrameTime;
            List<MonoBehaviour> behaviours = ActiveBehaviours();
            foreach (MonoBehaviour mb in behaviours)
            {
                if (!mb.started && mb.enabled && mb.gameObject.activeInHierarchy && !mb.destroyed)
                {
                    mb.started = true;
                    Messages.Invoke(mb, "Start");
                }
            }
            foreach (MonoBehaviour mb in behaviours)
                if (mb.started && mb.enabled && mb.gameObject.activeInHierarchy && !mb.destroyed)
                    Messages.Invoke(mb, "Update");
            foreach (MonoBehaviour mb in behaviours)
            {
                foreach (Coroutine c in mb.coroutines.ToArray())
                {
                    if (mb.destroyed || !mb.gameObject.activeInHierarchy)
                        break;
                    if (c.lastStep != Time.frameCount)
                        Step(c);
                    if (c.done)
                        mb.coroutines.Remove(c);
                }
            }
            SceneManager.LoadPending();
        }

        /// <summary>True while a coroutine of an active behaviour has not finished.</summary>
        public static bool Busy
        {
            get { return ActiveBehaviours().Exists(mb => mb.coroutines.Count > 0); }
        }

        /// <summary>Destroys every object, those kept across scenes too, as when the player quits.</summary>
        public static void Reset()
        {
            foreach (GameObject root in GameObject.roots.ToArray())
                Object.Destroy(root);
            SceneManager.CancelPending();
        }

        private static List<MonoBehaviour> ActiveBehaviours()
        {
            return GameObject.AllActive().SelectMany(go => go.components.OfType<MonoBehaviour>()).ToList();
        }

        internal static void Awaken(GameObject go)
        {
            foreach (GameObject child in go.transform.Walk().ToArray())
                if (child.activeInHierarchy)
                    foreach (MonoBehaviour mb in child.components.OfType<MonoBehaviour>().ToArray())
                        Awaken(mb);
        }

        internal static void Awaken(MonoBehaviour mb)
        {
            if (mb.awoken || mb.destroyed)
                return;
            mb.awoken = true;
            Messages.Invoke(mb, "Awake");
        }

        /// <summary>Runs a coroutine up to its next yield: null waits a frame, WaitForSeconds waits
        /// for the time, a Coroutine waits for it to end, an IEnumerator runs nested.</summary>
        internal static void Step(Coroutine c)
        {
            c.lastStep = Time.frameCount;
            while (!c.done)
            {
                if (c.waitUntil > Time.time)
                    return;
                if (c.waitFor != null && !c.waitFor.done)
                    return;
                c.waitFor = null;
                IEnumerator top = c.stack.Peek();
                if (!top.MoveNext())
                {
                    c.stack.Pop();
                    c.done = c.stack.Count == 0;
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        c.stack.Push(nested);
                        continue;
                    case WaitForSeconds wait:
                        c.waitUntil = Time.time + wait.seconds;
                        return;
                    case Coroutine other:
                        c.waitFor = other;
                        return;
                    default:
                        return;
                }
            }
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool done;
        internal int lastStep = -1;
        internal float waitUntil;
        internal Coroutine waitFor;

        internal Coroutine(IEnumerator routine)
        {
            stack.Push(routine);
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        internal static int frameCount;
    }
}
