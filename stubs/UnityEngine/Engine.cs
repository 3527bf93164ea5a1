// Stand-in for the Unity engine's frame: Start, Time, coroutines and the console. Engine.Step is the
// stand-in's own call that does one frame of the engine's player loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal static void Register(MonoBehaviour behaviour) => behaviours.Add(behaviour);

        /// <summary>
        /// A coroutine here is not tied to the script that started it and runs on after that object
        /// is destroyed or deactivated; Unity stops it then.
        /// </summary>
        internal static Coroutine Run(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            coroutines.Add(coroutine);
            return coroutine;
        }

        // One frame: Start on each enabled script not yet started, then Time, then every coroutine whose
        // wait is over. Says whether any coroutine still runs.
        public static bool Step(float deltaTime)
        {
            // Only Start is called here; Unity also sends Awake, OnEnable, Update and other
            // messages.
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (behaviour.started || !behaviour.enabled || !behaviour.gameObject.active) continue;
                behaviour.started = true;
                behaviour.GetType()
                    .GetMethod("Start", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?.Invoke(behaviour, BindingFlags.DoNotWrapExceptions, null, null, null);
            }

            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;

            foreach (Coroutine coroutine in coroutines.ToArray()) coroutine.Resume();
            coroutines.RemoveAll(c => c.Finished);
            return coroutines.Count > 0;
        }
    }

    public sealed class Coroutine
    {
        // A yielded IEnumerator runs inside this coroutine, on top of the one that yielded it.
        private readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        private Func<bool> waitIsOver;

        internal Coroutine(IEnumerator routine)
        {
            routines.Push(routine);
            Resume();
        }

        internal bool Finished => routines.Count == 0;

        internal void Resume()
        {
            if (waitIsOver != null && !waitIsOver()) return;
            waitIsOver = null;
            while (routines.Count > 0)
            {
                IEnumerator routine = routines.Peek();
                if (!routine.MoveNext())
                {
                    routines.Pop();
                    continue;
                }
                switch (routine.Current)
                {
                    case IEnumerator nested:
                        routines.Push(nested);
                        continue;
                    case Coroutine other:
                        waitIsOver = () => other.Finished;
                        return;
                    case WaitForSeconds wait:
                        float end = Time.time + wait.seconds;
                        waitIsOver = () => Time.time >= end;
                        return;
                    case WaitUntil until:
                        waitIsOver = until.predicate;
                        return;
                    default:
                        return; // null: the next frame
                }
            }
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitUntil
    {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        /// <summary>
        /// Warnings and errors print like plain logs, with no level or stack trace, unlike Unity's
        /// console.
        /// </summary>
        public static void LogWarning(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.WriteLine(message);
    }
}
