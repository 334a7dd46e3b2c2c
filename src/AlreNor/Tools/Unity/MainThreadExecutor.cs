/*
 * Update first starts the queued coroutines, then runs the queued actions, and LateUpdate runs its
 * own queue. Each queue is locked while items are added or drained. Draining copies the items out
 * first, so work queued by a running action waits for a later frame. An action that throws is
 * logged and the rest still run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using AlreNor.Services.DevTools;
using UnityEngine;

namespace AlreNor.Tools.Unity
{
    /// <summary>
    /// Runs actions and coroutines on the main thread, from its next Update. Callbacks may be queued from any thread.
    /// Creates itself at start as a hidden object that survives scene loads.
    /// </summary>
    public class MainThreadExecutor : MonoBehaviour
    {
        private static MainThreadExecutor _instance;
        private static Thread _mainThread;
        private static readonly Queue<Action> UpdateActions = new Queue<Action>();
        private static readonly Queue<Action> LateUpdateActions = new Queue<Action>();
        private static readonly Queue<IEnumerator> Coroutines = new Queue<IEnumerator>();

        public static MainThreadExecutor instance
        {
            get
            {
                if (_instance == null)
                {
                    // The thread that first creates the instance is taken as the main one;
                    // CreateAtStart does this before the first scene loads.
                    _mainThread = Thread.CurrentThread;
                    var go = new GameObject("MainThreadExecutor");
                    // HideAndDontSave keeps the object out of the hierarchy and out of saved
                    // scenes.
                    go.hideFlags = HideFlags.HideAndDontSave;
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<MainThreadExecutor>();
                }
                return _instance;
            }
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void CreateAtStart()
        {
            var executor = instance;
        }

        private static bool IsMainThread
        {
            // Before any instance exists no thread is known yet, so every thread counts as the
            // main one.
            get { return _mainThread == null || _mainThread == Thread.CurrentThread; }
        }

        public static void ExecuteInUpdate(Action action)
        {
            Enqueue(UpdateActions, action);
        }

        public static void ExecuteInLateUpdate(Action action)
        {
            Enqueue(LateUpdateActions, action);
        }

        public static void ExecuteCoroutine(IEnumerator coroutine)
        {
            Enqueue(Coroutines, coroutine);
        }

        public static void StartSequence(Sequence sequence, int numberOfRepeat, float initialDelay, float repeateRate)
        {
            // Reading instance creates the executor if needed, so the sequence always has an
            // object to run on.
            sequence.RunOn(instance, initialDelay, repeateRate, numberOfRepeat);
        }

        private static void Enqueue<T>(Queue<T> queue, T item)
        {
            lock (queue)
            {
                queue.Enqueue(item);
            }
            // Unity creates GameObjects only on the main thread, so a call from another thread
            // just queues and leaves creation to a later main-thread call.
            if (IsMainThread && _instance == null)
            {
                var executor = instance;
            }
        }

        private static List<T> Drain<T>(Queue<T> queue)
        {
            lock (queue)
            {
                // Copying and clearing under the lock lets the items run outside it, so they can
                // enqueue without waiting on the lock.
                var items = new List<T>(queue);
                queue.Clear();
                return items;
            }
        }

        private void Update()
        {
            // Coroutines queued this frame start before the actions queued this frame run.
            foreach (var coroutine in Drain(Coroutines)) StartCoroutine(coroutine);
            Run(Drain(UpdateActions));
        }

        private void LateUpdate()
        {
            Run(Drain(LateUpdateActions));
        }

        private static void Run(List<Action> actions)
        {
            foreach (var action in actions)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
        }
    }
}
