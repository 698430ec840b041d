using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;

namespace BRIBEVEL.Modules
{
    /// <summary>
    /// Runs actions on the main thread: at once when called from it, otherwise from the next Update.
    /// The main thread is the one that loads the dispatcher, or else the first one to call it.
    /// </summary>
    public class MainThreadDispatcher : AutoCreateManager<MainThreadDispatcher>
    {
        private static readonly Queue<Action> queue = new Queue<Action>();
        private static Thread mainThread;

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void InitializeOnLoadMethod()
        {
            mainThread = Thread.CurrentThread;
            Create();
        }

        public static void Dispatch(Action action)
        {
            if (mainThread == null)
            {
                InitializeOnLoadMethod();
            }
            if (Thread.CurrentThread == mainThread)
            {
                action();
                return;
            }
            lock (queue)
            {
                queue.Enqueue(action);
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            mainThread = null;
        }

        private void Update()
        {
            while (true)
            {
                Action action;
                lock (queue)
                {
                    if (queue.Count == 0)
                    {
                        return;
                    }
                    action = queue.Dequeue();
                }
                action();
            }
        }
    }
}
