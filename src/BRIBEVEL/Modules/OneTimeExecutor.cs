/*
 * Runs at most one action per instance: whichever comes first, an immediate Execute or a delayed
 * one, runs its action, and Stop cancels anything still pending.
 */
using System;
using System.Collections;
using UnityEngine;

namespace BRIBEVEL.Modules
{
    internal class OneTimeExecutor
    {
        public OneTimeExecutor(MonoBehaviour behaviour)
        {
            this.behaviour = behaviour;
            didStop = false;
        }

        /// <summary>
        /// Starts the wait coroutine on the given behaviour through the main-thread dispatcher. For
        /// example, a 5 s delayed action followed by Execute at 2 s runs only the 2 s action.
        /// </summary>
        public OneTimeExecutor ExecuteWithDelay(Action action, float delay)
        {
            MainThreadDispatcher.Dispatch(() =>
            {
                behaviour.StartCoroutine(WaitCoroutine(action, delay));
            });
            return this;
        }

        IEnumerator WaitCoroutine(Action action, float delay)
        {
            yield return new WaitForSeconds(delay);

            Execute(action);
        }

        public OneTimeExecutor Execute(Action action)
        {
            if (Stop()) {
                action();
            }
            return this;
        }

        public bool Stop()
        {
            bool wasStopped = didStop;
            didStop = true;
            return !wasStopped;
        }

        MonoBehaviour behaviour;
        bool didStop;
    }
}
