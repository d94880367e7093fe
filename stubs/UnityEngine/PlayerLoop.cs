// Stands in for the engine's frame loop (the part of Unity that calls the scripts), for Time, and for
// Coroutine, YieldInstruction, WaitForSeconds, WaitForEndOfFrame and AsyncOperation, and for the
// engine's main-thread SynchronizationContext (an await begun in a frame goes on in a later frame).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// One call of RunFrame is one frame: posted actions, Start, FixedUpdate and Update, coroutines, the
    /// end-of-frame coroutines, then the objects queued by Destroy and the loads that were asked for on an
    /// earlier frame. Everything but Post runs on the thread that calls RunFrame.
    /// </summary>
    public static class PlayerLoop
    {
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> destroyQueue = new List<Object>();
        private static readonly List<(int frame, Action finish)> loads = new List<(int, Action)>();
        private static readonly Queue<Action> posted = new Queue<Action>();
        internal static bool quitRequested;
        private static readonly SynchronizationContext mainThread = new MainThreadContext();

        private sealed class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                PlayerLoop.Post(() => d(state));
            }
        }

        /// <summary>Queues an action for the start of the next frame; callable from any thread.</summary>
        public static void Post(Action action)
        {
            lock (posted)
            {
                posted.Enqueue(action);
            }
        }

        /// <summary>Runs one frame; false once Application.Quit was called.</summary>
        public static bool RunFrame()
        {
            SynchronizationContext outer = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(mainThread);
            Time.BeginFrame();
            Action[] actions;
            lock (posted)
            {
                actions = posted.ToArray();
                posted.Clear();
            }
            foreach (Action action in actions)
            {
                Guard(action);
            }
            MonoBehaviour[] current = behaviours.ToArray();
            foreach (MonoBehaviour b in current)
            {
                if (!b.started && Runs(b))
                {
                    b.started = true;
                    b.Send("Start");
                }
            }
            foreach (string message in new[] { "FixedUpdate", "Update" })
            {
                foreach (MonoBehaviour b in current)
                {
                    if (b.started && Runs(b))
                    {
                        b.Send(message);
                    }
                }
            }
            foreach (Coroutine c in coroutines.ToArray())
            {
                c.Resume(false);
            }
            foreach (Coroutine c in coroutines.ToArray())
            {
                c.Resume(true);
            }
            coroutines.RemoveAll(c => c.done);
            Object[] destroys = destroyQueue.ToArray();
            destroyQueue.Clear();
            foreach (Object o in destroys)
            {
                DestroyNow(o);
            }
            foreach ((int frame, Action finish) load in loads.ToArray())
            {
                if (load.frame < Time.frameCount)
                {
                    loads.Remove(load);
                    Guard(load.finish);
                }
            }
            SynchronizationContext.SetSynchronizationContext(outer);
            return !quitRequested;
        }

        /// <summary>Destroys every object and clears the queues, the scene name and the quit request: a clean engine for the next test.</summary>
        public static void Reset()
        {
            foreach (GameObject root in roots.ToArray())
            {
                DestroyNow(root);
            }
            lock (posted)
            {
                posted.Clear();
            }
            behaviours.Clear();
            coroutines.Clear();
            destroyQueue.Clear();
            loads.Clear();
            quitRequested = false;
            SceneManagement.SceneManager.activeSceneName = "";
        }

        private static bool Runs(MonoBehaviour b)
        {
            return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;
        }

        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void QueueDestroy(Object obj)
        {
            destroyQueue.Add(obj);
        }

        /// <summary>Runs an action at the end of a later frame than this one (loads of scenes and resources).</summary>
        internal static void FinishLater(Action finish)
        {
            loads.Add((Time.frameCount, finish));
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in coroutines)
            {
                if (c.owner == owner)
                {
                    c.done = true;
                }
            }
        }

        /// <summary>Destroys now: OnDisable and OnDestroy of the behaviours that woke, then the object is gone.</summary>
        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy)
                {
                    go.Deactivate();
                }
                foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
                {
                    foreach (Component c in t.gameObject.components.ToArray())
                    {
                        EndComponent(c);
                    }
                    t.gameObject.destroyed = true;
                }
                if (go.transform.parent != null)
                {
                    go.transform.parent.children.Remove(go.transform);
                }
                roots.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b && b.gameObject.activeInHierarchy)
                {
                    b.Sleep();
                }
                EndComponent(c);
                c.gameObject.components.Remove(c);
            }
            else
            {
                obj.destroyed = true;
            }
        }

        private static void EndComponent(Component c)
        {
            if (c is MonoBehaviour m)
            {
                StopCoroutines(m);
                if (m.awoken)
                {
                    m.Send("OnDestroy");
                }
                behaviours.Remove(m);
            }
            c.destroyed = true;
        }
    }

    public static class Time
    {
        private static readonly Stopwatch clock = new Stopwatch();

        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float fixedDeltaTime = 0.02f;
        internal static int frameCount;

        /// <summary>Time runs on the real clock from the first frame.</summary>
        internal static void BeginFrame()
        {
            clock.Start();
            float now = (float)clock.Elapsed.TotalSeconds;
            deltaTime = now - time;
            time = now;
            frameCount++;
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }

        internal void Finish()
        {
            progress = 1;
            isDone = true;
        }
    }

    /// <summary>A running routine: a stack of nested IEnumerators and what the top one waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitFor;
        private int waitFrame;
        private float waitUntil;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        /// <summary>Steps the routine if what it waits for has come (endOfFrame: the pass for WaitForEndOfFrame).</summary>
        internal void Resume(bool endOfFrame)
        {
            if (done || (waitFor is WaitForEndOfFrame) != endOfFrame)
            {
                return;
            }
            bool ready = waitFor switch
            {
                WaitForSeconds _ => Time.time >= waitUntil,
                Coroutine c => c.done,
                AsyncOperation op => op.isDone,
                WaitForEndOfFrame _ => true,
                _ => Time.frameCount > waitFrame,
            };
            if (ready)
            {
                Step();
            }
        }

        internal void Step()
        {
            while (stack.Count > 0)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    done = true;
                    return;
                }
                if (done)
                {
                    return;
                }
                if (!moved)
                {
                    stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                waitFor = top.Current;
                waitFrame = Time.frameCount;
                waitUntil = Time.time + (waitFor is WaitForSeconds w ? w.seconds : 0);
                return;
            }
            done = true;
        }
    }
}
