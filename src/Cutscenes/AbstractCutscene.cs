/*
 * Base for cutscenes. Subclasses implement run, pause, resume and stop, and call Complete to raise
 * OnComplete for listeners.
 */
using System;
using UnityEngine;

namespace Cutscenes
{
    public abstract class AbstractCutscene : MonoBehaviour
    {
        public event Action OnStart;

        public event Action OnComplete;

        public event Action OnPaused;

        public event Action OnResumed;

        public abstract void Run();

        public abstract void Run(object data);

        public abstract void Pause();

        public abstract void Resume();

        public abstract void Stop(bool callComplete);

        protected virtual void Complete()
        {
            // Copies the delegate before the null check, so an unsubscribe between check and call
            // cannot null it.
            Action onComplete = OnComplete;
            if (onComplete != null)
            {
                onComplete();
            }
        }
    }
}
